/*
 * Marks a lobby menu button with its ButtonId and nav flag, and exposes the ClickableButton on the
 * same GameObject, which RequireComponent keeps present. A button whose id is PareaTab deactivates
 * itself in Awake.
 */
using Fidelity.Singleton;
using Fidelity.UnityMisc;
using UnityEngine;

namespace Boardgame.Ui.LobbyMenu
{
    [RequireComponent(typeof(ClickableButton))]
    public class LobbyMenuButton : MonoBehaviour
    {
        public LobbyMenu.ButtonId buttonId;
        public bool isNavButton;
        
        private ClickableButton clickableButton;

        void Awake()
        {
            if (buttonId == LobbyMenu.ButtonId.PareaTab)
            {
                gameObject.SetActive(false);
            }
        }

        public ClickableButton ClickableButton
        {
            get
            {
                // The lookup is lazy and cached, so the property works even before Awake has run.
                if (clickableButton == null)
                {
                    clickableButton = Find.ComponentOnGameObject<ClickableButton>(this);
                }

                return clickableButton;
            }
        }
    }
}
