/*
 * Adds an inspector button, shown only in play mode, that opens the player menu on a free-standing
 * container placed in front of the local player's headset. The services it uses come from
 * EditorServiceLocator.
 */
using Bowser;
using InspectorToolkit;
using UnityEngine;

namespace Bowser.GameIntegration {
    public class EditorPlayerMenu : ILogicLifecycle<EditorPlayerMenu> {
        private const string OBJECT_NAME = "EditorPlayerMenuContainer";
        
        [ButtonMethod(PlayModeVisibility.PlayModeOnly, ButtonMethodDrawOrder.AfterAllOtherFields)]
        public void Show() {
            // Reuses a container with this name if one exists, so pressing the button again moves
            // the same object instead of adding another one.
            GameObject container = GameObject.Find(OBJECT_NAME);
            if(container == null)
            {
                container = new GameObject(OBJECT_NAME);
            }

            Transform playerMenuContainer = container.transform;
            var localPlayer = EditorServiceLocator.Get<LocalPlayer>();

            EditorServiceLocator.Get<MotherbrainPlayerMenu>().SetWristAttachment(playerMenuContainer);
            EditorServiceLocator.Get<MotherbrainPlayerMenu>().Show();

            Transform hmd = localPlayer.PlayerData.headset;
            Vector3 forward = hmd.forward;
            // Flattening keeps the menu level. For example, a forward of (0, 0.6, 0.8) becomes (0,
            // 0, 0.8), then (0, 0, 1), which puts the menu 1 unit ahead and 0.2 below the headset.
            forward.y = 0; // Project fwd onto flat plane.
            forward.Normalize();
            const float distance = 1f;
            var position = hmd.position + forward * distance + Vector3.down * 0.2f;
            playerMenuContainer.SetPositionAndRotation(position, Quaternion.LookRotation(forward));
            // Triples the container's scale.
            playerMenuContainer.localScale = Vector3.one * 3f;

        }
        
        /// <summary>
        /// Start has no setup work and just returns this instance. End does nothing.
        /// </summary>
        public EditorPlayerMenu Start() {
            return this;
        }

        public void End() {
           
        }
    }
}
