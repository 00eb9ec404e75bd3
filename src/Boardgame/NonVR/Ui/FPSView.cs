/*
 * Displays a frames-per-second counter whose color blends between a high and a low color according
 * to the ratio of the current rate to the target rate. It also raises itself by screen-scaled
 * offsets on the pause screen and in multiplayer. EnableView must be called with true before
 * SetValue so that the text colors are set.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui
{
    public class FPSView : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text fpsValue, fpsTitle;

        [SerializeField]
        private Image background;

        [SerializeField]
        private GameObject view;

        [SerializeField]
        private Color highFPS, lowFPS;

        [SerializeField]
        private AnimationCurve colorAnimation;

        [SerializeField]
        private bool hideBackground;

        [SerializeField]
        private float multiplayerRoomCodeOffset = 60;

        [SerializeField]
        private float pauseRoomCodeOffset = 90;

        private float defaultHeight;

        private RectTransform pivotRect;

        private Color highFPS_text, lowFPS_text, targetColor;
        public bool ViewEnabled { get; private set; }

        private int currentFPS = -1;  

        private void Awake()
        {
            pivotRect = view.GetComponent<RectTransform>();
            // Records the world-space y of the view at startup; every height offset is added to
            // this value.
            defaultHeight = pivotRect.position.y;
        }


        public void EnableView(bool enableView)
        {
            background.gameObject.SetActive(!hideBackground);
            view.SetActive(enableView);

            if (enableView)
            {
                // The text colors are the configured colors at full opacity, so the counter stays
                // readable even when those colors are translucent.
                highFPS_text = highFPS;
                highFPS_text.a = 1;
                lowFPS_text = lowFPS;
                lowFPS_text.a = 1;
            }

            this.ViewEnabled = enableView;
        }

        public void SetValue(int fps)
        {
            if (currentFPS == fps)
                return;

            currentFPS = fps;
            fpsValue.text = fps.ToString();
            int maxFPS = Application.targetFrameRate;
            // A target frame rate below 1 means none is set, so the screen refresh rate is used as
            // the maximum instead.
            if (maxFPS < 1)
            {
                maxFPS = Screen.currentResolution.refreshRate;
            }

            if (hideBackground)
            {
                // The curve maps the rate ratio to a blend weight, where 0 gives highFPS and 1
                // gives lowFPS. For example, 30 fps against a 60 Hz maximum evaluates the curve at
                // 0.5.
                targetColor = Color.Lerp(highFPS_text, lowFPS_text, colorAnimation.Evaluate((float)fps / maxFPS));

                if (fpsValue.color != targetColor)
                {
                    fpsValue.color = targetColor;
                    fpsTitle.color = targetColor;
                }
            }
            else
                background.color = Color.Lerp(highFPS, lowFPS, colorAnimation.Evaluate((float)fps / maxFPS));
        }

        private void OnEnable()
        {
            UpdatePosition();
        }

        public void UpdatePosition()
        {
            // Offsets are authored for a screen 1080 pixels high and scale with the screen height,
            // so 90 on a 2160-pixel screen becomes 180.
            if (GameHub.GetGameMode != GameHub.GameMode.None && GlobalCanvasSystem.CurrentState == NonVrCanvasState.Pause)
                UpdateHeight(pauseRoomCodeOffset * Screen.height / 1080f);
            else if (GameHub.GetGameMode == GameHub.GameMode.Multiplayer && GlobalCanvasSystem.CurrentState != NonVrCanvasState.CharacterSelection)
                UpdateHeight(multiplayerRoomCodeOffset * Screen.height / 1080f);
            else
                UpdateHeight(0);
        }

        private void UpdateHeight(float heightOffset)
        {
            pivotRect.position = new Vector3(pivotRect.position.x, defaultHeight + heightOffset);
        }
    }
}
