using UnityEngine;
using UnityEngine.UI;

namespace Boardgame
{
    /// <summary>
    /// Shows one sprite on this object, through a UI Image on a canvas or a SpriteRenderer in the
    /// world, whichever the object carries.
    /// </summary>
    public class SpriteManagerBase : MonoBehaviour
    {
        public virtual void UpdateSprite(Sprite sprite)
        {
            var image = GetComponent<Image>();
            if (image != null) image.sprite = sprite;
            var spriteRenderer = GetComponent<SpriteRenderer>();
            if (spriteRenderer != null) spriteRenderer.sprite = sprite;
        }

        public virtual void SetSpriteVisibility(bool visible)
        {
            gameObject.SetActive(visible);
        }
    }
}
