/*
 * Holds per-mask offsets as an editable asset. Each lookup scans maskCosmeticOffsetGroups in array
 * order and returns the first group whose mask matches, so duplicate masks resolve to the earliest
 * entry. A mask with no group gets defaultMaskCosmeticOffset for its position but a zero name
 * offset.
 */
using UnityEngine;

namespace Bowser.GameIntegration {
    [CreateAssetMenu(fileName = "MaskCosmeticOffsetConfig", menuName = "Bowser/Motherbrain/MaskCosmeticOffsetConfig")]
    public class MaskCosmeticOffsetConfig : ScriptableObject {
        [System.Serializable]
        public struct MaskCosmeticOffsetGroup {
            public DataKeys.MaskCosmetic mask;
            public Vector3 offset;
            public Vector3 nameOffset;
        }

        [SerializeField]
        private Vector3 defaultMaskCosmeticOffset;

        [SerializeField]
        private MaskCosmeticOffsetGroup[] maskCosmeticOffsetGroups;

        /// <summary>
        /// Uses a linear search; for an unlisted mask it returns the configured default rather than
        /// zero.
        /// </summary>
        public Vector3 GetMaskOffset(DataKeys.MaskCosmetic maskCosmetic) {
            foreach (MaskCosmeticOffsetGroup maskCosmeticOffsetGroup in maskCosmeticOffsetGroups) {
                if (maskCosmeticOffsetGroup.mask == maskCosmetic) {
                    return maskCosmeticOffsetGroup.offset;
                }
            }

            return defaultMaskCosmeticOffset;
        }

        /// <summary>
        /// Unlike GetMaskOffset, an unlisted mask yields Vector3.zero, which leaves the name where
        /// it was.
        /// </summary>
        public Vector3 GetNameOffsetDueToMask(DataKeys.MaskCosmetic maskCosmetic) {
            foreach (MaskCosmeticOffsetGroup maskCosmeticOffsetGroup in maskCosmeticOffsetGroups) {
                if (maskCosmeticOffsetGroup.mask == maskCosmetic) {
                    return maskCosmeticOffsetGroup.nameOffset;
                }
            }

            return Vector3.zero;
        }
    }
}
