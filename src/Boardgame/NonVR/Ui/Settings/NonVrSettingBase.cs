/*
 * Base for one row in a settings list. EventSystem select and deselect events toggle the row's
 * selection indicator and its gamepad prompt holders, then call the virtual OnSelectStateChanged
 * hook that subclasses override. The row holds its label, a help string id and optional
 * per-subitem help ids. It can also test whether a screen point falls inside its rect.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

#pragma warning disable 0649
namespace Boardgame.NonVR.Ui.Settings
{
    public class NonVrSettingBase : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        public NonVrSettingType type;

        [SerializeField]
        protected string helpStringId;

        [SerializeField]
        private RectTransform rectTransform;
        [SerializeField]
        private TMP_Text labelText;
        [SerializeField]
        private GameObject selectedIndicator;

        [Tooltip("Optional field - can be empty")]
        [SerializeField]
        private ShowOnlyInGamepadMode[] gamepadPromptsHolders;

        private bool selected = false;
        private string[] subitemHelpStringIds;
        public string SettingLabel => labelText.text;
        public string HelpStringId => helpStringId;

        public void OnSelect(BaseEventData eventData)
        {
            selectedIndicator.SetActive(true);
            SetPromptVisibility(true);
            OnSelectStateChanged(true);
        }

        public void ForceShowAsSelected()
        {
            // The forced variants build event data from the current EventSystem, so the row's look
            // changes without EventSystem selection moving.
            OnSelect(new BaseEventData(EventSystem.current));
        }

        public void OnDeselect(BaseEventData eventData)
        {
            selectedIndicator.SetActive(false);
            SetPromptVisibility(false);
            OnSelectStateChanged(false);
        }

        public void ForceShowAsDeselected()
        {
            OnDeselect(new BaseEventData(EventSystem.current));
        }

        private void SetPromptVisibility(bool isVisible)
        {
            foreach (var holder in gamepadPromptsHolders)
            {
                holder.CanShow = isVisible;
            }
        }

        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
            // Prompts are hidden when the row is disabled, so a row disabled while selected leaves
            // none showing; the selected indicator is not touched here.
            SetPromptVisibility(false);
        }

        protected virtual void OnSelectStateChanged(bool newState)
        {
        }

        public bool ContainsScreenPoint(Vector3 screenPoint, Camera camera)
        {
            return RectTransformExtensions.ContainsScreenPoint(rectTransform, screenPoint, camera);
        }

        public void SetLabelText(string label)
        {
            labelText.text = label;
        }

        public void SetHelpStringId(string helpStringId)
        {
            this.helpStringId = helpStringId;
        }

        public void SetSubitemHelpStringIds(string[] subitemStringIds)
        {
            this.subitemHelpStringIds = subitemStringIds;
        }

        /// <summary>
        /// Returns true with the stored id only for an index inside a set array; e.g. with three
        /// ids, index 3 or −1 returns false and an empty id.
        /// </summary>
        public bool TryGetSubitemHelpStringId(int subitemIndex, out string stringId)
        {
            stringId = "";
            if (subitemHelpStringIds != null && subitemIndex >= 0 && subitemIndex < subitemHelpStringIds.Length)
            {
                stringId = subitemHelpStringIds[subitemIndex];
                return true;
            }

            return false;
        }
    }
}
