/*
 * Plays the game master pull animation as a VR-only step and finishes once it ends. While the
 * animation runs, every transform under the tutorial box's audio transform is moved to the
 * IgnoreRaycast layer. OnFinished later restores the saved layers, allows the skip info and marks
 * the step done. If neither the debug-animation flag nor the ForceGameMasterIntro config is set,
 * Enter calls OnFinished at once, so the step completes without any animation.
 */
using Boardgame;
using Fidelity;
using UnityEngine;
using AlmeTo;

namespace Onboarding.States
{
    public class GameMasterIntro : OnboardingStateNode
    {
        private bool isDone;
        /// <summary>
        /// Saved layer of each entry in tutorialTextBoxTrans, at the same index.
        /// </summary>
        private int[] layersCache;
        private Transform[] tutorialTextBoxTrans;
        private ITutorialGUIController tutorialTextBox;

        public override string Describe()
        {
            return "GameMaster Intro (VR only)";
        }

        public override void Enter(OnboardingFSM fsm)
        {
            tutorialTextBox = fsm.tutorialGUIController;
            if (MotherbrainGlobalVars.TutorialPlayDebAnimation || Config.Bool("ForceGameMasterIntro"))
            {
                //Don't autostart tutorial after playing deb for a start players new tutorial. Do the tutorial after the deb movement.
                MotherbrainGlobalVars.HasAutoStartTutorial = false;
                
                GameMasterAnimator.Instance.Finished += OnFinished;
                var tmpPro = tutorialTextBox.GetAudioTransform();
                // Passing true also collects inactive children, so their layers are saved and
                // restored too.
                tutorialTextBoxTrans = tmpPro.GetComponentsInChildren<Transform>( true );

                layersCache = new int[tutorialTextBoxTrans.Length];
                for( var i = 0; i < tutorialTextBoxTrans.Length; i++ )
                {
                    layersCache[i] = tutorialTextBoxTrans[i].gameObject.layer;
                    tutorialTextBoxTrans[i].gameObject.layer = Boardgame.Data.Layer.IgnoreRaycast;
                }

                // The handler is added and the layers are swapped before the animation starts, so
                // the Finished event cannot fire before it has a listener.
                GameMasterAnimator.Instance.PlayPullAnimation( fsm.gameContext );
            }
            else
            {
                OnFinished();
            }
        }

        private void OnFinished()
        {
            // Unsubscribes first, so a later Finished does not run this again. Removing a handler
            // that was never added, as on the direct call from Enter, has no effect.
            GameMasterAnimator.Instance.Finished -= OnFinished;
            // The arrays are null when no animation ever ran. In that case no layers are restored.
            if (tutorialTextBoxTrans != null && layersCache != null)
            {
                for( var i = 0; i < tutorialTextBoxTrans.Length; i++ )
                {
                    tutorialTextBoxTrans[i].gameObject.layer = layersCache[i];
                }
            }
            tutorialTextBox.CanShowSkipInfo( true );
            isDone = true;
        }

        public override bool IsDone()
        {
            return isDone;
        }

        public override bool StepSupportsPlatform( Platform p )
        {
            return p == Platform.VR;
        }
    }
}
