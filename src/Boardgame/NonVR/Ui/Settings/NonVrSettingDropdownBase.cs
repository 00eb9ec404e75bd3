/*
 * Wraps a TMP_Dropdown for a settings row. Each frame while active, it compares the dropdown's
 * expanded state and the EventSystem selection with stored values. From those changes it raises
 * opened, closed and highlight-changed events and calls the OnOpened/OnClosed hooks for
 * subclasses. A custom caption follows the dropdown value and can be shortened with an ellipsis.
 * When the row is deselected, the UI selection is cleared if it sits on the inner dropdown.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

#pragma warning disable 0649
namespace Boardgame.NonVR.Ui.Settings
{
    public class NonVrSettingDropdownBase : NonVrSettingBase
    {
        [SerializeField]
        protected TMP_Dropdown dropdown;

        [SerializeField]
        protected TMP_Text currentItem;

        [SerializeField]
        private int maxCharInCaption = 13;

        [SerializeField]
        private TMP_Text customCaptionText;
        [SerializeField]
        private bool cutTooLongNameInCaption;

        private bool isOpen;

        /// <summary>
        /// −1 means no highlighted subitem; it is reset whenever nothing valid is highlighted, so
        /// re-highlighting the same item after reopening fires the callback again.
        /// </summary>
        private int previousHighlightedSubitemIndex = -1;

        public event Action<NonVrSettingDropdownBase> openedCallback;
        public event Action<NonVrSettingDropdownBase> closedCallback;
        public event Action<NonVrSettingDropdownBase> highlightChangedCallback;

        public bool IsOpen => isOpen;

        protected override void Awake()
        {
            // Registered in Awake so every value change raised by the dropdown refreshes the
            // custom caption.
            GetDropdownEvent().AddListener(OnValueChanged);
        }

        protected override void OnSelectStateChanged(bool newState)
        {
            // When the row loses selection while the inner dropdown still holds EventSystem focus,
            // that focus is cleared so it does not stay on a row that no longer looks selected.
            if (!newState && NonVrUiUtils.IsObjectCurrentlySelected(dropdown.gameObject))
            {
                NonVrUiUtils.ClearCurrentSelectedObject();
            }
        }

        private void OnValueChanged(int value)
        {
            UpdateCustomCaption(value);
        }

        public void ClearOptions()
        {
            if (dropdown != null)
            {
                dropdown.options.Clear();
            }
        }

        protected NonVrDropdownContentItem[] GetAllOptionItems()
        {
            if (dropdown != null)
            {
                // Items come back in hierarchy order under this row; GetOptionItemIndex treats
                // that order as the item index.
                return GetComponentsInChildren<NonVrDropdownContentItem>();
            }

            return null;
        }

        public int GetOptionItemIndex(NonVrDropdownContentItem item)
        {
            var allOptionItems = GetAllOptionItems();
            if (allOptionItems != null)
            {
                for (int i = 0, length = allOptionItems.Length; i < length; i++)
                {
                    if (allOptionItems[i] == item)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        public TMP_Dropdown.DropdownEvent GetDropdownEvent()
        {
            return dropdown.onValueChanged;
        }

        public void UpdateCustomCaption(int value)
        {
            if (customCaptionText == null)
            {
                return;
            } 
            if (dropdown.options.Count > 0 && value >= 0)
            {
                // The clamp keeps a too-large value on the last option, e.g. with 3 options a
                // value of 5 shows option 2; a negative value or empty options leave the caption
                // as it was.
                var currentText = dropdown.options[Mathf.Clamp(value, 0, dropdown.options.Count - 1)].text;
                if (cutTooLongNameInCaption && currentText.Length > maxCharInCaption)
                {
                    // With the default limit of 13 and cutting on, a 20-character name becomes its
                    // first 10 characters plus "...", 13 in total.
                    string newText = currentText.Substring(0, maxCharInCaption - 3);
                    newText += "...";
                    if (customCaptionText != null)
                    {
                        customCaptionText.SetText(newText, true);
                        customCaptionText.ForceMeshUpdate();
                    }
                    else
                    {
                        dropdown.captionText.SetText(newText, true);
                        dropdown.captionText.ForceMeshUpdate();
                    }
                }
                else
                {
                    customCaptionText.SetText(currentText, true);
                }
            }
        }

        private void Update()
        {
            if (isActiveAndEnabled)
            {
                DetectOpenOrClose();
                DetectGamepadSubitemHighlightChanged();
            }
        }

        private void DetectOpenOrClose()
        {
            // Acts only on a change of IsExpanded, so each open and each close is reported once.
            if (isOpen != dropdown.IsExpanded)
            {
                isOpen = dropdown.IsExpanded;
                if (isOpen)
                {
                    OnOpened();
                    openedCallback?.Invoke(this);

                    // In gamepad mode the row is shown as selected after the list opens.
                    if (NonVrInput.IsGamepad)
                    {
                        ForceShowAsSelected();
                    }
                }
                else
                {
                    OnClosed();
                    closedCallback?.Invoke(this);
                }
            }
        }

        private void DetectGamepadSubitemHighlightChanged()
        {
            if (TryGetHighlightedSubitemIndex(out var currentIndex))
            {
                // The callback fires only when the highlight moves to a different valid item;
                // listeners read the index through TryGetHighlightedSubitemIndex.
                if (currentIndex != previousHighlightedSubitemIndex)
                {
                    previousHighlightedSubitemIndex = currentIndex;
                    if (currentIndex >= 0)
                    {
                        highlightChangedCallback?.Invoke(this);
                    }
                }
            }
            else
            {
                previousHighlightedSubitemIndex = -1;
            }
        }

        protected virtual void OnOpened()
        {
        }

        protected virtual void OnClosed()
        {
        }

        public void SelectDropdown()
        {
            NonVrUiUtils.SetCurrentSelectedObject(dropdown.gameObject);
        }

        public void ForceCloseDropdown()
        {
            dropdown.Hide();
            // Checked at once so the closed hook and callback run within this call instead of on
            // the next Update.
            DetectOpenOrClose();
        }

        public void ChangeValueByDelta(int changeDelta)
        {
            int oldValue = dropdown.value;
            int count = dropdown.options.Count;
            if (count == 0)
            {
                return;
            }
            // Wraps around the list: with 4 options, value 0 and delta −1 give (0−1+4)%4 = 3, and
            // value 3 with delta +1 gives 0.
            int newValue = (oldValue + changeDelta + count) % count;
            dropdown.value = newValue;
            UpdateCustomCaption(newValue);
        }

        public bool TryGetHighlightedSubitemIndex(out int subitemIndex)
        {
            subitemIndex = -1;
            if (IsOpen)
            {
                var currentSelectedObject = NonVrUiUtils.GetCurrentSelectedObject();
                if (currentSelectedObject != null && currentSelectedObject.TryGetComponent(out NonVrDropdownContentItem item))
                {
                    subitemIndex = GetOptionItemIndex(item);
                    // Fails when the open dropdown's selected object is not one of this row's
                    // option items, since its index is then −1.
                    return subitemIndex >= 0;
                }
            }

            return false;
        }
    }
}
