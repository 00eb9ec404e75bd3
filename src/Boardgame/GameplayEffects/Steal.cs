/*
 * Takes gold or one inventory card from the first defender and gives it to the attacker, then
 * queues UI feedback and a VFX and sound node. The transfer happens inside BuildSequence itself,
 * so gold and inventories change when the sequence is built, and the two LambdaSequenceNodes only
 * show what happened. If nothing can be taken, no nodes are added, but the attacker's AI memory
 * still records an attack.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Boardgame;
using UnityEngine.Events;
using Utils;
using System.Runtime.CompilerServices;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.PrefabRegistries;
using Boardgame.Sequence;
using Fidelity;
using Fidelity.UnityMisc;
using static Boardgame.BoardEntities.Inventory;
using DataKeys;
using static EffectConfig;
using Fidelity.Localization;
using Fidelity.Singleton;
using Prototyping;
using static Boardgame.PrefabRegistries.GameObjectPool;

namespace Boardgame.GameplayEffects {
    public class Steal : GameplaySequence
    {
        /// <summary>
        /// Selects the switch branch in BuildSequence; a value outside the two enum members takes
        /// nothing.
        /// </summary>
        public TheftType GoodsToSteal;
        [SerializeField] private DataKeys.VFXId vfxId; 
        /// <summary>
        /// Float handed to LambdaSequenceNode together with the UI feedback.
        /// </summary>
        [SerializeField] private float animationDelayUI = 0f;
        /// <summary>
        /// Float handed to LambdaSequenceNode together with the VFX and sound.
        /// </summary>
        [SerializeField] private float animationDelay = 1f;
        [SerializeField] private SoundTriggerCollection StealSFX;
        public enum TheftType { gold=1, card=2 };

        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext) {
            if (abilityContext.defenders.Length == 0) {
                return null; //Safeguard against replay issue. Data for defenders not recorded due to not being needed. 
            }
            var seq = new SequentialSequence();
            // Only the first defender is stolen from.
            var stolenFrom = abilityContext.defenders[0];
            var attacker = abilityContext.attacker;

            switch (GoodsToSteal) {
                case (TheftType.gold):
                    // Nothing is taken when the carried gold is zero or less.
                    var goldCarried = stolenFrom.piece.GetGoldAmount();
                    if (goldCarried > 0) {
                        if (goldCarried > 95) {
                            // clamping to 95 not 100 because of floating point issues in UI
                            goldCarried = 95;
                        }
                        // Example: 120 carried moves 95 to the attacker and the victim keeps 25.
                        stolenFrom.piece.AddGold(-goldCarried);
                        attacker.piece.AddGold(goldCarried);
                        
                        // The notification gets the negative amount, so it reads "-95" in that
                        // example.
                        seq.AddSequence(new LambdaSequenceNode(animationDelayUI, () => UIAnimation(stolenFrom, abilityContext.attacker, EffectStateType.StolenGold, gameContext.boardModel, -goldCarried)));
                        seq.AddSequence(new LambdaSequenceNode(animationDelay,  () => DelayAnimation(stolenFrom, attacker)));
                    }
                    break;
                case (TheftType.card):
                    var pieceToStealFrom = stolenFrom.piece;

                    var stealableItems = new List<Boardgame.BoardEntities.Inventory.Item>(); //remove uses timer which we dont want to steal
                    var inv = pieceToStealFrom.inventory.Items;
                    for (int j = 0; j < inv.Count; j++) {
                        // Replenishable items are left alone, so only non-replenishable ones can
                        // be taken.
                        if (!inv[j].IsReplenishable) {
                            stealableItems.Add(inv[j]);
                        }
                    }
                    var rnd = abilityContext.Random;
                    if (stealableItems.Count > 0) {
                        // One stealable item is picked with abilityContext.Random.
                        var stolenItem = rnd.RandomElement(stealableItems);
                        pieceToStealFrom.TryRemoveFromInventory(stolenItem.abilityKey);
                        // The victim's networkID is passed along with the stolen key.
                        attacker.piece.inventory.TryAddAbilityToInventory(attacker.piece.effectSink, stolenItem.abilityKey, false, pieceToStealFrom.networkID);
                        // Show effect too 
                        seq.AddSequence(new LambdaSequenceNode(animationDelayUI, () => UIAnimation(stolenFrom, abilityContext.attacker, EffectStateType.StolenCard, gameContext.boardModel)));
                        seq.AddSequence(new LambdaSequenceNode(animationDelay, () => DelayAnimation(stolenFrom, attacker)));
                    }
                    break;
            }

            // Runs whenever defenders is non-empty, including when nothing was stolen.
            attacker.piece.pieceAI.memory.IncrementTimesAttacked();

            return seq;
        }
       
        /// <summary>
        /// A nonzero amount shows as coin text on the defender. Otherwise the ability's localized
        /// hit text appears 2 units above the defender's tile with the ability's colour and
        /// duration, and either way the attacker gets the given effect state.
        /// </summary>
        private void UIAnimation(Target defender, Target attacker, EffectStateType effect, BoardModel boardModel, int amount = 0) {
            if (amount != 0) {
                Notification.ShowGoldenTextWithCoinSprite(defender.piece, defender.gameObject, $"{amount}");
            } else {
                Vector3 pos = boardModel.GetLocalPosForTile(defender.piecePosition);
                string text = Singleton<Locale>.Instance.GetString(Ability.textOnHitLocalizedKey);
                Notification.ShowText(defender.piece, pos + new Vector3(0, 2, 0), text, Ability.textOnHitColor, Ability.textOnHitDuration );
            }

            attacker.piece.EnableEffectState(effect);
            
        }
        
        private void DelayAnimation(Target target, Target attacker) {
            // The pooled VFX is parented under the "/LevelAssets" transform, moved one unit above
            // the target and released after 3.
            Transform LA = Fidelity.UnityMisc.Find.ChildTransformByName(this, "/LevelAssets");
            var vfx_splintArrowStart = StartupSingleInstanceBehaviour<GameObjectPool>.Instance.AquireGameObject(VFXRegistry.Instance.GetVFX(vfxId).gameObject, LA);

            StartupSingleInstanceBehaviour<GameObjectPool>.Instance.ReleaseAfterTime(vfx_splintArrowStart, 3);

            vfx_splintArrowStart.gameObject.transform.position = target.gameObject.transform.position + Vector3.up;
            if (StealSFX.HasTrigger) {
                // The second argument is attacker.x * 3 + attacker.y, e.g. position (2,1) gives 7.
                StealSFX.Play(attacker.gameObject.transform, attacker.piecePosition.x*3+attacker.piecePosition.y, false);
            }
        }
    }
}
