using Boardgame.BoardPiece;
using Fidelity.UnityMisc;

namespace Boardgame.Ui
{
    /// <summary>
    /// Lays out up to 7 icons; only the first 4 get positions, centred as one bottom row.
    /// </summary>
    public class StatusEffectSmallIconsCycleView : PlayerFacingInfo, StatusEffectViewBase, IIsRendering
    {
        // we have 7x status effect icons active in scene by default, to support up to 7 at a time
        // Top row = 3 icons, bottom row = 4 --- shift to the left (-1.26 per shift left)
        private const int totalIconCount = 7;
        private const int bottomRowIconCount = 4;
        private const float iconWidth = 1.26f;
        
        /// <summary>
        /// Integer division: 4 / 2 = 2, so a full row starts at -2.52.
        /// </summary>
        private static float leftMostXPosWhenRowIsFull = -1.26f * (bottomRowIconCount / 2); // 1.26 * 2
        
        StatusEffectSmallIcon[] smallIcons;
        
        public bool IsRendering => gameObject.activeSelf && AreAnyIconsShowing();
        
        public void Init(BoardPieceContext context)
        {
            InitIconArray();
            InitIcons();
        
            HideAllIcons();
        }
        
        public void SyncEffects(StatusEffectViewModel model)
        {
            UpdateIcons(model);
        }

        public void OnStatusEffectCycleUpdated(StatusEffectViewModel model, int currentIndex)
        {
             // Implement cycle if ever needed for this prefab
        }

        public void AddEffect(StatusEffectViewModel model, VisualStatusEffectData lastAddedEffect)
        {
            if (lastAddedEffect == null)
            {
                return;
            }
            
            // Icons without an image are never added, so the icon slots match the model's visible
            // effects.
            if (lastAddedEffect.HasImageIcon)
            {
                AddEffectToIcons(lastAddedEffect);
                UpdateIconPositions(model.VisibleEffectCount);
            }
        }

        public void UpdateDuration(StatusEffectViewModel model, VisualStatusEffectData lastUpdatedEffect)
        {
            if (lastUpdatedEffect == null)
            {
                return;
            }
            
            if (lastUpdatedEffect.HasImageIcon)
            {
                // Example positions: 2 icons start at -2.52 - 2 * 1.26 * 0.5 = -3.78, giving -3.78
                // and -5.04.
                UpdateIconDuration(lastUpdatedEffect);
            }
        }

        public void RemoveEffect(StatusEffectViewModel model, VisualStatusEffectData lastRemovedEffect)
        {
            if (lastRemovedEffect == null)
            {
                return;
            }

            if (lastRemovedEffect.HasImageIcon)
            {
                UpdateIcons(model);
            }
        }

        /// <summary>
        /// Icons are taken in order: icon0 to icon6 under the StatusIcons child.
        /// </summary>
        private void InitIcons()
        {
            foreach (var icon in smallIcons)
            {
                icon.Init();
            }
        }

        private void HideAllIcons()
        {
            foreach (var icon in smallIcons)
            {
                icon.Hide();
            }
        }
        
        // Due to this design, if icon is added with effectCount 0, then updated later on to a greater non-zero value, positions will not update..
        // Seems like a fringe case, so won't resolve it until needed.
        private void UpdateIconPositions(int effectCount)
        {
            // No positions are set for zero icons; the slots keep their last positions.
            if (effectCount == 0)
            {
                return;
            }
            
            var initialIconPos = CalculateXPositionForFirstIcon(effectCount);
            for (var i = 0; i < smallIcons.Length; i++)
            {
                // Clamp to less than total of 7
                // Clamp to icons in current array that have been initialized to the state effect data
                // Clamp / break for loop when reaching the second row
                if (i >= bottomRowIconCount || i >= effectCount)
                {
                    return;
                }
                smallIcons[i].UpdateLocalXPosition(initialIconPos - i * iconWidth);
            }
        }

        private static float CalculateXPositionForFirstIcon(int effectCount)
        {
            // Given X pos for a full bottom row of 4
            // Calculate final pos for first icon when less than four icons are in a row:
            // Each icon width * (difference between 4 and current icon amount * 0.5)
            // 4 = bottomRowIconCount
            
            // Clamp to icons in current array that have been initialized to the state effect data
            if (effectCount > bottomRowIconCount)
            {
                effectCount = bottomRowIconCount;
            }

            return leftMostXPosWhenRowIsFull - (bottomRowIconCount - effectCount) * iconWidth * 0.5f;
        }

        private void UpdateIcons(StatusEffectViewModel model)
        {
            if (model.VisibleEffectCount == 0)
            {
                HideAllIcons();
                return;
            }
            
            var iconEffects = model.GetAllVisibleEffects();
            // Caps at 7 slots; visible effects beyond that are not shown.
            var iconArrayLength = iconEffects.Count < smallIcons.Length ? iconEffects.Count : smallIcons.Length;
 
            // Set effects on the first icons, hide the rest.
            for (var i = 0; i < smallIcons.Length; i++)
            {
                if (i < iconArrayLength)
                {
                    var effect = iconEffects[i];
                    smallIcons[i].SetEffect(effect, true);
                }
                else
                {
                    smallIcons[i].Hide();
                }
            }
            
            // Update positions
            UpdateIconPositions(iconArrayLength);
        }
        
        private void UpdateIconDuration(VisualStatusEffectData statusEffect)
        {
            foreach (var icon in smallIcons)
            {
                if (icon.HasEffect(statusEffect.effect))
                {
                    icon.SetEffect(statusEffect, true);
                    return;
                }
            }
        }
        
        /// <summary>
        /// Fills the first hidden slot; with all 7 showing, the new effect is dropped.
        /// </summary>
        private void AddEffectToIcons(VisualStatusEffectData statusEffect)
        {
            foreach (var icon in smallIcons)
            {
                if (icon.IsShowing == false)
                {
                    icon.SetEffect(statusEffect, true);
                    return;
                }
            }
        }

        private void InitIconArray()
        {
            var topIcons = Find.ChildByName(this, "StatusIcons");
            smallIcons = new StatusEffectSmallIcon[totalIconCount];
            for (var i = 0; i < totalIconCount; i++)
            {
                smallIcons[i] = Find.ComponentOnChild<StatusEffectSmallIcon>(this, topIcons, $"icon{i}");
            }
        }

        protected override void InitializeView(BoardEntities.Piece piece, PieceAndTurnController pieceAndTurnController)
        {
        }

        public override bool PollForChange(PieceAndTurnController pieceAndTurnController)
        {
            return false;
        }

        private bool AreAnyIconsShowing()
        {
            if (smallIcons == null)
            {
                return false;
            }

            for (var i = 0; i < smallIcons.Length; i++)
            {
                if (smallIcons[i].IsShowing)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
