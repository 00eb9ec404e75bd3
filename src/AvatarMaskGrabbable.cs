/*
 * Shows the rank-and-name label of the linked AvatarMaskRankAndName only while the grabbable is
 * touched by any hand; Start subscribes to touch changes and hides the label first.
 */
using Prototyping;
using UnityEngine;

public class AvatarMaskGrabbable : MonoBehaviour {
    
    public Grabbable grabbable;
    
    public AvatarMaskRankAndName avatarMaskRankAndName;

    private void Start() {
        grabbable.OnTouchStatusChanged += OnTouchStatusChanged;
        this.avatarMaskRankAndName.rankAndName.SetActive(false);
    }

    private void OnTouchStatusChanged(Grabbable who, HandId handid, bool status) {
        this.avatarMaskRankAndName.rankAndName.SetActive(status);
    }
}
