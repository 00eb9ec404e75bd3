/*
 * In PVP mode, when a downed piece targets itself, plays a pooled VFX above it and shows a
 * localized text over its tile, using animationDelay. BuildSequence returns null, and so plays
 * nothing, in any other mode, with no defenders, when the first defender is not the attacker, or
 * when the attacker is not downed.
 */
using Boardgame.BoardEntities;
using Boardgame.PrefabRegistries;
using Boardgame.Sequence;
using Fidelity.Localization;
using Fidelity.Singleton;
using Fidelity.UnityMisc;
using UnityEngine;
using UnityEngine.Audio;
using Utils;
using Sequence = Boardgame.Sequence;

namespace Boardgame.GameplayEffects
{
    public class PVPHealWhenDownedEffect : GameplaySequence
    {
        [SerializeField] DataKeys.VFXId vfxId;
        [SerializeField] float animationDelay = 1f;

        internal override Sequence.ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            if (GameHub.GetGameMode != GameHub.GameMode.PVP) return null;

            if (abilityContext.defenders.Length == 0) return null;
            
            var attacker = abilityContext.attacker.piece;
            
            if (abilityContext.defenders[0].piece != attacker) return null;
            
            if (!attacker.IsDowned())return null;
            
            var seq = new SequentialSequence();
            seq.AddSequence(new LambdaSequenceNode(animationDelay,() =>
            {
                DelayAnimation(abilityContext.attacker, gameContext.boardModel);
            }));

            return seq;
        }
        
        void DelayAnimation(Target target, BoardModel boardModel)
        {
            // The effect is taken from the pool under the LevelAssets transform and handed back to
            // the pool after 3 seconds.
            var levelAssetsTransform = Find.ChildTransformByName(this, "/LevelAssets");
            var hitVFX =
                StartupSingleInstanceBehaviour<GameObjectPool>.Instance.AquireGameObject(VFXRegistry.Instance.GetVFX(vfxId).gameObject,
                    levelAssetsTransform);
            StartupSingleInstanceBehaviour<GameObjectPool>.Instance.ReleaseAfterTime(hitVFX, 3f);
            // The VFX sits one unit above the piece, while the text sits two units above the
            // tile's local position.
            hitVFX.gameObject.transform.position = target.gameObject.transform.position + Vector3.up;
            var textLocalPos = boardModel.GetLocalPosForTile(target.piecePosition);
            var textMessage =
                Singleton<Locale>.Instance.GetString(Ability.textOnHitLocalizedKey);
            Notification.ShowText(target.piece, textLocalPos + new Vector3(0f, 2f, 0f), textMessage,
                Ability.textOnHitColor, Ability.textOnHitDuration);
        }
    }
}
