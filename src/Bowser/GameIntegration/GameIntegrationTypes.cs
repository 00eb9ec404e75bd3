/*
 * Declares the states of a camera UI, tracking for group launches, and the contracts for player
 * menu pages and their trigger handlers. It also defines the payload sent on join, which carries
 * group id, destination, public flag and control type.
 */
using static Boardgame.LevelSequence;
using UnityEngine;

namespace Bowser.GameIntegration
{
    public enum CameraUIState
    {
        Hidden,
        RemotePreview,
        WaitForInput,
        Uploading,
    }

    public interface IMotherbrainGroupLaunchTracking
    {
        void TrackGroupLaunchStarted(int numPlayers, string groupId, string gameTitle);
    }

    /// <summary>
    /// A page that can be shown, hidden, ticked and stopped, with a separate flag for being hidden
    /// by a popup.
    /// </summary>
    public interface IPlayerMenuPage
    {
        void Tick();
        void Stop();
        void Show();
        void Hide();
        void OnMenuClosed();
        void SetPageHiddenByPopup(bool hidden);
    }

    public interface IPlayerMenuTriggerHandler
    {
        void OnPlayerMenuHidden(Transform transform);
        void OnPlayerMenuAppear(Transform transform);
        void OnExitBowserPopupAppear(Transform transform);
    }

    /// <summary>
    /// A value type, so each assignment or pass copies all four fields.
    /// </summary>
    public struct SendOnJoinStruct : IPayloadFromBowser
    {
        public string groupId;
        public string destination;
        public bool publicGame;
        public ControlType controlType;
    }
}
