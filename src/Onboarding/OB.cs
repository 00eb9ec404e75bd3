/*
 * Static fluent vocabulary for scripting onboarding sequences. Each call builds one state node,
 * appends it to the list ObBackend is recording and returns that node wrapped in
 * ObStateDataWrapper. The return type narrows the wrapper to the interface for that node kind, so
 * chained calls offer only settings that fit it. Calls made between ObBackend.StartRecording and
 * StopRecording come out in call order.
 */
using System;
using Boardgame;
using Boardgame.Data;
using Boardgame.BoardEntities;
using DataKeys;
using Localization;
using Onboarding.States;
using UnityEngine;

namespace Onboarding {
    public static class OB
    {
        /// <summary>
        /// Plain value helper; unlike the other members it records nothing.
        /// </summary>
        public static IntPoint2D Tile(int x, int y) => new IntPoint2D(x, y);

        public static OBState NewState(string name) => ObBackend.PushStep(new State(name));

        public static OBText ShowText(string localizedString) => ObBackend.PushStep(new Text(localizedString));

        public static OBWait Wait() => ObBackend.PushStep(new Wait());

        /// <summary>
        /// Maps the goal enum to a goal instance on a new SetGoal node. A GoalType without a case
        /// leaves goalToSet as the SetGoal constructor set it, and the node is still recorded.
        /// </summary>
        public static OBGoal SetGoal(GoalType goalType)
        {
            var s = new SetGoal();

            switch (goalType)
            {
                case GoalType.PickUpPiece:
                    s.goalToSet = new PickUpPieceGoal();
                    break;
                case GoalType.HoldBothGripButtons:
                    s.goalToSet = new HoldBothGripButtonsGoal();
                    break;
                case GoalType.ShowCardHand:
                    s.goalToSet = new ShowCardHandGoal();
                    break;
                case GoalType.GrabCard:
                    s.goalToSet = new GrabCardGoal();
                    break;
                case GoalType.GetKey:
                    s.goalToSet = new GetKeyGoal();
                    break;
                case GoalType.AllEnemiesDead:
                    s.goalToSet = new AllEnemiesDeadGoal();
                    break;
                case GoalType.HoldOneGripButton:
                    s.goalToSet = new HoldSingleGripButtonsGoal();
                    break;
                // Each VR/NonVR pair of goal types maps to two distinct goal classes.
                case GoalType.MovedSelfVR:
                    s.goalToSet = new MovedSelfGoal();
                    break;
                case GoalType.MovedSelfNonVR:
                    s.goalToSet = new MoveDesktopGoal();
                    break;
                case GoalType.ScaledSelfVR:
                    s.goalToSet = new ScaledSelfGoal();
                    break;
                case GoalType.ScaledSelfNonVR:
                    s.goalToSet = new ZoomDesktopGoal();
                    break;
                case GoalType.TurnTowardsPlayAreaVR:
                    s.goalToSet = new RotatePlayerTowardsCenterGoal();
                    break;
                case GoalType.TurnTowardsPlayAreaNonVR:
                    s.goalToSet = new RotateDesktopGoal();
                    break;
                case GoalType.ThrowDice:
                    s.goalToSet = new ThrowDiceGoal();
                    break;
                case GoalType.OpenCardHandNonVRGamepad:
                    s.goalToSet = new GamepadOpenCardHandGoal();
                    break;
            }

            // The goal is attached before pushing, so the recorded node already carries it.
            return ObBackend.PushStep(s);
        }

        public static OBResetState Reset() => ObBackend.PushStep(new ResetState());

        public static OBGoTo GoTo() => ObBackend.PushStep(new GoToState());

        /// <summary>
        /// Void helpers discard the wrapper, so their nodes take no further settings.
        /// </summary>
        public static void StartGame() => ObBackend.PushStep(new StartGame());

        /// <summary>
        /// Pause and resume share one node type and differ only in the Action value passed in.
        /// </summary>
        public static void PauseGame() => ObBackend.PushStep(new PauseSerializableQueueExecution(PauseSerializableQueueExecution.Action.Pause));

        public static void ResumeGame() => ObBackend.PushStep(new PauseSerializableQueueExecution(PauseSerializableQueueExecution.Action.Resume));

        public static OBNonVrAllowPickupPiece NonVrAllowPickupPiece(bool allow) => ObBackend.PushStep(new NonVrAllowPickupPiece(allow));

        public static OBOverrideMovePiece OverrideMovePiece(OverrideMovePiece.Rule rule) => ObBackend.PushStep(new OverrideMovePiece(rule));

        /// <summary>
        /// Both fields are set at construction; the wrapper's Card and IsReplenishable can still
        /// overwrite them afterwards.
        /// </summary>
        public static OBOverrideChestCard OverrideChestCard(AbilityKey card, bool isReplenishable = false) => ObBackend.PushStep(new OverrideChestCard { chestCard = card, isReplenishable = isReplenishable });

        public static OBOverrideUseCard OverrideUseCard() => ObBackend.PushStep(new OverrideUseCard());

        /// <summary>
        /// Builds a one-element tile array, so this step selects exactly the given tile.
        /// </summary>
        public static void SelectTile(int x, int y)
        {
            SelectTile selectTile = new SelectTile();

            selectTile.select = Onboarding.States.SelectTile.SelectOptions.SelectTile;
            selectTile.tile = new IntPoint2D[1] { new IntPoint2D(x, y) };

            ObBackend.PushStep(selectTile);
        }

        public static OBSpawnPiece SpawnPiece(BoardPieceId piece, Team team) => ObBackend.PushStep(new SpawnPiece(piece, team));

        public static void EnableTrashingCards() => ObBackend.PushStep(new EnableTrashingCards());

        public static void FillenergyBar() => ObBackend.PushStep(new FillEnergyBar());

        public static void HealPlayer() => ObBackend.PushStep(new HealPlayerPiece());

        public static void ResumeAfterDeath() => ObBackend.PushStep(new ResumeAfterDeath());

        public static OBCameraLookAt SetCameraLookAt() => ObBackend.PushStep(new CameraLookAtStep());
        
        public static void PlayGameMasterIntro() => ObBackend.PushStep(new GameMasterIntro());
        
        /// <summary>
        /// Position and rotation go straight into the node; nothing can be chained afterwards.
        /// </summary>
        public static void TeleportPlayer(Vector3 toWorldPos, float toRotation) => ObBackend.PushStep(new TeleportPlayer {toPosition = toWorldPos, toRotation = toRotation});
    }
}
