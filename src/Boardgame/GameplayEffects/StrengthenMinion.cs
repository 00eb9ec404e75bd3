/*
 * Declares a custom spell hit effect whose OnHit override has an empty body, so a hit runs no code
 * here, and holds a localization key for a no-effect notification.
 */
using DataKeys;
using Boardgame.Data;
using Boardgame.Sequence;
using Boardgame.BoardEntities.Abilities;
using Boardgame.PrefabRegistries;
using static EffectConfig;
using UnityEngine;
using static Boardgame.PrefabRegistries.GameObjectPool;
using static Boardgame.GameplayEffects.CustomSpellSequenceHitEffect;

namespace Boardgame.GameplayEffects
{
    public class StrengthenMinion : CustomSpellSequenceHitEffect
    {
        private const string noEffectLocalizationKey = "Ui/pieceUi/notification/noEffect";

        public override void OnHit(Ability ability, Target attacker, IntPoint2D targetTile, Target[] defenders, Damage damage, PieceAndTurnController pieceAndTurnController, OverkillController overkillController, AbilityContext context) {
        }
    }
}
