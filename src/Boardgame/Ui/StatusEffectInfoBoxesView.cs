/*
 * Lays out eight info boxes, box0 to box7, found under the "infoBoxes" child. The first N boxes
 * are filled from a list and the rest are hidden. Every public method runs Initialize first, and
 * it runs only once. Initialize stores each box's starting position as its collapsed position,
 * plus an expanded position shifted down. Expand and Collapse move each box between those two
 * positions and toggle its description.
 */
using System.Collections.Generic;
using Fidelity.UnityMisc;
using UnityEngine;

namespace Boardgame.Ui
{
    public class StatusEffectInfoBoxesView : MonoBehaviour
    {
        /// <summary>
        /// All three arrays are indexed by box number and sized to infoBoxCount.
        /// </summary>
        private readonly StatusEffectInfoBoxView[] infoBoxes = new StatusEffectInfoBoxView[8];
        private readonly Vector3[] boxPositionsWhenCollapsed = new Vector3[8];
        private readonly Vector3[] boxPositionsWhenExpanded = new Vector3[8];
        private GameObject infoBoxesHolder;
        private const int infoBoxCount = 8;

        [SerializeField]
        private float expandedBoxHeight;

        private bool isInitialized;

        private void Initialize()
        {
            if (isInitialized)
            {
                return;
            }

            infoBoxesHolder = Find.ChildByName(this, "infoBoxes");

            var expandedHeight = 0f;

            for (var i = 0; i < infoBoxCount; i++)
            {
                infoBoxes[i] = Find.ComponentOnChild<StatusEffectInfoBoxView>(this,infoBoxesHolder, "box" + i);
                boxPositionsWhenCollapsed[i] = infoBoxes[i].transform.localPosition;
                // Boxes shift in pairs because the offset grows after each odd index. Boxes 0 and
                // 1 shift by 0, boxes 2 and 3 by one expandedBoxHeight, 4 and 5 by two, and 6 and
                // 7 by three.
                boxPositionsWhenExpanded[i] =
                    new Vector3(boxPositionsWhenCollapsed[i].x, boxPositionsWhenCollapsed[i].y - expandedHeight,
                        boxPositionsWhenCollapsed[i].z);

                if (i % 2 != 0)
                {
                    expandedHeight += expandedBoxHeight;
                }
            }

            isInitialized = true;
        }

        public void ShowInfoBoxes(List<VisualStatusEffectData> statusEffects)
        {
            Initialize();

            Show();

            int count = statusEffects.Count;

            // Effects beyond the eighth are not shown.
            for (int i = 0; i < infoBoxCount; i++)
            {
                if (i < count)
                {
                    VisualStatusEffectData statusEffect = statusEffects[i];
                    infoBoxes[i].UpdateInfo(statusEffect);
                    infoBoxes[i].Show();
                }
                else
                {
                    infoBoxes[i].Hide();
                }
            }
        }

        public void CollapseInfoBoxes()
        {
            Initialize();

            for (int i = 0; i < infoBoxCount; i++)
            {
                // Only boxes whose state differs are moved, so a repeated call changes nothing.
                // Hidden boxes are moved and toggled too.
                if (infoBoxes[i].IsExpanded)
                {
                    infoBoxes[i].SetLocalPosition(boxPositionsWhenCollapsed[i]);
                    infoBoxes[i].Collapse();
                }
            }
        }

        public void ExpandInfoBoxes()
        {
            Initialize();

            for (int i = 0; i < infoBoxCount; i++)
            {
                if (!infoBoxes[i].IsExpanded)
                {
                    infoBoxes[i].SetLocalPosition(boxPositionsWhenExpanded[i]);
                    infoBoxes[i].Expand();
                }
            }
        }

        public void Show()
        {
            Initialize();
            infoBoxesHolder.SetActive(true);
        }

        public void Hide()
        {
            Initialize();
            infoBoxesHolder.SetActive(false);
        }
        
        /// <summary>
        /// Recomputes the expanded positions from the stored collapsed ones using the current
        /// expandedBoxHeight. Boxes that are already expanded are not moved.
        /// </summary>
        public void UpdateExpandedPos()
        {
            Initialize();
            
            var expandedHeight = 0f;
            for (var i = 0; i < infoBoxCount; i++)
            {
                boxPositionsWhenExpanded[i] = new Vector3(boxPositionsWhenCollapsed[i].x, boxPositionsWhenCollapsed[i].y - expandedHeight, boxPositionsWhenCollapsed[i].z);
                
                if (i % 2 != 0)
                {
                    expandedHeight += expandedBoxHeight;
                }
            }
        }
    }
}
