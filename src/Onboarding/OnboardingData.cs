/*
 * Builds the whole onboarding tutorial as a graph of named states through the fluent OB builder.
 * Each NewState opens a state, and the calls after it, up to the next NewState, become its steps.
 * GoTo, and the GoOnSuccess and GoOnFail targets attached to SetGoal, OverrideMovePiece and
 * OverrideUseCard, name the states that follow. Several names are declared twice with
 * OnlyForPlatform, once for VR and once for NonVR, so one transition target serves both platforms.
 * The controller type and platform flags are read once at the top, and they decide the text and
 * audio keys and which gamepad-only or timed reminder states get built.
 */
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.NonVR;
using System;
using static Onboarding.States.OverrideMovePiece;
using Onboarding;
using Onboarding.States;

namespace Onboarding
{
    /// <summary>
    /// Has no fields; every value the states depend on is a local of ConstructData, computed while
    /// the graph is built.
    /// </summary>
    public static class OnboardingData
    {
        /// <summary>
        /// Registers the onboarding states in source order in a single pass. Every
        /// GetKeyForControlType call runs here, at build time, so its key is fixed when the state
        /// is declared and does not change while the tutorial plays.
        /// </summary>
        public static void ConstructData()
        {
            // Starts as GenericGamepad so VR builds also have a value for the GetKeyForControlType
            // lookups. In this method those lookups feed only NonVR-only states or the
            // OverrideForNonVrByReplacing calls.
            ControllerType ngpType = ControllerType.GenericGamepad;
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                // Read only once. A controller plugged in or switched later does not change the
                // keys or gamepad branches chosen below.
                ngpType = NonVrInput.Instance.GetCurrentControllerType();
            }

            // True only on a NonVR platform whose controller is anything but keyboard and mouse.
            // On VR it is always false, so every !isGamepad timeout below also applies to VR
            // players, and every isGamepad block is skipped there.
            bool isGamepad = (MotherbrainGlobalVars.IsRunningOnNonVRPlatform && ngpType != ControllerType.KeyboardAndMouse);
            // Stays false, so the condition at the moveWASD goal is false for any controller and
            // the gamepadToggleCameraMode state is never built.
            bool shouldFlipCameraMode = false;

            // Suffix for PSVR2 keys: empty unless the Presto flag is set, then _PSVR2. Its only
            // uses are as arguments to OverrideForVRByAppending, where the first argument goes
            // with the text key and the second with the audio key. This matches the
            // text-then-audio order of the OverrideForNonVrByReplacing calls.
            string presto = "";
            if (MotherbrainGlobalVars.IsRunningOnPresto)
            {
                presto = "_PSVR2";
            }

            // Pickup on NonVR starts off before any state exists. Later states switch it on just
            // before a step where the player must move, attack or pick up, and switch it off again
            // when that step is over.
            OB.NonVrAllowPickupPiece(false);

           

            /******************************
             *           INTRO            *
             ******************************/

            /******************
             * INTRO (Non-VR) *
             * ****************/
            // non VR run tutorial on PC

            OB.NewState("intro").OnlyForPlatform(Platform.NonVR)
               .AddEditorMeta("Intro (Non-VR)");
            // The four welcome lines each close on a button click. The Wait().TextBoxDismissed()
            // after each one holds the sequence until that click, so two lines never play over
            // each other.
            OB.ShowText("Onboarding_VO/Intro01Welcome_Pt1")
                .AudioKey("Intro01Welcome_Pt1")
                .DisposeWithButtonClick();
            OB.Wait().TextBoxDismissed();
            OB.ShowText("Onboarding_VO/Intro01Welcome_Pt2")
                .AudioKey("Intro01Welcome_Pt2")
                .DisposeWithButtonClick();
            OB.Wait().TextBoxDismissed();
            OB.ShowText("Onboarding_VO/Intro01Welcome_Pt3_NEW")
                .AudioKey("Intro01Welcome_Pt3")
                .DisposeWithButtonClick();
            OB.Wait().TextBoxDismissed();
            OB.ShowText("Onboarding_VO/Intro01Basics")
                .AudioKey("Intro01Basics")
                .DisposeWithButtonClick();
            OB.Wait().TextBoxDismissed();

            // Moves the NonVR intro into movement practice. The VR intro has its own route through
            // intro.2 and moveSelf.
            OB.GoTo().State("moveWASD");

            OB.NewState("moveWASD").OnlyForPlatform(Platform.NonVR)
               .AddEditorMeta("moveWASD Non-VR");

            // The first movement explanation must be clicked away before the goal and the
            // control-specific hint below are set up.
            OB.ShowText("Onboarding_VO/Step01_nonVR_MoveAround")
                .AudioKey("Step01_nonVR_MoveAround")
                .DisposeWithButtonClick();
            OB.Wait().TextBoxDismissed();

            // With shouldFlipCameraMode false, the ternary always yields zoomScrollWheel, whatever
            // the controller.
            OB.SetGoal(GoalType.MovedSelfNonVR)
                .GoOnSuccess(isGamepad && shouldFlipCameraMode ? "gamepadToggleCameraMode" : "zoomScrollWheel");

            // Five candidate text keys, one of which GetKeyForControlType picks for ngpType. Slots
            // with an empty string carry no key of their own for that control type.
            var description = new NonVrControlTypeKeys(
                "Ui/onboarding/steps/step01_nonVR_moveView/generic",
                "Onboarding_VO/Step01_nonVR_WASD",
                "",
                "",
                ""
                );
            // Uses the same five-slot layout as description and is looked up with the same
            // ngpType, so the voice line is chosen from the same slot as the text.
            var audio = new NonVrControlTypeKeys(
                "Step01_nonVR_gamepad_controlsV2",
                "Step01_nonVR_WASD",
                "Step01_nonVR_gamepad_controlsV2",
                "",
                "");

            // DontDispose leaves the hint up while the player tries the controls. The next state,
            // zoomScrollWheel, begins with Reset calls before it shows anything new.
            OB.ShowText(description.GetKeyForControlType(ngpType)).AudioKey(audio.GetKeyForControlType(ngpType))
                .Image(OnboardingImageAsset.ImageId.ControllerMoveOneHand)
                .Action(TutorialAction.CameraMove).DontDispose();


            // Adds a camera-mode tip between movement and zoom, but only for a gamepad with camera
            // flipping turned on. It then rejoins zoomScrollWheel.
            if (isGamepad && shouldFlipCameraMode)
            {
                OB.NewState("gamepadToggleCameraMode").OnlyForPlatform(Platform.NonVR)
                   .AddEditorMeta("Click the left stick to switch camera mode (NonVR Gamepad)").Reset().Everything();

                OB.ShowText("Ui/onboarding/steps/step01_nonVR_cameraToggle/gamepad")
                   .AudioKey("Step01_nonVR_gamepad_CameraToggle").DisposeWithButtonClick();
                OB.Wait().TextBoxDismissed();

                OB.GoTo().State("zoomScrollWheel");
            }

            // Reset().Everything() on the state, then Reset().Text().Speaking() on the next line,
            // clear the movement hint and any speech still playing before the zoom step.
            OB.NewState("zoomScrollWheel").OnlyForPlatform(Platform.NonVR)
            .Reset().Everything();

            OB.Reset().Text().Speaking();

            // A one-second gap after the reset, before the zoom goal and hint appear.
            OB.Wait().ForSeconds(1f);

            OB.SetGoal(GoalType.ScaledSelfNonVR)
                .GoOnSuccess("rotateNonVr");

            // Unlike the movement table, slot three here has its own gamepad text key, so that
            // control type gets a dedicated zoom description.
            var descriptionV2 = new NonVrControlTypeKeys(
                "Ui/onboarding/steps/step01_nonVR_zoomView/generic",
                "Onboarding_VO/Step01_nonVR_scrollWheel",
                "Ui/onboarding/steps/step01_nonVR_zoomView/gamepad",
                "",
                ""
                );
            var audioV2 = new NonVrControlTypeKeys(
                "Step01_nonVR_gamepad_zoomV2",
                "Step01_nonVR_scrollWheel",
                "Step01_nonVR_gamepad_zoomV2",
                "",
                "");

            // Like the movement hint, it stays up until the player scales. ScaledSelfNonVR then
            // moves on to rotateNonVr.
            OB.ShowText(descriptionV2.GetKeyForControlType(ngpType)).AudioKey(audioV2.GetKeyForControlType(ngpType))
                .Image(OnboardingImageAsset.ImageId.ControllerScaleMotion)
                .Action(TutorialAction.CameraZoom).DontDispose();

            // Starts from a full reset so nothing from the zoom step is still showing.
            OB.NewState("rotateNonVr").OnlyForPlatform(Platform.NonVR)
            .Reset().Everything();
            OB.ShowText("Onboarding_VO/Step01_nonVR_abrakadabra").AudioKey("Step01_nonVR_abrakadabra")
                .DisposeWithButtonClick();
            // The camera move is scheduled 3.5 seconds into the line, and the wait for dismissal
            // comes after it. The view therefore swings while the line is still on screen, not
            // after the click.
            OB.Wait().ForSeconds(3.5f);
            // Frames tile (8, 2) from yaw 160 at distance 10. The player starts the rotate
            // exercise from this known view.
            OB.SetCameraLookAt().Tile(8, 2).WithYawAngle(160).WithDistance(10f);
            OB.Wait().TextBoxDismissed();

            OB.Wait().ForSeconds(1f);

            // This and the VR rotateSelf.2 goal both name introCompleted. That name is declared
            // once per platform, so each side lands on its own closing state.
            OB.SetGoal(GoalType.TurnTowardsPlayAreaNonVR)
                .GoOnSuccess("introCompleted");

            // Slot three carries a separate gamepad rotate text, as in the zoom table. Slots four
            // and five are empty.
            var descriptionV3 = new NonVrControlTypeKeys(
                "Ui/onboarding/steps/step01_nonVR_rotateView/generic",
                "Onboarding_VO/Step01_nonVR_rotateView",
                "Ui/onboarding/steps/step01_nonVR_rotateView/gamepad",
                "",
                ""
                );
            var audioV3 = new NonVrControlTypeKeys(
                "Step01_nonVR_gamepad_rotateV2",
                "Step01_nonVR_rotateView",
                "Step01_nonVR_gamepad_rotateV2",
                "",
                "");

            // Stays on screen until TurnTowardsPlayAreaNonVR succeeds.
            OB.ShowText(descriptionV3.GetKeyForControlType(ngpType)).AudioKey(
                audioV3.GetKeyForControlType(ngpType))
                .Image(OnboardingImageAsset.ImageId.ControllersRotateMotion)
                .Action(TutorialAction.CameraRotate)
                .DontDispose();

            /******************
             * INTRO  (VR)    *
             * ****************/
            // VR

            OB.NewState("intro").OnlyForPlatform(Platform.VR)
                .AddEditorMeta("Intro - VR");

            // PlayersFace places the line at the player's view. The line closes when its speech
            // ends, not on a click, and PlayGameMasterIntro is started before the wait for
            // speaking to finish.
            OB.ShowText("Onboarding_VO/Intro01Welcome_Pt1")
                .Target(Text.TextTarget.PlayersFace)
                .AudioKey("Intro01Welcome_Pt1")
                .DisposeWhenSpeakingFinished();
            OB.PlayGameMasterIntro();
            OB.Wait().SpeakingFinished();

            // intro.2 exists only as a VR state, and only the VR intro jumps to it.
            OB.GoTo().State("intro.2");
            OB.NewState("intro.2").OnlyForPlatform(Platform.VR);
            OB.ShowText("Onboarding_VO/Intro01Basics")
                .Target(Text.TextTarget.PlayersFace)
                .AudioKey("Intro01Basics").DisposeWhenSpeakingFinished();

            // Intro01Basics closes itself when speech ends, so this wait for dismissal ends at the
            // same moment.
            OB.Wait().TextBoxDismissed();

            // The trigger-button prompt takes the presto suffix on both text and audio. Unlike the
            // line before it, it must be confirmed with a click.
            OB.ShowText("Onboarding_VO/Intro01OkButton")
                .Target(Text.TextTarget.PlayersFace)
                .AudioKey("Intro01OkButton")
                .OverrideForVRByAppending(presto, presto)
                .Image(OnboardingImageAsset.ImageId.ControllerTriggerButton)
                .DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();

            // Hands over to the VR movement lesson. The NonVR side never reaches moveSelf, because
            // that state is declared only for VR.
            OB.GoTo().State("moveSelf");

            /******************************
             *           MOVE             *
             ******************************/
            
            /******************
             * MOVE (VR)      *
             * ****************/
            OB.NewState("moveSelf")
                .AddEditorMeta("Move with one hand (VR)")
                .OnlyForPlatform(Platform.VR);

            // The one-hand explanation is clicked away before the grip prompt starts.
            OB.ShowText("Onboarding_VO/Step001OneHand")
                .Target(Text.TextTarget.PlayersFace)
                .AudioKey("Step001OneHand")
                .DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();

            // The grip prompt closes by itself when its speech ends, and the goal is set only
            // after that.
            OB.ShowText("Onboarding_VO/Step001GripHand")
                .Target(Text.TextTarget.PlayersFace)
                .AudioKey("Step001GripHand")
                .OverrideForVRByAppending(presto, presto)
                .Image(OnboardingImageAsset.ImageId.ControllerGripButton)
                .DisposeWhenSpeakingFinished();

            OB.Wait().SpeakingFinished();

            // The goal is registered after the spoken prompt has finished. The same grip text is
            // then shown again with no AudioKey and presto appended to the text only, so it stays
            // up silently until the grip is held.
            OB.SetGoal(GoalType.HoldOneGripButton)
                .GoOnSuccess("moveSelf.2");

            // holding controller grip
            OB.ShowText("Onboarding_VO/Step001GripHand")
                .OverrideForVRByAppending(presto, "")
                .Target(Text.TextTarget.PlayersFace)
                .Image(OnboardingImageAsset.ImageId.ControllerGripButton)
                .DontDispose();

            OB.NewState("moveSelf.2").OnlyForPlatform(Platform.VR);

            // Clears the silent grip prompt and the finished HoldOneGripButton goal before the
            // movement goal is set.
            OB.Reset().Everything();

            OB.SetGoal(GoalType.MovedSelfVR)
                .GoOnSuccess("moveSelf.2-success");

            // Has no dispose mode and no Target. The Reset in moveSelf.2-success removes it once
            // MovedSelfVR succeeds.
            OB.ShowText("Onboarding_VO/Step001MoveHand")
                .AudioKey("Step001MoveHand")
                .Image(OnboardingImageAsset.ImageId.ControllerMoveOneHand);

            // A short success pause: a full reset and 1.5 seconds, then the jump to scaleSelf
            // below.
            OB.NewState("moveSelf.2-success").OnlyForPlatform(Platform.VR)
                .Reset().Everything();

            OB.Wait().ForSeconds(1.5f);

            /******************************
             *           SCALE            *
             ******************************/
            
            /*************************
             * SCALE self (VR)       *
             * ***********************/
            OB.GoTo().State("scaleSelf");

            OB.NewState("scaleSelf").AddEditorMeta("Scale Avatar (VR)")
                .OnlyForPlatform(Platform.VR);

            // Two explanatory lines, each closed with a click, come before the two-button prompt.
            OB.ShowText("Onboarding_VO/Step002TwoHand")
                .Target(Text.TextTarget.PlayersFace)
                .AudioKey("Step002TwoHand")
                .DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();

            OB.ShowText("Onboarding_VO/Step002Zoom")
                .Target(Text.TextTarget.PlayersFace)
                .AudioKey("Step002zoom")
                .DisposeWithButtonClick();

            // This comment sits just above the hold-both-buttons prompt. That prompt closes when
            // its speech ends, and the wait after it therefore ends then too.
            OB.Wait().TextBoxDismissed();

            // hold both buttons
            OB.ShowText("Onboarding_VO/Step002HoldTwo")
                .Target(Text.TextTarget.PlayersFace)
                .AudioKey("Step002HoldTwo")
                .OverrideForVRByAppending(presto, presto)
                .Image(OnboardingImageAsset.ImageId.ControllerPressBothGripButtons).DisposeWhenSpeakingFinished();

            OB.Wait().TextBoxDismissed();

            // Follows the pattern of moveSelf. The goal comes first, then a silent copy of the
            // prompt, with presto appended to its text only, stays up until both grips are held.
            OB.SetGoal(GoalType.HoldBothGripButtons)
                .GoOnSuccess("scaleSelf.1");

            OB.ShowText("Onboarding_VO/Step002HoldTwo").OverrideForVRByAppending(presto, "")
                .Target(Text.TextTarget.PlayersFace)
                .Image(OnboardingImageAsset.ImageId.ControllerPressBothGripButtons).DontDispose();

            OB.NewState("scaleSelf.1").OnlyForPlatform(Platform.VR);

            // Clears the silent two-button prompt before the scaling goal is armed.
            OB.Reset().Everything();
            OB.SetGoal(GoalType.ScaledSelfVR)
                .GoOnSuccess("scaleSelf.2");

            // Stays visible until ScaledSelfVR succeeds and leads to scaleSelf.2.
            OB.ShowText("Onboarding_VO/Step002Scale").Target(Text.TextTarget.PlayersFace)
                .AudioKey("Step002Scale")
                .Image(OnboardingImageAsset.ImageId.ControllerScaleMotion)
                .DontDispose();

            OB.NewState("scaleSelf.2").OnlyForPlatform(Platform.VR);

            // scaleSelf.2 only clears the scaling prompt and waits 1.5 seconds before rotateSelf.
            OB.Reset().Everything();

            OB.Wait().ForSeconds(1.5f);

            /******************************
             *           ROTATE           *
             ******************************/
            
            /******************
             * ROTATE (VR)    *
             * ****************/
            OB.GoTo().State("rotateSelf");

            OB.NewState("rotateSelf").OnlyForPlatform(Platform.VR)
                .AddEditorMeta("Rotate Avatar (VR)");

            // The movement explanation is clicked away before the player is moved.
            OB.ShowText("Onboarding_VO/Step01TeachMove")
                .Target(Text.TextTarget.PlayersFace)
                .AudioKey("Step01TeachMove").DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();
            // The 0.7-second pause, the teleport to (-18, 22, -28) with yaw 90, and the 2-second
            // wait run in that order. The player is therefore standing at the table before
            // rotateSelf.1 starts its audio.
            OB.Wait().ForSeconds(0.7f);

            // stand at table when the below audio starts
            OB.TeleportPlayer(new UnityEngine.Vector3(-18f, 22f, -28f), 90);

            OB.Wait().ForSeconds(2f);

            OB.GoTo().State("rotateSelf.1");

            OB.NewState("rotateSelf.1").OnlyForPlatform(Platform.VR);
            // Uses InFrontOfAvatar instead of PlayersFace, since the player has just been
            // teleported. It closes when speech ends.
            OB.ShowText("Onboarding_VO/Step01HoldGrip")
                .Target(Text.TextTarget.InFrontOfAvatar)
                .AudioKey("Step01HoldGrip")
                .OverrideForVRByAppending(presto, presto)
                .Image(OnboardingImageAsset.ImageId.ControllerPressBothGripButtons).DisposeWhenSpeakingFinished();

            OB.Wait().TextBoxDismissed();

            // hold both buttons
            OB.SetGoal(GoalType.HoldBothGripButtons)
                .GoOnSuccess("rotateSelf.2");

            // A silent repeat of the grip text with the presto suffix on text only. Unlike the
            // scale prompt, it sets no Target.
            OB.ShowText("Onboarding_VO/Step01HoldGrip").OverrideForVRByAppending(presto, "")
                .Image(OnboardingImageAsset.ImageId.ControllerPressBothGripButtons).DontDispose();

            OB.NewState("rotateSelf.2").OnlyForPlatform(Platform.VR);

            // Clears that silent prompt before the rotation goal is set.
            OB.Reset().Everything();
            
            OB.SetGoal(GoalType.TurnTowardsPlayAreaVR)
                .GoOnSuccess("introCompleted");

            // Stays up until TurnTowardsPlayAreaVR succeeds and leads to the VR introCompleted.
            OB.ShowText("Onboarding_VO/Step01MoveInfo")
                .Target(Text.TextTarget.InFrontOfAvatar)
                .AudioKey("Step01MoveInfo")
                .Image(OnboardingImageAsset.ImageId.ControllersRotateMotion)
                .DontDispose();

            /******************************
             *       INTRO CMPLTD         *
             ******************************/
            /* INTRO COMPLETED (VR) */
            OB.NewState("introCompleted").OnlyForPlatform(Platform.VR)
                .AddEditorMeta("Intro Completed (VR)");

            // After a full reset and half a second, three lines explain moving to the table.
            OB.Reset().Everything();
            OB.Wait().ForSeconds(.5f);

            // The continue button appears only after one second, so the line cannot be skipped at
            // once.
            OB.ShowText("Onboarding_VO/Step02Info")
                .Target(Text.TextTarget.PlayersFace)
                .AudioKey("Step02Info")
                .ShowContinueButtonAfterSeconds(1f)
                .DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();

            OB.ShowText("Onboarding_VO/Step02MoveToTable")
                .Target(Text.TextTarget.PlayersFace)
                .AudioKey("Step02MoveToTable")
                .DisposeWhenSpeakingFinished();

            OB.Wait().TextBoxDismissed();

            // Has no AudioKey. It targets the player piece, holds its continue button back for six
            // seconds, and the state waits for that click.
            OB.ShowText("Onboarding_VO/Step02MoveToTableButton")
                .Target(Text.TextTarget.PlayerPiece)
                .ShowContinueButtonAfterSeconds(6)
                .DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();

            // Both introCompleted variants continue to step3, the first state in this section
            // declared without OnlyForPlatform.
            OB.GoTo().State("step3");

            /* INTRO COMPLETED (NON VR) */
            OB.NewState("introCompleted").OnlyForPlatform(Platform.NonVR)
                .AddEditorMeta("Intro Completed (NonVR)");

            OB.Reset().Everything();
            OB.Wait().ForSeconds(.5f);

            // Slots one and three share the NonVR info line, while slot two reuses the VR key
            // Step02Info. Keyboard and mouse players therefore hear the same line as VR players.
            var descriptionV4 = new NonVrControlTypeKeys(
                "Onboarding_VO/Step02_nonVR_Info",
                "Onboarding_VO/Step02Info",
                "Onboarding_VO/Step02_nonVR_Info",
                "",
                ""
                );
            var audioV4 = new NonVrControlTypeKeys(
                "Step02_nonVR_Info",
                "Step02Info",
                "Step02_nonVR_Info",
                "",
                "");

            // Aimed at PlayersFace with a one-second delay on the continue button, like the VR
            // variant's first line.
            OB.ShowText(descriptionV4.GetKeyForControlType(ngpType)).Target(Text.TextTarget.PlayersFace).AudioKey(audioV4.GetKeyForControlType(ngpType))
                .ShowContinueButtonAfterSeconds(1f)
                .DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();

            OB.GoTo().State("step3");

            /******************************
             *           STEP 3           *
             ******************************/
            
            /******************
             * STEP 3 (ALL)   *
             * ****************/
            OB.NewState("step3").AddEditorMeta("Pick up and move piece (ALL)");
            // StartGame is called only here, in the shared step3, after both intros. The DontAllow
            // override right after it keeps the piece in place while the two explanations play.
            OB.StartGame();
            OB.OverrideMovePiece(Rule.DontAllow);
            OB.ShowText("Onboarding_VO/Step03PickUpIntro")
                .AudioKey("Step03PickUpIntro")
                .Target(Text.TextTarget.PlayerPiece)
                .DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();

            OB.ShowText("Onboarding_VO/Step03RangeInfo")
                .Target(Text.TextTarget.PlayerPiece)
                .AudioKey("Step03RangeInfo")
                .DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();

            // Pickup is enabled and the move override lifted only after both explanations are
            // dismissed, just before the PickUpPiece goal is armed.
            OB.NonVrAllowPickupPiece(true);

            OB.Reset().OverrideMove();

            OB.SetGoal(GoalType.PickUpPiece)
                .GoOnSuccess("3.1");

            // Frames the player piece from yaw 160 at distance 10, the same angle used in
            // rotateNonVr.
            OB.SetCameraLookAt().PlayerPiece().WithYawAngle(160f).WithDistance(10f);
            
            // Slots one and three point at the same generic3_part01 text. This table and audioV5a
            // are reused by the 3-repeat, 7-repeat and replenish.7-reminder pickup prompts.
            var descriptionV5a = new NonVrControlTypeKeys(
                "Ui/onboarding/steps/step03_nonVR_piecePickUp/generic3_part01",
                "Onboarding_VO/Step03PickUpPieceNonVR",
                "Ui/onboarding/steps/step03_nonVR_piecePickUp/generic3_part01",
                "",
                ""
                );

            // Slots one, three, four and five all name the same part-one gamepad line. Only slot
            // two differs.
            var audioV5a = new NonVrControlTypeKeys(
                "Step03_nonVR_gamepad_PickUpPieceV2_Part01_Playstation",
                "Step03PickUpPieceNonVR",
                "Step03_nonVR_gamepad_PickUpPieceV2_Part01_Playstation",
                "Step03_nonVR_gamepad_PickUpPieceV2_Part01_Playstation",
                "Step03_nonVR_gamepad_PickUpPieceV2_Part01_Playstation");
            // Part two of the gamepad pickup narration, with an empty slot two. It is read only in
            // the NonVR 3.2 state, and only when isGamepad is true.
            var audioV5b = new NonVrControlTypeKeys(
                "Step03_nonVR_gamepad_PickUpPieceV2_Part02_Playstation",
                "",
                "Step03_nonVR_gamepad_PickUpPieceV2_Part02_Playstation",
                "Step03_nonVR_gamepad_PickUpPieceV2_Part02_Playstation",
                "Step03_nonVR_gamepad_PickUpPieceV2_Part02_Playstation");

            // The base keys are the VR text and audio. The controller-specific pair is passed to
            // OverrideForNonVrByReplacing, and presto is passed to OverrideForVRByAppending for
            // both keys.
            OB.ShowText("Onboarding_VO/Step03PickUpPiece")
                .AudioKey("Step03PickUpPiece")
                .OverrideForNonVrByReplacing(descriptionV5a.GetKeyForControlType(ngpType), audioV5a.GetKeyForControlType(ngpType))
                .OverrideForVRByAppending(presto, presto)
                .Target(Text.TextTarget.PlayerPiece)
                .Image(OnboardingImageAsset.ImageId.ControllerTriggerButton)
                .Action(TutorialAction.PiecePickUp)
                .DontDispose();

            // The full reset clears the pickup prompt. SelectTile(8, 7) then marks the only
            // accepted drop tile, and the drop text targets it through SelectedTile.
            OB.NewState("3.1").Reset().Everything();

            OB.SelectTile(8, 7);

            // A drop on (8, 7) clears the override and goes to 3.2. A drop anywhere else goes to
            // 3-repeat, which re-arms PickUpPiece back to 3.1, so the loop continues until the
            // right tile is used.
            OB.OverrideMovePiece(Rule.OnlyAllowSelectedTile)
                .ClearOnSuccess()
                .GoOnFail("3-repeat")
                .GoOnSuccess("3.2");

            var descriptionV5c = new NonVrControlTypeKeys(
                "Ui/onboarding/steps/step03_nonVR_pieceDrop/generic2",
                "Onboarding_VO/Step03PickUpPieceNonVR",
                "",
                "",
                ""
                );
            // Slots three to five all name the same gamepad drop line, while slot two has the
            // keyboard drop line.
            var audioV5c = new NonVrControlTypeKeys(
                "Step03_nonVR_gamepad_DropPieceV2_Playstation",
                "Step03DropPieceNonVR",
                "Step03_nonVR_gamepad_DropPieceV2_Playstation",
                "Step03_nonVR_gamepad_DropPieceV2_Playstation",
                "Step03_nonVR_gamepad_DropPieceV2_Playstation");
            OB.ShowText("Onboarding_VO/Step03DropPiece")
                .AudioKey("Step03DropPiece")
                .OverrideForNonVrByReplacing(descriptionV5c.GetKeyForControlType(ngpType),
                                            audioV5c.GetKeyForControlType(ngpType))
                .OverrideForVRByAppending(presto, presto)
                .Target(Text.TextTarget.SelectedTile)
                .Image(OnboardingImageAsset.ImageId.ControllerReleaseButtons)
                .Action(TutorialAction.PieceDrop);
                    
            // 3-repeat declares no Reset. Its prompt targets SelectedTile, which 3.1 set to (8,
            // 7).
            OB.NewState("3-repeat");

            OB.SetGoal(GoalType.PickUpPiece).GoOnSuccess("3.1");
            OB.ShowText("Onboarding_VO/Step03PickUpPiece")
                .AudioKey("Step03PickUpPiece")
                .OverrideForNonVrByReplacing(descriptionV5a.GetKeyForControlType(ngpType), audioV5a.GetKeyForControlType(ngpType))
                .OverrideForVRByAppending(presto, presto)
                .Target(Text.TextTarget.SelectedTile)
                .Image(OnboardingImageAsset.ImageId.ControllerTriggerButton)
                .Action(TutorialAction.PiecePickUp);
            /* STEP 3.2 (VR) */
            OB.NewState("3.2").OnlyForPlatform(Platform.VR);

            // On VR, 3.2 passes straight through to 3.3. The NonVR variant below first turns
            // pickup off and, for gamepads only, plays the second part of the pickup explanation.
            OB.GoTo().State("3.3");

            /* STEP 3.2 (NON VR) */
            OB.NewState("3.2").OnlyForPlatform(Platform.NonVR);

            OB.NonVrAllowPickupPiece(false);

            // Keyboard and mouse players skip to 3.3. Gamepad players get the shared
            // generic3_part02 text with the audioV5b line for their slot, and must click it away.
            if (isGamepad)
            {
                OB.ShowText("Ui/onboarding/steps/step03_nonVR_piecePickUp/generic3_part02")
                   .AudioKey(audioV5b.GetKeyForControlType(ngpType))
                   .Action(TutorialAction.PiecePickUp).DisposeWithButtonClick();

                OB.Wait().TextBoxDismissed();
            }

            OB.GoTo().State("3.3");

            OB.NewState("3.3");

            // Moves are blocked again, and any leftover text and speech are cleared, before the
            // action point explanation.
            OB.OverrideMovePiece(Rule.DontAllow);

            OB.Reset().Text().Speaking();

            OB.Wait().ForSeconds(0.3f);

            // Targets the tile the piece was just dropped on, with the Yaay expression.
            OB.ShowText("Onboarding_VO/Step03APInfo")
                .SetGMExpression(GmExpression.Yaay)
                .Target(Text.TextTarget.SelectedTile)
                .AudioKey("Step03APInfo")
                .DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();

            // The full reset before the jump clears everything from step 3, so the door section
            // starts clean.
            OB.Reset().Everything();

            OB.GoTo().State("step4-openDoor");

            /******************************
             *         OPEN DOOR          *
             ******************************/
            
            /*************************
             * OPEN DOOR (ALL)       *
             * ***********************/
            OB.NewState("step4-openDoor").AddEditorMeta("Open Door (ALL)");

            // Moves stay blocked while the door is explained. The PickUpPiece goal to 4.1-success
            // is already armed here, and again in 4.1, so picking up the piece in either state
            // leads on to the drop step.
            OB.OverrideMovePiece(Rule.DontAllow);

            // (11, 8) is selected for the camera and the door text. The later drop rule accepts it
            // together with (11, 7).
            OB.SelectTile(11, 8);

            OB.SetCameraLookAt().SelectedTile().WithYawAngle(70f);

            OB.SetGoal(GoalType.PickUpPiece)
                .GoOnSuccess("4.1-success");

            OB.ShowText("Onboarding_VO/Step04InteractDoor")
                .Target(Text.TextTarget.SelectedTile)
                .AudioKey("Step04InteractDoor")
                .Image(OnboardingImageAsset.ImageId.GameOpenDoor)
                .DisposeWhenSpeakingFinished();
            // Pickup is switched on after the line is queued but before the wait for it to close.
            OB.NonVrAllowPickupPiece(true);
            OB.Wait().TextBoxDismissed();

            OB.Wait().ForSeconds(0.5f);

            // The half-second pause runs, then 4.1 repeats the goal with a pickup prompt that
            // stays on screen.
            OB.GoTo().State("4.1");
            OB.NewState("4.1");

            OB.SetGoal(GoalType.PickUpPiece)
                .GoOnSuccess("4.1-success");

            // Slots one and two share the Step04PickUp text, and slot three reuses the gamepad
            // pickup text from step 3. In audioV6a only slot one holds a key, and the other four
            // slots are empty.
            var descriptionV6a = new NonVrControlTypeKeys(
                "Onboarding_VO/Step04PickUp",
                "Onboarding_VO/Step04PickUp",
                "Ui/onboarding/steps/step03_nonVR_piecePickUp/generic3_part01",
                "",
                ""
                );

            var audioV6a = new NonVrControlTypeKeys(
                "Step04PickUp",
                "",
                "",
                "",
                "");

            // The VR key and the NonVR replacement are both present. The prompt stays up until the
            // piece is lifted.
            OB.ShowText("Onboarding_VO/Step04PickUp")
                .AudioKey("Step04PickUp")
                .Target(Text.TextTarget.PlayerPiece)
                .OverrideForNonVrByReplacing(descriptionV6a.GetKeyForControlType(ngpType), audioV6a.GetKeyForControlType(ngpType))
                .Image(OnboardingImageAsset.ImageId.ControllerTriggerButton)
                .Action(TutorialAction.PiecePickUp)
                .DontDispose();

            OB.NewState("4.1-success").Reset().Everything();

            // Only (11, 7) and (11, 8) are accepted. A drop elsewhere returns to 4.1 to lift the
            // piece again, and a drop on either tile goes to 4.2-success.
            OB.OverrideMovePiece(Rule.OnlyAllowOnTiles)
                .Tiles(new IntPoint2D[] { OB.Tile(11, 7), OB.Tile(11, 8) })
                .GoOnFail("4.1")
                .GoOnSuccess("4.2-success");
            OB.ShowText("Onboarding_VO/Step04DropOnDoor")
                .Target(Text.TextTarget.SelectedTile)
                .AudioKey("Step04DropOnDoor")
                .Image(OnboardingImageAsset.ImageId.GameOpenDoor);


            OB.NewState("4.2-success");
            // Pickup is switched off as soon as the door move is done.
            OB.NonVrAllowPickupPiece(false);

            OB.Reset().Everything();

            // Waits for the player's turn to end, then pauses the game. The pause lasts until 5.1
            // calls ResumeGame after the enemy-turn warning.
            OB.Wait().EndOfPlayerTurn();

            OB.PauseGame();

            OB.ShowText("Onboarding_VO/Step04SecondAction")
                .Target(Text.TextTarget.PlayerPiece)
                .AudioKey("Step04SecondAction")
                .DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();

            // OverrideForNonVrByAppending receives NonVR for both text and audio, so the NonVR
            // build uses its own variant of the second action point line.
            OB.ShowText("Onboarding_VO/Step03APInfo2")
                .AudioKey("Step03APInfo2")
                .OverrideForNonVrByAppending("NonVR", "NonVR")
                .Target(Text.TextTarget.PlayerPiece)
                .Image(OnboardingImageAsset.ImageId.ControllerTurnTimer)
                .DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();

            // Moves on to the enemy section, which starts with a full reset.
            OB.GoTo().State("5.1");

            /******************************
             *         ENEMIES            *
             ******************************/

            /*************************
             * ENEMY TURN (ALL)      *
             * ***********************/
            OB.NewState("5.1").AddEditorMeta("Enemy attack and take damage (ALL)")
                .Reset().Everything();
            // Moves stay blocked during the enemy turn. The warning line targets tile (13, 8)
            // directly, not a selected tile.
            OB.OverrideMovePiece(Rule.DontAllow);

            OB.SetCameraLookAt().PlayerPiece().WithYawAngle(40f).WithDistance(6f);

            OB.ShowText("Onboarding_VO/Step05EnemyTurn")
                .SetGMExpression(GmExpression.Ouch)
                .TargetTile(13, 8)
                .AudioKey("Step05EnemyTurn")
                .DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();

            // The game resumes only after the warning is dismissed. The fixed 4-second wait comes
            // before the attack and damage lines, while the enemy turn runs.
            OB.ResumeGame();

            OB.Wait().ForSeconds(4f);

            // Two lines, each closed with a click, explain the enemy's hit and the player's
            // damage.
            OB.ShowText("Onboarding_VO/Step05EnemyAttack")
                .Target(Text.TextTarget.PlayerPiece)
                .AudioKey("Step05EnemyAttack")
                .DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();

            OB.ShowText("Onboarding_VO/Step05Damage")
                .Target(Text.TextTarget.PlayerPiece)
                .AudioKey("Step05Damage")
                .DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();

            OB.GoTo().State("6.1");

            /*************************
             * ATTACK (ALL)          *
             * ***********************/
            OB.NewState("6.1").AddEditorMeta("Melee attack and diceroll (ALL)").Reset().Everything();

            // (11, 8) stays selected through 6.2 and 6.3, because their
            // Reset().EverythingExcept().SelectedTile() leaves the selection in place.
            OB.SelectTile(11, 8);
            OB.NonVrAllowPickupPiece(true);
            
            // Only attacks are accepted. The first one clears the override and goes to 6.2.
            OB.OverrideMovePiece(Rule.OnlyAllowAttacks)
                .GoOnSuccess("6.2")
                .ClearOnSuccess();

            OB.SetCameraLookAt().PlayerPiece().WithDistance(12f);

            // Stays on screen until the attack succeeds.
            OB.ShowText("Onboarding_VO/Step06Attack")
                .Target(Text.TextTarget.SelectedTile)
                .AudioKey("Step06Attack")
                .Image(OnboardingImageAsset.ImageId.GameAttackRat)
                .DontDispose();

            // Keeps the selected tile but clears the rest. Pickup and moves are locked while the
            // dice are thrown.
            OB.NewState("6.2").Reset().EverythingExcept().SelectedTile();
            OB.NonVrAllowPickupPiece(false);
            OB.OverrideMovePiece(Rule.DontAllow);
            
            OB.SetGoal(GoalType.ThrowDice)
                .GoOnSuccess("6.3");

            // Reused by 7.6-repeat, replenish.6 and replenish.8-repeat. Slots three to five are
            // empty for text, while audioV7a has a different key in each of those three slots.
            var descriptionV7a = new NonVrControlTypeKeys(
                "Ui/onboarding/steps/step06_nonVR_diceThrow/generic",
                "Onboarding_VO/Step06DiceThrowNonVR",
                "",
                "",
                ""
            );
            var audioV7a = new NonVrControlTypeKeys(
                "Step06_nonVR_gamepad_ThrowDie_Gamepad",
                "Step06DiceThrowNonVR",
                "Step06_nonVR_gamepad_ThrowDie_Gamepad",
                "Step06_nonVR_gamepad_ThrowDie_Xbox",
                "Step06_nonVR_gamepad_ThrowDie_Playstation");

            // The dice prompt aims at PlayersFace and stays until ThrowDice succeeds.
            OB.ShowText("Onboarding_VO/Step06DiceThrow")
                .AudioKey("Step06DiceThrow")
                .OverrideForNonVrByReplacing(descriptionV7a.GetKeyForControlType(ngpType), audioV7a.GetKeyForControlType(ngpType))
                .OverrideForVRByAppending(presto, presto)
                .Target(Text.TextTarget.PlayersFace)
                .Image(OnboardingImageAsset.ImageId.ControllerThrowDice)
                .Action(TutorialAction.DiceThrow)
                .DontDispose();

            // Declares no text of its own. With moves blocked, it waits only for AllEnemiesDead
            // after the dice throw.
            OB.NewState("6.3").Reset().EverythingExcept().SelectedTile();
            OB.OverrideMovePiece(Rule.DontAllow);

            OB.SetGoal(GoalType.AllEnemiesDead)
                .GoOnSuccess("6.4");

            OB.NewState("6.4").Reset().Everything();
            OB.OverrideMovePiece(Rule.DontAllow);

            // A 1.5-second pause after the last enemy dies, then the dice outcome explanation.
            OB.Wait().ForSeconds(1.5f);

            OB.ShowText(
                "Onboarding_VO/Step06Dice")
                .Target(Text.TextTarget.PlayerPiece)
                .AudioKey("Step06Dice")
                .Image(OnboardingImageAsset.ImageId.GameDiceOutcomes)
                .DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();

            // Moves on to the ranged section, state 7, which declares no Reset.
            OB.GoTo().State("7");

            /******************************
             *         RANGED           *
             ******************************/
            
            /*************************
             * RANGED (ALL)          *
             * ***********************/
            OB.NewState("7").AddEditorMeta("Attack slime (ALL)");

            // A short 0.2-second pause, then the tile on the far side of the next door is
            // selected.
            OB.Wait().ForSeconds(0.2f);

            OB.SelectTile(15, 5);

            OB.SetCameraLookAt().PlayerPiece().WithYawAngle(25f).WithDistance(19f);
            OB.NonVrAllowPickupPiece(true);

            // Either (15, 4) or (15, 5) is accepted as the move that opens the next door.
            OB.OverrideMovePiece(Rule.OnlyAllowOnTiles)
                .Tiles(new IntPoint2D[] { OB.Tile(15, 4), OB.Tile(15, 5) })
                .GoOnSuccess("7.2");

            // Stays on screen until the move is made, then 7.2 resets everything.
            OB.ShowText("Onboarding_VO/Step07NextDoor")
                .Target(Text.TextTarget.SelectedTile)
                .AudioKey("Step07NextDoor")
                .Image(OnboardingImageAsset.ImageId.GameOpenDoor)
                .DontDispose();

            OB.NewState("7.2");

            // The Slimeling is spawned for Team.Two on (12, 5). The camera and selection then use
            // the neighbouring tile (13, 5).
            OB.SpawnPiece(DataKeys.BoardPieceId.Slimeling, Team.Two).OnTile(12, 5);

            OB.SetCameraLookAt().Tile(13, 5).WithYawAngle(0f).WithDistance(7f);

            // The full reset comes after the spawn and camera change but before SelectTile, so the
            // new selection (13, 5) is not cleared.
            OB.Reset().Everything();
            OB.NonVrAllowPickupPiece(false);
            OB.OverrideMovePiece(Rule.DontAllow);

            OB.SelectTile(13, 5);

            // A 5-second wait before any text, between the spawn and the first slime line.
            OB.Wait().ForSeconds(5f);

            OB.ShowText("Onboarding_VO/Step30SlimeShadow")
                .SetGMExpression(GmExpression.Ouch)
                .Target(Text.TextTarget.SelectedTile)
                .AudioKey("Step30SlimeShadow")
                .DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();

            // Explains the poison status, with its image, on the player piece.
            OB.ShowText("Onboarding_VO/Step30SlimePoison")
                .Target(Text.TextTarget.PlayerPiece)
                .AudioKey("Step30SlimePoison")
                .Image(OnboardingImageAsset.ImageId.GameStatusPoison)
                .DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();

            OB.GoTo().State("7.3");

            // 7.3 declares no Reset, so the selection from 7.2 is still in place when the attack
            // is allowed.
            OB.NewState("7.3");
            OB.NonVrAllowPickupPiece(true);
            // Only attacks are accepted. The first one clears the override and goes to 7.4.
            OB.OverrideMovePiece(Rule.OnlyAllowAttacks)
                .GoOnSuccess("7.4")
                .ClearOnSuccess();
            OB.ShowText("Onboarding_VO/Step30SlimeAttack")
                .Target(Text.TextTarget.SelectedTile)
                .AudioKey("Step30SlimeAttack")
                .Image(OnboardingImageAsset.ImageId.GameAttackRat);
            // VR and keyboard and mouse players who have not attacked within 30 seconds go to
            // 7-repeat. Gamepad players have no such timeout here.
            if (!isGamepad)
            {
                OB.Wait().ForSeconds(30f);
                OB.GoTo().State("7-repeat");
            }

            OB.NewState("7-repeat");
            // Re-arms PickUpPiece back to 7.3 and repeats the step 3 pickup prompt with the same
            // key tables.
            OB.SetGoal(GoalType.PickUpPiece)
                .GoOnSuccess("7.3");

            OB.ShowText("Onboarding_VO/Step03PickUpPiece")
                .AudioKey("Step03PickUpPiece")
                .OverrideForNonVrByReplacing(descriptionV5a.GetKeyForControlType(ngpType), audioV5a.GetKeyForControlType(ngpType))
                .Target(Text.TextTarget.PlayerPiece)
                .Image(OnboardingImageAsset.ImageId.ControllerTriggerButton)
                .Action(TutorialAction.PiecePickUp)
                .DontDispose();

            // Keeps the selection but clears the rest, then locks pickup and moves during the dice
            // throw.
            OB.NewState("7.4").Reset().EverythingExcept().SelectedTile();
            OB.NonVrAllowPickupPiece(false);
            OB.OverrideMovePiece(Rule.DontAllow);
            OB.SetGoal(GoalType.ThrowDice)
                .GoOnSuccess("7.5");

            // The reminder version of the dice text. Slots three to five are empty, as in
            // descriptionV7a.
            var descriptionV7b = new NonVrControlTypeKeys(
                "Ui/onboarding/steps/step06_nonVR_diceThrowReminder/generic",
                "Onboarding_VO/Step06DiceThrow_02NonVR",
                "",
                "",
                ""
            );
            // Its last three slots differ from one another, like audioV7a, but point at the
            // reminder lines.
            var audioV7b = new NonVrControlTypeKeys(
                "Step06_nonVR_gamepad_ThrowDieReminder_Gamepad",
                "Step06DiceThrow_02NonVR",
                "Step06_nonVR_gamepad_ThrowDieReminder_Gamepad",
                "Step06_nonVR_gamepad_ThrowDieReminder_Xbox",
                "Step06_nonVR_gamepad_ThrowDieReminder_Playstation");

            OB.ShowText("Onboarding_VO/Step06DiceThrow_02")
                .AudioKey("Step06DiceThrow_02")
                .OverrideForNonVrByReplacing(descriptionV7b.GetKeyForControlType(ngpType), audioV7b.GetKeyForControlType(ngpType))
                .OverrideForVRByAppending(presto, presto)
                .Target(Text.TextTarget.PlayersFace)
                .Image(OnboardingImageAsset.ImageId.ControllerThrowDice)
                .Action(TutorialAction.DiceThrow)
                .DontDispose();

            // A second attack round. Pickup and attacks are allowed again with the selection from
            // 7.2, since 7.4 and 7.5 both keep SelectedTile when they reset.
            OB.NewState("7.5").Reset().EverythingExcept().SelectedTile();
            OB.NonVrAllowPickupPiece(true);
            OB.OverrideMovePiece(Rule.OnlyAllowAttacks)
                .GoOnSuccess("7.6");

            // A one-second pause before the follow-up attack prompt, which stays on screen.
            OB.Wait().ForSeconds(1f);
            OB.ShowText("Onboarding_VO/Step30Slimeagain")
                .Target(Text.TextTarget.SelectedTile)
                .AudioKey("Step30Slimeagain")
                .Image(OnboardingImageAsset.ImageId.GameAttackRat)
                .DontDispose();

            // After this attack, the state waits for every enemy to be dead, with pickup and moves
            // locked.
            OB.NewState("7.6").Reset().EverythingExcept().SelectedTile();
            OB.NonVrAllowPickupPiece(false);
            OB.OverrideMovePiece(Rule.DontAllow);
            OB.SetGoal(GoalType.AllEnemiesDead)
                .GoOnSuccess("7.7");

            // This 45-second fallback is set for every platform and controller. The GoTo after it
            // leads to the 7.6-repeat dice reminder.
            OB.Wait().ForSeconds(45f);

            OB.GoTo().State("7.6-repeat");

            // Same as audioV7a except for slot two, which names the third keyboard dice line. It
            // is paired with descriptionV7a in 7.6-repeat.
            var audioV7c = new NonVrControlTypeKeys(
                "Step06_nonVR_gamepad_ThrowDie_Gamepad",
                "Step06DiceThrow_03NonVR",
                "Step06_nonVR_gamepad_ThrowDie_Gamepad",
                "Step06_nonVR_gamepad_ThrowDie_Xbox",
                "Step06_nonVR_gamepad_ThrowDie_Playstation");

            OB.NewState("7.6-repeat");
            // Has no goal or GoTo of its own after the text.
            OB.ShowText("Onboarding_VO/Step06DiceThrow_03")
                .AudioKey("Step06DiceThrow_03")
                .OverrideForNonVrByReplacing(descriptionV7a.GetKeyForControlType(ngpType), audioV7c.GetKeyForControlType(ngpType))
                .OverrideForVRByAppending(presto, presto)
                .Target(Text.TextTarget.PlayersFace)
                .Image(OnboardingImageAsset.ImageId.ControllerThrowDice)
                .Action(TutorialAction.DiceThrow);
            // After the slime dies, the full reset and locks come before the celebration line.
            OB.NewState("7.7").Reset().Everything();
            OB.NonVrAllowPickupPiece(false);
            OB.OverrideMovePiece(Rule.DontAllow);

            OB.Wait().ForSeconds(1f);

            // ForceShowInSidePanelOnDesktop places this line, with its health bar image, in the
            // side panel on desktop.
            OB.ShowText("Onboarding_VO/Step30Slimedone")
                .SetGMExpression(GmExpression.Yaay)
                .Target(Text.TextTarget.PlayerPiece)
                .AudioKey("Step30Slimedone")
                .Image(OnboardingImageAsset.ImageId.GameHPBar)
                .DisposeWithButtonClick()
                .ForceShowInSidePanelOnDesktop();

            OB.Wait().TextBoxDismissed();

            OB.GoTo().State("7.10");

            /******************************
             *           LOOT             *
             ******************************/
            OB.NewState("7.10");

            // (16, 4) is selected here, and the POI line targets (18, 7) directly. No new
            // selection is made afterwards, so the OnlyAllowSelectedTile rule below refers to (16,
            // 4).
            OB.SelectTile(16, 4);

            OB.OverrideMovePiece(Rule.DontAllow);
            OB.SetCameraLookAt().SelectedTile().WithYawAngle(335f).WithDistance(8f);

            // Waits half a second after framing (16, 4) from yaw 335, then explains the point of
            // interest.
            OB.Wait().ForSeconds(0.5f);
            OB.ShowText("Onboarding_VO/Step07POIMarker")
                .TargetTile(18, 7)
                .AudioKey("Step07POIMarker")
                .Image(OnboardingImageAsset.ImageId.GamePOI)
                .DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();

            OB.NonVrAllowPickupPiece(true);
            // A move onto the selected tile (16, 4) leads to state 8.
            OB.OverrideMovePiece(Rule.OnlyAllowSelectedTile).GoOnSuccess("8");

            // The camera moves to (18, 7) while the player is asked to walk there.
            OB.SetCameraLookAt().Tile(18, 7).WithYawAngle(300f).WithDistance(12f);

            OB.ShowText("Onboarding_VO/Step07MoveReveal")
                .Target(Text.TextTarget.SelectedTile)
                .AudioKey("Step07MoveReveal")
                .Image(OnboardingImageAsset.ImageId.GamePOI)
                .DontDispose();

            /*************************
             * CHEST (ALL)           *
             * ***********************/
            OB.NewState("8").AddEditorMeta("Reveal POI (ALL)").Reset().Everything();
            // Locks pickup and moves and selects (18, 7), the tile the chest text targets.
            OB.NonVrAllowPickupPiece(false);
            OB.OverrideMovePiece(Rule.DontAllow);
            OB.SelectTile(18, 7);

            OB.ShowText("Onboarding_VO/Step08Chest")
                .Target(Text.TextTarget.SelectedTile)
                .AudioKey("Step08Chest")
                .Image(OnboardingImageAsset.ImageId.GameChest)
                .DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();

            OB.GoTo().State("10");

            /******************************
             *           LOOT             *
             ******************************/
            OB.NewState("10").AddEditorMeta("Open chest get cards (ALL)");
            // Sets the chest card to HealingPotion. The heal section later has the player use it
            // on the HeroSorcerer. The second argument is false here and true for the Zap chest in
            // replenish.
            OB.OverrideChestCard(DataKeys.AbilityKey.HealingPotion, false);

            // Card use is blocked and (18, 7) is selected again before the move that opens the
            // chest.
            OB.OverrideUseCard().DontAllow();
            OB.SelectTile(18, 7);

            OB.NonVrAllowPickupPiece(true);
            // A move onto the selected chest tile clears the override and goes to 10.1.
            // ResetActionPoints is attached to the same override.
            OB.OverrideMovePiece(Rule.OnlyAllowSelectedTile)
                .ResetActionPoints()
                .ClearOnSuccess()
                .GoOnSuccess("10.1");
            OB.ShowText("Onboarding_VO/Step010OpenChest")
                .Target(Text.TextTarget.SelectedTile)
                .AudioKey("Step010OpenChest")
                .Image(OnboardingImageAsset.ImageId.GameChestInteract)
                .DontDispose();

            /* PEEK CARD (VR) */
            OB.NewState("10.1").OnlyForPlatform(Platform.NonVR);
            // The NonVR 10.1 passes straight through to 10.2. The VR 10.1 declared next asks for a
            // wrist turn first.
            OB.GoTo().State("10.2");
            OB.NewState("10.1").OnlyForPlatform(Platform.VR).Reset().Everything();

            OB.OverrideUseCard().DontAllow();
            OB.OverrideMovePiece(Rule.DontAllow);
            // Card use and moves stay blocked. After 4 seconds the wrist-turn line appears, and
            // ShowCardHand half a second later leads to 10.2.
            OB.Wait().ForSeconds(4f);

            OB.ShowText("Onboarding_VO/Step010RotateWrist")
                .AudioKey("Step010RotateWrist")
                .OverrideForNonVrByAppending("NonVR", "NonVR")
                .Target(Text.TextTarget.PlayersFace)
                .DontDispose();
            OB.Wait().ForSeconds(.5f);
            OB.SetGoal(GoalType.ShowCardHand).GoOnSuccess("10.2");

            /* PEEK CARD (NonVR) */
            OB.NewState("10.2").Reset().Everything();
            // Both 10.1 variants end here. Card use, pickup and moves are all off while the card
            // text and the action point cost are explained.
            OB.OverrideUseCard().DontAllow();
            OB.NonVrAllowPickupPiece(false);
            OB.OverrideMovePiece(Rule.DontAllow);
            OB.Wait().ForSeconds(.5f);
            OB.ShowText("Onboarding_VO/Step010CardText")
                .Target(Text.TextTarget.PlayersFace)
                .AudioKey("Step010CardText")
                .DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();

            // The second line shows the card action point cost image and is closed with a click.
            OB.ShowText("Onboarding_VO/Step010CardCost")
                .Target(Text.TextTarget.PlayersFace)
                .AudioKey("Step010CardCost")
                .Image(OnboardingImageAsset.ImageId.GameCardApCost)
                .DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();

            OB.GoTo().State("preHeal.1");

            
            /******************************
             *          HEAL CARD         *
             ******************************/
            
            /*************************
             * PRE TEXT FOR CARD(ALL)*
             * ***********************/
            OB.NewState("preHeal.1");
            // preHeal.1 only forwards to preHeal.2. A failed GrabCard and heal.1-success both come
            // back through it.
            OB.GoTo().State("preHeal.2");

            /* PRE TEXT FOR CARD(VR) */
            OB.NewState("preHeal.2").OnlyForPlatform(Platform.VR);
            // On VR the card hand needs no extra step, so preHeal.2 forwards to heal.
            OB.GoTo().State("heal");
            // Gamepad players must first open the card hand, through the OpenCardHandNonVRGamepad
            // goal. Keyboard and mouse players get a preHeal.2 that passes straight through.
            if (isGamepad)
            {
                /* PRE TEXT FOR CARD(Gamepad) */
                OB.NewState("preHeal.2").OnlyForPlatform(Platform.NonVR)
                   .AddEditorMeta("Explain how to open the card hand on gamepad (NonVR Gamepad)")
                   .Reset().Everything();

                // Moves are blocked while the player opens the card hand with the gamepad.
                OB.OverrideMovePiece(Rule.DontAllow);
                OB.SetGoal(GoalType.OpenCardHandNonVRGamepad)
                    .GoOnSuccess("heal");

                OB.ShowText("Ui/onboarding/steps/step12_nonVR_cardSee/generic")
                   .AudioKey("Step12_nonVR_gamepad_ViewCard")
                   .Action(TutorialAction.CardHandOpen)
                   .DontDispose();
            }
            else
            {
                OB.NewState("preHeal.2").OnlyForPlatform(Platform.NonVR);
                OB.GoTo().State("heal");
            }


            /*************************
             * HEAL (ALL)            *
             * ***********************/
            OB.NewState("heal").AddEditorMeta("Use card to heal yourself (ALL)")
                .Reset().Everything();

            OB.OverrideMovePiece(Rule.DontAllow);
            // Failing to grab a card restarts at preHeal.1, so gamepad players are asked to open
            // the hand again before retrying.
            OB.SetGoal(GoalType.GrabCard)
                .GoOnFail("preHeal.1")
                .GoOnSuccess("heal.2");

            // Slots three to five are empty. audioV8a fills the last three slots with different
            // keys, and slot three matches slot one.
            var descriptionV8a = new NonVrControlTypeKeys(
                "Ui/onboarding/steps/step12_nonVR_cardGrab/generic",
                "Onboarding_VO/Step012GrabCardNonVR",
                "",
                "",
                ""
            );
            var audioV8a = new NonVrControlTypeKeys(
                "Step12_nonVR_gamepad_GrabCard_Gamepad",
                "Step012GrabCardNonVR",
                "Step12_nonVR_gamepad_GrabCard_Gamepad",
                "Step12_nonVR_gamepad_GrabCard_Xbox",
                "Step12_nonVR_gamepad_GrabCard_Playstation");

            // The grab prompt aims at PlayersFace and stays until GrabCard resolves.
            OB.ShowText("Onboarding_VO/Step012GrabCard")
                .AudioKey("Step012GrabCard")
                .OverrideForNonVrByReplacing(descriptionV8a.GetKeyForControlType(ngpType), audioV8a.GetKeyForControlType(ngpType))
                .OverrideForVRByAppending(presto, presto)
                .Target(Text.TextTarget.PlayersFace)
                .Image(OnboardingImageAsset.ImageId.ControllerTriggerButton)
                .Action(TutorialAction.CardSelect)
                .DontDispose();

            // VR and keyboard and mouse players get the heal.1 reminder after 15 seconds. Gamepad
            // players have no timeout here.
            if (!isGamepad)
            {
                OB.Wait().ForSeconds(15f);
                OB.GoTo().State("heal.1");
            }

            /* HEAL (VR) */

            OB.NewState("heal.1")
                .OnlyForPlatform(Platform.VR);

            // The VR reminder asks for a wrist turn. After 1.5 seconds, showing the card hand
            // leads to heal.1-success.
            OB.ShowText("Onboarding_VO/Step012SeeCard")
                .AudioKey("Step012SeeCard")
                .Target(Text.TextTarget.PlayersFace)
                .Image(OnboardingImageAsset.ImageId.ControllerRotateWrist);

            OB.Wait().ForSeconds(1.5f);

            OB.SetGoal(GoalType.ShowCardHand).GoOnSuccess("heal.1-success");

            /* HEAL (Gamepad) */

            OB.NewState("heal.1")
                .OnlyForPlatform(Platform.NonVR);

            // Also used by the NonVR replenish.2-text and replenish.4-reminder states. Slots three
            // to five are empty in both this table and audioV8b.
            var descriptionV8b = new NonVrControlTypeKeys(
                "Ui/onboarding/steps/step12_nonVR_cardSee/generic",
                "Onboarding_VO/Step012SeeCardNonVR",
                "",
                "",
                ""
            );
            var audioV8b = new NonVrControlTypeKeys(
                "Step12_nonVR_gamepad_ViewCard",
                "Step012SeeCardNonVR",
                "",
                "",
                "");

            // The NonVR reminder uses descriptionV8b and audioV8b and, as on VR, waits 1.5 seconds
            // before arming ShowCardHand.
            OB.ShowText(
                descriptionV8b.GetKeyForControlType(ngpType))
               .AudioKey(audioV8b.GetKeyForControlType(ngpType))
               .Target(Text.TextTarget.PlayersFace)
               .Action(TutorialAction.CardSelect);

            OB.Wait().ForSeconds(1.5f);

            OB.SetGoal(GoalType.ShowCardHand).GoOnSuccess("heal.1-success");


            /* HEAL (ALL) */
            OB.NewState("heal.1-success");

            // Once the card hand is shown, this waits for speech, resets everything except the
            // move override, and returns through preHeal.1 to heal so the grab prompt is shown
            // again.
            OB.Wait().SpeakingFinished();

            OB.Reset().EverythingExcept().OverrideMove();

            OB.GoTo().State("preHeal.1");

            OB.NewState("heal.2");
            // The card may be used only on the HeroSorcerer piece. A use anywhere else returns to
            // heal. A use on that piece clears the override and goes to heal.2-success.
            OB.OverrideUseCard().OnlyOnBoardPiece(DataKeys.BoardPieceId.HeroSorcerer).ClearOnSuccess().GoOnFail("heal")
                .GoOnSuccess("heal.2-success");

            // The drop prompt targets the player piece and stays on screen until the card is used.
            OB.ShowText(
                "Onboarding_VO/Step012DropSelf")
                .AudioKey("Step012DropSelf")
                .Target(Text.TextTarget.PlayerPiece)
                .Image(OnboardingImageAsset.ImageId.ControllerReleaseButtons)
                .Action(TutorialAction.CardHealingDrop)
                .DontDispose();

            OB.NewState("heal.2-success");

            // A 1.5-second pause after the heal, then the survival line, closed with a click.
            OB.Wait().ForSeconds(1.5f);

            OB.ShowText(
                "Onboarding_VO/Step012Survive")
                .Target(Text.TextTarget.PlayerPiece)
                .AudioKey("Step012Survive")
                .DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();

            OB.GoTo().State("replenish");

            /******************************
             *         REPLENISH          *
             ******************************/
            
            /*************************
             * REPLENISH (ALL)       *
             * ***********************/
            OB.NewState("replenish").AddEditorMeta("Replensihable cards (ALL)")
                .Reset().Everything();

            // (25, 5) is selected first, because the GoblinRanger spawn below uses OnSelectedTile.
            // The Zap chest card is set before the player can reach that chest.
            OB.SelectTile(25, 5);
            OB.OverrideChestCard(DataKeys.AbilityKey.Zap, true);
            OB.OverrideMovePiece(Rule.DontAllow);
            OB.OverrideUseCard().DontAllow();
            // Moves and card use are blocked, and the camera frames the player piece from yaw 20
            // at distance 15, before the enemy appears.
            OB.SetCameraLookAt().PlayerPiece().WithYawAngle(20f).WithDistance(15f);

            OB.Wait().ForSeconds(0.5f);

            OB.SpawnPiece(DataKeys.BoardPieceId.GoblinRanger, Team.Two).OnSelectedTile();

            OB.GoTo().State("replenish.1");

            /* REPLENISH (ALL) */
            OB.NewState("replenish.1");
            // The enemy line targets the selected spawn tile and must be clicked away before the
            // move is allowed.
            OB.ShowText("Onboarding_VO/Step40Enemy")
                .Target(Text.TextTarget.SelectedTile)
                .AudioKey("Step40Enemy")
                .DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();
            OB.NonVrAllowPickupPiece(true);
            // Only tile (21, 7) is accepted, and no GoOnFail is given.
            OB.OverrideMovePiece(Rule.OnlyAllowOnTiles)
                .Tiles(new IntPoint2D[] { OB.Tile(21, 7) })
                .GoOnSuccess("replenish.2");

            OB.SetCameraLookAt().Tile(21, 7).WithYawAngle(20f).WithDistance(10f);

            // TargetTile places the prompt on (21, 7) directly. The prompt stays until the move is
            // made.
            OB.ShowText("Onboarding_VO/Step40OpenNext")
                .TargetTile(21, 7)
                .AudioKey("Step40OpenNext")
                .Image(OnboardingImageAsset.ImageId.GameChestInteract)
                .DontDispose();

            OB.NewState("replenish.2");

            // Pickup and moves are locked again right after the chest move.
            OB.NonVrAllowPickupPiece(false);

            OB.OverrideMovePiece(Rule.DontAllow);

            // Waits for the player's turn to end, clears text and speech, then waits 3.5 seconds
            // before the card-hand prompt for the current platform.
            OB.Wait().EndOfPlayerTurn();

            OB.Reset().Text().Speaking();
            OB.Wait().ForSeconds(3.5f);

            OB.GoTo().State("replenish.2-text");

            // VR asks for a wrist turn. ShowCardHand leads to replenish.3, and the wait for speech
            // follows the text.
            OB.NewState("replenish.2-text").OnlyForPlatform(Platform.VR);
            OB.SetGoal(GoalType.ShowCardHand).GoOnSuccess("replenish.3");
            OB.ShowText("Onboarding_VO/Step010RotateWrist")
                .Target(Text.TextTarget.PlayersFace)
                .AudioKey("Step010RotateWrist")
                .Image(OnboardingImageAsset.ImageId.ControllerRotateWrist)
                .DontDispose();

            OB.Wait().SpeakingFinished();

            // Gamepad players skip this prompt and go straight to replenish.3. Keyboard and mouse
            // players get the card-see text and must show the card hand.
            if (isGamepad)
            {
                OB.NewState("replenish.2-text").OnlyForPlatform(Platform.NonVR);

                OB.GoTo().State("replenish.3");
            }
            else
            {
                OB.NewState("replenish.2-text").OnlyForPlatform(Platform.NonVR);
                OB.SetGoal(GoalType.ShowCardHand).GoOnSuccess("replenish.3");

                OB.ShowText(
                    descriptionV8b.GetKeyForControlType(ngpType))
                   .AudioKey(audioV8b.GetKeyForControlType(ngpType))
                   .Target(Text.TextTarget.PlayersFace)
                   .Action(TutorialAction.CardSelect)
                   .DontDispose();

                OB.Wait().SpeakingFinished();
            }

            OB.NewState("replenish.3");
            // Explains replenishable cards. The wait for its dismissal comes before the zap
            // section.
            OB.ShowText(
                "Onboarding_VO/Step40Zap")
                .Target(Text.TextTarget.PlayersFace)
                .AudioKey("Step40Zap")
                .Image(OnboardingImageAsset.ImageId.GameCardReplenish)
                .DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();

            OB.GoTo().State("replenish.preZap.1");

            // Follows the same entry pattern as preHeal.1 and preHeal.2. A failed GrabCard in
            // replenish.4 comes back through replenish.preZap.1.
            OB.NewState("replenish.preZap.1");
            OB.GoTo().State("replenish.preZap.2");

            OB.NewState("replenish.preZap.2").OnlyForPlatform(Platform.VR);
            OB.GoTo().State("replenish.4");

            // Gamepad players must open the card hand again. Keyboard and mouse players pass
            // straight through to replenish.4.
            if (isGamepad)
            {
                OB.NewState("replenish.preZap.2").OnlyForPlatform(Platform.NonVR)
                   .AddEditorMeta("Explain how to open the card hand on gamepad (NonVR Gamepad)")
                   .Reset().Everything();

                OB.OverrideMovePiece(Rule.DontAllow);
                OB.SetGoal(GoalType.OpenCardHandNonVRGamepad)
                    .GoOnSuccess("replenish.4");

                OB.ShowText("Ui/onboarding/steps/step12_nonVR_cardSee/generic")
                   .AudioKey("Step12_nonVR_gamepad_ViewCard")
                   .Action(TutorialAction.CardHandOpen)
                   .DontDispose();
            }
            else
            {
                OB.NewState("replenish.preZap.2").OnlyForPlatform(Platform.NonVR);

                OB.GoTo().State("replenish.4");
            }

            /* REPLENISH ZAP TEXT */
            OB.NewState("replenish.4");

            // A failed grab returns to replenish.preZap.1, and a successful one leads to
            // replenish.5.
            OB.SetGoal(GoalType.GrabCard).GoOnFail("replenish.preZap.1")
                .GoOnSuccess("replenish.5");


            OB.ShowText(
                "Onboarding_VO/Step40GrabZap")
                .Target(Text.TextTarget.PlayersFace)
                .AudioKey("Step40GrabZap")
                .Image(OnboardingImageAsset.ImageId.ControllerTriggerButton)
                .Action(TutorialAction.CardZapPickUp)
                .DontDispose();

            // VR and keyboard and mouse players get replenish.4-reminder after 15 seconds. Both
            // reminder variants return to replenish.4 once the card hand is shown.
            if (!isGamepad)
            {
                OB.Wait().ForSeconds(15f);

                OB.GoTo().State("replenish.4-reminder");
            }
            OB.NewState("replenish.4-reminder").OnlyForPlatform(Platform.VR);

            // On VR this repeats the wrist-turn prompt with its image, and the goal returns to
            // replenish.4.
            OB.ShowText("Onboarding_VO/Step010RotateWrist")
                .Target(Text.TextTarget.PlayersFace)
                .AudioKey("Step010RotateWrist")
                .Image(OnboardingImageAsset.ImageId.ControllerRotateWrist)
                .DontDispose();

            OB.SetGoal(GoalType.ShowCardHand).GoOnSuccess("replenish.4");

            OB.NewState("replenish.4-reminder").OnlyForPlatform(Platform.NonVR);

            // The NonVR reminder reuses descriptionV8b and audioV8b from heal.1.
            OB.ShowText(
                descriptionV8b.GetKeyForControlType(ngpType))
               .AudioKey(audioV8b.GetKeyForControlType(ngpType))
               .Target(Text.TextTarget.PlayersFace)
               .Action(TutorialAction.CardSelect)
               .DontDispose();

            OB.SetGoal(GoalType.ShowCardHand).GoOnSuccess("replenish.4");

            OB.NewState("replenish.5");
            // Zap may only target the GoblinRanger. A use elsewhere returns to replenish.4, and a
            // use on it leads to replenish.6.
            OB.OverrideUseCard().OnlyOnBoardPiece(DataKeys.BoardPieceId.GoblinRanger).GoOnFail("replenish.4")
                .GoOnSuccess("replenish.6");

            OB.ShowText(
                "Onboarding_VO/Step40ZapGoblin")
                .Target(Text.TextTarget.SelectedTile)
                .AudioKey("Step40ZapGoblin")
                .Image(OnboardingImageAsset.ImageId.ControllerReleaseButtons)
                .Action(TutorialAction.CardZapDrop)
                .DontDispose();

            OB.NewState("replenish.6");

            // Card use is blocked again after the zap, before the dice prompt.
            OB.OverrideUseCard().DontAllow();
            OB.SetGoal(GoalType.ThrowDice)
                .GoOnSuccess("replenish.7");

            // Reuses descriptionV7a and audioV7a from the first dice throw, with the base key
            // Step06DiceThrow_04.
            OB.ShowText("Onboarding_VO/Step06DiceThrow_04")
                .AudioKey("Step06DiceThrow_04")
                .OverrideForNonVrByReplacing(descriptionV7a.GetKeyForControlType(ngpType), audioV7a.GetKeyForControlType(ngpType))
                .OverrideForVRByAppending(presto, presto)
                .Target(Text.TextTarget.PlayersFace)
                .Image(OnboardingImageAsset.ImageId.ControllerThrowDice)
                .Action(TutorialAction.DiceThrow)
                .DontDispose();

            OB.NonVrAllowPickupPiece(true);

            // Two exits are armed together. Throwing the dice leads to replenish.7, and a move
            // onto the selected tile leads straight to replenish.8.
            OB.OverrideMovePiece(Rule.OnlyAllowSelectedTile)
                .GoOnSuccess("replenish.8");

            // Keeps the selection and allows the same move to replenish.8. After 2.2 seconds, the
            // stunned status is explained on the selected tile.
            OB.NewState("replenish.7").Reset().EverythingExcept().SelectedTile();
            OB.NonVrAllowPickupPiece(true);
            OB.OverrideMovePiece(Rule.OnlyAllowSelectedTile)
                .GoOnSuccess("replenish.8");

            OB.Wait().ForSeconds(2.2f);

            OB.ShowText("Onboarding_VO/Step40Stunned")
                .Target(Text.TextTarget.SelectedTile)
                .AudioKey("Step40Stunned")
                .Image(OnboardingImageAsset.ImageId.GameStatusStunned)
                .DontDispose();

            // VR and keyboard and mouse players go to replenish.7-reminder after 30 seconds. It
            // re-arms PickUpPiece back to replenish.7.
            if (!isGamepad)
            {
                OB.Wait().ForSeconds(30f);
                OB.GoTo().State("replenish.7-reminder");
            }
            OB.NewState("replenish.7-reminder");
            OB.SetGoal(GoalType.PickUpPiece)
                .GoOnSuccess("replenish.7");

            OB.ShowText("Onboarding_VO/Step03PickUpPiece")
                .AudioKey("Step03PickUpPiece")
                .OverrideForNonVrByReplacing(descriptionV5a.GetKeyForControlType(ngpType), audioV5a.GetKeyForControlType(ngpType))
                .Target(Text.TextTarget.PlayerPiece)
                .Image(OnboardingImageAsset.ImageId.ControllerTriggerButton)
                .Action(TutorialAction.PiecePickUp)
                .DontDispose();

            // Waits for every enemy to be dead before replenish.9.
            OB.NewState("replenish.8").Reset().Everything();
            OB.SetGoal(GoalType.AllEnemiesDead)
                .GoOnSuccess("replenish.9");

            // The 45-second dice reminder applies only to VR and keyboard and mouse.
            // replenish.8-repeat arms the same AllEnemiesDead goal again.
            if (!isGamepad)
            {
                OB.Wait().ForSeconds(45f);

                OB.GoTo().State("replenish.8-repeat");
            }

            OB.NewState("replenish.8-repeat");

            OB.ShowText("Onboarding_VO/Step06DiceThrow_05")
                .AudioKey("Step06DiceThrow_05")
                .OverrideForNonVrByReplacing(descriptionV7a.GetKeyForControlType(ngpType), audioV7a.GetKeyForControlType(ngpType))
                .OverrideForVRByAppending(presto, presto)
                .Target(Text.TextTarget.PlayersFace)
                .Image(OnboardingImageAsset.ImageId.ControllerThrowDice)
                .Action(TutorialAction.DiceThrow)
                .DontDispose();

            OB.SetGoal(GoalType.AllEnemiesDead)
                .GoOnSuccess("replenish.9");

            OB.NewState("replenish.9");

            OB.NonVrAllowPickupPiece(false);

            OB.OverrideMovePiece(Rule.DontAllow);

            // After a 2-second pause, card trashing is enabled before the explanation.
            OB.Wait().ForSeconds(2f);

            OB.EnableTrashingCards();

            // The first Step40Easy line closes when speech ends. The same text is then shown
            // again, silent and with the NonVR suffix on text only.
            OB.ShowText("Onboarding_VO/Step40Easy")
                .AudioKey("Step40Easy")
                .OverrideForNonVrByAppending("NonVR", "NonVR")
                .Target(Text.TextTarget.PlayerPiece)
                .DisposeWhenSpeakingFinished();

            OB.Wait().SpeakingFinished();

            // Either showing the card hand or clicking away the repeated text leads to mana.
            OB.SetGoal(GoalType.ShowCardHand).GoOnSuccess("mana");

            OB.ShowText("Onboarding_VO/Step40Easy")
                .OverrideForNonVrByAppending("NonVR", "")
                .Target(Text.TextTarget.PlayerPiece)
                .Image(OnboardingImageAsset.ImageId.ControllerCardMeter)
                .DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();
            OB.GoTo().State("mana");

            // MANA (ALL)
            OB.NewState("mana").AddEditorMeta("mana (ALL)")
               .Reset().Everything();

            // Moves and card use are blocked. The energy bar is filled after 2 seconds.
            OB.OverrideMovePiece(Rule.DontAllow);
            OB.OverrideUseCard().DontAllow();
            OB.Wait().ForSeconds(2f);
            OB.FillenergyBar();

            OB.GoTo().State("mana.1");

            // MANA (ALL)
            OB.NewState("mana.1");
            OB.Wait().ForSeconds(1f);
            // ForceShowInSidePanelOnDesktop places this line in the side panel on desktop. It is
            // closed with a click before revive.
            OB.ShowText("Onboarding_VO/Step013GainEnergy")
                .ForceShowInSidePanelOnDesktop()
                .Target(Text.TextTarget.PlayerPiece)
                .AudioKey("Step013GainEnergy")
                .Image(OnboardingImageAsset.ImageId.ControllerCardMeter)
                .DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();
            OB.GoTo().State("revive");


            // REVIVE (ALL)
            OB.NewState("revive").AddEditorMeta("revive (ALL)")
               .Reset().Everything();

            // Moves are blocked. The camera frames the player piece from yaw 60 at distance 10
            // before the summon line.
            OB.OverrideMovePiece(Rule.DontAllow);

            OB.SetCameraLookAt().PlayerPiece().WithYawAngle(60f).WithDistance(10f);

            OB.Wait().ForSeconds(1f);

            // Has no dispose mode. Two seconds later (26, 3) is selected, and the ally is spawned
            // on it.
            OB.ShowText("Onboarding_VO/Step015Summon")
                .Target(Text.TextTarget.PlayerPiece)
                .AudioKey("Step015Summon");

            OB.Wait().ForSeconds(2f);

            OB.SelectTile(26, 3);

            // The HeroBot joins Team.One on the selected tile (26, 3), already downed and with its
            // health set to 0.
            OB.SpawnPiece(DataKeys.BoardPieceId.HeroBot, Team.One)
                .OnSelectedTile()
                .SpawnWithStatusEffect(DataKeys.EffectStateType.Downed)
                .OverridePieceHealth(0);

            OB.GoTo().State("revive.2");

            OB.NewState("revive.2");

            // Pickup is enabled before the 2-second wait, and the downed explanation follows.
            OB.NonVrAllowPickupPiece(true);

            OB.Wait().ForSeconds(2f);

            OB.SetGoal(GoalType.PickUpPiece).GoOnSuccess("revive.3");

            OB.ShowText("Onboarding_VO/Step015Downed")
                .Target(Text.TextTarget.SelectedTile)
                .AudioKey("Step015Downed")
                .Image(OnboardingImageAsset.ImageId.GameDowned);

            // The two ways on to revive.3 are picking up the piece, which triggers the goal, or
            // the Step015Downed line finishing, which leads to the GoTo after this wait.
            OB.Wait().SpeakingFinished();

            OB.GoTo().State("revive.3");

            // The Reset names only Goal, OverrideMove and Speaking. Text is not among them.
            OB.NewState("revive.3").Reset().Goal().OverrideMove().Speaking();

            // A move onto the downed HeroBot's tile (26, 3) goes to revive.3-success.
            // ResetActionPoints is attached to this override, as in state 10.
            OB.OverrideMovePiece(Rule.OnlyAllowSelectedTile).ResetActionPoints()
                .GoOnSuccess("revive.3-success");

            OB.Wait().ForSeconds(1f);

            OB.ShowText("Onboarding_VO/Step015Revive")
                .Target(Text.TextTarget.SelectedTile)
                .AudioKey("Step015Revive")
                .Image(OnboardingImageAsset.ImageId.GameRevive);

            OB.NewState("revive.3-success");

            // A full reset and locked input come before the allies line.
            OB.Reset().Everything();

            OB.NonVrAllowPickupPiece(false);

            OB.OverrideMovePiece(Rule.DontAllow);

            OB.Wait().ForSeconds(2f);

            OB.ShowText("Onboarding_VO/Step015Allies")
                .Target(Text.TextTarget.SelectedTile)
                .AudioKey("Step015Allies")
                .DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();

            OB.GoTo().State("fount");

            /******************************
             *        HEALING FOUNT       *
             ******************************/
            /*************************
             * FOUNT (ALL)           *
             * ***********************/
            OB.NewState("fount").AddEditorMeta("Healing fountain (ALL)");

            // Starts with a full reset. The fountain tile (25, 1) is then selected with pickup and
            // moves locked.
            OB.Reset().Everything();

            OB.SelectTile(25, 1);

            OB.NonVrAllowPickupPiece(false);
            OB.OverrideMovePiece(Rule.DontAllow);

            OB.ShowText("Onboarding_VO/Step08HealingFountain")
                .Target(Text.TextTarget.SelectedTile)
                .AudioKey("Step08HealingFountain")
                .Image(OnboardingImageAsset.ImageId.GamePOI)
                .DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();

            // Clears everything again before the key section.
            OB.Reset().Everything();

            OB.GoTo().State("key");

            /******************************
             *           KEY              *
             ******************************/
            /*************************
             * KEY (ALL)             *
             * ***********************/
            OB.NewState("key").AddEditorMeta("Kill keyholder (ALL)");

            // Blocks card use and moves and selects the exit tile (26, 7), which the next three
            // lines target.
            OB.Reset().Everything();
            OB.OverrideUseCard().DontAllow();
            OB.OverrideMovePiece(Rule.DontAllow);

            OB.SelectTile(26, 7);

            OB.ShowText("Onboarding_VO/Step08Exit")
                .Target(Text.TextTarget.SelectedTile)
                .AudioKey("Step0Exit")
                .Image(OnboardingImageAsset.ImageId.GameInteractLevelExit)
                .DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();

            OB.ShowText("Onboarding_VO/Step08GameExplanation_01")
                .Target(Text.TextTarget.SelectedTile)
                .AudioKey("Step08GameExplanation_01")
                .DisposeWhenSpeakingFinished();

            // The two explanation lines close when their speech ends. Each wait holds until then,
            // and 1.5 seconds pass before the spawns.
            OB.Wait().SpeakingFinished();

            OB.ShowText("Onboarding_VO/Step08GameExplanation_02")
                .Target(Text.TextTarget.SelectedTile)
                .AudioKey("Step08GameExplanation_02")
                .DisposeWhenSpeakingFinished();

            OB.Wait().SpeakingFinished();

            OB.Wait().ForSeconds(1.5f);

            OB.GoTo().State("key.1");

            OB.NewState("key.1");
            // Four enemies spawn half a second apart. Only the GoblinRanger on (25, 6) carries the
            // Key status effect, and the Step014Keyholder line targets it.
            OB.SpawnPiece(DataKeys.BoardPieceId.GoblinRanger, Team.Two)
                .OnTile(25, 6).SpawnWithStatusEffect(DataKeys.EffectStateType.Key);

            OB.Wait().ForSeconds(.5f);
            OB.SpawnPiece(DataKeys.BoardPieceId.OnboardingRat, Team.Two).OnTile(27, 6);

            OB.Wait().ForSeconds(.5f);
            OB.SpawnPiece(DataKeys.BoardPieceId.Slimeling, Team.Two).OnTile(26, 5);

            OB.Wait().ForSeconds(.5f);
            OB.SpawnPiece(DataKeys.BoardPieceId.Spider, Team.Two).OnTile(23, 5);

            OB.Wait().ForSeconds(.5f);

            OB.GoTo().State("key.2");

            OB.NewState("key.2");

            OB.Wait().ForSeconds(.5f);

            // The first line closes when speech ends. The second targets the key holder's tile and
            // must be clicked away.
            OB.ShowText("Onboarding_VO/Step014Keyholder_DM")
                .Target(Text.TextTarget.PlayersFace)
                .AudioKey("Step014Keyholder_DM")
                .DisposeWhenSpeakingFinished();

            OB.Wait().TextBoxDismissed();

            OB.ShowText("Onboarding_VO/Step014Keyholder")
                .TargetTile(25, 6)
                .AudioKey("Step014Keyholder")
                .Image(OnboardingImageAsset.ImageId.GameEnemyKeyHolder)
                .DisposeWithButtonClick();

            OB.Wait().TextBoxDismissed();

            OB.GoTo().State("key.3");

            OB.NewState("key.3");
            // Resets the move and card overrides plus text and speech, which lifts the DontAllow
            // blocks set in key. Pickup is then enabled for the fight.
            OB.Reset().OverrideMove().OverrideCard().Text().Speaking();
            OB.NonVrAllowPickupPiece(true);

            // GetKey leads to key.4, and AllEnemiesDead there leads to exit.
            OB.SetGoal(GoalType.GetKey)
                .GoOnSuccess("key.4");

            OB.ShowText("Onboarding_VO/Step014KillKey")
                .Target(Text.TextTarget.PlayersFace)
                .AudioKey("Step014KillKey")
                .Image(OnboardingImageAsset.ImageId.GameAttackRat)
                .DontDispose();

            OB.NewState("key.4");

            OB.SetGoal(GoalType.AllEnemiesDead)
                .GoOnSuccess("exit");

            OB.Wait().ForSeconds(1f);

            // Stays up until the remaining enemies are dead.
            OB.ShowText("Onboarding_VO/Step014KillAll")
                .Target(Text.TextTarget.SelectedTile)
                .AudioKey("Step014KillAll")
                .Image(OnboardingImageAsset.ImageId.GameLevelExitEnemiesNearby)
                .DontDispose();

            /******************************
             *       LEVEL EXIT           *
             ******************************/
            /*************************
             * EXIT (ALL)            *
             * ***********************/
            OB.NewState("exit").AddEditorMeta("Level exit (ALL)")
                .Reset().Everything();

            // The two celebration lines close when their speech ends. The last line points at the
            // exit tile (26, 7) and is closed with a click.
            OB.ShowText("Onboarding_VO/Step020Celebrate")
                .Target(Text.TextTarget.PlayerPiece)
                .AudioKey("Step020Celebrate")
                .DisposeWhenSpeakingFinished();

            OB.Wait().TextBoxDismissed();

            OB.ShowText("Onboarding_VO/Step020Celebrate2")
                .Target(Text.TextTarget.PlayerPiece)
                .AudioKey("Step020Celebrate2")
                .DisposeWhenSpeakingFinished();

            OB.Wait().TextBoxDismissed();

            OB.ShowText("Onboarding_VO/Step020Leave")
                .TargetTile(26, 7)
                .AudioKey("Step020Leave")
                .Image(OnboardingImageAsset.ImageId.GameInteractLevelExit)
                .DisposeWithButtonClick();

            // No goal or GoTo follows the final prompt. Pickup is switched back on after it so the
            // piece can be moved again.
            OB.NonVrAllowPickupPiece(true);

            // PIECE DIED

            OB.NewState("pieceDied").AddEditorMeta("Will play if your piece dies");
            // Locks pickup, moves and card use, then waits 0.4 seconds before the downed
            // explanation.
            OB.NonVrAllowPickupPiece(false);
            OB.OverrideMovePiece(Rule.DontAllow);
            OB.OverrideUseCard().DontAllow();
            OB.Wait().ForSeconds(0.4f);
            OB.ShowText("Onboarding_VO/PieceDiedStep01")
                .Target(Text.TextTarget.PlayersFace)
                .AudioKey("PieceDiedStep01")
                .Image(OnboardingImageAsset.ImageId.GameDowned)
                .SetGMExpression(GmExpression.Ouch)
                .DisposeWhenSpeakingFinished();

            OB.Wait().TextBoxDismissed();

            // The player is healed three seconds after the first line closes, and the second line
            // is shown after that.
            OB.Wait().ForSeconds(3f);
            OB.HealPlayer();
            OB.ShowText("Onboarding_VO/PieceDiedStep02")
                .Target(Text.TextTarget.PlayersFace)
                .AudioKey("PieceDiedStep02")
                .DisposeWhenSpeakingFinished();

            OB.Wait().TextBoxDismissed();

            OB.Wait().ForSeconds(1.5f);

            // After a final 1.5-second pause, this clears everything and re-enables pickup before
            // ResumeAfterDeath.
            OB.Reset().Everything();
            OB.NonVrAllowPickupPiece(true);
            OB.ResumeAfterDeath();
        }
    }
}
