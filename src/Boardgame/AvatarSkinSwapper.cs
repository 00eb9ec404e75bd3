/*
 * Replaces an avatar's gloves and mask with fresh instances of given prefabs. Each swap
 * instantiates the prefab under the old object's parent, destroys the old object and stores the
 * new one in the same field, so later swaps act on whatever is current. The glove swap also hands
 * each new glove's Animator to its HandGesture.
 */
using UnityEngine;

namespace Boardgame
{
    /// <summary>
    /// Script to swap out gloves and masks.
    /// </summary>
    public class AvatarSkinSwapper : MonoBehaviour
    {
        // Assigned references
        public GameObject leftHand;
        public HandGesture leftHandGesture;

        public GameObject rightHand;
        public HandGesture rightHandGesture;

        public GameObject mask;
        public MeshRenderer maskMeshRenderer;

        public void SwapGloves(GameObject newLeftGlove, GameObject newRightGlove)
        {
            // Instantiate the new glove prefabs and bind their animators to the hand gestures

            var tempInstance = Instantiate(newLeftGlove, leftHand.transform.parent, false);
            // The new instance is created first, while the old object and its parent are still
            // valid; Unity carries out Destroy at the end of the frame.
            Destroy(leftHand.gameObject);
            // cache
            leftHand = tempInstance;
            // GetComponent looks only on the new glove's root object, so the prefab needs its
            // Animator there.
            var newAnimatorLeft = leftHand.GetComponent<Animator>();
            leftHandGesture.SetAnimator(newAnimatorLeft);

            tempInstance = Instantiate(newRightGlove, rightHand.transform.parent, false);
            Destroy(rightHand.gameObject);
            // cache
            rightHand = tempInstance;
            var newAnimatorRight = rightHand.GetComponent<Animator>();
            rightHandGesture.SetAnimator(newAnimatorRight);
        }

        public void SwapMask(GameObject newMask)
        {
            var tempInstance = Instantiate(newMask, mask.transform.parent, false);
            Destroy(mask.gameObject);
            // cache
            mask = tempInstance;
            // Reassigned so the renderer field points at the new mask and not at the destroyed
            // one.
            maskMeshRenderer = tempInstance.GetComponent<MeshRenderer>();
        }
    }
}
