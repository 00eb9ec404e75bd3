/*
 * Subscribes to the serialized pause button's click so that a click switches the global canvas to
 * the pause state; with no button assigned, nothing is subscribed.
 */
using UnityEngine;
using UnityEngine.UI;
using Fidelity;

namespace Boardgame.NonVR.Ui
{
    public class NonVrHudBackView : MonoBehaviour
    {
        [SerializeField] NonVrButton pauseButton;

        void Awake()
        {
            if (pauseButton != null)
            {
                pauseButton.onClick.AddListener(OnClick);
            }
        }

        void OnClick()
        {
            GlobalCanvasSystem.SetState(NonVrCanvasState.Pause);
        }
    }
}
