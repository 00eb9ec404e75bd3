/*
 * Holds inspector-assigned references for one side button, which MenuPageSideButton reads. Clear
 * destroys the renderer's per-instance material when the data is released.
 */
using Bowser.Interaction;
using UnityEngine;

namespace Bowser.GameIntegration {
    public class MenuPageSideButtonData : MonoBehaviour, IDataLifecycle {
        public Selectable3D selectable;
        public Animator animator;
        public Collider buttonCollider;
        public Collider selectedCollider;
        public SpriteRenderer iconFront;
        public SpriteRenderer iconBack;
        public Sprite defaultSprite;
        public Sprite highlightedSprite;
        /// <summary>
        /// MenuPageSideButton switches its sharedMaterial between enabledMaterial and
        /// disabledMaterial.
        /// </summary>
        public Renderer buttonRenderer;
        public Material disabledMaterial;
        public Material enabledMaterial;
        public void Clear() {
            Destroy(buttonRenderer.material);
        }
    }
}
