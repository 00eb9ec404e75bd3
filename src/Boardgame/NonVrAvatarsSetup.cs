/*
 * Provides hand and mask transforms for up to four avatar slots, taken from placement objects
 * assigned in the inspector. CheckPlacementData builds the lookup table once, either in Awake or
 * on the first getter call. It does this by finding Pivot/HandLeft, Pivot/HandRight and Pivot/Mask
 * under each placement object. The getters then read world position and rotation from the chosen
 * slot's transforms.
 */
namespace Boardgame
{
    using Fidelity.UnityMisc;
    using System;
    using UnityEngine;

    public class NonVrAvatarsSetup : MonoBehaviour
    {
        [Serializable]
        public struct AvatarPlacement
        {
            public Transform leftHand;
            public Transform rightHand;
            public Transform mask;
        }

        [SerializeField]
        private GameObject[] avatarsPlacement;

        private AvatarPlacement[] placementData;

        private void Awake()
        {
            CheckPlacementData();
        }

        private AvatarPlacement BuildPlacement(Transform parent)
        {
            AvatarPlacement placement = default;

            placement.leftHand = Find.ChildTransformByName(parent, "Pivot/HandLeft");
            placement.rightHand = Find.ChildTransformByName(parent, "Pivot/HandRight");
            placement.mask = Find.ChildTransformByName(parent, "Pivot/Mask");

            return placement;
        }

        public void GetPositionAndRotationLeftHand(int slot, out Vector3 position, out Quaternion rotation)
        {
            CheckPlacementData();
            position = placementData[slot].leftHand.position;
            rotation = placementData[slot].leftHand.rotation;
        }

        public void GetPositionAndRotationRightHand(int slot, out Vector3 position, out Quaternion rotation)
        {
            CheckPlacementData();
            position = placementData[slot].rightHand.position;
            rotation = placementData[slot].rightHand.rotation;
        }

        public void GetPositionAndRotationMask(int slot, out Vector3 position, out Quaternion rotation)
        {
            CheckPlacementData();
            position = placementData[slot].mask.position;
            rotation = placementData[slot].mask.rotation;
        }

        /// <summary>
        /// Unlike the other getters, it does not build the table first, so it depends on Awake
        /// having run.
        /// </summary>
        public AvatarPlacement GetPlacement(int slot)
        {
            return placementData[slot];
        }

        private void CheckPlacementData()
        {
            if(placementData != null)
                return;

            // The table always has four slots. Slots beyond the configured objects keep default
            // values with null transforms, and more than four objects would run past the end of
            // the array.
            placementData = new AvatarPlacement[4];

            for(int i = 0; i < avatarsPlacement.Length; ++i)
            {
                placementData[i] = BuildPlacement(avatarsPlacement[i].transform);
            }
        }
    }
}
