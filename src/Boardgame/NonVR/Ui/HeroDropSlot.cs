/*
 * Runs one drop target for a hero button in the non-VR skirmish UI, reporting pointer enter, exit
 * and up to listeners through its action fields and swapping between empty, highlighted and
 * assigned visuals. AssignPiece and Clear are the only code here that changes AssignedHeroButton,
 * and SetState refuses any non-assigned state while a button is held, so Clear must null the
 * button before the slot can show empty again. The clear button is hidden by moving it far away
 * rather than by deactivating it, and its press runs Clear, which hands the removed button to
 * SlotCleared.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Boardgame.NonVR.Ui
{
    public class HeroDropSlot : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerUpHandler
    {
        /// <summary>
        /// None is only the starting value, so the first SetState(Empty) from Initialize is not
        /// skipped by the equal-state check.
        /// </summary>
        public enum State 
        {
            None,
            Empty,
            Highlighted,
            Assigned,
        };
        [SerializeField] private GameObject emptyState;
        [SerializeField] private GameObject highlightState;
        [SerializeField] private GameObject assignedState;
        [SerializeField] private NonVrButton clearButton;
        [SerializeField] private Transform heroButtonParent;

        public System.Action<HeroDropSlot> PointerEnter;
        public System.Action<HeroDropSlot> PointerExit;
        public System.Action<HeroDropSlot> PointerUp;
        public System.Action<HeroDropSlot, SkirmishHeroButton> SlotCleared;
        
        public RectTransform RectTransform { get; set; }
        public SkirmishHeroButton AssignedHeroButton { get; set; }
        /// <summary>
        /// Only valid while IsOccupied, since it reads through AssignedHeroButton without a null
        /// check.
        /// </summary>
        public DataKeys.BoardPieceId HeroId => AssignedHeroButton.pieceId;
        public bool IsOccupied => AssignedHeroButton != null;

        private State currentState;
        /// <summary>
        /// Stores the clear button's authored local position so ShowClearbutton can put it back
        /// after moving it away.
        /// </summary>
        private Vector3 clearButtonInitPos;
        private bool initialized;


        private void Awake()
        {
            Initialize();
        }

        private void Initialize()
        {
            if(!initialized)
            {
                // Set before calling Clear, because Clear calls Initialize when this flag is false
                // and would otherwise loop back here.
                initialized = true;
                RectTransform = GetComponent<RectTransform>();
                currentState = State.None;
                clearButtonInitPos = clearButton.transform.localPosition;
                Clear();

                clearButton.onClick.AddListener(OnClearButtonPressed);
            }
        }

        /// <summary>
        /// Called when clear button is pressed
        /// </summary>
        private void OnClearButtonPressed()
        {
            Clear();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!IsOccupied)
            {
                SetState(State.Highlighted);
            }
            else
            {
                // An occupied slot keeps its assigned visuals and only offers the clear button on
                // hover.
                ShowClearbutton(true);
            }
            PointerEnter?.Invoke(this);
        }


        public void OnPointerExit(PointerEventData eventData)
        {
            if (!IsOccupied)
            {
                SetState(State.Empty);
            }

            ShowClearbutton(false);
            PointerExit?.Invoke(this);
        }


        public void OnPointerUp(PointerEventData eventData)
        {
            PointerUp?.Invoke(this);
        }


        public void ShowAsSelected()
        {
            ShowClearbutton(true);
            SetButtonHighlightState(true);
        }

        public void ShowAsUnselected()
        {
            ShowClearbutton(false);
            SetButtonHighlightState(false);
        }

        public void SetButtonHighlightState(bool highlighted)
        {
            clearButton.animator.SetBool("Selected", highlighted);
        }

        /// <summary>
        /// Clear the slots contents
        /// </summary>
        public void Clear()
        {
            if (!initialized)
            {
                Initialize();
            }
            ShowClearbutton(false);

            if (AssignedHeroButton != null)
            {
                // The field is nulled before SlotCleared fires, so handlers already see an empty
                // slot and the following SetState(Empty) is not blocked.
                var heroButton = AssignedHeroButton;
                AssignedHeroButton = null;
                SlotCleared?.Invoke(this, heroButton);
            }
            SetState(State.Empty);
        }

        public void AssignPiece(SkirmishHeroButton heroButton)
        {
            // Clearing first releases any previous button through SlotCleared and lets the state
            // drop to Empty before Assigned is set.
            Clear();
            SetState(State.Assigned);
            heroButton.SetParent(heroButtonParent);
            AssignedHeroButton = heroButton;
        }

        public void SetState(State state)
        {
            // While a button is held, Highlighted or Empty requests are ignored; for example a
            // pointer exit over an occupied slot leaves it Assigned.
            if (state != State.Assigned && IsOccupied)
            {
                return;
            }
            if(currentState == state)
            {
                return;
            }
            currentState = state;
            highlightState.SetActive(state == State.Highlighted);
            assignedState.SetActive(state == State.Assigned);
            emptyState.SetActive(state == State.Empty);
        }

        /// <summary>
        /// Position of the assigned hero
        /// </summary>
        public Vector3 HeroParentPosition => heroButtonParent.transform.position;


        private void ShowClearbutton(bool show)
        {
            // Hides by moving the button 999999 units up in local space, so the object stays
            // active.
            clearButton.transform.localPosition = show ? clearButtonInitPos : Vector3.up * 999999;
        }
    }
}
