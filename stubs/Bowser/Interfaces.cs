// Stand-in for the studio lounge framework (listener and tracking interfaces): plain working replacement.
using System.Collections.Generic;
using Fidelity.Telemetry;
using Photon.Pun;
using UnityEngine;

namespace Bowser
{
    public interface ILogicLifecycle<T> { T Start(); void End(); }
    public interface IDataLifecycle { void Clear(); }
    public interface IBowserPunObservable { void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info, Object instance); }
    /// <summary>A pooled instance's part told when the pool hands it out (OnPoolInstantiate), takes it back (OnPoolDestroy) and unloads.</summary>
    public interface IBowserPhotonPrefabPoolListener { void OnPoolInstantiate(); void OnPoolDestroy(); void OnPoolUnload(); }
    public interface IUnloadListener { void OnUnload(); }
    public interface IPayloadFromBowser { }

    public interface IBowserIntegrationSettings
    {
        float VoiceChatVolume { get; set; }
        float SFXVolume { get; set; }
        float MusicVolume { get; set; }
        float MaxChatVolume { get; }
        float MaxMusicDBValue { get; }
        float MaxSoundDBValue { get; }
        void OnAsyncSceneLoadComplete(AsyncOperation operation);
        void OnFinishDestroyHostGameReferences();
        void SaveUserSettings();
    }

    public interface IBowserAPIListener
    {
        void OnConnecting();
        void OnConnectionLost();
        void OnConnectionReady();
        void OnRoomListUpdate(List<RoomDisplayInfo> roomDisplayInfos);
        void OnRoomRequestError(IBowserAPI.FailureReason failureReason);
        void OnWillStartTransition();
    }

    public interface IBowserAPIIntegrationUI
    {
        bool IsLoading { get; }
        void CreatePrivateRoom();
        void CreatePublicRoom();
    }

    public interface IBowserRoomTracking
    {
        enum ExitReason { ReturnToHobbyShop, DebugMenu, DeepLink, LostPhotonConnection, MultiplayerAction, ExitDoor, GroupLaunch }
        void OnBowserClosed(ExitReason exitReason);
        void OnBowserLaunched();
        void OnJoinedRoom(int playerCount);
        void OnLeftRoom();
        void TrackCreateRoomFailed(short returnCode, string message);
        void TrackJoinRoomFailed(short returnCode, string message);
        void TrackLostConnection(string cause);
    }

    public interface IBlockTracking { void OnBlockedPlayer(bool blocked); }
    public interface IEmoteSpawnerTracking { void OnEmoteSpawned(int selectedEmote); }
    public interface IGrabbableTracking
    {
        void OnGrab(string grabbableName, string device, TrackingParameter[] trackingParameters);
        void OnGrabEnd(string grabbableName, string device, Vector3 throwForce, Vector3 angularThrowForce, TrackingParameter[] trackingParameters);
    }

    public interface IGrabbableTriggerHandler
    {
        void OnGrab(Transform transform, string identifier);
        void OnDroppedGrabbableHitObject(Transform transform, string identifier, Collider hitObject, float grabbableVelocity);
    }
    public interface IBowserButtonTriggerHandler
    {
        void OnButtonClicked(Vector3 position, Legacy.BowserButtonData.SoundEffect pressSound);
        void OnButtonHover(Vector3 position);
    }
    public interface IPhotoCameraTriggerHandlerListener { void OnCameraTakePhoto(Transform transform); }
    public interface IInteractableSoundListener { void PlaySound(string soundTrigger, Vector3 worldPosition); }
    public interface IEmoteTriggerHandler
    {
        void OnEmoteDespawned(Transform transform);
        void OnEmoteMenuAppear(Transform transform);
        void OnEmoteMenuHidden(Transform transform);
        void OnEmoteSpawned(Transform transform);
    }
    public interface IGroupLaunchTriggerHandler
    {
        void OnGroupLaunchCanceled(Transform cameraTransform);
        void OnGroupLaunchLevelSelected(Transform transform);
        void OnGroupLaunchPlayerAddedToParty(Vector3 transform);
    }

}
