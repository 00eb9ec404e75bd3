/*
 * Turns a single serialized icon object on or off on request.
 */
using UnityEngine;

public class AvatarTeamChatInfo : MonoBehaviour
{
    [SerializeField] GameObject icon;

    public void SetIconActive(bool active)
    {
        icon.SetActive(active);
    }
}
