/*
 * Hero button for skirmish selection that reports when hovering starts and ends. It runs LeanTween
 * tweens on its scale, position and canvas-group alpha, and can be set up as a detached drag copy
 * of another button. Each kind of tween keeps its own id field, which holds -1 when idle. Starting
 * a tween cancels the previous one of the same kind, so the new tween replaces it. A drag copy
 * records the original's position and scale, is disabled and hides the new banner. Only a drag
 * copy reparents on ResetState.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Boardgame.NonVR.Ui
{
    public class SkirmishHeroButton : NonVrButton
    {
        public DataKeys.BoardPieceId pieceId = DataKeys.BoardPieceId.HeroGuardian;
        public Vector3 OriginPosition { get; set; }
        public Vector3 OriginLocalScale { get; set; }
        public CanvasGroup CanvasGroup { get; set; }
        [SerializeField]
        private GameObject newBannerObject;
        public bool isNew = false;

        public Vector3 LocalScale => transform.localScale;
        public Vector3 Position => transform.position;

        private int scaleAnimation = -1;
        private int moveAnimation = -1;
        private int alphaAnimation = -1;

        public System.Action<NonVrButton> onHoverStarted;
        public System.Action<NonVrButton> onHoverEnded;

        private bool isGrabbedCopy;
        private Transform defaultParent;

        protected override void Awake()
        {
            base.Awake();
            // ResetState and the alpha tween both set this CanvasGroup's alpha directly, so they
            // require it.
            CanvasGroup = GetComponent<CanvasGroup>();
            UpdateNewBanner();
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            // Base handling always runs, but the callback is raised only when the button is active
            // and interactable.
            base.OnPointerEnter(eventData);

            if (!IsActive() || !IsInteractable())
                return;

            onHoverStarted?.Invoke(this);
        }
        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);

            if (!IsActive() || !IsInteractable())
                return;

            onHoverEnded?.Invoke(this);
        }

        public void SetupAsGrabbedCopy(GameObject original, Transform defaultCanvas)
        {
            OriginPosition = original.transform.position;
            OriginLocalScale = original.transform.localScale;

            gameObject.name = "Drag copy  - " + original.name;
            // The copy flag turns on reparenting in SetParent and hides the new banner.
            isGrabbedCopy = true;

            transform.rotation = original.transform.rotation;
            defaultParent = defaultCanvas;
            enabled = false;

            ResetState();
        }

        public void ResetState()
        {
            ResetButtonAnimation();
            Enable = false;
            CancelAnimation(ref scaleAnimation);
            CancelAnimation(ref moveAnimation);
            CancelAnimation(ref alphaAnimation);
            // For a button that is not a copy this does nothing, since SetParent reparents only
            // copies.
            SetParent(defaultParent);
            CanvasGroup.alpha = 1;
            transform.localScale = Vector3.one;
            UpdateNewBanner();
        }

        public void SetParent(Transform parent)
        {
            if (isGrabbedCopy)
                transform.SetParent(parent);
        }

        public void RunScaleAnimation(Vector3 from, Vector3 to, float time, LeanTweenType easeType)
        {
            CancelAnimation(ref scaleAnimation);
            // Every tween drives a value from 0 to 1 and lerps between from and to. For example,
            // an alpha tween from 1 to 0 at value 0.25 sets alpha to 0.75.
            scaleAnimation = LeanTween.value(0, 1, time).setOnUpdate((value) =>
            {
                transform.localScale = Vector3.Lerp(from, to, value);
            }).setEase(easeType).id;
        }

        public void RunMoveAnimation(Vector3 from, Vector3 to, float time, LeanTweenType easeType)
        {
            CancelAnimation(ref moveAnimation);
            moveAnimation = LeanTween.value(0, 1, time).setOnUpdate((value) =>
            {
                UpdatePos(from, to, value);
            }).setEase(easeType).id;
        }

        private void UpdatePos(Vector3 from, Vector3 to, float time)
        {
            transform.position = Vector3.Lerp(from, to, time);
        }

        public void RunAlphaAnimation(float from, float to, float time, LeanTweenType easeType, System.Action onComplete = null)
        {
            CancelAnimation(ref alphaAnimation);
            alphaAnimation = LeanTween.value(0, 1, time).setOnUpdate((value) =>
            {
                CanvasGroup.alpha = Mathf.Lerp(from, to, value);
            }).setEase(easeType).setOnComplete(() => { onComplete?.Invoke(); }).id;
        }

        private void CancelAnimation(ref int animId)
        {
            // -1 marks that no tween is running, and resetting to it after a cancel lets a later
            // call skip the cancel.
            if (animId > -1)
            {
                LeanTween.cancel(animId);
                animId = -1;
            }
        }

        private void UpdateNewBanner()
        {
            bool enableNewBanner = isNew && !isGrabbedCopy;
            newBannerObject.SetActive(enableNewBanner);
        }
    }
}
