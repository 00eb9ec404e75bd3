/*
 * Grows the crosshair and its children while a piece is hovered and shrinks them back when
 * hovering ends, driven by hover events from the desktop input settings. Awake caches the
 * RectTransform, and InjectGameContext must run for any events to arrive. Both handlers tween a
 * normalized 0–1 value with LeanTween, and OnTweenUpdate maps that value to the rect size and the
 * child scale. currentTweenValue is shared so a reversed tween starts from where the last one
 * stopped.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Boardgame.NonVR.Ui
{
    public class GamepadCrosshairScaler : MonoBehaviour
    {
        [SerializeField]
        private float minimumSize = 100f;
        [SerializeField]
        private float maximumSize = 200f;
        [SerializeField]
        private float startHoverScaleTime = 0.25f;
        [SerializeField]
        private float endHoverScaleTime = 0.25f;
        
        
        [SerializeField]
        private float minimumScale = 0.2f;
        [SerializeField]
        private float maximumScale = 1f;

        private RectTransform crosshairRectTransform;
        private GameContext gameContext;

        /// <summary>
        /// -1 means no tween is running.
        /// </summary>
        private int tweenId = -1;
        private float currentTweenValue;

        public void Awake()
        {
            crosshairRectTransform = GetComponent<RectTransform>();
        }

        public void InjectGameContext(GameContext gameContext)
        {
            this.gameContext = gameContext;

            gameContext.nonVr.settings.desktopInputSettings.StartHoveringPiece += OnStartPieceHover;
            gameContext.nonVr.settings.desktopInputSettings.EndHoveringPiece += OnEndPieceHover;
        }

        private void OnStartPieceHover(PiceDetectionData _)
        {
            // Applies the end state at once without tweening.
            if (!gameObject.activeInHierarchy)
            {
                OnTweenUpdate(1);
                return;
            }

            // Duration scales with the remaining distance: from 0.6 with 0.25s it takes 0.1s.
            MakeTween(currentTweenValue, 1, (1 - currentTweenValue) * startHoverScaleTime);
        }

        private void OnEndPieceHover(PiceDetectionData _)
        {
            if (!gameObject.activeInHierarchy)
            {
                OnTweenUpdate(0);
                return;
            }

            MakeTween(currentTweenValue, 0, (currentTweenValue) * endHoverScaleTime);
        }

        private void MakeTween(float from, float to, float time)
        {
            if (tweenId > -1)
            {
                // Passing true runs the complete callback, resetting tweenId before the new id is
                // stored.
                LeanTween.cancel(tweenId, true);
            }

            tweenId = LeanTween.value(gameObject, OnTweenUpdate, from, to, time)
                .setOnComplete((_) => tweenId = -1).id;
        }

        private void OnTweenUpdate(float value)
        {
            currentTweenValue = value;
            // With the defaults, a value of 0.5 gives size 150.
            var size = minimumSize + value * (maximumSize - minimumSize);
            
            crosshairRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size);
            crosshairRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size);
            
            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                // A value of 0.5 gives child scale 0.6 with the defaults.
                gameObject.transform.GetChild(i).localScale = Vector3.one * (minimumScale + value * (maximumScale - minimumScale));
            }
        }
        
    }
}
