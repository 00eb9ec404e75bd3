/*
 * Puts an elven king piece into a visual state and merges visual flags. SwitchState turns the flag
 * carried by an ElvenKingSwitchStateData into a PieceVisualState and applies it to the piece.
 * GetCompoundVisualStateFlag builds a combined flag by carrying eight elven king pose flags over
 * from an old state onto a new one. SwitchState applies its flag exactly as given and does no
 * merging itself.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.AI;
using Boardgame.BoardPiece;
using Boardgame.Data;
using Boardgame.GameplayEffects.Sequences;
using Boardgame.Sequence;
using Prototyping;

namespace Boardgame.GameplayEffects
{
    /// <summary>
    /// Holds the single flag that SwitchState applies; the flag can only be set through the
    /// constructor.
    /// </summary>
    public class ElvenKingSwitchStateData
    {
        public PieceVisualStateFlag VisualStateFlag { get; private set; }

        public ElvenKingSwitchStateData(PieceVisualStateFlag visualStateFlag)
        {
            VisualStateFlag = visualStateFlag;
        }
    }

    public static class ElvenKingSwitchStateHelper
    {
        public static void SwitchState(Piece piece, ElvenKingSwitchStateData switchStateData)
        {
            if (piece == null || switchStateData == null)
            {
                return;
            }

            // The flag is read as an int so that zero or a negative value falls back to the
            // default-constructed PieceVisualState instead of a flag-based one.
            int kingVisualState = (int)switchStateData.VisualStateFlag;

            PieceVisualState piecesState = kingVisualState <= 0 ? new PieceVisualState() : new PieceVisualState((PieceVisualStateFlag)kingVisualState);

            piece.SetPieceVisualState(piecesState);
        }

        public static PieceVisualStateFlag GetCompoundVisualStateFlag(PieceVisualStateFlag newVisualState, PieceVisualStateFlag oldVisualState)
        {
            // The result is newVisualState OR-ed with each of the eight listed flags that
            // oldVisualState already had, and any other old flags are dropped. For example, new
            // ElvenKingShockWave with old ElvenKingSitting gives ElvenKingShockWave |
            // ElvenKingSitting.
            return newVisualState
                // Keepping states from the old visual state
                | (oldVisualState.HasFlag(PieceVisualStateFlag.ElvenKingSitting) ? PieceVisualStateFlag.ElvenKingSitting : 0)
                | (oldVisualState.HasFlag(PieceVisualStateFlag.ElvenKingSittingTeleport) ? PieceVisualStateFlag.ElvenKingSittingTeleport : 0)
                | (oldVisualState.HasFlag(PieceVisualStateFlag.ElvenKingTeleportLandingStanding) ? PieceVisualStateFlag.ElvenKingTeleportLandingStanding : 0)

                | (oldVisualState.HasFlag(PieceVisualStateFlag.ElvenKingStanding) ? PieceVisualStateFlag.ElvenKingStanding : 0)
                | (oldVisualState.HasFlag(PieceVisualStateFlag.ElvenKingStandingTeleportStart) ? PieceVisualStateFlag.ElvenKingStandingTeleportStart : 0)
                | (oldVisualState.HasFlag(PieceVisualStateFlag.ElvenKingTeleportLandingSitting) ? PieceVisualStateFlag.ElvenKingTeleportLandingSitting : 0)

                | (oldVisualState.HasFlag(PieceVisualStateFlag.ElvenKingDowned) ? PieceVisualStateFlag.ElvenKingDowned : 0)
                | (oldVisualState.HasFlag(PieceVisualStateFlag.ElvenKingShockWave) ? PieceVisualStateFlag.ElvenKingShockWave : 0);
        }
    }
}
