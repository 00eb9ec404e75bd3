/*
 * Swaps a UI Image's sprite to match the button state reported through the IButtonEffect
 * callbacks. Init, OnButtonRegular and OnButtonEnable show the regular sprite, hover shows the
 * over sprite and press shows the down sprite, and all of them go through UpdateAppearence. The
 * disable, click and other callbacks leave the image as it is.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

namespace Prototyping.Gui
{
    public class ButtonSwitchImageEffect : MonoBehaviourPun, IButtonEffect
    {
        public UnityEngine.Sprite regularSprite;
        public UnityEngine.Sprite overSprite;
        public UnityEngine.Sprite downSprite;

        public UnityEngine.UI.Image buttonImage;

        enum ButtonState { Regular = 0, Over = 1, Down = 2, Disabled = 3 };

        public void Init()
        {
            OnButtonRegular();
        }

        public void OnButtonRegular()
        {
            UpdateAppearence(ButtonState.Regular);
        }

        public void OnButtonHover(IButtonEffect.ControllerHandedness h)
        {
            UpdateAppearence(ButtonState.Over);
        }

        public void OnButtonDown()
        {
            UpdateAppearence(ButtonState.Down);
        }

        public void OnButtonDisable()
        {
        }

        public void OnButtonEnable()
        {
            UpdateAppearence(ButtonState.Regular);
        }

        public void OnClicked(IButtonEffect.ControllerHandedness h)
        {
        }

        /// <summary>
        /// Maps a state to one of the three assigned sprites. Any other state, such as Disabled,
        /// returns without touching the image. buttonImage has to be assigned before any call that
        /// does change the sprite.
        /// </summary>
        void UpdateAppearence(ButtonState state)
        {
            switch (state)
            {
                case ButtonState.Regular:
                    buttonImage.sprite = regularSprite;
                    break;

                case ButtonState.Down:
                    buttonImage.sprite = downSprite;
                    break;

                case ButtonState.Over:
                    buttonImage.sprite = overSprite;
                    break;

                default:
                    return;
            }
        }

        public void OnButtonOther()
        {
        }
    }
}
