/*
 * Renders one ability as a flat 2D card: the frame for its category, the localized title and
 * description, the action-point cost, the art, a row of icons, and markers for replenish, disabled
 * and downed states. RenderAsAbility builds all of this from a CardUIModel and ends by calling
 * RenderAsDowned. RenderAsInactive and RenderAsDowned write the same frame and art materials, and
 * the inactive material takes precedence over the downed one. Many base-class hooks, such as burn,
 * trash and selection, have empty bodies here.
 */
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Cards;
using Fidelity.Localization;
using UnityEngine;
using UnityEngine.UI;
using Prototyping;
using Fidelity.UnityMisc;

public class Card2DGUI : CardUIBase
{
    [Header("Card Frame and Art")]
    [SerializeField] private Image classCardFrame;
    [SerializeField] private Image chestCardFrame;
    [SerializeField] private Image lampHolderCard;
    [SerializeField] private Image cardArt;
    [SerializeField] private Material inactiveMaterial;
    [SerializeField] private Material downedMaterial;
    
    [Header("Text")]
    [SerializeField] private LocalizedText titleText;
    [SerializeField] private TMPro.TextMeshProUGUI titleTextGUI;
    [SerializeField] private LocalizedText descriptionText;
    [SerializeField] private TMPro.TextMeshProUGUI descriptionTextGUI;

    [Header("ActionPoints")]
    [SerializeField]  private TMPro.TextMeshProUGUI apText;
    [SerializeField]  private Image apIcon;
    /// <summary>
    /// These sprites are indexed by the action-point cost, which is 0 or 1, so at least two sprites
    /// are needed.
    /// </summary>
    [SerializeField]  private Sprite[] apSprites;

    [Header("Replenishable & Disabled")]
    [SerializeField] private GameObject replenishableIcon;
    [SerializeField] private GameObject replenishingIcon;
    [SerializeField] private GameObject disabledIcon;
    [SerializeField] private GameObject downedIcon;

    [Header("Card Icons")]
    [SerializeField] private NonVRCardIcons cardIcons;

    [Header("Logic")]
    [SerializeField] private GameObject visualElements;

    private ICardIconDataProvider cardIconDataProvider = new CardIconDataProvider();
    private Ability ability;
    private Piece piece; 
    private bool isSetup;

    private void Awake()
    {
        if (!isSetup)
        {
            cardIconDataProvider = new CardIconDataProvider();
            isSetup = true;
        }
    }

    public override void DoBurnAnimation()
    {
    }

    /// <summary>
    /// This will be called every time our card is supposed to be changed or updated.
    /// Optimally, this function is called when the data (for example the burn counter) is changed instead of every frame,
    /// to reduce computational cost.
    /// </summary>
    public override void RenderAsAbility(CardUIModel cardUIModel)
    {
        this.ability = cardUIModel.ability;
        this.piece = cardUIModel.piece;
        
        // Exactly one frame is active for the chest, class and lamp-holder categories; any other
        // category leaves all three hidden.
        chestCardFrame.gameObject.SetActive(cardUIModel.cardCategory == CardCategory.ChestCard);
        classCardFrame.gameObject.SetActive(cardUIModel.cardCategory == CardCategory.ClassCard);
        lampHolderCard.gameObject.SetActive(cardUIModel.cardCategory == CardCategory.LampHolder);

        // A lamp-holder card shows only its frame. Text, cost, art, icons and status markers are
        // cleared, and the method returns before any ability data is read.
        if (cardUIModel.cardCategory == CardCategory.LampHolder)
        {
            titleText.ShowRawText("");
            descriptionText.ShowRawText("");

            apText.enabled = false;
            apIcon.enabled = false;

            cardArt.sprite = null;
            cardIcons.RenderIcons(new List<CardIconData>());
            replenishableIcon.SetActive(false);
            replenishingIcon.SetActive(false);
            disabledIcon.SetActive(false);

            downedIcon.SetActive(false);

            return;
        }


        //* languages attributes
        if (string.IsNullOrEmpty(cardUIModel.ability.titleLocalizedKey))
        {
            // A missing title key shows the raw ability key in the form "??? (key)", so the card
            // can still be identified.
            titleText.ShowRawText($"??? ({ability.abilityKey})");
        }
        else
        {
            titleText.ShowString(cardUIModel.ability.titleLocalizedKey);
        }

        if (string.IsNullOrEmpty(cardUIModel.ability.descrLocalizedKey))
        {
            descriptionText.ShowRawText("LOC ID NOT SET!");
        }
        else
        {
            descriptionText.ShowString(cardUIModel.ability.descrLocalizedKey);
        }


        //* action points
        int apCost = ability.costActionPoint ? 1 : 0;

        // The cost has only two values: 1 when the ability costs an action point, otherwise 0. The
        // same value picks the AP sprite.
        apText.enabled = true;
        apText.text = $"{apCost}";

        apIcon.enabled = true;
        apIcon.sprite = apSprites[apCost];
        
        cardArt.sprite = CardArtSpriteAtlas.GetSprite(ability.abilityKey);

        //* icons
        List<CardIconData> cardIconDataList = cardIconDataProvider.GetIconData(ability, piece);
        // The provider builds the icon data from both the ability and the piece, and RenderIcons
        // replaces whatever row was shown before.
        cardIcons.RenderIcons(cardIconDataList);

        //* card disabled/replenish
        replenishableIcon.SetActive(cardUIModel.isReplenishable);
        // A downed piece hides both the replenishing and the disabled markers, and a disabled card
        // also hides replenishing, so only the most severe state shows.
        replenishingIcon.SetActive(cardUIModel.isReplenishing && !cardUIModel.isDisabled && !cardUIModel.piece.IsDowned());
        disabledIcon.SetActive(cardUIModel.isDisabled && !cardUIModel.piece.IsDowned());

        // The downed styling applies only when a piece is present and the ability can't be used
        // while downed. The result drives both the marker and the materials.
        bool showUnavailableCard = !cardUIModel.ability.usableWhenDowned && piece != null && cardUIModel.piece.IsDowned();
        downedIcon.SetActive(showUnavailableCard);
        RenderAsDowned(showUnavailableCard);
    }

    public override void RenderAsCancel(bool cancel)
    {
        
    }

    public override void RenderAsPutBackInHand(bool showAsPutBack)
    {
        
    }

    public override void RenderAsSelectedInHand(bool isSelected)
    {
        
    }

    public override void RenderAsTrash(bool trash)
    {
        
    }

    public override void ResetBurn()
    {
        
    }

    public override void SetBurnAmount(float burn)
    {
        
    }

    public override void Show(bool show)
    {
        visualElements.SetActive(show);
    }

    public override void ShowUI(bool show)
    {
        
    }

    public override void RenderAsInactive(bool isInactive)
    {
        // Inactive wins first. Otherwise the downed material is used when the downed marker is on,
        // and materials are cleared in any other case. Because this reads downedIcon,
        // RenderAsAbility needs to have set that marker beforehand.
        Material material = isInactive ? inactiveMaterial
                          : downedIcon.activeSelf ? downedMaterial 
                          : null;
        classCardFrame.material = material;
        chestCardFrame.material = material;
        lampHolderCard.material = material;
        cardArt.material = material;
    }

    public void RenderAsDowned(bool isDowned)
    {
        // When the class frame already carries the inactive material, the downed look is skipped
        // so that it can't override the inactive state.
        if (classCardFrame.material == inactiveMaterial)
        {
            return;
        }

        Material material = isDowned ? downedMaterial : null;

        classCardFrame.material = material;
        chestCardFrame.material = material;
        cardArt.material = material;
    }
}
