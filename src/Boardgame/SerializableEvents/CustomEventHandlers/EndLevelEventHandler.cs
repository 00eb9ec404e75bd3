/*
 * Drives what happens once a level ends. Before the response it requests a game hub update, except
 * during brain tests. After the response it takes one of three paths: an onboarding level leaves
 * the room, the last level sends an end-game response, and any other level requests the next level
 * for the event's piece. Leaving onboarding differs by platform: non-VR waits for the loading
 * screen's show animation, and VR waits for a camera fade.
 */
using Boardgame.LevelLoading;
using Boardgame.NonVR.Ui;
using Boardgame.Rendering;
using Boardgame.PVP;
using Object = UnityEngine.Object;

namespace Boardgame.SerializableEvents.CustomEventHandlers
{
    public class EndLevelEventHandler : CustomEventHandler
    {
        private readonly LevelManager levelManager;
        private readonly GameStateMachine gameStateMachine;
        private readonly AvatarController avatarController;
        private readonly CameraFadeController cameraFadeController;

        public EndLevelEventHandler(LevelManager levelManager, GameStateMachine gameStateMachine, AvatarController avatarController, CameraFadeController cameraFadeController)
        {
            this.levelManager = levelManager;
            this.gameStateMachine = gameStateMachine;
            this.avatarController = avatarController;
            this.cameraFadeController = cameraFadeController;
        }

        public override void BeforeResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {
            if (MotherbrainGlobalVars.isRunningBrainTests) return;
            
            eventQueue.SendEventRequest(new SerializableEventUpdateGameHub());
        }

        public override void AfterResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {
            if (levelManager.IsOnboarding)
            {
                if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
                {
                    // For NonVR, we have to do an actual scene load 
                    GlobalCanvasSystem.GetCanvasData(NonVrCanvasId.Loading).showAnimationComplete += OnShowedNonVRLoadingScreen;
                    // The handler is attached before the loading state changes, so the completion
                    // callback is already in place when the animation runs.
                    GlobalCanvasSystem.SetLoadingState(false);
                }
                else
                {
                    // In VR the room is left from the fade-out's completion callback, so the
                    // switch happens only after the 0.4 second fade ends.
                    cameraFadeController.FadeOut(
                        onFadeOutComplete: () =>
                        {
                            gameStateMachine.LeaveRoom(true);
                        },
                        duration: 0.4f,
                        useCurrentAlphaAsInit: false
                    );
                }
            }
            else if (levelManager.AtLastLevel())
            {
                eventQueue.SendResponseEvent(SerializableEvent.CreateEndGame(true));
            }
            else
            {
                eventQueue.SendEventRequest(SerializableEvent.CreateGoToNextLevel(serializableEvent.pieceId));
            }
        }
        
        private void OnShowedNonVRLoadingScreen()
        {
            // It detaches itself first, so later loading-screen shows do not leave the room again.
            GlobalCanvasSystem.GetCanvasData(NonVrCanvasId.Loading).showAnimationComplete -= OnShowedNonVRLoadingScreen;
            gameStateMachine.LeaveRoom(true);
        }
    }
}
