/*
 * Does the same color tinting as the UI button effect, but writes the color to a SpriteRenderer
 * instead of a canvas Image. Each interaction callback sets one of four configured colors.
 */
using Fidelity;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

namespace Prototyping.Gui
{
    public class DebugButtonTintColorEffect : MonoBehaviourPun, IButtonEffect
    {
        public Color regularColor;
        public Color touchColor;
        public Color clickColor;
        public Color disableColor;

        public UnityEngine.SpriteRenderer buttonImage;

        /// <summary>
        /// Looks up the SpriteRenderer through the Find helper only when none is assigned. SetColor
        /// relies on it, so Init has to run before any callback that changes color.
        /// </summary>
        public void Init()
        {
            if (buttonImage == null)
            {
                buttonImage = Fidelity.UnityMisc.Find.ComponentOnGameObject<SpriteRenderer>(this);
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
