/*
 * Reports an external overlay opening or closing through ThirdPartyOverlayActivated, with true on
 * open and false on close. Dispose releases whatever hooks a subclass holds. The dummy variant
 * never raises the event, and the Steam variant forwards Steamworks overlay callbacks.
 */
using System;
using Steamworks;

public abstract class ThirdPartyOverlayActivationListener : IDisposable
{
    public event Action<bool> ThirdPartyOverlayActivated;

    public abstract void Dispose();

    protected void OnThirdPartyOverlayActivated(bool obj) {
        ThirdPartyOverlayActivated?.Invoke(obj);
    }
}

public class DummyOverlayActivationListener : ThirdPartyOverlayActivationListener
{
    public override void Dispose() {
    }
}

public class SteamOverlayActivationListener : ThirdPartyOverlayActivationListener
{
    /// <summary>
    /// Kept in a field so the registration lasts as long as the listener, and Dispose unregisters
    /// it.
    /// </summary>
    private readonly Callback<GameOverlayActivated_t> gameOverlayActivated;

    public SteamOverlayActivationListener() {
        gameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
    }

    private void OnGameOverlayActivated(GameOverlayActivated_t pCallback) {
        // Any nonzero m_bActive means the overlay opened, and zero means it closed.
        if (pCallback.m_bActive != 0) {
            UnityEngine.Debug.Log($"[SteamOverlayChecker] Steam Overlay has been activated :: {pCallback.m_bActive}");
            OnThirdPartyOverlayActivated(true);
        }
        else {
            UnityEngine.Debug.Log($"[SteamOverlayChecker] Steam Overlay has been closed :: {pCallback.m_bActive}");
            OnThirdPartyOverlayActivated(false);
        }
    }

    public override void Dispose() {
        gameOverlayActivated?.Dispose();
    }
}
