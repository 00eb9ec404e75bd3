/*
 * Shows one player's nameplate in the shop. A name goes into exactly one of two text elements,
 * localized or plain, and the other is deactivated so the two never show together. The status-sign
 * objects, highlight and portrait fields are public so other code can switch them directly, while
 * Hide and Show toggle the whole tag.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardShopNameTag : MonoBehaviour {
    
    [SerializeField] private TMP_Text playerName;
    [SerializeField] private TMP_Text localizedPlayerName;
    public GameObject shoppingSign;
    public GameObject finishedShoppingSign;
    public GameObject highlight;
    public GameObject placingUnitsSign;
    public GameObject readySign;
    public SpriteRenderer portraitRenderer;
    public Sprite unknownPortraitImage;

    public void SetPlayerName(string name, bool isLocalizedName) {
        if (isLocalizedName) {
            localizedPlayerName.text = name;
            localizedPlayerName.gameObject.SetActive(true);
            playerName.gameObject.SetActive(false);
        } else {
            playerName.text = name;
            playerName.gameObject.SetActive(true);
            localizedPlayerName.gameObject.SetActive(false);
        }
    }

    public void SetPlayerNameColor(Color newColor) {
        // Both texts are recoloured so the colour still holds after a later switch between a
        // localized and a plain name.
        playerName.color = newColor;
        localizedPlayerName.color = newColor;
    }

    public void Hide() {
        gameObject.SetActive(false);
    }

    public void Show() {
        gameObject.SetActive(true);
    }

    public void SetIsHighlighted(bool isHighlighted) {
        highlight.SetActive(isHighlighted);
    }
}
