/*
 * Base behaviour for a clickable setup option, such as an adventure leaflet or a control-type
 * choice. It tracks availability, hover and selection. Hover and selection together pick one of
 * four scale states that are tweened through LeanTween, and selection also fades a blurred mask
 * between a glow and a dark color. A pointer press raises ClickedAction, but only while the option
 * is available. Subclasses can react through the two virtual hooks or override
 * InitializeScaleStates.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Boardgame.NonVR.Ui
{
    public abstract class NonVrSelectableOptionBase : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        //---------------------------------------------------------
        // Public Variables
        //

        public event Action<NonVrSelectableOptionBase, bool> HoveredStateChanged;
        /// <summary>
        /// Raised from HandleClickAction only while isAvailable is true.
        /// </summary>
        public event Action<NonVrSelectableOptionBase> ClickedAction;

        /// <summary>
        /// Setting shows the lock object when unavailable and swaps the image material. A null
        /// material makes the Image use its default.
        /// </summary>
        public bool IsAvailable {
            get {
                return isAvailable;
            }
            set {
                isAvailable = value;
                lockGameObject.SetActive(!value);
                Material unavailableMaterial = value ? null : viewSettings.unavailableLeafletMaterial;
                optionImage.material = unavailableMaterial;
            }
        }
        /// <summary>
        /// Write-only. It updates the scale state first, then calls the subclass hook, then raises
        /// HoveredStateChanged.
        /// </summary>
        public bool IsHovered {
            set {
                isHovered = value;
                UpdateScaleState();
                OnHoveredStateChanged(value);
                HoveredStateChanged?.Invoke(this, value);
            }
        }
        public bool IsSelected {
            set {
                // Writes are ignored while the option is unavailable, so an unavailable option
                // keeps its earlier selection and glow. The hook fires only on a real change.
                if (isAvailable) {
                    if(isSelected != value) {
                        OnSelectedStateChanged(value);
                    }
                    isSelected = value;
                    IsGlowing = isSelected;
                    UpdateScaleState();
                }
            }
        }
        public void OnSelect(BaseEventData eventData) {
            
        }
        public void OnDeselect(BaseEventData eventData) {
            
        }
        //---------------------------------------------------------
        // Serialized Fields
        //

        [SerializeField] protected NonVrMultiplayerSetupViewSettings viewSettings;
        [SerializeField] private Image optionImage;
        [SerializeField] private Image blurredMaskImage;
        [SerializeField] private GameObject lockGameObject;

        [SerializeField] private bool useAlternateGlowColor;

        //---------------------------------------------------------
        // Variables
        //

        private bool IsGlowing {
            set {
                // Returning early on an unchanged value stops the fade from restarting and the
                // select sound from playing again.
                if(value == isGlowing) {
                    return;
                }

                isGlowing = value;

                Color selectedGlowColour = useAlternateGlowColor ? viewSettings.alternateGlowBlurredMaskColor : viewSettings.glowBlurredMaskColor;
                Color unselectedGlowColour = useAlternateGlowColor ? viewSettings.alternateDarkBlurredMaskColor : viewSettings.darkBlurredMaskColor;

                Color endColour = isGlowing ? selectedGlowColour : unselectedGlowColour;
                float duration = isGlowing ? viewSettings.glowInTweenDuration : viewSettings.glowOutTweenDuration;
                LeanTweenType tweenType = isGlowing ? viewSettings.glowInTweenType : viewSettings.glowOutTweenType;
            
                // Cancels every tween on the mask object, so a fade in and a fade out never
                // overlap.
                LeanTween.cancel(blurredMaskImage.gameObject);
                LeanTweenUtils.TweenColor(blurredMaskImage, endColour, duration, tweenType);
                if(value && isActiveAndEnabled) {
                    MotherbrainAudio.OnNonVrAdventureLeafletSelect(NonVRCameraAudio.Transform);
                }
            }
        }
        
        private bool isAvailable = false;
        private bool isHovered = false;
        private bool isSelected = false;
        private bool isGlowing = false;

        /// <summary>
        /// The declared order is used as a ranking when choosing between scale-up and scale-down
        /// timing.
        /// </summary>
        enum ScaleState {
            Default,
            Select,
            Hover,
            SelectAndHover
        }

        private ScaleState scaleState = ScaleState.Default;

        protected Vector3 hoveredScale = Vector3.one;
        protected Vector3 selectedScale = Vector3.one;
        protected Vector3 hoveredAndSelectedScale = Vector3.one;

        /// <summary>
        /// Guards against running twice, since both Awake and ForceUpdateScaleState call
        /// InitializeScaleStates.
        /// </summary>
        protected bool scaleStatesInitialized = false;

        protected virtual void Awake() {
            InitializeScaleStates();
        }

        protected virtual void InitializeScaleStates() {
            if(scaleStatesInitialized) {
                return;
            }
            scaleStatesInitialized = true;

            hoveredScale = viewSettings.hoveredLeafletScale;
            selectedScale = viewSettings.selectedLeafletScale;
            hoveredAndSelectedScale = viewSettings.hoveredAndSelectedLeafletScale;

            UpdateScaleState();
        }
        
        /// <summary>
        /// Usable on an object whose Awake has not run yet, for example one that is still inactive.
        /// It loads the scales and then applies the current state even if that state did not
        /// change.
        /// </summary>
        public void ForceUpdateScaleState() {
            InitializeScaleStates();
            UpdateScaleState(true);
        }

        //---------------------------------------------------------
        // Functions
        //

        protected void UpdateScaleState(bool forceApply = false) {
            ScaleState state = ScaleState.Default;

            if (isHovered && isSelected) {
                state = ScaleState.SelectAndHover;
            }
            else if (isHovered) {
                state = ScaleState.Hover;
            }
            else if (isSelected) {
                state = ScaleState.Select;
            }

            ApplyScaleState(state, forceApply);
        }

        private void ApplyScaleState(ScaleState newState, bool forceApply = false) {
            // Without forceApply, an unchanged state starts no tween and plays no hover sound.
            if (newState == scaleState && !forceApply) {
                return;
            }

            ScaleState oldState = scaleState;
            scaleState = newState;
            RectTransform rt = (RectTransform) transform;
            Vector3 scale;
            switch (scaleState) {
                case ScaleState.Hover:
                    scale = hoveredScale;
                    break;
                case ScaleState.Select:
                    scale = selectedScale;
                    break;
                case ScaleState.SelectAndHover:
                    scale = hoveredAndSelectedScale;
                    break;
                default:
                    scale = Vector3.one;
                    break;
            }

            // Enum order, not scale size, decides the direction. Default (0) to Hover (2) uses
            // scale-up timing, 0.3 s easeOutBack by default. SelectAndHover (3) to Select (1) uses
            // scale-down timing, 0.2 s easeInBack.
            bool isScalingUp = newState > oldState;
            float tweenDuration = (newState > oldState) ? viewSettings.scaleUpTweenDuration : viewSettings.scaleDownTweenDuration;
            LeanTweenType tweenType = isScalingUp ? viewSettings.scaleUpTweenType : viewSettings.scaleDownTweenType;
            LeanTween.cancel(rt);
            LeanTween.scale(rt, scale, tweenDuration).setEase(tweenType);
            if(isActiveAndEnabled) {
                MotherbrainAudio.OnNonVrAdventureLeafletHover(NonVRCameraAudio.Transform);
            }
        }

        /// <summary>
        /// Unavailable options swallow clicks without raising ClickedAction.
        /// </summary>
        protected void HandleClickAction() {
            if(isAvailable) {
                ClickedAction?.Invoke(this);
            }
        }

        protected void HandleHoverStartAction() {
            // Pointer hover calls only the subclass hook. isHovered and the scale change only
            // through the IsHovered setter.
            OnHoveredStateChanged(true);
        }

        protected void HandleHoverEndAction() {
            OnHoveredStateChanged(false);
        }

        //---------------------------------------------------------
        // Raycast Interface
        //

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData) {
            // The click is raised on pointer press rather than on release.
            HandleClickAction();
        }

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData) {
            HandleHoverStartAction();
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData) {
            HandleHoverEndAction();
        }

        //---------------------------------------------------------
        // Customisable Functions
        //

        protected virtual void OnHoveredStateChanged(bool newValue) { }
        protected virtual void OnSelectedStateChanged(bool newValue) { }
    }
}
