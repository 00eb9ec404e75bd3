/*
 * Shows a minion's experience toward its next level and switches the colors and level icons to
 * match each level. SetLevelAndExperience is the entry point: it resets the meter for a new piece
 * id, turns a level-up into extra full fills, and either animates through the base queue or writes
 * the value directly. Tick recomputes the cosmetics each frame from the level minus the fills
 * still queued, so the icons change as each fill animation completes. From the boost level up the
 * meter is held full, and the group stays hidden while the level is 0 or below.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui
{
    public class NonVrFillableMeterMinionExperience : NonVrFillableMeterBase
    {
        [SerializeField] Image currentLevelIcon;
        [SerializeField] Image nextLevelIcon;
        [SerializeField] CanvasGroup meterGroup;

        [Tooltip("Should be in increasing level order")]
        [SerializeField] LevelCosmetics[] cosmeticsByLevel;

        int currentLevel;
        int displayedLevel;
        bool levelDecreasing;
        float previousExperience;
        int levelAtPreviousExperience;
        bool alreadyVisible;

        /// <summary>
        /// Id of the piece whose values are shown; a different id resets the meter.
        /// </summary>
        int currentPieceNetworkId;

        /// <summary>
        /// From a displayed level of 4 upward the meter is pinned full instead of animated.
        /// </summary>
        const int boostLevel = 4;

        protected override bool CanShowPreview => false;
        protected override int MaximumValueRange => 100;

        protected override void Awake()
        {
            base.Awake();
            // Hidden until a positive level arrives through UpdateVisibility.
            meterGroup.alpha = 0;
        }

        public void SetLevelAndExperience(int newLevel, float newExperience, int newPieceNetworkId)
        {
            bool validLevel = (newLevel > 0);
            bool samePieceNetworkId = (newPieceNetworkId == currentPieceNetworkId);
            
            // when a minion respawns
            if (!samePieceNetworkId)
            {
                // A new piece id starts from empty; the experience is then written directly below,
                // because samePieceNetworkId is false.
                DisplayValue = 0;
                currentPieceNetworkId = newPieceNetworkId;
                levelDecreasing = true;
                currentLevel = newLevel;
                UpdateLevel();
            }
            // Add queued fill if level increases/decreases and display is allowed
            else if (newLevel != currentLevel)
            {
                if (validLevel && currentLevel < newLevel && currentLevel > 0)
                {
                    // Each gained level adds one full fill: level 2 to 3 with 0.3 gives 1.3, which
                    // OnValueChanged queues as a fill to 1, a drop to 0 and a rise to 0.3. Coming
                    // from level 0 or below adds nothing.
                    newExperience += (newLevel - currentLevel);
                }
                levelDecreasing = (currentLevel > newLevel);
                currentLevel = newLevel;
                UpdateLevel();
            }

            // Uses displayedLevel from the UpdateLevel call above, before any new fills are
            // queued.
            bool boostLevelActive = (displayedLevel >= boostLevel);
            
            //Update Values.
            if (previousExperience != newExperience || levelAtPreviousExperience != currentLevel)
            {
                // CanShowPreview is false, so the preview fill is the raw experience and is not
                // offset by the display value.
                PreviewValue = newExperience;
                // Animates only for an already visible meter of the same piece with a positive
                // level; a first appearance or a new piece jumps straight to the value.
                if (alreadyVisible && validLevel && samePieceNetworkId)
                {
                    if (boostLevelActive)
                    {
                        DisplayValue = 1;
                    }
                    else
                    {
                        OnValueChanged(newExperience);
                    }
                }
                else
                {
                    DisplayValue = newExperience;
                }
                
                previousExperience = newExperience;
                levelAtPreviousExperience = currentLevel;
            }
            UpdateVisibility();
        }

        private void UpdateLevel()
        {
            if (currentLevel > 0)
            {
                // Example: level 3 with one full fill still queued shows the level 2 cosmetics
                // until the drop to empty completes and lowers the counter.
                displayedLevel = (currentLevel - QueuedMeterFillCount);
                var cosmetics = GetCosmeticsForLevel(displayedLevel);

                var fillColor = CommonRegistry.Instance.colorConfigs.GetColorForEffectState(cosmetics.associatedEffect);
                fillImage.color = fillColor;
                var previewColor = fillColor;
                // The preview keeps its own alpha and takes only the hue of the fill color.
                previewColor.a = fillPreviewImage.color.a;
                fillPreviewImage.color = previewColor;
                
                var currentLevelSprite = cosmetics.sprite;
                currentLevelIcon.sprite = currentLevelSprite;
                currentLevelIcon.enabled = currentLevelSprite != null;

                // Past the last entry this returns the same entry as the current level, so both
                // icons match.
                var nextLevelSprite = GetCosmeticsForLevel(displayedLevel + 1).sprite;
                nextLevelIcon.sprite = nextLevelSprite;
                nextLevelIcon.enabled = nextLevelSprite != null;
            }
        }

        private void UpdateVisibility()
        {
            if (currentLevel > 0)
            {
                meterGroup.alpha = 1f;
                // Applies only when the meter first becomes visible; after that, boost pinning is
                // handled in SetLevelAndExperience.
                if (!alreadyVisible && displayedLevel >= boostLevel)
                {
                    DisplayValue = 1;
                }
                alreadyVisible = true;
            }
            else
            {
                meterGroup.alpha = 0;
                // Cleared so that the next appearance writes the value directly instead of
                // animating.
                alreadyVisible = false;
            }
        }
        public override void Tick()
        {
            // Runs every frame because the queued fill counter drops whenever a base tween
            // completes, and the icons must follow it.
            UpdateLevel();
            base.Tick();
        }
        
        /// <summary>
        /// Returns the last entry whose minLevel is at most the level, and falls back to index 0
        /// when none matches. The array must not be empty.
        /// </summary>
        private LevelCosmetics GetCosmeticsForLevel(int level)
        {
            int matchIndex = 0;
            for (int i = 0, len = cosmeticsByLevel.Length; i < len; i++)
            {
                // Example: minLevels 1, 3, 5 with level 4 stop at index 2 and return index 1;
                // level 0 breaks at once and returns index 0.
                if (cosmeticsByLevel[i].minLevel > level)
                {
                    break;
                }
                matchIndex = i;
            }
            return cosmeticsByLevel[matchIndex];
        }

        [Serializable]
        public struct LevelCosmetics
        {
            public int minLevel;
            public Sprite sprite;
            public DataKeys.EffectStateType associatedEffect;
        }
    }
}
