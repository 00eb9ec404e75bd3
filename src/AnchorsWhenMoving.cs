/*
 * Draws a guide from this object down to the board. When shown, it caches an anchor point under
 * its current position at the board tile's height. Each frame it places the anchor and two
 * midpoints on the line between the object and that cached point.
 */
using UnityEngine;
using Fidelity.UnityMisc;

public class AnchorsWhenMoving : MonoBehaviour
{
    public Prototyping.HandType hand;
    [HideInInspector] public Boardgame.BoardModel boardModel;

    Transform handSphere;
    Transform anchor;
    Transform mid1;
    Transform mid2;

    Vector3 anchorWorldPos;

    void Awake()
    {
        handSphere = Find.ComponentOnChild<Transform>(this, "HandSphere");
        mid1 = Find.ComponentOnChild<Transform>(this, "MidPoint1");
        mid2 = Find.ComponentOnChild<Transform>(this, "MidPoint2");
        anchor = Find.ComponentOnChild<Transform>(this, "Anchor");
    }

    public void Show(bool show)
    {
        gameObject.SetActive(show);

        if (show)
        {
            // Calc and cache anchor position when the indicator is made active
            
            var bm = this.boardModel;
            // Without a board or tile set the cached anchor is not updated, so the guide keeps
            // pointing at the last stored spot.
            if (bm==null || bm.tileSet==null) return;

            // Get board tile coordinates
            var coord = bm.GetTileCoordinatesAtLocalPos(this.transform.position);
            // Fallback height used when no tile exists under the object.
            float anchorPosY = 1.0f;

            if (bm.TileExist(coord))
            {
                anchorPosY = bm.GetLocalPosForTile(coord).y;
            }

            var localPos = this.transform.position;

            anchorWorldPos = new Vector3(localPos.x, anchorPosY, localPos.z);
        }
    }

    void Update()
    {
        var handPos = this.transform.position;

        var anchorPos = this.anchorWorldPos;
        var mid1Pos = Vector3.Lerp(handPos, anchorPos, 0.333f);
        var mid2Pos = Vector3.Lerp(handPos, anchorPos, 0.666f);

        anchor.position = anchorPos;
        mid1.position = mid1Pos;
        mid2.position = mid2Pos;
    }
}
