/*
 * Moves the current value of a chosen stat on each defender by additiveBonus, as long as the stat
 * still has room in that direction. BuildSequence puts all the work into one LambdaSequenceNode.
 * For each defender the node reads the stat's bounds from the effect sink and, if there is room,
 * sets the new value, redraws the move outline for a speed change on the local player's current
 * piece, plays VFX and can report the change actually made. Defenders already at the bound can
 * give the ability back to the attacker and show a maxed-out message, and a pause is appended when
 * any defender changed.
 */
using static Boardgame.BoardEntities.Stats;
using Boardgame.Data;
using Boardgame.PrefabRegistries;
using Boardgame.Sequence;
using static EffectConfig;
using Fidelity.Localization;
using Fidelity.Singleton;
using Prototyping;
using UnityEngine;
using DataKeys;
using static Boardgame.PrefabRegistries.GameObjectPool;

namespace Boardgame.GameplayEffects {
    internal class StatModifier : GameplaySequence {
        /// <summary>
        /// Category tag for RG.Log calls.
        /// </summary>
        private const string LOG_CAT = "StatModifier";

        /// <summary>
        /// Preferred VFX, used whenever Valid() is true.
        /// </summary>
        [Header("VFX used in first hand when applied")]
        [SerializeField]
        private ParticleSetting particleVFXWhenApplied;

        /// <summary>
        /// Pooled particle prefab, played only when particleVFXWhenApplied is not valid.
        /// </summary>
        [Header("Used as fallback if no VFX enum")]
        [SerializeField]
        private GameObject particleEffectWhenApplied;

        /// <summary>
        /// Selects the holder on pieceAssets where VFX plays; pieces without pieceAssets use their
        /// root transform.
        /// </summary>
        [Header("Stat Modifier settings")]
        [SerializeField]
        private EffectConfig.Config.ParticleAnchor particleAnchor;

        [SerializeField]
        private Boardgame.BoardEntities.Stats.Type stat;

        public Boardgame.BoardEntities.Stats.Type Stat => stat;

        /// <summary>
        /// Signed change: a positive value moves toward the max, while zero or negative moves
        /// toward the min.
        /// </summary>
        [SerializeField]
        private int additiveBonus;

        public int AdditiveBonus => additiveBonus;

        /// <summary>
        /// When the stat has no room left, the attacker gets this ability back into its inventory.
        /// </summary>
        [SerializeField]
        private bool regainAbilityIfMaxxedOut;

        [SerializeField]
        private string showWhenAppliedText = "";

        [Space(10)]
        [Header("Text that shows when stat is modified - '{value}' is replaced")]
        [SerializeField]
        [Tooltip("If checked will replace {value} with '+2' or '-2' instead of '2'")]
        private bool prependValueWithPlusOrMinus;

        [SerializeField]
        private bool shouldShowAppliedText;

        [SerializeField]
        private bool shouldShowMaxxedOutText;

 
        [Header("Text that shows if stat maxxes (or mins) out")]
        [SerializeField]
        private string showWhenMaxxedOutText = "";

        /// <summary>
        /// Seconds of WaitSequenceNode added after the node when at least one defender changed.
        /// </summary>
        [Header("Hold sequence for X seconds if stat mod was successful")]
        [SerializeField]
        private float addPauseAfterSuccessfulMod;


        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext) {

            var seq = new SequentialSequence();

            seq.AddSequence(new LambdaSequenceNode(1.7f,()=> {
                
                bool isAbilityStillAvailable = false;

                var defenders = abilityContext.defenders;

                for (int i = 0, n = defenders.Length; i < n; i++) {

                    var pc = defenders[i].piece;

                    // Both bounds are read, but only the one matching the sign of additiveBonus is
                    // checked.
                    pc.effectSink.TryGetStatMax(stat, out var startMaxValue);
                    pc.effectSink.TryGetStatMin(stat, out var startMinValue);

                    int currentValue = pc.GetStat(stat);

                    RG.Log(LOG_CAT, $"StartValue: {currentValue}");
                    // True when the stat can still move. Example: current 3, max 3, bonus +1 gives
                    // false; with bonus -1 and min 0 the same value gives true.
                    bool isStatAlreadyMaxxed = additiveBonus > 0 ? currentValue < startMaxValue : currentValue > startMinValue;
                    int addValue = 0;

                    RG.Log(LOG_CAT, $"Is stat maxxed out: {!isStatAlreadyMaxxed}");
                    if (isStatAlreadyMaxxed) {
                        isAbilityStillAvailable = true;

                        // Add stat
                        int newValue = currentValue + additiveBonus;
                        RG.Log(LOG_CAT, $"addValue: {newValue}");

                        pc.SetStatAbsoluteValue(stat, newValue);
                        // addValue is the change read back after the set, so if the stored value
                        // ends at 5 in that example the notification shows 2, not 3.
                        addValue = pc.GetStat(stat) - currentValue;

                        // A speed change redraws the move outline only for the current piece and
                        // only when IsMyTurn is true.
                        if (stat == Boardgame.BoardEntities.Stats.Type.Speed)
                            if (gameContext.pieceAndTurnController.IsCurrentPiece(pc.networkID)
                                && gameContext.pieceAndTurnController.IsMyTurn())
                                TileHighlightController.Instance.UpdatePlayerMoveOutline(pc);

                        //  VIsual FX 
                        if (particleVFXWhenApplied.Valid()) {
                            Transform transform = defenders[i].gameObject.transform;

                            if(defenders[i].pieceAssets != null) {
                                transform = defenders[i].pieceAssets.GetParticleHolderFromAnchor(particleAnchor);
                            }

                            particleVFXWhenApplied.AquireAndPlay(Vector3.zero, transform, out var _);

                        } else if (particleEffectWhenApplied != null) {
                            Transform transform = defenders[i].gameObject.transform;

                            if (defenders[i].pieceAssets != null) {
                                transform = defenders[i].pieceAssets.GetParticleHolderFromAnchor(particleAnchor);
                            }

                            PooledGameObject justSpawned = AquireAndPlayParticleSystem(particleEffectWhenApplied, transform);

                            // Automatically destruct vfx after playback
                            StartupSingleInstanceBehaviour<GameObjectPool>.Instance.ReleaseGameObjectWhenFinished(justSpawned);
                        }
                        
                        if (shouldShowAppliedText) {
                            ShowNotification(defenders[i], showWhenAppliedText, addValue);
                        }
                    } else {
                        if(regainAbilityIfMaxxedOut) {
                            // Gives the attacker this ability back when the target's stat has no
                            // room left.
                            abilityContext.attacker.piece.TryAddAbilityToInventory(Ability.abilityKey, false, false);
                        }

                        if (shouldShowMaxxedOutText) {
                            // addValue is still 0 here, so {value} becomes "0".
                            ShowNotification(defenders[i], showWhenMaxxedOutText, addValue);
                        }
                    }
                }

                if(isAbilityStillAvailable && addPauseAfterSuccessfulMod > 0) {
                    // The wait is appended from inside the running lambda, so it goes after this
                    // node and exists only when a defender changed and the pause is positive.
                    seq.AddSequence(new WaitSequenceNode(addPauseAfterSuccessfulMod));
                }
            }));

            return seq;
        }


        /// <summary>
        /// A null or empty key shows nothing; otherwise the localized, value-filled text appears
        /// over the target.
        /// </summary>
        private void ShowNotification(Target target, string localizationKey, int appliedValue) {
            if(string.IsNullOrEmpty(localizationKey)) {
                return;
            }

            string valueText = GetNotificationText(localizationKey, appliedValue);
            Notification.ShowMessage(target.piece, target.gameObject, valueText);
        }

        private string GetNotificationText(string localizedKey, int appliedValue) {
            
            string text = Singleton<Locale>.GetInstance().GetString(localizedKey);
            // Example: an applied value of -2 gives "-2" with prependValueWithPlusOrMinus and "2"
            // without; 0 never gets a sign.
            string strValue = Mathf.Abs(appliedValue).ToString();

            if(prependValueWithPlusOrMinus && appliedValue != 0) {
                strValue = (appliedValue > 0 ? "+" : "-") + strValue;
            }

            return text.Replace("{value}", strValue);
        }

    }
}
