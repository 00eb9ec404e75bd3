// Stand-in for Unity UI graphics (UnityEngine.UI): plain working replacement, keeps values and draws nothing.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [field: SerializeField] public virtual Color color { get; set; } = Color.white;
        [field: SerializeField] public virtual bool raycastTarget { get; set; } = true;
        public Vector4 raycastPadding { get; set; }
        [field: SerializeField] public virtual Material material { get; set; }
        public RectTransform rectTransform => transform as RectTransform;

        public CanvasRenderer canvasRenderer
        {
            get
            {
                var r = GetComponent<CanvasRenderer>();
                return r != null ? r : gameObject.AddComponent<CanvasRenderer>();
            }
        }

        // Nothing is drawn or laid out from graphics, so there is nothing to rebuild.
        public virtual void SetLayoutDirty() { }

        // True unless an enabled raycast filter on this object or a parent turns the point down.
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                foreach (var c in t.GetComponents<Component>())
                {
                    if (c is Behaviour b && !b.isActiveAndEnabled) continue;
                    if (c is ICanvasRaycastFilter filter && !filter.IsRaycastLocationValid(sp, eventCamera)) return false;
                }
            }
            return true;
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        private float fill = 1f;
        [field: SerializeField] public Sprite sprite { get; set; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class RawImage : MaskableGraphic
    {
        [field: SerializeField] public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        private string textValue = string.Empty;
        public virtual string text { get => textValue; set => textValue = value ?? string.Empty; }
    }

    public class Mask : UIBehaviour { }

    public class CanvasScaler : UIBehaviour
    {
        public float matchWidthOrHeight { get; set; }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
        // Nothing is laid out on screen, so no graphic is ever under a pointer.
        public virtual void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
    }
}
