/*
 * Declares a controller that sets and reports an FFRLevel, ordered Off, Low, Medium, High.
 */
namespace Boardgame.Rendering
{
    public enum FFRLevel
    {
        Off,
        Low,
        Medium,
        High,
    }

    public interface IFFRController
    {
        void SetFFRLevel(FFRLevel level);
        FFRLevel GetCurrentFFRLevel();
    }
}
