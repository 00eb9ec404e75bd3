/*
 * Moves a boss hand piece between states. SwitchState takes a BossHandSwitchStateData, first
 * disables its effect states to remove, then enables the ones to add, and finally sets one visual
 * state built from its visual flags. The static bossHandStates array lists the five boss hand
 * effect states.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.AI;
using Boardgame.BoardPiece;
using Boardgame.Data;
using Boardgame.GameplayEffects.Sequences;
using Boardgame.PrefabRegistries;
using Boardgame.Sequence;
using Prototyping;
using UnityEngine;

namespace Boardgame.GameplayEffects
{
    public class BossHandSwitchStateData
    {
        public DataKeys.EffectStateType[] StatusesToAdd { get; private set; }
        public DataKeys.EffectStateType[] StatusesToRemove { get; private set; }
        public PieceVisualStateFlag[] VisualStateFlags { get; private set; }

        public BossHandSwitchStateData(DataKeys.EffectStateType[] statusesToRemove, DataKeys.EffectStateType[] statusesToAdd, PieceVisualStateFlag[] visualStateFlags)
        {
            StatusesToRemove = statusesToRemove;
            StatusesToAdd = statusesToAdd;
            VisualStateFlags = visualStateFlags;
        }
    }

    public static class EnemyBossHandSwitchStateHelper
    {
        public static readonly DataKeys.EffectStateType[] bossHandStates = { DataKeys.EffectStateType.BossHandIdleState, DataKeys.EffectStateType.BossHandSmashState,
            DataKeys.EffectStateType.BossHandChargeState, DataKeys.EffectStateType.BossHandOnGroundState, DataKeys.EffectStateType.BossHandHealState };

        public static void SwitchState(Piece piece, BossHandSwitchStateData switchStateData)
        {
            if (piece == null || switchStateData == null)
            {
                return;
            }

            // Removal runs before addition, so a state that appears in both arrays ends up
            // enabled.
            piece.DisableEffectStates(switchStateData.StatusesToRemove);
            piece.EnableEffectStates(switchStateData.StatusesToAdd);

            // The flags are added rather than OR-ed, which gives the same result for distinct
            // single-bit flags: 1 and 4 give 5. An empty array leaves 0, which selects the default
            // PieceVisualState.
            int desiredVisualState = 0;
            foreach(var VisualStateFlag in switchStateData.VisualStateFlags)
            {
                desiredVisualState += (int)VisualStateFlag;
            }

            PieceVisualState piecesState = desiredVisualState <= 0 ? new PieceVisualState() : new PieceVisualState((PieceVisualStateFlag)desiredVisualState);

            piece.SetPieceVisualState(piecesState);
        }
    }
}
