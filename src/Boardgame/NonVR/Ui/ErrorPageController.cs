/*
 * Manages UI focus on an error page. On enable, and whenever the navigation style asks for a
 * reset, it applies the DefaultSelection found on the same object. When the style asks for
 * clearing, it clears the selection through NonVrUiUtils.
 */
using Fidelity;
using UnityEngine;

namespace Boardgame.NonVR.Ui
{
    public class ErrorPageController : MonoBehaviour
    {
        private DefaultSelection defaultSelection;

        public void Awake()
        {
            // A DefaultSelection on this GameObject is required, since ResetSelection calls into
            // it without a null check.
            defaultSelection = GetComponent<DefaultSelection>();
        }

        public void OnEnable()
        {
            Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.NavigationStyleResetsSelection += ResetSelection;
            Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.NavigationStyleClearsSelection += ClearSelection;
            ResetSelection();
        }

        public void OnDisable()
        {
            Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.NavigationStyleResetsSelection -= ResetSelection;
            Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.NavigationStyleClearsSelection -= ClearSelection;
        }

        private void ResetSelection()
        {
            if (isActiveAndEnabled)
            {
                defaultSelection.ApplyDefaultSelectable();
            }
        }

        private void ClearSelection()
        {
            NonVrUiUtils.ClearCurrentSelectedObjectIfViewActive(this);
        }
    }
}
