/*
 * Fills a panel, hidden from Awake onward, with a board piece's stats. Name, attack, movement and
 * health each go to their own text field. Immunities, localized abilities and lore are appended in
 * that order into one info text. Show toggles the whole panel through its visuals object.
 */
using Boardgame.BoardEntities.Abilities;
using Fidelity.Localization;
using TMPro;
using UnityEngine;

public class NonVRMonsterInfoBoard : MonoBehaviour
{
    [SerializeField]
    private GameObject visuals;
    [SerializeField]
    private TMP_Text headerText;
    [SerializeField]
    private TMP_Text attackDamageText;
    [SerializeField]
    private TMP_Text movementText;
    [SerializeField]
    private TMP_Text healthText;
    [SerializeField]
    private TMP_Text infoText;


    void Awake()
    {
        Show(false);
    }

    public void Show(bool show)
    {
        visuals.SetActive(show);
    }

    public void UpdateLoreText(PVPShopViewBase.PieceStats stats)
    {
        infoText.text = "";
        headerText.text = stats.name;
        attackDamageText.text = string.Concat("Attack damage: ", stats.attackDamage);
        movementText.text = string.Concat("Movement: ", stats.moveRange);
        healthText.text = "Health " + stats.health;

        // Immunity string
        infoText.text = "Immunities: \n"; 
        // Immunities are joined with ", " and the last one ends in a newline, so immunities A and
        // B give "A, B\n"; an empty list leaves only the header line.
        for (int i = 0; i < stats.immunities.Count; i++)
        {
            infoText.text += stats.immunities[i];
            if (i < stats.immunities.Count - 1)
                infoText.text += ", ";
            else
                infoText.text += "\n";
        }

        // Ability String
        infoText.text += "\nAbilities:\n";
        foreach (Ability a in stats.abilities)
        {
            // Each ability adds its localized title if it has a title key, then " - " and its
            // lowercased description if it has a description key, then a newline; an ability with
            // neither key still adds an empty line.
            if (!string.IsNullOrEmpty(a.titleLocalizedKey))
            {
                infoText.text += Locale.Instance.GetString(a.titleLocalizedKey);
            }

            if (!string.IsNullOrEmpty(a.descrLocalizedKey))
            {
                infoText.text += " - " + Locale.Instance.GetString(a.descrLocalizedKey).ToLower();
            }

            infoText.text += "\n";
        }

        // Lore string
        infoText.text += "\nLore: \n"; 
        // With null lore only the "Lore:" header remains.
        if (stats.lore != null)
            infoText.text += stats.lore + "\n";
    }
}
