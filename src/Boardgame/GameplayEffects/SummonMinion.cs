using Boardgame.BoardEntities.Abilities;
using static Boardgame.BoardEntities.Abilities.Settings;
using static Boardgame.BoardEntities.Stats;
using Boardgame.Sequence;
namespace Boardgame.GameplayEffects
{
    
    public class SummonMinion : CustomSpellSequenceHitEffect
    {
        /// <summary>
        /// Upgrades the attacker's existing minion to the attacker's minion level; if the attacker
        /// has no minion, nothing happens.
        /// </summary>
        public override ISequenceNode OnHitSequence(Ability ability, AbilityContext abilityContext, GameContext gameContext)
        {
            return new LambdaSequenceNode(() =>
            {
                // Figure out if there is a minion around
                var minion = abilityContext.pieceAndTurnController.GetMinionForPiece(abilityContext.attacker.piece.networkID);

                if (minion != null)
                {
                    var minionLevel = abilityContext.attacker.piece.GetStat(Type.MinionLevel);

                    // Currently another Level 4 Minion spawned, is not supported because it requires minion switch VFX.
                    // For now, applying an empowered version of the same minion achieves the wanted result.
                    if (minionLevel == 4)
                    {
                        // A level 4 result is clamped to 3; every other level is passed through
                        // unchanged.
                        MinionHelper.SetMinionLevel(minion, gameContext.pieceAndTurnController, 3, false);
                    }
                    else
                    {
                        MinionHelper.SetMinionLevel(minion, gameContext.pieceAndTurnController, minionLevel, false);
                    }
                    
                }
            });
        }
    }
}
