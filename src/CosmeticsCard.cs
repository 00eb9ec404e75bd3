/*
 * Scene references for one cosmetics card: sprite, title, button, selection marker.
 */
using TMPro;
using UnityEngine;

public class CosmeticsCard : MonoBehaviour
{
  public SpriteRenderer spriteRenderer;
  public TextMeshPro title;
  public ClickableButton button;
  public GameObject selected;
}
