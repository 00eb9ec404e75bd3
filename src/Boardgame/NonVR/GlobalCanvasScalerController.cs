/*
 * Sets the CanvasScaler's width-or-height match for the non-VR UI from the screen's aspect ratio
 * and the platform. On the small-screen platform, every UI state change chooses the value: Pause
 * and GDPR match height, and other states match by aspect. On other platforms the state handler
 * returns at once, so only CheckBigScreen applies the aspect-based value.
 */
using Boardgame.NonVR.Ui;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.NonVR
{
    public class GlobalCanvasScalerController
    {
        private readonly CanvasScaler canvasScaler;

        public GlobalCanvasScalerController(CanvasScaler canvasScaler, GlobalCanvasSystem canvasSystem)
        {
            this.canvasScaler = canvasScaler;
            // With a null canvas system nothing is subscribed, and only CheckBigScreen ever
            // changes the scaler.
            if (canvasSystem != null)
            {
                canvasSystem.UiStateAboutToChange += OnUiStateAboutToChange;
            }
        }

        private void OnUiStateAboutToChange(NonVrCanvasState canvasState)
        {
            if (!IsSmallScreen())
            {
                return;
            }

            if (canvasState == NonVrCanvasState.Pause || canvasState == NonVrCanvasState.GDPR)
            {
                canvasScaler.matchWidthOrHeight = 1.0f;
            }
            else
            {
                canvasScaler.matchWidthOrHeight = IsWideScreen ? 1 : 0;
            }
        }

        public void CheckBigScreen()
        {
            if (IsSmallScreen())
            {
                return;
            }
            canvasScaler.matchWidthOrHeight = IsWideScreen ? 1 : 0;
        }

        /// <summary>
        /// The longer side is divided by the shorter, so orientation does not matter: 1920x1080
        /// gives about 1.78, which counts as wide, and 1280x800 gives 1.6, which does not.
        /// </summary>
        private static bool IsWideScreen
        {
            get
            {
                int screenWidthInPixels = Screen.width;
                int screenHeightInPixels = Screen.height;

                var screenSize = new Vector2
                {
                    x = screenWidthInPixels > screenHeightInPixels ? screenWidthInPixels : screenHeightInPixels,
                    y = screenWidthInPixels > screenHeightInPixels ? screenHeightInPixels : screenWidthInPixels
                };

                return screenSize.x / screenSize.y > 1.7f;
            }
        }

        public static bool IsSmallScreen()
        {
            if (MotherbrainGlobalVars.SelectedPlatform == MotherbrainPlatform.NonVrSteamDeckWindows)
            {
                return true;
            }
            return false;
        }
    }
}
