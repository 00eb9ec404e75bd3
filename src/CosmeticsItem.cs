/*
 * Holds scene references for one cosmetics entry's text, button and sprite.
 */
using TMPro;
using UnityEngine;

public class CosmeticsItem : MonoBehaviour
{
    public TextMeshPro title;
    public TextMeshPro description;
    public ClickableButton button;
    public SpriteRenderer spriteRenderer;
}
