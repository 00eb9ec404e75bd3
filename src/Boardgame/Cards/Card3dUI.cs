/*
 * Renders one ability card in 3D from a CardUIModel and handles its transient visual states.
 * RenderAsAbility is the main entry point. It stores the model's ability and piece for later icon
 * building, then fills the text, action-point and status elements, or blanks them all for a lamp
 * holder. It also creates a fresh card-art quad, picks the card mesh by category and clears the
 * cancel and trash markers. The other RenderAs methods each toggle one overlay and can be called
 * in any order afterwards. Burning is driven through a material property block on the card
 * renderer. The active touch collider follows the global controller tracking type through an event
 * subscribed in Start and removed in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Cards;
using DataKeys;
using Fidelity.Localization;
using Fidelity.UnityMisc;
using Prototyping;
using TMPro;
using UnityEngine;

namespace Boardgame.Cards {
    public class Card3dUI : CardUIBase {
        
        /// <summary>
        /// Interaction collider for controllers; it is enabled only while hand tracking is off (see
        /// UpdateActiveInteractionCollider and ShowUI).
        /// </summary>
        [SerializeField] private Collider coll;
        /// <summary>
        /// Collider used instead of coll while hand tracking is active.
        /// </summary>
        [SerializeField] private Collider collHandTracking;
        [SerializeField] private Mesh classCardMesh;
        [SerializeField] private Mesh chestCardMesh;
        [SerializeField] private GameObject cardElements;
        [SerializeField] private CardIconArrayUI cardIconArrayUI;
        [SerializeField] private Transform cardArtPlaceholderTf;
        [SerializeField] private LocalizedText titleText;
        [SerializeField] private TextMeshPro titleTextGUI;
        [SerializeField] private LocalizedText descriptionText;
        [SerializeField] private TextMeshPro descriptionTextGUI;
        [SerializeField] private GameObject apElements;
        [SerializeField] private TextMeshPro apCostTextGUI;
        [SerializeField] private GameObject apCostIcon;
        [SerializeField] private GameObject apFreeIcon;
        [SerializeField] private GameObject replenishIcon;
        [SerializeField] private GameObject replenishArtCover;
        [SerializeField] private GameObject replenishableIcon;
        [SerializeField] private GameObject disabledIcon;
        [SerializeField] private GameObject disabledArtCover;
        [SerializeField] private GameObject cancel;
        [SerializeField] private GameObject trash;
        [SerializeField] private Renderer putBackOutline;
        [SerializeField] private MeshRenderer cardRenderer;
        [SerializeField] private MeshFilter cardRendererMeshFilter;
        [SerializeField] private GameObject lampHolderCard;
        /// <summary>
        /// Set by RenderAsAbility and read by RenderIcons, so the icons reflect the most recently
        /// rendered model.
        /// </summary>
        private Ability ability;
        private Piece piece;
        [SerializeField] private GameObject backgroundGlow;
        [SerializeField] private GameObject inactiveFilter;
        [SerializeField] private GameObject downedFilter;
        [SerializeField] private Material defaultMaterial;
        [SerializeField] private Material downedMaterial;
        /// <summary>
        /// Current art quad created by InstantiateCardArt; it is replaced on each non-lamp render
        /// and hidden part-way through the burn animation.
        /// </summary>
        private GameObject cardArtQuad;
        private SpriteRenderer cardArtSpriteRenderer;
        private Material cardArtSpriteRendererDefaultMaterial;

        /// <summary>
        /// Builds the icon list from the stored ability and piece; see RenderIcons.
        /// </summary>
        private ICardIconDataProvider cardIconDataProvider = new CardIconDataProvider();

        public bool IsHandTrackingTouchable { get; set; }

        /// <summary>
        /// Matches the collider to the current tracking type and subscribes so later switches
        /// update it; OnDestroy removes the subscription.
        /// </summary>
        private void Start() {
            UpdateActiveInteractionCollider();
            MotherbrainGlobalVars.OnControllerTrackingTypeChanged += UpdateActiveInteractionCollider;
        }

        /// <summary>
        /// Lamp-holder cards show no text, cost, status or icons of their own, while every other
        /// category gets full ability content. The category mesh switch and the cancel/trash reset
        /// run after both branches, so a card reused from another state ends with those overlays
        /// off.
        /// </summary>
        public override void RenderAsAbility(CardUIModel model) {
            ability = model.ability;
            piece = model.piece;
            if (model.cardCategory == CardCategory.LampHolder) {
                titleText.ShowString("");
                descriptionText.ShowRawText("");
                apCostTextGUI.text = "";
                apFreeIcon.SetActive(false);
                apCostIcon.SetActive(false);
                ToggleReplenishing(false, false);
                ToggleDisabled(false);
                replenishableIcon.SetActive(false);
                cardIconArrayUI.ShowIcons(new List<CardIconData>());
                if (cardArtSpriteRenderer) {
                    cardArtSpriteRenderer.sprite = null; // it is initially shown by the lamp prefab, so we clear it here.
                }
                RenderAsDowned(false);
            }
            else {
                // by not destroying these components, we get some level of graceful degradation
                // and can use it when debugging
                if (string.IsNullOrEmpty(model.ability.titleLocalizedKey)) {
                    titleText.ShowRawText($"??? ({ability.abilityKey})");
                }
                else {
                    titleText.ShowString(model.ability.titleLocalizedKey);
                }

                if (string.IsNullOrEmpty(model.ability.descrLocalizedKey)) {
                    descriptionText.ShowRawText("LOC ID NOT SET!");
                }
                else {
                    descriptionText.ShowString(model.ability.descrLocalizedKey);
                }
                // The cost is either one action point or none; the number and exactly one of the
                // free/cost icons are set from the same flag.
                string apCostStr = ability.costActionPoint ? "1" : "0";
                apCostTextGUI.text = apCostStr;
                apFreeIcon.SetActive(!ability.costActionPoint);
                apCostIcon.SetActive(ability.costActionPoint);
                ToggleReplenishing(model.isReplenishing, model.isDisabled);
                ToggleDisabled(model.isDisabled);
                // A disabled card hides the replenishable marker, just as ToggleReplenishing hides
                // the replenishing marker.
                replenishableIcon.SetActive(model.isReplenishable && !model.isDisabled);
                // The quad must exist before its sprite is set on the next line and before
                // RenderAsDowned tints it.
                InstantiateCardArt();
                cardArtSpriteRenderer.sprite = CardArtSpriteAtlas.GetSprite(ability.abilityKey);
                RenderIcons();
                // Downed styling applies only when the ability can't be used while downed and
                // there is a piece that is downed. With no piece the card is never shown downed,
                // and && short-circuits so IsDowned is not called on a null piece.
                bool isDowned = !model.ability.usableWhenDowned && piece != null && model.piece.IsDowned();
                RenderAsDowned(isDowned);
            }
            // Runs after the branch, so a lamp holder switches to the lamp-holder object instead
            // of the card mesh.
            SwitchRenderedCardCategory(model.cardCategory);
            RenderAsCancel(false);
            RenderAsTrash(false);
        }

        /// <summary>
        /// Disabled takes priority: the replenishing icon and art cover appear only when the card
        /// is replenishing and not disabled.
        /// </summary>
        private void ToggleReplenishing(bool isReplenishing, bool isDisabled) {
            replenishIcon.SetActive(isReplenishing && !isDisabled);
            replenishArtCover.SetActive(isReplenishing && !isDisabled);
        }

        private void ToggleDisabled(bool isDisabled) {
            disabledIcon.SetActive(isDisabled);
            disabledArtCover.SetActive(isDisabled);
        }

        /// <summary>
        /// Replaces the art quad with a new instance of the atlas prefab laid over the placeholder.
        /// It is parented under cardElements at sibling index 0 and given the placeholder's local
        /// position, rotation and x/y scale, with z fixed at 1. The sprite renderer reference is
        /// refreshed so later sprite and tint updates reach the new quad.
        /// </summary>
        private void InstantiateCardArt() {
            if (cardArtQuad != null) Destroy(cardArtQuad); // Prevent old card art from showing in the case of an underlying race condition.
            cardArtQuad = Instantiate(CardArtSpriteAtlas.cardArtQuad);
            cardArtQuad.name = "CardArt";
            cardArtQuad.transform.SetParent(cardElements.transform);
            cardArtQuad.transform.SetSiblingIndex(0);
            cardArtQuad.transform.localScale = new Vector3(cardArtPlaceholderTf.localScale.x, cardArtPlaceholderTf.localScale.y, 1f);
            cardArtQuad.transform.localPosition = cardArtPlaceholderTf.localPosition;
            cardArtQuad.transform.localRotation = cardArtPlaceholderTf.localRotation;
            cardArtSpriteRenderer = cardArtQuad.GetComponent<SpriteRenderer>();
            cardArtSpriteRendererDefaultMaterial = cardArtSpriteRenderer.material;
        }

        private void RenderIcons() {
            List<CardIconData> cardIconDataList = cardIconDataProvider.GetIconData(ability, piece);
            cardIconArrayUI.ShowIcons(cardIconDataList);
        }

        /// <summary>
        /// The put-back state turns the outline green and hides the card contents; otherwise the
        /// outline is white and the contents are shown.
        /// </summary>
        public override void RenderAsPutBackInHand(bool showAsPutaBack) {
            if (showAsPutaBack) {
                putBackOutline.materials[0].color = Color.green;
            }
            else {
                putBackOutline.materials[0].color = Color.white;
            }
            cardElements.SetActive(!showAsPutaBack);
        }

        /// <summary>
        /// Chooses between the chest and class card meshes, or swaps the mesh renderer for the
        /// lamp-holder object. For example, ChestCard gives the chest mesh with the renderer on and
        /// the lamp object off. LampHolder turns the renderer off and the lamp object on; the class
        /// mesh is assigned but not drawn.
        /// </summary>
        private void SwitchRenderedCardCategory(CardCategory cardCategory) {
            bool showChest, showLampHolder;
            switch (cardCategory) {
                case CardCategory.ClassCard:
                    showChest = false;
                    showLampHolder = false;
                    break;
                case CardCategory.ChestCard:
                    showChest = true;
                    showLampHolder = false;
                    break;
                case CardCategory.LampHolder:
                    showChest = false;
                    showLampHolder = true;
                    break;
                // Any other category, including None, falls back to the chest mesh and logs a
                // warning.
                default:
                    RG.LogWarn($"No mesh found for CardCategory {cardCategory}. Using Chest card mesh.");
                    showChest = true;
                    showLampHolder = false;
                    break;
            }
            cardRendererMeshFilter.sharedMesh = showChest ? chestCardMesh : classCardMesh;
            cardRenderer.enabled = !showLampHolder;
            lampHolderCard.SetActive(showLampHolder);
        }

        public override void RenderAsCancel(bool cancel) {
            this.cancel.SetActive(cancel);
        }

        public override void RenderAsTrash(bool trash) {
            this.trash.SetActive(trash);
        }

        public override void RenderAsSelectedInHand(bool isSelected) {
            backgroundGlow.SetActive(isSelected);
        }

        /// <summary>
        /// The outline is the inverse of the card contents, so it is visible when the UI is hidden.
        /// </summary>
        public override void ShowUI(bool show) {
            // plainly disabling the renderer component would nod work for the putBackOutline, since that is a layer2 object
            putBackOutline.enabled = !show;
            cardElements.SetActive(show);
            // Reapplies the tracking-based rule to the controller collider only; collHandTracking
            // keeps whatever UpdateActiveInteractionCollider last set.
            coll.enabled = !MotherbrainGlobalVars.IsUsingHandTracking();
        }

        public override void RenderAsInactive(bool isInactive) {
            inactiveFilter.SetActive(isInactive);
        }

        /// <summary>
        /// Swaps the card material and tints the art sprite. Both null checks let this run on a
        /// lamp-holder card or before any art quad exists.
        /// </summary>
        public void RenderAsDowned(bool isDowned) {
            downedFilter.SetActive(isDowned);
            if (cardRenderer != null) {
                cardRenderer.material = isDowned ? downedMaterial : defaultMaterial;
            }
            if (cardArtSpriteRenderer != null) {
                // The art tint comes from the downed material's _Tint colour, so the art and the
                // card darken alike.
                Color downedColor = downedMaterial.GetColor("_Tint");
                downedColor.a = 1f; // the tint color's alpha shouldn't affect the sprite's alpha
                cardArtSpriteRenderer.color = isDowned ? downedColor : Color.white;
            }
        }

        /// <summary>
        /// The burn value is clamped to 0..1 and drives both the dissolve amount and a grey that
        /// darkens as the burn rises. For example, burn 0.25 gives colour (0.75, 0.75, 0.75) and
        /// burn 1 gives black. A property block overrides these values on this renderer without
        /// changing the shared material.
        /// </summary>
        public override void SetBurnAmount(float burn) {
            burn = Mathf.Clamp01(burn);
            MaterialPropertyBlock mpb = new MaterialPropertyBlock();
            mpb.SetFloat("_Dissolve", burn);
            Color color = new Color(1f - burn, 1f - burn, 1f - burn);
            mpb.SetColor("_Color", color);
            cardRenderer.SetPropertyBlock(mpb);
        }

        public override void DoBurnAnimation() {
            StartCoroutine(BurnAnimation());
        }

        /// <summary>
        /// Runs for 1.75 s with t = elapsed / 1.75. Text alpha is 1 - 2t, so it reaches 0 at t =
        /// 0.5 (about 0.875 s) and stays at or below 0 after that. Icons and AP elements disappear
        /// from t = 0.3 (about 0.525 s) and the art from t = 0.5. On the last frame t is clamped to
        /// 1, which leaves the card fully dissolved.
        /// </summary>
        private IEnumerator BurnAnimation() {
            float time = 1.75f;
            float elapsed = 0f;
            while (elapsed < time) {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / time);
                titleTextGUI.alpha = 1f - (t * 2f);
                descriptionTextGUI.alpha = 1f - (t * 2f);

                // Hide elements
                cardArtQuad.SetActive(t < 0.5f);
                cardIconArrayUI.gameObject.SetActive(t < 0.3f);
                apElements.SetActive(t < 0.3f);
                SetBurnAmount(t);
                yield return null;
            }
        }

        /// <summary>
        /// Restores text alpha, icons, AP elements and the burn property block to the unburnt
        /// state.
        /// </summary>
        public override void ResetBurn() {
            cardIconArrayUI.gameObject.SetActive(true);
            apElements.SetActive(true);
            titleTextGUI.alpha = 1f;
            descriptionTextGUI.alpha = 1f;
            SetBurnAmount(0f);
        }

        /// <summary>
        /// Exactly one of the two colliders is enabled, chosen by the current tracking type.
        /// </summary>
        private void UpdateActiveInteractionCollider() {
            bool isUsingHandTracking = MotherbrainGlobalVars.IsUsingHandTracking();
            collHandTracking.enabled = isUsingHandTracking;
            coll.enabled = !isUsingHandTracking;
        }

        /// <summary>
        /// Cancels LeanTween tweens on this object and unsubscribes, so the static event no longer
        /// calls into a destroyed card.
        /// </summary>
        private void OnDestroy() {
            LeanTween.cancel(gameObject);
            MotherbrainGlobalVars.OnControllerTrackingTypeChanged -= UpdateActiveInteractionCollider;
        }
    }
}
