/*
 * Pushes each hit defender away from the hit tile and wobbles it, measuring the direction from the
 * target tile to the defender.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Fidelity.UnityMisc;
using UnityEngine;

namespace Boardgame.GameplayEffects
{
    /// <summary>
    /// Hit effect that pushes all hit targets back one tile
    /// </summary>
    internal class ExplosivePushback : CustomSpellSequenceHitEffect
    {
        /// <summary>
        /// Distance handed to the pushback for every defender.
        /// </summary>
        public int pushbackTiles = 1;
        
        public override void OnHit(Ability ability, Target attacker, IntPoint2D targetTile, Target[] defenders, Damage damage,
            PieceAndTurnController pieceAndTurnController,
            OverkillController overkillController, AbilityContext context)
        {
            IntPoint2D epicenter = targetTile;
            foreach (Target defender in defenders)
            {
                // Raw offset, not shortened to one step: a defender at (3,2) with the epicenter at
                // (1,2) gives (2,0).
                IntPoint2D direction = defender.piecePosition - epicenter;
                // A defender standing on the target tile has no direction to move in, so it gets
                // neither pushback nor wobble.
                if (direction != new IntPoint2D(0, 0))
                {
                    GameplaySequence.TriggerPushback(direction, defender.piece, pushbackTiles,
                        context.boardModel);
                    defender.piece.AnimateWobble();
                }
            }
        }
    }
}
