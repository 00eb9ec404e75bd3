/*
 * Registers itself as the FSM's card-use override. ValidateUseCard then checks each card drop
 * against one rule and moves the FSM on. A passed check sets the next state to StateOnSuccess. A
 * failed one steps through FailStates in turn, and on non-VR gamepad a card deselection also
 * counts as a failure. Fail transitions happen only on non-VR while the current user action is not
 * RollDice.
 */
using System;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Cards;
using Boardgame.NonVR;
using Boardgame.NonVR.Cards;
using Boardgame.Data;

namespace Onboarding.States
{
    public class OverrideUseCard : OnboardingStateNode
    {
        public enum OverrideType
        {
            DontAllow,
            OnlyAllowOnTiles,
            OnlyAllowSelectedTile,
            OnlyAllowPieceType,
        }

        public OverrideType rule;
        /// <summary>
        /// Allowed target tiles for OnlyAllowOnTiles. Describe reads the first entry.
        /// </summary>
        public IntPoint2D[] tiles;
        public DataKeys.BoardPieceId pieceType;
        public bool clearOnSuccess;
        /// <summary>
        /// When set, each validation first sets the active piece's action points to 2, whether or
        /// not the drop passes.
        /// </summary>
        public bool resetActionPoints;

        public string StateOnSuccess { get; set; }
        public string[] FailStates
        {
            get => failStateIterator.states;
            set => failStateIterator.SetStates(value);
        }
        /// <summary>
        /// Created in the constructor, so FailStates can be set before Enter.
        /// </summary>
        StateIterator failStateIterator;

        public override string Describe()
        {
            var failStateString = failStateIterator.Valid ? string.Join(", ", FailStates) : "no failstates";
            var paramString =
                $"\nOnSuccess: {StateOnSuccess}, OnFail: {failStateString}";
            if (rule == OverrideType.OnlyAllowPieceType)
            {
                return $"OnlyAllowPieceType {pieceType}" + paramString;
            }
            else if (rule == OverrideType.OnlyAllowOnTiles)
            {
                return $"OnlyAllowOnTiles <{tiles[0].x}, {tiles[0].y}>..." + paramString;
            }
            else
            {
                return rule.ToString() + paramString;
            }
        }

        public OverrideUseCard()
        {
            failStateIterator = new StateIterator();
        }

        public override void Enter(OnboardingFSM fsm)
        {
            // The iterator is reset on each entry, and Next is called after each fail transition,
            // so repeated failures walk through FailStates from the start.
            failStateIterator.Reset();
            fsm.OverrideCard = this;

            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                if (NonVrInput.IsGamepad)
                {
                    NonVRCardHandController cardController = fsm.gameContext.cardHandController as NonVRCardHandController;
                    // Only non-VR gamepad input hooks card deselection. Deselecting a card then
                    // runs OnFail.
                    forceFailDelegate = () => OnFail(fsm);
                    cardController.OnCardDeselectedCallback += ForceFail;
                }
            }
        }

        public bool ValidateUseCard(OnboardingFSM fsm, GrabbableActionableCardBase.DropCardInfo info)
        {
            if(resetActionPoints)
            {
                fsm.gameContext.pieceAndTurnController.GetActivePieceForPlayer(PlayerHub.MyPlayerID).SetStatAbsoluteValue(Boardgame.BoardEntities.Stats.Type.ActionPoints, 2);
            }

            // The result is returned either way. In VR a failure changes no state, but the caller
            // still gets false.
            var success = InternalValidate(fsm, info);
            if (!success)
            {
                OnFail(fsm);
                return success;
            }

            OnSuccess(fsm);
            return success;
        }

        void OnSuccess(OnboardingFSM fsm)
        {
            // The override stays on the FSM after success unless clearOnSuccess is set.
            if (clearOnSuccess)
            {
                fsm.OverrideCard = null;
            }

            // The deselect hook is removed before the state change, so it cannot fire a failure
            // afterwards.
            UnregisterForceFail(fsm);
            fsm.GoToState(StateOnSuccess);
        }

        void OnFail(OnboardingFSM fsm)
        {
            // On VR, or while the user action is RollDice, a failure neither unhooks nor changes
            // state.
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform &&
                fsm.gameContext.nonVr.settings.CurrentUserAction != UserActionType.RollDice)
            {
                UnregisterForceFail(fsm);
                // Once the fail states are used up, no state change is made.
                if (failStateIterator.HasValues)
                {
                    fsm.GoToState(failStateIterator.Value);
                    failStateIterator.Next();
                }
            }
        }
        
        void ForceFail()
        {
            forceFailDelegate?.Invoke();
        }

        private delegate void ForceFailDelegate();

        event ForceFailDelegate forceFailDelegate;
        
        void UnregisterForceFail(OnboardingFSM fsm)
        {
            // Acts only while a force-fail delegate is stored and clears it, so a second call does
            // nothing.
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform && forceFailDelegate != null)
            {
                NonVRCardHandController cardController = fsm.gameContext.cardHandController as NonVRCardHandController;
                cardController.OnCardDeselectedCallback -= ForceFail;
                forceFailDelegate = null;
            }
        }

        /// <summary>
        /// Each rule checks the drop's target tile. OnlyAllowSelectedTile needs it to equal
        /// fsm.selectedTile, OnlyAllowOnTiles needs it in tiles, and OnlyAllowPieceType needs a
        /// piece of pieceType on it. Any value not matched here passes.
        /// </summary>
        bool InternalValidate(OnboardingFSM fsm, GrabbableActionableCardBase.DropCardInfo info)
        {
            if (rule == OverrideType.DontAllow)
            {
                return false;
            }
            else if (rule == OverrideType.OnlyAllowSelectedTile)
            {
                return info.targetTile == fsm.selectedTile;
            }
            else if (rule == OverrideType.OnlyAllowOnTiles)
            {
                for (int i = 0; i < tiles.Length; i++)
                {
                    if (info.targetTile.Equals(tiles[i]))
                    {
                        return true;
                    }
                }

                return false;
            }
            else if (rule == OverrideType.OnlyAllowPieceType)
            {
                // Searches with SearchPiece.All. An empty tile fails the rule.
                var piece = fsm.gameContext.pieceAndTurnController.FindPieceWithPosition(info.targetTile, PieceAndTurnController.SearchPiece.All);
                return (piece != null && piece.boardPieceId == pieceType);
            }

            return true;
        }

        /// <summary>
        /// True for every rule except DontAllow.
        /// </summary>
        public bool IsPersistentGoal()
        {
            return rule != OverrideType.DontAllow;
        }
    }
}
