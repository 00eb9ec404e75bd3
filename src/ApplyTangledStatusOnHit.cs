/*
 * A spell-sequence hit effect that marks every defender in the hit as tangled. It ignores the
 * attacker, tile, damage and context it is given.
 */
using Boardgame;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.GameplayEffects;

public class ApplyTangledStatusOnHit : CustomSpellSequenceHitEffect
{
    public override void OnHit(Ability ability, Target attacker, IntPoint2D targetTile, Target[] defenders, Damage damage, PieceAndTurnController pieceAndTurnController, OverkillController overkillController, AbilityContext context)
    {
        // An empty defender array tangles nothing.
        for (int d = 0; d < defenders.Length; d++)
        {
            defenders[d].piece.SetIsTangled(true);
        }
    }
}
