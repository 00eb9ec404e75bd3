/*
 * Holds inspector references to a label object and its rank and name text fields.
 */
using TMPro;
using UnityEngine;

public class AvatarMaskRankAndName : MonoBehaviour {
    public GameObject rankAndName;
    public TextMeshPro rankText;
    public TextMeshPro nameText;
}
