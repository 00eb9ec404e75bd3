/*
 * Exposes the text label on which a shop card slot shows its price.
 */
using TMPro;
using UnityEngine;

public class CardShopCostSign : MonoBehaviour {
    public TMP_Text text;
}
