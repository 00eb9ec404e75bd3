// Stand-in for Unity UI layout (UnityEngine.UI layout groups): plain working replacement that places child rects, draws nothing.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        private RectOffset paddingValue = new RectOffset();
        public RectOffset padding { get => paddingValue; set => paddingValue = value ?? new RectOffset(); }
        protected RectTransform rectTransform => transform as RectTransform;

        // Active children that take part in the layout, in sibling order.
        protected List<RectTransform> rectChildren
        {
            get
            {
                var list = new List<RectTransform>();
                for (int i = 0; i < transform.childCount; i++)
                    if (transform.GetChild(i) is RectTransform rt && rt.gameObject.activeInHierarchy) list.Add(rt);
                return list;
            }
        }

        // Child sizes come from their own rects, so there is nothing to gather first.
        public virtual void CalculateLayoutInputHorizontal() { }
        public abstract void SetLayoutHorizontal();
        internal abstract void SetLayoutVertical();

        // Places a child of the given size at an offset from this rect's top left corner along one axis.
        protected static void Place(RectTransform child, int axis, float offset, float size)
        {
            child.anchorMin = new Vector2(0f, 1f);
            child.anchorMax = new Vector2(0f, 1f);
            Vector2 sizeDelta = child.sizeDelta;
            sizeDelta[axis] = size;
            child.sizeDelta = sizeDelta;
            Vector2 p = child.anchoredPosition;
            p[axis] = axis == 0 ? offset + size * child.pivot.x : -offset - size * (1f - child.pivot.y);
            child.anchoredPosition = p;
        }
    }

    // Children in a row from the left, each keeping its own size.
    public class HorizontalLayoutGroup : LayoutGroup
    {
        public override void SetLayoutHorizontal()
        {
            float pos = padding.left;
            foreach (var child in rectChildren)
            {
                float width = child.sizeDelta.x;
                Place(child, 0, pos, width);
                pos += width;
            }
        }

        internal override void SetLayoutVertical()
        {
            foreach (var child in rectChildren) Place(child, 1, padding.top, child.sizeDelta.y);
        }
    }

    // Children in equal cells, row by row from the top left.
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

        private int constraintCountValue = 2;
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get => constraintCountValue; set => constraintCountValue = Mathf.Max(1, value); }

        private int Columns(int count)
        {
            if (constraint == Constraint.FixedColumnCount) return constraintCount;
            if (constraint == Constraint.FixedRowCount) return Mathf.Max(1, Mathf.CeilToInt(count / (float)constraintCount));
            float width = rectTransform != null ? rectTransform.rect.width : 0f;
            return Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
        }

        public override void SetLayoutHorizontal() => Arrange(0);
        internal override void SetLayoutVertical() => Arrange(1);

        private void Arrange(int axis)
        {
            var children = rectChildren;
            int columns = Columns(children.Count);
            float start = axis == 0 ? padding.left : padding.top;
            for (int i = 0; i < children.Count; i++)
            {
                int cell = axis == 0 ? i % columns : i / columns;
                Place(children[i], axis, start + cell * (cellSize[axis] + spacing[axis]), cellSize[axis]);
            }
        }
    }

    public static class LayoutRebuilder
    {
        // Lays out every active layout group under the rect at once, parents before children.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            foreach (var group in layoutRoot.GetComponentsInChildren<LayoutGroup>())
            {
                if (!group.isActiveAndEnabled) continue;
                group.CalculateLayoutInputHorizontal();
                group.SetLayoutHorizontal();
                group.SetLayoutVertical();
            }
        }
    }
}
