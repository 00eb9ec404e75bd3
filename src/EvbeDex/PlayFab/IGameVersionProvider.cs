/*
 * Exposes a single method that returns a version as a string.
 */
namespace EvbeDex.PlayFab
{
    public interface IGameVersionProvider
    {
        string GetGameVersionString();
    }
}
