/*
 * Turns a row of buttons into a colour picker. Each button that has a matching colour is tinted
 * with that colour and wired to apply its index to the local avatar; buttons beyond the colour
 * count are hidden. A press notifies the callback, fires the shirt-change trigger, moves the
 * selected highlight and reports to tracking.
 */
using System;
using Bowser.Interaction;
using UnityEngine;

namespace Bowser.GameIntegration
{
    public class ClothingColorSelector : ChangingRoomSelectableSelector
    {
        private readonly ChangingRoomSelectablesData data;
        private readonly MotherbrainBowserTracking tracking;
        private readonly BowserMotherbrainAvatarVisuals localAvatarVisuals;
        
        /// <summary>
        /// Not readonly, because Stop sets it to null.
        /// </summary>
        private Action<int> onColorUpdated;

        public ClothingColorSelector(ChangingRoomSelectablesData data, BowserMotherbrainAvatarVisuals localAvatarVisuals,
            Color[] customizationOptions, Action<int> onColorUpdated, int selectedIndex, MotherbrainBowserTracking tracking)
        {
            this.data = data;
            this.tracking = tracking;
            this.localAvatarVisuals = localAvatarVisuals;
            this.onColorUpdated = onColorUpdated;

            // One property block is reused for every renderer; GetPropertyBlock loads each
            // renderer's existing overrides first, so only the tint is changed.
            var propertyBlock = new MaterialPropertyBlock();
            var colorPropertyID = Shader.PropertyToID("_DiffuseTint");
            
            for (int i = 0; i < data.entries.Length; i++)
            {
                // Example: 5 entries and 3 colours; entries 0 to 2 are tinted and wired, entries 3
                // and 4 are deactivated.
                if (i < customizationOptions.Length)
                {
                    // Copies the loop variable so each click handler keeps its own index.
                    int index = i;
                    data.entries[i].selectable.OnClicked += _ => OnPressed(index);

                    var meshRenderer = data.entries[i].renderer;
                    meshRenderer.GetPropertyBlock(propertyBlock);

                    propertyBlock.SetColor(colorPropertyID, customizationOptions[i]);
                    meshRenderer.SetPropertyBlock(propertyBlock);
                }
                else
                {
                    data.entries[i].selectable.gameObject.SetActive(false);
                }
            }
            
            UpdateSelectedState(data.entries, selectedIndex);
        }

        public void Stop()
        {
            // After Stop, pressing a colour button no longer notifies the callback, because it has
            // been set to null.
            onColorUpdated = null;
        }

        private void OnPressed(int index)
        {
            localAvatarVisuals.SetPlayerColorCustomization(index);
            // Null-conditional, because Stop may have cleared the callback.
            onColorUpdated?.Invoke(index);
            
            BowserMotherbrainTriggerHandler.OnShirtChange(data.transform);
            UpdateSelectedState(data.entries, index);
            
            tracking.OnClothingColorChanged(index);
        }
    }
}
