/*
 * For every other occupied player slot, shows that slot's rank-and-name object only while some
 * laser anchor points near the slot's mask transform. masks and rankAndNames are indexed by slot,
 * and Update does nothing until Initialize supplies them.
 */
using UnityEngine;

public class VRHandAvatarPointer : MonoBehaviour
{
    private Transform[] masks;
    private AvatarMaskRankAndName[] rankAndNames;
    private Transform[] laserAnchors;
    
    private bool isInited;
    public void Initialize(Transform[] masks, AvatarMaskRankAndName[] rankAndNames, Transform[] laserAnchors)
    {
        this.masks = masks;
        this.rankAndNames = rankAndNames;
        this.laserAnchors = laserAnchors;

        isInited = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (!isInited)
        {
            return;
        }
        
        for (int index = 0; index < PlayerHub.MaxSlot; index++)
        {
            if (PlayerHub.MyPlayerSlot == index || !PlayerHub.SlotHasPlayer(index))
            {
                continue;
            }

            bool shouldBeVisible = false;
            for (int i = 0; i < laserAnchors.Length; i++)
            {
                var stickRayOrigin = new Ray(laserAnchors[i].position, laserAnchors[i].forward.normalized);
                // Crossing the unit direction with the offset gives the distance from the ray's
                // infinite line: an offset of (3,0,10) along (0,0,1) gives 3, which is under 5, so
                // the object is shown.
                shouldBeVisible = Vector3.Cross(stickRayOrigin.direction, (masks[index].position - stickRayOrigin.origin))
                                          .magnitude < 5 || shouldBeVisible;
            }
            rankAndNames[index].gameObject.SetActive(shouldBeVisible);
        }
    }
}
