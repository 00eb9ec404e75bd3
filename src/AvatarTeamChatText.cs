/*
 * Holds inspector references to a label object and its rank and name text fields.
 */
using TMPro;
using UnityEngine;

public class AvatarTeamChatText : MonoBehaviour {
    public GameObject rankAndName;
    public TextMeshPro rankText;
    public TextMeshPro nameText;
}
