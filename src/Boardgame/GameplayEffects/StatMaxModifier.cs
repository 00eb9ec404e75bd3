/*
 * Raises the maximum of a chosen stat on each defender, and its current value with it, until a use
 * limit is reached. BuildSequence puts all the work into one LambdaSequenceNode, so checks and
 * changes happen when that node runs rather than when the sequence is built. For each defender,
 * the uses so far are derived from how far the stat's maximum sits above the piece's configured
 * start health, in steps of additiveBonus. Below maxUsage the bonus is applied with VFX and an
 * optional notification. Otherwise the attacker can get the ability back and a maxed-out
 * notification is shown, and a pause follows if any defender changed.
 */
using static Boardgame.BoardEntities.Stats;
using Boardgame.Data;
using Boardgame.PrefabRegistries;
using Boardgame.Sequence;
using Fidelity.Localization;
using Fidelity.Singleton;
using Prototyping;
using UnityEngine;
using static Boardgame.PrefabRegistries.GameObjectPool;

namespace Boardgame.GameplayEffects {
    internal class StatMaxModifier : GameplaySequence {
        /// <summary>
        /// Category tag for RG.Log calls.
        /// </summary>
        private const string LOG_CAT = "StatMaxModifier";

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
        /// Added to both the max and the current value per use, and also the step for counting
        /// uses, so it must be nonzero or the integer division in the check throws.
        /// </summary>
        [SerializeField]
        private int additiveBonus;

        public int AdditiveBonus => additiveBonus;

        /// <summary>
        /// Number of times the max can be raised above start health.
        /// </summary>
        [SerializeField]
        private int maxUsage;

        public int MaxUsage => maxUsage;

        /// <summary>
        /// When a defender is already at the limit, the attacker gets this ability back into its
        /// inventory.
        /// </summary>
        [SerializeField]
        private bool regainAbilityIfMaxxedOut;

        [SerializeField]
        private string showWhenAppliedText = "";

        [Space(10)]
        [Header("Text that shows when stat max is modified - '{value}' is replaced")]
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

                bool isAbilityStilAvailable = false;

                var defenders = abilityContext.defenders;

                for (int i = 0, n = defenders.Length; i < n; i++) {
                    var pc = defenders[i].piece;

                    pc.effectSink.TryGetStatMax(stat, out var startMaxValue);

                    // The baseline is StartHealth from the piece config whatever stat is chosen,
                    // so uses are always counted against start health.
                    int originalMax = pc.GetPieceConfig().StartHealth;

                    RG.Log(LOG_CAT, $"StartMax: {originalMax}");
                    // True while uses remain: (current max - start health) / additiveBonus with
                    // integer division. Example: start health 5, max 7, bonus 1, maxUsage 3 gives
                    // 2 < 3, so the bonus applies and max becomes 8; next time (8 - 5) / 1 = 3 is
                    // not below 3 and the maxed-out branch runs.
                    bool isStatAlreadyMaxxed = (((startMaxValue - originalMax) / additiveBonus) < maxUsage);
                    int addValue = 0;

                    RG.Log(LOG_CAT, $"Is stat maxxed out: {!isStatAlreadyMaxxed}");
                    if (isStatAlreadyMaxxed) {
                        // One changed defender is enough to allow the pause after the loop.
                        isAbilityStilAvailable = true;

                        // Add stat
                        int newMaxValue = startMaxValue + additiveBonus;
                        RG.Log(LOG_CAT, $"addValue: {newMaxValue}");

                        // The max is set first, then the current value is raised by the same
                        // bonus, so e.g. 4 of 7 becomes 5 of 8.
                        pc.SetStatMaxValue(stat, newMaxValue);

                        pc.SetStatAbsoluteValue(stat, pc.GetStat(stat, 0) + additiveBonus);
                        addValue = additiveBonus;


                        //  VIsual FX 
                        if (particleVFXWhenApplied.Valid()) {
                            Transform transform = defenders[i].gameObject.transform;

                            if (defenders[i].pieceAssets != null) {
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


                        if(shouldShowAppliedText) {
                            ShowNotification(defenders[i], showWhenAppliedText, addValue);
                        }

                    } else {
                        if(regainAbilityIfMaxxedOut) {
                            // Gives the attacker this ability back when the target cannot take
                            // another use.
                            abilityContext.attacker.piece.TryAddAbilityToInventory(Ability.abilityKey, false, false);
                        }

                        if (shouldShowMaxxedOutText) {
                            // addValue is still 0 here, so {value} becomes "0".
                            ShowNotification(defenders[i], showWhenMaxxedOutText, addValue);
                        }
                    }
                }

                if(isAbilityStilAvailable && addPauseAfterSuccessfulMod > 0) {
                    // The wait is appended to seq from inside the running lambda, so it goes after
                    // this node and exists only when a defender changed and the pause is positive.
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

            // Every "{value}" in the localized text is replaced.
            return text.Replace("{value}", strValue);
        }
    }
}
