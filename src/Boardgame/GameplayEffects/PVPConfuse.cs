/*
 * Toggles confusion on the first defender. An enemy's attack cures an existing confusion; every
 * other case, including a same-team caster on a confused piece, applies it.
 */
using Boardgame.BoardEntities;
using Boardgame.PrefabRegistries;
using Boardgame.Sequence;
using Fidelity.Localization;
using Fidelity.Singleton;
using Fidelity.UnityMisc;
using UnityEngine;
using Utils;
using Sequence = Boardgame.Sequence;

namespace Boardgame.GameplayEffects
{
    public class PVPConfuse : GameplaySequence
    {
        internal override Sequence.ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            var defender = abilityContext.defenders[0];
            
            var attackerTeam = abilityContext.attacker.piece.Team;
            var defenderTeam = defender.piece.Team;

            if (defender.HasEffectState(DataKeys.EffectStateType.Confused) && attackerTeam != defenderTeam)
            {
                defender.DisableEffectState(DataKeys.EffectStateType.Confused);
            }
            else
            {
                defender.EnableEffectState(DataKeys.EffectStateType.Confused);
            }
            // The state change happens while the sequence is built; no sequence node is returned
            // to play.
            return null;
        }
    }
}
