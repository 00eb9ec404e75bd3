/*
 * Looks up a level grid by its level name.
 */
namespace Boardgame.LevelLoading
{
    public interface ILevelRegistry
    {
        LevelGrid GetGridByLevelName(string levelName);
    }
}
