/*
 * Turns a row of buttons into a material picker. Each button that has a matching material shows
 * that material on its renderer and applies its index to the local avatar when clicked; buttons
 * beyond the material count are hidden. SetButtonsColor, called by ChangingRoom when the colour
 * changes, animates the tint of every wired button to the new colour through each one's
 * SelectableAnimator.
 */
using Bowser.Interaction;
using Bowser.Interactables.States;
using Fidelity.Easing;
using UnityEngine;

namespace Bowser.GameIntegration
{
    public class ClothingMaterialSelector : ChangingRoomSelectableSelector
    {
        private readonly ChangingRoomSelectablesData data;
        private readonly MotherbrainBowserTracking tracking;
        private readonly BowserMotherbrainAvatarVisuals localAvatarVisuals;
        /// <summary>
        /// One animator per wired entry, indexed like the entries, and walked by SetButtonsColor.
        /// </summary>
        private readonly SelectableAnimator[] rendererAnimators;

        public ClothingMaterialSelector(ChangingRoomSelectablesData data, BowserMotherbrainAvatarVisuals localAvatarVisuals,
            Material[] customizationOptions, int selectedIndex, MotherbrainBowserTracking tracking)
        {
            this.data = data;
            this.tracking = tracking;
            this.localAvatarVisuals = localAvatarVisuals;
            // Array sized by the number of entries that actually receive a material.
            this.rendererAnimators = new SelectableAnimator[Mathf.Min(customizationOptions.Length, data.entries.Length)];

            for (int i = 0; i < data.entries.Length; i++)
            {
                if (i < customizationOptions.Length)
                {
                    int index = i;
                    data.entries[i].selectable.OnClicked += _ => OnPressed(index);

                    var meshRenderer = data.entries[i].renderer;
                    // Sets the shared material, so the button shows the option asset itself.
                    meshRenderer.sharedMaterial = customizationOptions[i];

                    // Taken from the renderer's own game object; SetButtonsColor uses it later.
                    rendererAnimators[i] = meshRenderer.GetComponent<SelectableAnimator>();
                }
                else
                {
                    data.entries[i].selectable.gameObject.SetActive(false);
                }
            }

            UpdateSelectedState(data.entries, selectedIndex);
        }

        private void OnPressed(int index)
        {
            localAvatarVisuals.SetPlayerMaterialCustomization(index);
            BowserMotherbrainTriggerHandler.OnShirtChange(data.transform);
            UpdateSelectedState(data.entries, index);
            tracking.OnClothingMaterialChanged(index);
        }

        public void SetButtonsColor(Color color)
        {
            // Animates the "_TintColor" property, not the "_DiffuseTint" property that the colour
            // buttons use.
            var colorPropertyId = Shader.PropertyToID("_TintColor");
            
            foreach (var selectableAnimator in rendererAnimators)
            {
                // Each button moves to the new colour with the 0.1f and linear easing arguments.
                selectableAnimator.AnimateMaterialProperty(colorPropertyId, color, 0.1f, EasingType.Linear, null, false);
            }
        }
    }
}
