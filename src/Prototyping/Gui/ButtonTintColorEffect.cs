/*
 * Tints a UI Image by writing one of four configured colors whenever the IButtonEffect callbacks
 * report regular, hover, down, disable or enable. Click and other events change nothing.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

namespace Prototyping.Gui
{
    public class ButtonTintColorEffect : MonoBehaviourPun, IButtonEffect

    {
        public Color regularColor;
        public Color touchColor;
        public Color clickColor;
        public Color disableColor;

        public UnityEngine.UI.Image buttonImage;

        /// <summary>
        /// Looks up an Image through the Find helper only when none was assigned. SetColor
        /// dereferences buttonImage, so Init must run before the first color change.
        /// </summary>
        public void Init()
        {
            if (buttonImage == null)
            {
                buttonImage = Fidelity.UnityMisc.Find.ComponentOnGameObject<Image>(this);
            }
        }

        public void OnButtonRegular()
        {
            SetColor(regularColor);
        }

        public void OnButtonHover(IButtonEffect.ControllerHandedness h)
        {
            SetColor(touchColor);
        }

        public void OnButtonDown()
        {
            SetColor(clickColor);
        }

        public void OnButtonDisable()
        {
            SetColor(disableColor);
        }

        public void OnButtonEnable()
        {
            SetColor(regularColor);
        }

        public void OnClicked(IButtonEffect.ControllerHandedness h)
        {
        }

        void SetColor(Color col)
        {
            buttonImage.color = col;
        }

        public void OnButtonOther()
        {
        }
    }
}
