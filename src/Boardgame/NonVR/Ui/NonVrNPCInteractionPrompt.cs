/*
 * Drives the desktop prompt shown for an interactable NPC. UpdateText puts a name key and a prompt
 * key for the given board piece into two LocalizedText fields, and SetVisible shows or hides the
 * prompt. The interact button's click callback can be assigned and also fired from code. The
 * button's Selected animator flag is set from whether a gamepad is in use each time visibility
 * changes.
 */
using System;
using DataKeys;
using Fidelity.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui
{
    public class NonVrNPCInteractionPrompt : MonoBehaviour
    {
        /// <summary>
        /// Localization keys passed to LocalizedText.ShowString; each NPC in UpdateText uses one
        /// name key and one desktop prompt key.
        /// </summary>
        private const string nameMerchant = "Ui/levelMerchant/merchantName";
        private const string nameSellsword = "Ui/levelSellsword/sellswordName";
        private const string nameBeggar = "Ui/levelBeggar/name";
        private const string nameVillagerFemale = "Ui/levelVillager/villagerFemaleName";
        private const string nameVillagerMale = "Ui/levelVillager/villagerMaleName";
        private const string nameLoreDispenserBlackSarcophagusCleepto = "Ui/levelLoreDispenser/CryptCleeptoName";
        private const string promptMerchant = "Ui/levelMerchant/desktopInteractionPrompt";
        private const string promptSellsword = "Ui/levelSellsword/desktopInteractionPromptRanged";
        private const string promptBeggar = "Ui/levelBeggar/desktopInteractionPrompt";
        private const string promptVillagerFemale = "Ui/levelVillager/desktopInteractionPromptFemale";
        private const string promptVillagerMale = "Ui/levelVillager/desktopInteractionPromptMale";

        private const string promptLoreDispenserBlackSarcophagusCleepto =
            "Ui/levelLoreDispenser/desktopInteractionPromptCryptCleepto";

        [SerializeField] private LocalizedText npcName;
        [SerializeField] private LocalizedText npcDescription;

        [SerializeField] private NonVrButton interactButton;

        /// <summary>
        /// True only while the GameObject is active in the hierarchy and this component is enabled.
        /// </summary>
        public bool IsVisible => isActiveAndEnabled;

        public void SetButtonCallback(Action callback)
        {
            interactButton.AssignClickCallback(callback);
        }

        public void SetVisible(bool isVisible)
        {
            gameObject.SetActive(isVisible);
            // Refreshes the Selected flag on every visibility change so it matches the current
            // input device.
            ShowAsSelected(NonVrInput.IsGamepad);
        }

        public void ShowAsSelected(bool isSelected)
        {
            interactButton.animator.SetBool("Selected", isSelected);
        }

        /// <summary>
        /// Fires the same callback a click would, but only while the prompt is visible; a call
        /// while it is hidden, or with a null callback, does nothing.
        /// </summary>
        public void TriggerButtonCallback()
        {
            if (isActiveAndEnabled)
                interactButton.clickCallback?.Invoke();
        }

        /// <summary>
        /// Ids not listed in this switch fall through it and leave both texts showing whatever they
        /// showed before.
        /// </summary>
        public void UpdateText(BoardPieceId npc)
        {
            switch (npc)
            {
                case BoardPieceId.MerchantDesert:
                    npcName.ShowString(nameMerchant);
                    npcDescription.ShowString(promptMerchant);
                    break;
                case BoardPieceId.SellswordArbalestier:
                    npcName.ShowString(nameSellsword);
                    npcDescription.ShowString(promptSellsword);
                    break;
                case BoardPieceId.BeggarTown:
                    npcName.ShowString(nameBeggar);
                    npcDescription.ShowString(promptBeggar);
                    break;
                case BoardPieceId.VillagerFemaleTown:
                    npcName.ShowString(nameVillagerFemale);
                    npcDescription.ShowString(promptVillagerFemale);
                    break;
                case BoardPieceId.VillagerMaleTown:
                    npcName.ShowString(nameVillagerMale);
                    npcDescription.ShowString(promptVillagerMale);
                    break;
                case BoardPieceId.LoreDispenserBlackSarcophagusCleepto:
                    npcName.ShowString(nameLoreDispenserBlackSarcophagusCleepto);
                    npcDescription.ShowString(promptLoreDispenserBlackSarcophagusCleepto);
                    break;
            }
        }
    }
}
