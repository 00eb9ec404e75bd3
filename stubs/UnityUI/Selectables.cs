// Stand-in for Unity UI controls (UnityEngine.UI selectables): plain working replacement, draws nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Selectable turns a left press into a selection and a move into selecting a neighbour, found
    /// through explicit links or the automatic direction search, always through
    /// EventSystem.current. Button invokes onClick and Toggle flips isOn on a left click or a
    /// submit, only while active and interactable. A Toggle registers in its group while enabled,
    /// and the group turns the others off when one comes on. Slider clamps its value, maps the
    /// pointer's position along its click rect to normalizedValue and steps along its axis on
    /// moves; ScrollRect maps normalized positions onto content.anchoredPosition.
    /// </summary>
    [Serializable]
    public struct Navigation
    {
        [Flags]
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };

        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
    }

    [Serializable]
    public class AnimationTriggers
    {
        public string normalTrigger { get; set; } = "Normal";
        public string highlightedTrigger { get; set; } = "Highlighted";
        public string pressedTrigger { get; set; } = "Pressed";
        public string selectedTrigger { get; set; } = "Selected";
        public string disabledTrigger { get; set; } = "Disabled";
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler, IMoveHandler
    {
        private bool interactableValue = true;

        [field: SerializeField] public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        public AnimationTriggers animationTriggers { get; set; } = new AnimationTriggers();
        public Animator animator => GetComponent<Animator>();

        // Turning a control off also drops it from the selection.
        public bool interactable
        {
            get => interactableValue;
            set
            {
                if (interactableValue == value) return;
                interactableValue = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
            }
        }

        // Interactable when set so and no enabled canvas group above forbids it.
        public virtual bool IsInteractable()
        {
            if (!interactableValue) return false;
            // Unlike Unity, a canvas group that ignores parent groups does not stop this walk, so
            // a non-interactable group further up still blocks.
            for (var t = transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable) return false;
            }
            return true;
        }

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        // A left press selects the control.
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            // Unity also requires a navigation mode other than None before selecting on press;
            // this stub selects regardless.
            if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }

        // A move (arrow keys, stick) selects the neighbour in that direction.
        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Left: next = FindSelectableOnLeft(); break;
                case MoveDirection.Right: next = FindSelectableOnRight(); break;
                case MoveDirection.Up: next = FindSelectableOnUp(); break;
                case MoveDirection.Down: next = FindSelectableOnDown(); break;
            }
            if (next != null && next.IsActive() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(next.gameObject, eventData);
        }

        public virtual Selectable FindSelectableOnLeft() => navigation.mode == Navigation.Mode.Explicit ? navigation.selectOnLeft
            : (navigation.mode & Navigation.Mode.Horizontal) != 0 ? FindSelectable(transform.rotation * Vector3.left) : null;
        public virtual Selectable FindSelectableOnRight() => navigation.mode == Navigation.Mode.Explicit ? navigation.selectOnRight
            : (navigation.mode & Navigation.Mode.Horizontal) != 0 ? FindSelectable(transform.rotation * Vector3.right) : null;
        public virtual Selectable FindSelectableOnUp() => navigation.mode == Navigation.Mode.Explicit ? navigation.selectOnUp
            : (navigation.mode & Navigation.Mode.Vertical) != 0 ? FindSelectable(transform.rotation * Vector3.up) : null;
        public virtual Selectable FindSelectableOnDown() => navigation.mode == Navigation.Mode.Explicit ? navigation.selectOnDown
            : (navigation.mode & Navigation.Mode.Vertical) != 0 ? FindSelectable(transform.rotation * Vector3.down) : null;

        // Automatic navigation: from the edge of this rect in the direction, the active interactable selectable that lies most
        // nearly in that direction and nearest (the largest dot / squared distance) is chosen.
        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            Vector3 localDir = Quaternion.Inverse(transform.rotation) * dir;
            Vector3 pos = transform.TransformPoint(PointOnRectEdge(transform as RectTransform, localDir));
            float maxScore = float.NegativeInfinity;
            Selectable best = null;
            foreach (var sel in FindObjectsOfType<Selectable>())
            {
                if (sel == this || !sel.IsActive() || !sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None) continue;
                var selRect = sel.transform as RectTransform;
                Vector3 selCenter = selRect != null ? (Vector3)selRect.rect.center : Vector3.zero;
                Vector3 toSel = sel.transform.TransformPoint(selCenter) - pos;
                float dot = Vector3.Dot(dir, toSel);
                if (dot <= 0) continue;
                float score = dot / toSel.sqrMagnitude;
                if (score > maxScore) { maxScore = score; best = sel; }
            }
            return best;
        }

        private static Vector3 PointOnRectEdge(RectTransform rect, Vector2 dir)
        {
            if (rect == null) return Vector3.zero;
            if (dir != Vector2.zero) dir /= Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
            var r = rect.rect;
            return r.center + new Vector2(r.size.x * dir.x * 0.5f, r.size.y * dir.y * 0.5f);
        }

        /// <summary>
        /// These bodies are empty here, while Unity's track whether the pointer is inside, down or
        /// the control selected, which drives its colour or animation transitions.
        /// </summary>
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        private void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        private bool on;
        private ToggleGroup toggleGroup;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group
        {
            get => toggleGroup;
            set
            {
                if (toggleGroup != null) toggleGroup.Unregister(this);
                toggleGroup = value;
                if (value != null && IsActive())
                {
                    value.Register(this);
                    if (on) value.NotifyOn(this);
                }
            }
        }

        public bool isOn { get => on; set => Set(value, true); }

        // In a group, turning one on turns the others off, and the last one on stays on.
        private void Set(bool value, bool sendCallback)
        {
            if (on == value) return;
            on = value;
            if (toggleGroup != null && toggleGroup.isActiveAndEnabled && IsActive())
            {
                if (on || !toggleGroup.AnyOn())
                {
                    on = true;
                    toggleGroup.NotifyOn(this);
                }
            }
            if (sendCallback) onValueChanged.Invoke(on);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (toggleGroup != null)
            {
                toggleGroup.Register(this);
                if (on) toggleGroup.NotifyOn(this);
            }
        }

        protected override void OnDisable()
        {
            if (toggleGroup != null) toggleGroup.Unregister(this);
            base.OnDisable();
        }

        private void InternalToggle()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
    }

    public class ToggleGroup : UIBehaviour
    {
        private readonly List<Toggle> toggles = new List<Toggle>();

        internal void Register(Toggle toggle) { if (!toggles.Contains(toggle)) toggles.Add(toggle); }
        internal void Unregister(Toggle toggle) => toggles.Remove(toggle);
        internal bool AnyOn() => toggles.Any(t => t.isOn);

        internal void NotifyOn(Toggle toggle)
        {
            // Unity's group throws if the toggle passed is not registered in it; this one turns
            // the others off regardless.
            foreach (var t in toggles.ToArray())
                if (t != toggle) t.isOn = false;
        }
    }

    public class Slider : Selectable, IDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        private float minValueField;
        private float maxValueField = 1f;
        private bool wholeNumbersField;
        protected float m_Value;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        [field: SerializeField] public RectTransform fillRect { get; set; }
        [field: SerializeField] public RectTransform handleRect { get; set; }
        [field: SerializeField] public Direction direction { get; set; }
        public float minValue { get => minValueField; set { minValueField = value; Set(m_Value, true); } }
        public float maxValue { get => maxValueField; set { maxValueField = value; Set(m_Value, true); } }
        public bool wholeNumbers { get => wholeNumbersField; set { wholeNumbersField = value; Set(m_Value, true); } }

        public virtual float value
        {
            get => wholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value, true);
        }

        public float normalizedValue
        {
            get => Mathf.Approximately(minValue, maxValue) ? 0f : Mathf.InverseLerp(minValue, maxValue, value);
            set => this.value = Mathf.Lerp(minValue, maxValue, value);
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        // Clamps to [minValue, maxValue] (rounded for whole numbers); listeners hear only real changes.
        protected virtual void Set(float input, bool sendCallback = true)
        {
            float newValue = Mathf.Clamp(input, minValue, maxValue);
            if (wholeNumbers) newValue = Mathf.Round(newValue);
            if (m_Value == newValue) return;
            // Unlike Unity's slider, a change here never repositions fillRect or handleRect.
            m_Value = newValue;
            if (sendCallback) onValueChanged.Invoke(newValue);
        }

        private int Axis => direction == Direction.LeftToRight || direction == Direction.RightToLeft ? 0 : 1;
        private bool Reverse => direction == Direction.RightToLeft || direction == Direction.TopToBottom;
        private float StepSize => wholeNumbers ? 1f : (maxValue - minValue) * 0.1f;

        private bool MayDrag(PointerEventData eventData) => IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left;

        // The rect the pointer is measured along: the handle's container, else the fill's, else the slider's own.
        private RectTransform ClickRect => handleRect != null && handleRect.parent is RectTransform h ? h
            : fillRect != null && fillRect.parent is RectTransform f ? f : transform as RectTransform;

        // The pointer's place along the rect (in the slider's direction) gives the value.
        private void UpdateDrag(PointerEventData eventData)
        {
            // Unity's slider uses only the handle's or the fill's container and ignores the drag
            // when both are missing, whereas this one falls back to its own rect.
            var clickRect = ClickRect;
            if (clickRect == null || clickRect.rect.size[Axis] <= 0f) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(clickRect, eventData.position, eventData.pressEventCamera, out var local)) return;
            local -= clickRect.rect.position;
            float val = Mathf.Clamp01(local[Axis] / clickRect.rect.size[Axis]);
            normalizedValue = Reverse ? 1f - val : val;
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            base.OnPointerDown(eventData);
            // A press on the handle jumps the value to the pointer here too, whereas Unity's keeps
            // the grab offset within the handle and leaves the value unchanged on such a press.
            UpdateDrag(eventData);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (MayDrag(eventData)) UpdateDrag(eventData);
        }

        // Moving along the slider's axis steps the value (a tenth of the range, or 1 for whole numbers) when nothing is
        // to select that way; other moves navigate.
        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) { base.OnMove(eventData); return; }
            switch (eventData.moveDir)
            {
                case MoveDirection.Left when Axis == 0 && FindSelectableOnLeft() == null: Set(Reverse ? value + StepSize : value - StepSize); break;
                case MoveDirection.Right when Axis == 0 && FindSelectableOnRight() == null: Set(Reverse ? value - StepSize : value + StepSize); break;
                case MoveDirection.Up when Axis == 1 && FindSelectableOnUp() == null: Set(Reverse ? value - StepSize : value + StepSize); break;
                case MoveDirection.Down when Axis == 1 && FindSelectableOnDown() == null: Set(Reverse ? value + StepSize : value - StepSize); break;
                default: base.OnMove(eventData); break;
            }
        }

        // With automatic navigation the slider's own axis steps the value instead of leaving it.
        public override Selectable FindSelectableOnLeft() => navigation.mode == Navigation.Mode.Automatic && Axis == 0 ? null : base.FindSelectableOnLeft();
        public override Selectable FindSelectableOnRight() => navigation.mode == Navigation.Mode.Automatic && Axis == 0 ? null : base.FindSelectableOnRight();
        public override Selectable FindSelectableOnUp() => navigation.mode == Navigation.Mode.Automatic && Axis == 1 ? null : base.FindSelectableOnUp();
        public override Selectable FindSelectableOnDown() => navigation.mode == Navigation.Mode.Automatic && Axis == 1 ? null : base.FindSelectableOnDown();
    }

    public class ScrollRect : UIBehaviour
    {
        private Vector2 normalized = new Vector2(0f, 1f);

        [field: SerializeField] public RectTransform content { get; set; }
        [field: SerializeField] public RectTransform viewport { get; set; }

        public float horizontalNormalizedPosition { get => GetNormalizedPosition(0); set => SetNormalizedPosition(value, 0); }
        public float verticalNormalizedPosition { get => GetNormalizedPosition(1); set => SetNormalizedPosition(value, 1); }

        private RectTransform viewRect => viewport != null ? viewport : transform as RectTransform;

        // How much of the content along an axis lies outside the view.
        private float Hidden(int axis)
        {
            if (content == null || viewRect == null) return 0f;
            return axis == 0 ? content.rect.width - viewRect.rect.width : content.rect.height - viewRect.rect.height;
        }

        // The content hangs from the top left of the view: horizontal 0 and vertical 1 show its start,
        // the other ends show its hidden remainder. Content that fits keeps the value last set.
        private float GetNormalizedPosition(int axis)
        {
            float hidden = Hidden(axis);
            // Unity's returns 0 or 1 here, from where the view sits against the content, rather
            // than the last value set.
            if (hidden <= 0f) return normalized[axis];
            Vector2 p = content.anchoredPosition;
            return axis == 0 ? Mathf.Clamp01(-p.x / hidden) : Mathf.Clamp01(1f - p.y / hidden);
        }

        private void SetNormalizedPosition(float value, int axis)
        {
            normalized[axis] = value;
            float hidden = Hidden(axis);
            if (hidden <= 0f) return;
            Vector2 p = content.anchoredPosition;
            if (axis == 0) p.x = -value * hidden; else p.y = (1f - value) * hidden;
            content.anchoredPosition = p;
        }
    }
}
