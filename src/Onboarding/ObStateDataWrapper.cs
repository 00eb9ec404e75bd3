/*
 * Fluent editor for one onboarding state node. It implements every builder interface, and each
 * method casts the wrapped node to the type it expects, writes fields and returns itself so calls
 * chain. The interface OB returns decides which methods a caller sees, and a method used on a node
 * of another type throws on the cast or on a null from as. Names shared by several interfaces are
 * split with explicit implementations, so the caller's interface type picks which node kind is
 * edited. The wrapped node is the one already recorded, so edits made after the push still change
 * the recorded step.
 */
using Boardgame.Data;
using DataKeys;
using Onboarding.States;

namespace Onboarding
{
    public class ObStateDataWrapper : OBText, OBState, OBWait, OBGoTo, OBGoal, OBResetState, OBOverrideMovePiece, 
                                        OBSpawnPiece, OBOverrideChestCard, OBOverrideUseCard, OBCameraLookAt, 
                                        OBNonVrAllowPickupPiece, OBNonVrAllowCardHandInteraction
    {
        /// <summary>
        /// Set once in the constructor and never replaced; Reset hands out a different wrapper
        /// instead of swapping this one.
        /// </summary>
        private OnboardingStateNode data;

        /// <summary>
        /// Set by EverythingExcept. After that each ResetState part call writes false instead of
        /// true, so the named parts become exceptions.
        /// </summary>
        private bool invertReset;

        public ObStateDataWrapper(OnboardingStateNode data)
        {
            this.data = data;
        }

        public OBText Target(Text.TextTarget t)
        {
            ((Text)data).target = t;
            return this;
        }

        public OBText TargetTile(int x, int y)
        {
            // Also switches the target to ConfiguredTile, so a later Target call replaces that
            // choice.
            Text t = (data as Text);
            t.target = Onboarding.States.Text.TextTarget.ConfiguredTile;
            t.tile = new IntPoint2D(x, y);
            return this;
        }

        public OBText Text(string localizedKey)
        {
            ((Text)data).localizedKey = localizedKey;
            return this;
        }

        /// <summary>
        /// Builds the keys from the current localizedKey and audioKey, so Text and AudioKey must be
        /// set first. With localizedKey "Intro" and the default suffix, the non-VR text key becomes
        /// "IntroNonVR".
        /// </summary>
        public OBText OverrideForNonVrByAppending(string appendToText = "NonVR", string appendToAudio = "NonVR")
        {
            Text t = (data as Text);
            t.overrideLocalizedKeyForNonVR = t.localizedKey + appendToText;
            t.overrideAudioKeyForNonVR = t.audioKey + appendToAudio;
            return this;
        }
        
        /// <summary>
        /// Unlike the appending form, the given keys are stored exactly as passed.
        /// </summary>
        public OBText OverrideForNonVrByReplacing(string textKey, string audioKey)
        {
            Text t = (data as Text);
            t.overrideLocalizedKeyForNonVR = textKey;
            t.overrideAudioKeyForNonVR = audioKey;
            return this;
        }

        /// <summary>
        /// Writes the same two fields as OverrideForNonVrByReplacing.
        /// </summary>
        public OBText OverrideOnNonVR(string localizedKey, string audioKey)
        {
            ((Text)data).overrideLocalizedKeyForNonVR = localizedKey;
            ((Text)data).overrideAudioKeyForNonVR = audioKey;
            return this;
        }

        /// <summary>
        /// With the default empty suffixes, the VR keys become plain copies of the current keys.
        /// </summary>
        public OBText OverrideForVRByAppending(string appendToText = "", string appendToAudio = "")
        {
            Text t = (data as Text);
            t.overrideLocalizedKeyForVR = t.localizedKey + appendToText;
            t.overrideAudioKeyForVR = t.audioKey + appendToAudio;
            return this;
        }

        public OBText DisposeAfterTime(float seconds)
        {
            ((Text)data).disposeText = Onboarding.States.Text.DisposeType.Time;
            ((Text)data).timeDisposeSettings.disposeTime = seconds;
            return this;
        }

        /// <summary>
        /// Turns on the continue button with no delay in both the time and the speaking dispose
        /// settings, then selects button dispose.
        /// </summary>
        public OBText DisposeWithButtonClick()
        {
            ShowContinueButtonAfterSeconds(0.0f);
            ((Text)data).disposeText = Onboarding.States.Text.DisposeType.Button;

            return this;
        }

        public OBText DisposeWhenSpeakingFinished()
        {
            ((Text)data).disposeText = Onboarding.States.Text.DisposeType.SpeakingFinished;
            return this;
        }

        /// <summary>
        /// Stores dispose type Time with a time of 0, replacing whatever DisposeAfterTime set
        /// before.
        /// </summary>
        public OBText DontDispose()
        {
            DisposeAfterTime(0);
            return this;
        }

        public OBText ShowContinueButtonAfterSeconds(float afterSeconds = 0.0f)
        {
            Text t = (Text)data;

            // The node-level delay only grows, while both settings blocks are overwritten. Calling
            // with 3 and then 1 leaves the node at 3 and both blocks at 1.
            if(afterSeconds > t.timeUntilButtonShows)
                t.timeUntilButtonShows = afterSeconds;

            // showButton is set in both blocks whichever dispose type is chosen.
            t.timeDisposeSettings.showButton = true;
            t.timeDisposeSettings.timeUntilButtonShows = afterSeconds;

            t.speakingFinishedDisposeSettings.showButton = true;
            t.speakingFinishedDisposeSettings.timeUntilButtonShows = afterSeconds;

            return this;
        }

        public OBText AudioKey(string audioKey)
        {
            ((Text)data).audioKey = audioKey;
            return this;
        }

        public OBText Image(OnboardingImageAsset.ImageId image)
        {
            ((Text)data).imageId = image;
            return this;
        }

        public OBText Action(TutorialAction action)
        {
            ((Text)data).action = action;
            return this;
        }

        public OBText SetGMExpression(GmExpression expression)
        {
            ((Text)data).gmExpression = expression;
            return this;
        }

        public OBText ForceShowInSidePanelOnDesktop()
        {
            ((Text)data).forceShowInSidePanelOnDesktop = true;
            return this;
        }

        public OBText ___WarnOnMissingAudio___()
        {
            ((Text)data).warnIfAudioIsMissing = true;
            return this;
        }

        public OBState OnlyForPlatform(States.Platform p)
        {
            ((State)data).platform = p;
            return this;
        }

        public OBState AddEditorMeta(string metadata)
        {
            return this;
        }

        /// <summary>
        /// Each Wait setter overwrites the mode, so only the last one in a chain counts; ForSeconds
        /// also stores the duration.
        /// </summary>
        public OBWait ForSeconds(float s)
        {
            ((Wait)data).wait = Wait.WaitFor.FixedSeconds;
            ((Wait)data).seconds = s;
            return this;
        }

        public OBWait TextBoxDismissed()
        {
            ((Wait)data).wait = Wait.WaitFor.TextBoxDismissed;
            return this;
        }

        public OBWait EndOfPlayerTurn()
        {
            ((Wait)data).wait = Wait.WaitFor.EndOfPlayerTurn;
            return this;
        }

        public OBWait SpeakingFinished()
        {
            ((Wait)data).wait = Wait.WaitFor.SpeakingFinished;
            return this;
        }

        public OBGoTo State(string state)
        {
            ((GoToState)data).stateNameAsString = state;
            return this;
        }

        /// <summary>
        /// A GoToState node holds a single target, so only the first name is used.
        /// </summary>
        public OBGoTo States(params string[] states)
        {
            ((GoToState)data).stateNameAsString = states[0];
            return this;
        }

        /// <summary>
        /// On a node that is not a ResetState, returns a new wrapper around a fresh ResetState that
        /// is not passed to PushStep. On a ResetState node it returns itself.
        /// </summary>
        public OBResetState Reset()
        {
            if (!(data is ResetState))
                return new ObStateDataWrapper(new ResetState());

            return this;
        }

        public OBOverrideMovePiece ResetActionPoints()
        {
            ((OverrideMovePiece)data).resetActionPoints = true;
            return this;
        }

        public OBOverrideMovePiece ClearOnSuccess()
        {
            ((OverrideMovePiece)data).clearOnSuccess = true;
            return this;
        }

        public OBOverrideMovePiece Tiles(params IntPoint2D[] tiles)
        {
            ((OverrideMovePiece)data).tiles = tiles;
            return this;
        }

        /// <summary>
        /// Explicit implementations for OverrideMovePiece. The public GoOnSuccess and GoOnFail
        /// further down belong to OBGoal and edit the SetGoal's goal instead.
        /// </summary>
        OBOverrideMovePiece OBOverrideMovePiece.GoOnSuccess(string state)
        {
            ((OverrideMovePiece)data).StateOnSuccess = state;
            return this;
        }

        OBOverrideMovePiece OBOverrideMovePiece.GoOnFail(params string[] states)
        {
            ((OverrideMovePiece)data).FailStates = states;
            return this;
        }

        /// <summary>
        /// Wraps the single name in a one-element array, matching what the params overload stores.
        /// </summary>
        OBOverrideMovePiece OBOverrideMovePiece.GoOnFail(string state)
        {
            ((OverrideMovePiece)data).FailStates = new string[] { state };
            return this;
        }

        /// <summary>
        /// Writes through goalToSet, so the SetGoal node needs a goal from OB.SetGoal before this
        /// is called.
        /// </summary>
        public OBGoal GoOnSuccess(string state)
        {
            ((SetGoal)data).goalToSet.StateOnSuccess = state;
            return this;
        }

        /// <summary>
        /// Both GoOnFail overloads store an array on the goal; this one wraps its single argument.
        /// </summary>
        public OBGoal GoOnFail(string state)
        {
            ((SetGoal)data).goalToSet.StringGoOnFail = new string[] { state };
            return this;
        }

        public OBGoal GoOnFail(params string[] states)
        {
            ((SetGoal)data).goalToSet.StringGoOnFail = states;
            return this;
        }

        /// <summary>
        /// Marks all six parts for reset; it returns void, so it ends the chain.
        /// </summary>
        void OBResetState.Everything()
        {
            var s = ((ResetState)data);
            s.resetGoal = true;
            s.resetOverrideMove = true;
            s.resetOverrideCard = true;
            s.resetSelectedTile = true;
            s.resetText = true;
            s.resetSpeaking = true;
        }

        /// <summary>
        /// Sets every flag, then flips invertReset so later part calls clear flags.
        /// EverythingExcept().Text() resets all but the text, and part calls made before this one
        /// are overwritten.
        /// </summary>
        public OBResetState EverythingExcept()
        {
            ((OBResetState)this).Everything();
            invertReset = true;
            return this;
        }

        /// <summary>
        /// Writes true normally and false after EverythingExcept; the same holds for the part
        /// methods below.
        /// </summary>
        public OBResetState Goal()
        {
            ((ResetState)data).resetGoal = !invertReset;
            return this;
        }

        public OBResetState OverrideMove()
        {
            ((ResetState)data).resetOverrideMove = !invertReset;
            return this;
        }

        public OBResetState OverrideCard()
        {
            ((ResetState)data).resetOverrideCard = !invertReset;
            return this;
        }

        public OBResetState SelectedTile()
        {
            ((ResetState)data).resetSelectedTile = !invertReset;
            return this;
        }

        public OBResetState Text()
        {
            ((ResetState)data).resetText = !invertReset;
            return this;
        }

        public OBResetState Speaking()
        {
            ((ResetState)data).resetSpeaking = !invertReset;
            return this;
        }

        /// <summary>
        /// Camera targets are exclusive. Tile, SelectedTile and PlayerPiece each set one flag and
        /// clear the other two, so the last call wins.
        /// </summary>
        public OBCameraLookAt Tile(int x, int y)
        {
            var d = ((CameraLookAtStep)data);
            d.tile = new IntPoint2D(x, y);
            d.lookAtPlayerPiece = false;
            d.lookAtSelectedTile = false;
            d.lookAtTile = true;
            return this;
        }

        /// <summary>
        /// Explicit because OBResetState also has SelectedTile; the public SelectedTile above edits
        /// a ResetState.
        /// </summary>
        OBCameraLookAt OBCameraLookAt.SelectedTile()
        {
            var d = ((CameraLookAtStep)data);
            d.lookAtPlayerPiece = false;
            d.lookAtSelectedTile = true;
            d.lookAtTile = false;
            return this;
        }

        public OBCameraLookAt PlayerPiece()
        {
            var d = ((CameraLookAtStep)data);
            d.lookAtPlayerPiece = true;
            d.lookAtSelectedTile = false;
            d.lookAtTile = false;
            return this;
        }

        /// <summary>
        /// Sets useCameraAngle along with the angle, while WithDistance stores its value alone.
        /// </summary>
        public OBCameraLookAt WithYawAngle(float angle)
        {
            var d = ((CameraLookAtStep)data);
            d.cameraAngle = angle;
            d.useCameraAngle = true;
            return this;
        }

        public OBCameraLookAt WithDistance(float distance)
        {
            ((CameraLookAtStep)data).distance = distance;
            return this;
        }

        /// <summary>
        /// OnTile and OnTileRelativeToPlayer share the tile field, and only targetTile says whether
        /// (x, y) is absolute or marked RelativeToPlayerTile.
        /// </summary>
        public OBSpawnPiece OnTile(int x, int y)
        {
            ((SpawnPiece)data).targetTile = SpawnPiece.SpawnOnTile.AbsoluteTile;
            ((SpawnPiece)data).tile = new IntPoint2D(x, y);
            return this;
        }

        /// <summary>
        /// Only the target mode changes; any tile stored by an earlier call stays in the node.
        /// </summary>
        public OBSpawnPiece OnSelectedTile()
        {
            ((SpawnPiece)data).targetTile = SpawnPiece.SpawnOnTile.SelectedTile;
            return this;
        }

        public OBSpawnPiece OnTileRelativeToPlayer(int x, int y)
        {
            ((SpawnPiece)data).targetTile = SpawnPiece.SpawnOnTile.RelativeToPlayerTile;
            ((SpawnPiece)data).tile = new IntPoint2D(x, y);
            return this;
        }

        public OBSpawnPiece SpawnWithStatusEffect(params EffectStateType[] effects)
        {
            ((SpawnPiece)data).spawnWithEffect = effects;
            return this;
        }

        /// <summary>
        /// Sets the override flag together with the value.
        /// </summary>
        public OBSpawnPiece OverridePieceHealth(int overriddenHealth)
        {
            ((SpawnPiece)data).overridePieceHealth = true;
            ((SpawnPiece)data).overridedPieceHealth = overriddenHealth;
            return this;
        }

        public OBOverrideChestCard Card(AbilityKey card)
        {
            ((OverrideChestCard)data).chestCard = card;
            return this;
        }

        public OBOverrideChestCard IsReplenishable(bool b)
        {
            ((OverrideChestCard)data).isReplenishable = b;
            return this;
        }

        /// <summary>
        /// Each rule setter replaces the rule, so the last one wins. Tiles or a piece type stored
        /// by an earlier call stay in the node under the new rule.
        /// </summary>
        public OBOverrideUseCard DontAllow()
        {
            ((OverrideUseCard)data).rule = OverrideUseCard.OverrideType.DontAllow;
            return this;
        }

        public OBOverrideUseCard OnlyOnTile(params IntPoint2D[] tiles)
        {
            ((OverrideUseCard)data).rule = OverrideUseCard.OverrideType.OnlyAllowOnTiles;
            ((OverrideUseCard)data).tiles = tiles;
            return this;
        }

        public OBOverrideUseCard OnlyOnBoardPiece(BoardPieceId bpid)
        {
            ((OverrideUseCard)data).rule = OverrideUseCard.OverrideType.OnlyAllowPieceType;
            ((OverrideUseCard)data).pieceType = bpid;
            return this;
        }

        public OBOverrideUseCard OnlyOnSelectedTile()
        {
            ((OverrideUseCard)data).rule = OverrideUseCard.OverrideType.OnlyAllowSelectedTile;
            return this;
        }

        /// <summary>
        /// Explicit so these don't clash with the OverrideMovePiece and OBGoal members of the same
        /// names.
        /// </summary>
        OBOverrideUseCard OBOverrideUseCard.ClearOnSuccess()
        {
            ((OverrideUseCard)data).clearOnSuccess = true;
            return this;
        }

        OBOverrideUseCard OBOverrideUseCard.ResetActionPoints()
        {
            ((OverrideUseCard)data).resetActionPoints = true;
            return this;
        }

        OBOverrideUseCard OBOverrideUseCard.GoOnSuccess(string state)
        {
            ((OverrideUseCard)data).StateOnSuccess = state;
            return this;
        }

        OBOverrideUseCard OBOverrideUseCard.GoOnFail(params string[] states)
        {
            ((OverrideUseCard)data).FailStates = states;
            return this;
        }
    }
}
