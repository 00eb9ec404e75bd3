/*
 * At start, sets the card's back sprite to full white and gray intensity through a property block.
 * The renderer's existing block is read first, so its other overrides stay.
 */
using TMPro;
using UnityEngine;

public class WinScreenCosmeticCard : MonoBehaviour
{
    public TextMeshPro rankText;

    public TextMeshPro xpText;

    public Animator cardAnimator;

    public SpriteRenderer backSprite;

    public GameObject card;

    private MaterialPropertyBlock materialPropertyBlock;

    private void Start()
    {
        materialPropertyBlock = new MaterialPropertyBlock();
        backSprite.GetPropertyBlock(materialPropertyBlock);
        materialPropertyBlock.SetFloat("_WhiteIntensity", 1f);
        materialPropertyBlock.SetFloat("_GrayIntensity", 1f);
        backSprite.SetPropertyBlock(materialPropertyBlock);
    }
}
