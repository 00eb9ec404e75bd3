/*
 * Shows a monster stats panel while the board or its buy or lock button is touched, and hides it
 * shortly after the last touch ends. Touch events from all three grabbables feed one handler that
 * tracks which are touched. A non-empty set shows the visuals; an empty one starts a 0.1 second
 * countdown that Update runs down. Any Show call cancels a pending hide. UpdateLoreText fills the
 * header, the stat lines and a combined text of immunities, abilities and lore from a PieceStats
 * value.
 */
using System.Collections.Generic;
using Prototyping;
using TMPro;
using UnityEngine;

public class MonsterInfoBoard : MonoBehaviour
{
    [SerializeField] private Grabbable grabbable;
    [SerializeField] private Grabbable buyButton;
    [SerializeField] private Grabbable lockButton;
    [SerializeField] private GameObject visuals;
    [SerializeField] private TMP_Text headerText;
    [SerializeField] private TMP_Text attackDamageText;
    [SerializeField] private TMP_Text movementText;
    [SerializeField] private TMP_Text healthText;
    [SerializeField] private TMP_Text infoText;
    
    private float hideTimer = 0f;
    private bool shouldHide = false;
    
    private void Awake() {
        // Starts with the visuals off, before any touch is seen.
        Show(false);
    }

    private void OnEnable()
    {
        grabbable.OnLocalTouchStatusChanged += GrabbableOnLocalTouchStatusChanged;
        lockButton.OnLocalTouchStatusChanged += GrabbableOnLocalTouchStatusChanged;
        buyButton.OnLocalTouchStatusChanged += GrabbableOnLocalTouchStatusChanged;
        // Clearing on enable and disable drops earlier touches, so a release missed while disabled
        // cannot keep the panel shown.
        activeGrabbables.Clear();
    }
    
    private void OnDisable()
    {
        grabbable.OnLocalTouchStatusChanged -= GrabbableOnLocalTouchStatusChanged;
        lockButton.OnLocalTouchStatusChanged -= GrabbableOnLocalTouchStatusChanged;
        buyButton.OnLocalTouchStatusChanged -= GrabbableOnLocalTouchStatusChanged;
        activeGrabbables.Clear();
    }

    /// <summary>
    /// Currently touched grabbables, kept without duplicates so one release removes the entry.
    /// </summary>
    private List<Grabbable> activeGrabbables = new List<Grabbable>();
    private void GrabbableOnLocalTouchStatusChanged(Grabbable who, HandId handId, bool isLocalTouched)
    {
        if (isLocalTouched)
        {
            if (activeGrabbables.Contains(who) == false)
            {
                activeGrabbables.Add(who);
            }
        }
        else
        {
            activeGrabbables.Remove(who);
        }

        if (activeGrabbables.Count > 0)
        {
            Show(true);
        }
        else
        {
            HideWithDelay();
        }
    }

    private void HideWithDelay()
    {
        shouldHide = true;
        hideTimer = 0.1f;
    }

    public void Show(bool show)
    {
        shouldHide = false;
        visuals.SetActive(show);
    }

    private void Update()
    {
        if (!shouldHide) return;
        // At about 60 frames per second each frame subtracts roughly 0.0167, so the 0.1 second
        // delay ends after about six frames.
        if (!(hideTimer > 0)) return;
        
        hideTimer -= Time.deltaTime;
        if(hideTimer <= 0)
        {
            visuals.SetActive(false);
            shouldHide = false;
        }
    }

    public void UpdateLoreText(PVPShopViewBase.PieceStats stats)
    {
        infoText.text = "";
        headerText.text = stats.name;
        attackDamageText.text = "Attack damage: " + stats.attackDamage;
        movementText.text = "Movement: " + stats.moveRange;
        healthText.text = "Health " + stats.health;
        
        infoText.text = "Immunities: \n";
        // Names are joined by commas, with a newline after the last; Fire and Poison give "Fire,
        // Poison\n". With no immunities, nothing follows the header.
        for (int i = 0; i < stats.immunities.Count; i++)
        {
            infoText.text += stats.immunities[i];
            if (i < stats.immunities.Count - 1)
            {
                infoText.text += ", ";
            }
            else
            {
                infoText.text += "\n";
            }
        }

        infoText.text += "\nAbilities:\n";
        // Each ability becomes one line: its localized title, then " - " and the lowercased
        // localized description. Either part is skipped when its key is null or empty.
        foreach (var ability in stats.abilities)
        {
            if (string.IsNullOrEmpty(ability.titleLocalizedKey) == false)
            {
                infoText.text += Fidelity.Singleton.Singleton<Fidelity.Localization.Locale>.Instance.GetString(ability.titleLocalizedKey);
            }

            if (string.IsNullOrEmpty(ability.descrLocalizedKey) == false)
            {
                infoText.text += " - " + Fidelity.Singleton.Singleton<Fidelity.Localization.Locale>.Instance.GetString(ability.descrLocalizedKey).ToLower();
            }

            infoText.text += "\n";
        }

        infoText.text += "\nLore: \n";
        if (stats.lore != null)
        {
            infoText.text += stats.lore + "\n";
        }
    }
}
