/*
 * Pairs one card icon type with the text field that shows its value.
 */
using Boardgame.Cards;
using TMPro;
using UnityEngine;

public class NonVRCardIcon : MonoBehaviour
{
    public CardIconType iconType;

    public TextMeshProUGUI iconText;
}
