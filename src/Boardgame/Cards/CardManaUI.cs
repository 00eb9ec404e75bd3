/*
 * Shows a mana bar as a fraction from 0 to 1, with a fill scaled on y and a label in hundredths,
 * plus an optional preview of a pending increase. Child objects are found once in Awake, which
 * also starts with the preview hidden. SetManaLevel updates the bar and label at once and, if a
 * preview is showing, recomputes it from the new level. ShowManaPreview stores the delta, so later
 * recomputations keep using it until HideManaPreview resets it to zero.
 */
using System.Collections;
using System.Collections.Generic;
using Fidelity.UnityMisc;
using Photon.Pun;
using TMPro;
using UnityEngine;

namespace Boardgame.Cards {
    public class CardManaUI : MonoBehaviour {
        private Queue<float> queuedTargetValues = new Queue<float>();
        private GameObject currentParticleFx;
        private Transform fillScalerTf;
        private Transform previewFillScalerTf;
        private TextMeshPro manaText;
        private TextMeshPro manaPreviewText;
        private GameObject discardCardTextGo;
        private GameObject plusIcon;
        private float currentMana;
        private float currentManaLevelDelta;
        /// <summary>
        /// Mana fractions are shown as whole numbers out of this value.
        /// </summary>
        private const int manaScaler = 100;
        private bool isTweening;
        private bool isInitialized;
        private bool isManaPreviewShowing;

        private void Awake() {
            InitComponents();
        }

        private void InitComponents() {
            if (!isInitialized) {
                fillScalerTf = Find.ComponentOnChild<Transform>(this, "FillScaler");
                previewFillScalerTf = Find.ComponentOnChild<Transform>(this, "PreviewFillScaler");
                manaText = Find.ComponentOnChild<TextMeshPro>(this, "CardElements/ManaFrame/ManaText");
                plusIcon = Find.ChildByName(this, "CardElements/PlusIcon");
                manaPreviewText = Find.ComponentOnChild<TextMeshPro>(this, "CardElements/ManaPreviewText");
                discardCardTextGo = Find.ChildByName(this, "CardElements/DiscardCardText");
                HideManaPreview();
                isInitialized = true;
            }
        }

        public void Show() {
            gameObject.SetActive(true);
        }

        public void Hide() {
            gameObject.SetActive(false);
        }

        public void ShowManaPreview(float manaLevelDelta) {
            isManaPreviewShowing = true;
            currentManaLevelDelta = manaLevelDelta;
            discardCardTextGo.SetActive(true);
            UpdateManaPreviewScaler();
        }

        private void UpdateManaPreviewScaler() {
            // The preview bar shows the level after the increase, capped at full. For example,
            // current 0.8 with delta 0.3 gives a full bar labelled +30.
            float targetMana = Mathf.Min(1f, currentMana + currentManaLevelDelta);
            manaPreviewText.SetText($"+{ScaleManaLevel(currentManaLevelDelta)}");
            previewFillScalerTf.localScale = new Vector3(1, targetMana, 1);
            previewFillScalerTf.gameObject.SetActive(true);
            manaPreviewText.gameObject.SetActive(true);
        }

        public void HideManaPreview() {
            isManaPreviewShowing = false;
            currentManaLevelDelta = 0f;
            manaPreviewText.gameObject.SetActive(false);
            previewFillScalerTf.gameObject.SetActive(false);
            discardCardTextGo.SetActive(false);
        }

        public void SetManaLevel(float manaLevel) {
            SetManaLevelImmediately(manaLevel);
        }

        private void SetManaLevelImmediately(float manaLevel) {
            queuedTargetValues.Clear();
            currentMana = manaLevel;
            // The fill's y scale equals the level, so 0.5 shows a half-full bar.
            fillScalerTf.localScale = new Vector3(1, manaLevel, 1);
            UpdateManaText();
            if (isManaPreviewShowing) {
                UpdateManaPreviewScaler();
            }
        }

        private void UpdateManaText() {
            manaText.SetText($"{ScaleManaLevel(currentMana)}/{manaScaler}");
        }

        /// <summary>
        /// Floors rather than rounds: 0.456 becomes 45, so the label reads 45/100.
        /// </summary>
        private int ScaleManaLevel(float manaLevel) {
            return (int)Mathf.Floor(manaLevel * manaScaler);
        }
    }
}
