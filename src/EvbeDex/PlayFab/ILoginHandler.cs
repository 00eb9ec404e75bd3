namespace EvbeDex.PlayFab
{
    /// <summary>
    /// Drives a login: Initialize once, then Tick every frame to advance the login state.
    /// </summary>
    public interface ILoginHandler
    {
        void Initialize();
        void Tick();
    }
}
