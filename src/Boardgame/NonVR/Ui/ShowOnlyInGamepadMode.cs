/*
 * Shows or hides a GameObject according to whether the current non-VR navigation style requires an
 * initialized selection, with hideInsteadOfShow reversing the result. On the first OnEnable on a
 * non-VR platform it subscribes to NonVrInput's style events and checks the style at once;
 * otherwise it deactivates itself. canShow acts as a gate: Show only activates the object when
 * canShow is true, so with canShow false both TryShow and TryHide end with the object inactive.
 * For example, with hideInsteadOfShow false and canShow false, TryShow calls Show, which runs
 * SetActive(false).
 */
using Fidelity.Singleton;
using UnityEngine;

namespace Boardgame.NonVR.Ui
{
    public class ShowOnlyInGamepadMode : MonoBehaviour
    {
        [Tooltip("Can be changed at runtime by setting CanShow")]
        [SerializeField] private bool canShow = true;
        [SerializeField] private bool hideInsteadOfShow;

        private bool shouldShow;
        private bool initialized;

        public bool CanShow
        {
            get { return canShow; }
            // Setting the value reapplies visibility at once; false always ends inactive, because
            // TryHide either hides or calls Show, which activates only when canShow is true.
            set
            {
                canShow = value;
                if (canShow)
                {
                    TryShow();
                }
                else
                {
                    TryHide();
                }
            }
        }
        private void OnEnable()
        {
            if (initialized == false)
            {
                // On VR platforms the object is deactivated and no event handlers are added.
                if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
                {
                    InitializeControl();
                }
                else
                {
                    Hide();
                }
                initialized = true;
            }
            else
            {
                // After the first enable, the current navigation style is checked again, since it
                // may have changed while the object was inactive.
                CheckState();
            }
        }
        // The handlers stay subscribed while the object is inactive (Hide deactivates it), so a
        // later style change can show it again; they are removed at destroy.
        private void OnDestroy()
        {
            CleanUp();
        }
        private void CleanUp()
        {
            // this prevent crash on destroy
            if (NonVrInput.GetInstance() == null)
            {
                return;
            }
            
            NonVrInput.Instance.NavigationStyleResetsSelection -= TryShow;
            NonVrInput.Instance.NavigationStyleClearsSelection -= TryHide;
        }
        private void InitializeControl()
        {
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform == false)
            {
                return;
            }

            NonVrInput.Instance.NavigationStyleResetsSelection += TryShow;
            NonVrInput.Instance.NavigationStyleClearsSelection += TryHide;

            CheckState();
        }
        private void CheckState()
        {
            if (NonVrInput.Instance.CurrentNavigationStyleRequiresInitializedSelection())
            {
                TryShow();
            }
            else
            {
                TryHide();
            }
        }

        //Sometimes, the gameobject cannot be disabled by default, because some events should still occur. In these cases, call init manually instead
        public void Init()
        {
            InitializeControl();
        }

        private void TryShow()
        {
            if (hideInsteadOfShow)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }

        private void TryHide()
        {
            if (hideInsteadOfShow)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        private void Show()
        {
            shouldShow = true;
            // Activation depends on canShow, so a style event can set the object visible in
            // principle while canShow keeps it hidden.
            gameObject.SetActive(canShow);
        }

        private void Hide()
        {
            shouldShow = false;
            gameObject.SetActive(false);
        }
    }
}
