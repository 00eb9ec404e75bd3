/*
 * Per-book scene state shared with BookHandler: authored settings, cover and corner references,
 * and runtime values that BookHandler writes and reads, such as the page, the flip progress, the
 * opening amount, tween ids, the material and the page texture.
 */
using Bowser.Core;
using Photon.Pun;
using System;
using UnityEngine;

namespace Bowser
{
    public class BookData : MonoBehaviour
    {
        public BookId bookId;
        public bool preloadBookPages;
        public bool resetPageOnClose;
        /// <summary>
        /// Opening amount from 0 (closed) upward. While the book is held, Tick gives at most 1 -
        /// 20/90 ≈ 0.78, so the 0.76 default threshold sits just under the widest held opening.
        /// </summary>
        public float opening;
        public Transform frontCover;
        public Transform backCover;

        [Header("Audio")]
        public float openBookThreshold = 0.76f;
        public float closeBookThreshold;

        [HideInInspector]
        public Material material;

        [HideInInspector]
        public int currentPage = -1;

        /// <summary>
        /// LeanTween id of the running page-fall animation, or -1 when none has been started or the
        /// last one completed.
        /// </summary>
        [HideInInspector]
        public int pageFallingTween = -1;

        [HideInInspector]
        public int bookFallingTween = -1;

        [HideInInspector]
        public bool bookIsInLeftHand;
        
        public GrabbableData rightCornerGrabbable;
        public GrabbableData leftCornerGrabbable;
        public GrabbableData bookGrabbable;

        [HideInInspector]
        public Vector3 rightPosition;

        [HideInInspector]
        public Vector3 leftPosition;

        [HideInInspector]
        public Transform holderAvatarHead;

        public HandPoseDefinition bookClosedHandPose;

        [HideInInspector]
        public float progress;

        [HideInInspector]
        public int pageSpreads;

        public ColliderProxy bookFront;
        public ColliderProxy bookBack;

        public PhotonView photonView;
        public SkinnedMeshRenderer meshRenderer;
        public PhotonObservableProxy photonObservableProxy;

        public ObjectVisibilityData bookVisibility;

        [HideInInspector]
        public RenderTexture pageTexture;

        /// <summary>
        /// Set by BookHandler in its constructor and cleared in Stop; when null, the RPC below does
        /// nothing.
        /// </summary>
        public Action<BookData, int, float, float> onBookCatchupRPC;
        public Action<BookData, int> onBookPageFlipRPC;

        [PunRPC]
        public void BowserOnBookCatchupRPC(int currentPage, float progress, float opening)
        {
            onBookCatchupRPC?.Invoke(this, currentPage, progress, opening);
        }
    }
}
