/*
 * Adapts the shared avatar controller for non-VR players. Every frame it poses the hands of non-VR
 * avatars, and it poses their masks on request, using pose data from nonVrAvatars. When settings
 * ask for it, it docks the local player's head. It also decides whether another avatar's mask is
 * drawn for the camera. Init must run before the mask checks, because it caches the settings and
 * table bounds they read. A mask is hidden when the camera is not in front of it. A VR avatar at
 * the table is also hidden when it is too close or when its mask covers the centre of the screen.
 */
using Boardgame.NonVR.Avatars;
using Prototyping;
using UnityEngine;

namespace Boardgame.NonVR
{
    public class NonVrAvatarController : AvatarController
    {
        [SerializeField]
        private bool debug;
        private NonVrSettings settings;
        /// <summary>
        /// A cube 45 units on a side centred on the world origin, so it reaches 22.5 units along
        /// each axis.
        /// </summary>
        private Bounds tableAreaBounds;
        private const float tableAreaSize = 45f;

        public override void Init()
        {
            base.Init();

            settings = gameContext.nonVr.settings;
            tableAreaBounds = new Bounds(Vector3.zero, Vector3.one * tableAreaSize);
        }

        protected override void ResetAvatar()
        {
            base.ResetAvatar();
            // Only on non-VR platforms is the camera reset to sit at its parent's origin.
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                RG.ActiveCamera.transform.localPosition = Vector3.zero;
                RG.ActiveCamera.transform.localRotation = Quaternion.identity;
            }
        }

        public override void OnPlayerSlotRecieved()
        {
            base.OnPlayerSlotRecieved();

            // -1 means no slot has been assigned yet, so nothing is docked.
            int mySlot = PlayerHub.MyPlayerSlot;

            if (mySlot > -1)
            {
                // Four slots are hard-coded, so avatars must hold at least four entries.
                for (int i = 0; i < 4; i++)
                {
                    bool isMySlot = i == mySlot;

                    // DockedNetworkFace is removed from every slot first, so only the local slot
                    // can end up with one.
                    avatars[i].headContainer.DestroyComponent<DockedNetworkFace>();

                    if (isMySlot && gameContext.nonVr.settings.avatarMaskDocked == true)
                    {
                        // The local head swaps its network face for a docked face at the
                        // container's origin, hides its rank and name, and is handed to the
                        // settings.
                        avatars[i].headContainer.DestroyComponent<NetworkFace>();

                        avatars[i].headContainer.transform.localPosition = Vector3.zero;

                        var dockedFace = avatars[i].headContainer.AddComponent<DockedNetworkFace>();
                        dockedFace.SetGameContext(gameContext);

                        avatars[i].faceCameraRankAndName.enabled = false;

                        settings.AssignLocalAvatarHead(avatars[i].headContainer.transform);
                    }
                }
            }
        }

        protected override void Update()
        {
            base.Update();

            // All four slots are posed every frame; UpdateAvatarHandsOrientation skips the slots
            // it cannot use.
            for (int i = 0; i < 4; i++)
            {
                UpdateAvatarHandsOrientation(i);
            }
        }

        protected override void UpdateAvatarMaskAndHandsOrientation(int slot)
        {
            UpdateAvatarHandsOrientation(slot);
            UpdateAvatarMaskOrientation(slot);
        }

        private void UpdateAvatarHandsOrientation(int slot)
        {
            // -1 (no slot) is treated as slot 0.
            if (slot == -1)
                slot = 0;

            // Only non-VR avatars take hand poses from nonVrAvatars; other avatars keep their own
            // hand transforms.
            if (slot >= avatars.Length ||
                MotherbrainGlobalVars.IsNonVRPlatform(avatars[slot].platform) == false)
                return;

            if (avatars[slot].handLeft == null || avatars[slot].handRight == null)
                return;

            {
                Vector3 position;
                Quaternion rotation;

                nonVrAvatars.GetPositionAndRotationLeftHand(slot, out position, out rotation);

                avatars[slot].handLeft.transform.SetPositionAndRotation(position, rotation);
            }

            {
                Vector3 position;
                Quaternion rotation;

                nonVrAvatars.GetPositionAndRotationRightHand(slot, out position, out rotation);

                avatars[slot].handRight.transform.SetPositionAndRotation(position, rotation);
            }
        }


        private void UpdateAvatarMaskOrientation(int slot)
        {
            if (slot == -1)
                slot = 0;

            if (MotherbrainGlobalVars.IsNonVRPlatform(avatars[slot].platform) == false)
                return;

            Vector3 position;
            Quaternion rotation;

            nonVrAvatars.GetPositionAndRotationMask(slot, out position, out rotation);

            avatars[slot].headContainer.transform.SetPositionAndRotation(position, rotation);
        }

        protected override bool ShowMaskCheck(Avatar avatar)
        {
            // The camera position is moved into the head's local space; a z of 0.03 or less means
            // the camera is not in front of the mask, so it is hidden.
            var maskPositionInCameraSpace = avatar.headContainer.transform.InverseTransformPoint(RG.ActiveCamera.transform.position);

            if (maskPositionInCameraSpace.z <= 0.03f)
            {
                return false;
            }

            return ShowMaskAdditionalCheck(avatar);
        }

        protected bool ShowMaskAdditionalCheck(Avatar avatar)
        {
            // Non-VR avatars, and heads outside the table area, are always shown.
            if (MotherbrainGlobalVars.IsNonVRPlatform(avatar.platform) || !tableAreaBounds.Contains(avatar.headContainer.transform.position))
            {
                return true;
            }

            // The distance is scaled by the head's world x scale. Example: 2 units at scale 0.5
            // gives 1, which is then compared with hideAvatarMinDistance.
            float distToMask = Vector3.Distance(RG.ActiveCamera.transform.position, avatar.headContainer.transform.position) * avatar.headContainer.transform.lossyScale.x;

            if (distToMask < settings.hideAvatarMinDistance)
            {
                return false;
            }

            var wMesh = avatar.avatarSkinSwapper.maskMeshRenderer;
            var maskScreenPos = wMesh.bounds.GetBoundsCornersOnScreen(RG.ActiveCamera);

            // The centre zone is a square whose side is the screen height times
            // hideAvatarMaskCenterArea. Example: 1080 × 0.2 gives a half-size of 108 and a
            // 216-pixel square around ScreenCenter.
            float halfScreenSize = settings.ScreenSize.y * settings.hideAvatarMaskCenterArea * 0.5f;
            float x = settings.ScreenCenter.x;
            float y = settings.ScreenCenter.y;

            Vector3[] centerRect = new Vector3[]
            {
                new Vector3(x + halfScreenSize, y + halfScreenSize),
                new Vector3(x - halfScreenSize, y + halfScreenSize),
                new Vector3(x + halfScreenSize, y - halfScreenSize),
                new Vector3(x - halfScreenSize, y - halfScreenSize),
            };

            // Both rectangles are built with the same helpers, so the overlap test compares like
            // with like.
            Rect maskArea = new Rect(maskScreenPos.GetBoundsCenterOnScreen(), maskScreenPos.GetBoundsSizeOnScreen());
            Rect centerArea = new Rect(centerRect.GetBoundsCenterOnScreen(), centerRect.GetBoundsSizeOnScreen());

            // A mask that overlaps the centre zone is hidden.
            return !centerArea.Overlaps(maskArea);
        }
    }
}
