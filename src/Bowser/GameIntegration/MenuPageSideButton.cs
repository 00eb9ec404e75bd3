/*
 * Drives one side button of a menu page from its MenuPageSideButtonData. The constructor
 * subscribes hover and click handlers on the Selectable3D, and Start sets the initial icon.
 * Select, Unselect, Enable and Disable then switch animator flags, colliders, interactability and
 * material. The hovered and selected flags together pick the icon sprite. End destroys the
 * renderer's material, which Unity instantiates when Renderer.material is read.
 */
using Bowser.Interaction;
using System;
using UnityEngine;

namespace Bowser.GameIntegration {
    public class MenuPageSideButton : ILogicLifecycle<MenuPageSideButton> {
        private readonly MenuPageSideButtonData data;
        /// <summary>
        /// Parameter hashes are computed once per instance and reused by every SetBool call.
        /// </summary>
        private readonly int hoverHash = Animator.StringToHash("Hover");
        private readonly int selectHash = Animator.StringToHash("Select");
        private bool hovered, selected;

        public MenuPageSideButton(MenuPageSideButtonData data, Action onButtonPressed) {
            this.data = data;
            data.selectable.AddOnHoverEnter(OnHoverStart);
            data.selectable.AddOnHoverExit(OnHoverEnd);
            data.selectable.AddOnClicked(onButtonPressed);
        }

        public MenuPageSideButton Start() {
            UpdateIcon();
            return this;
        }

        public void End() {
            UnityEngine.Object.Destroy(data.buttonRenderer.material);
        }

        /// <summary>
        /// A selected button stops taking input and swaps to selectedCollider. OnHoverEnd clears
        /// the hover flag, yet the icon stays highlighted because selected is already true.
        /// </summary>
        public void Select() {
            selected = true;
            data.animator.SetBool(selectHash, selected);
            data.selectable.IsInteractable = false;
            data.buttonCollider.enabled = false;
            data.selectedCollider.enabled = true;
            OnHoverEnd();
        }

        public void Unselect() {
            selected = false;
            data.animator.SetBool(selectHash, selected);
            data.selectable.IsInteractable = true;
            data.buttonCollider.enabled = true;
            data.selectedCollider.enabled = false;
            UpdateIcon();
        }

        public void Enable() {
            data.buttonRenderer.sharedMaterial = data.enabledMaterial;
            data.selectable.IsInteractable = true;
        }

        public void Disable() {
            data.buttonRenderer.sharedMaterial = data.disabledMaterial;
            data.selectable.IsInteractable = false;
        }

        private void OnHoverStart() {
            hovered = true;
            data.animator.SetBool(hoverHash, true);
            UpdateIcon();
        }

        private void OnHoverEnd() {
            hovered = false;
            data.animator.SetBool(hoverHash, false);
            UpdateIcon();
        }

        private void UpdateIcon() {
            // Either flag highlights the icon: hovered false with selected true still shows
            // highlightedSprite, and both false shows defaultSprite on front and back.
            bool highlightIcon = hovered || selected;
            data.iconFront.sprite = highlightIcon ? data.highlightedSprite : data.defaultSprite;
            data.iconBack.sprite = highlightIcon ? data.highlightedSprite : data.defaultSprite;
        }
    }
}
