/*
 * Draws one ability card in 3D. Init looks up the card's child objects by path once, and
 * RenderAsAbility fills them from a CardUIModel: localized title and description, the action-point
 * icon, overlays, card art, dice and replenish icons, and a material chosen by category. The card
 * art is a sprite quad that ConvertCanvasRenderer creates in place of the UI Image icon, which is
 * then hidden. Hand feedback (put-back outline, cancel, trash, selection glow) is switched by
 * small methods. Burning writes a dissolve value and a grey tint to the card renderer through a
 * MaterialPropertyBlock; the value is either set directly or driven over 1.75 seconds by a
 * coroutine, and ResetBurn undoes it.
 */
using System.Collections;
using Boardgame.BoardEntities.Abilities;
using Fidelity.Localization;
using Fidelity.UnityMisc;
using UnityEngine;
using DataKeys;
using Photon.Pun;
using Prototyping;
using TMPro;
using UnityEngine.UI;

namespace Boardgame.Cards
{
    public class CardUI : CardUIBase
    {
        /// <summary>
        /// Chosen by SetMaterialBasedOnCardType: specialMat for class cards, normalMat for chest
        /// cards and for any other category.
        /// </summary>
        [SerializeField] private Material normalMat;
        [SerializeField] private Material specialMat;

        /// <summary>
        /// The main card mesh. It receives the category material and the burn property block, and
        /// it is hidden while the put-back outline shows.
        /// </summary>
        [SerializeField] private Renderer cardRenderer;

        private Ability ability;
        private DataKeys.AbilityKey abilityKey;
        private GameObject canvas;

        [HideInInspector]
        public Image icon;

        private LocalizedText headlineText;
        private LocalizedText descriptionText;
        public MeshRenderer apIcon;

        private TextMeshPro headlineTextGUI;
        private TextMeshPro descriptionTextGUI;
        private TextMeshPro actionPointCostTextGUI;

        private Image iconSlot0;
        private Image iconSlot1;
        private Image iconSlot2;

        private GameObject replenishingOverlay;
        private GameObject disabledOverlay;
        private GameObject cancel;
        private GameObject trash;

        private GameObject isSelectedGlow;

        private Renderer putBackOutline;

        // Card Art from sprites
        private GameObject cardArtQuad;
        private SpriteRenderer cardArtSpriteRenderer;
        
        /// <summary>
        /// Set by Init so the child lookups run only once, whichever of Awake or RenderAsAbility
        /// comes first.
        /// </summary>
        private bool isInitiated;

        public bool batchTest;

        private void Awake()
        {
            if (!isInitiated)
            {
                Init();
            }
        }

        /// <summary>
        /// Each path below is relative to this card and must match the prefab's hierarchy. The
        /// three icon slots, both overlays and the put-back outline start hidden, so the card shows
        /// nothing extra until RenderAsAbility decides.
        /// </summary>
        private void Init()
        {
            isInitiated = true;

            // find all child game objects
            canvas = Find.ChildByName(this, "Canvas");

            icon = Find.ComponentOnChild<Image>(this, "Canvas/Icon");
            headlineText = Find.ComponentOnChild<LocalizedText>(this, "Canvas/Headline(Mesh)");
            descriptionText = Find.ComponentOnChild<LocalizedText>(this, "Canvas/Stats(Mesh)");

            actionPointCostTextGUI = Find.ComponentOnChild<TextMeshPro>(this, "Canvas/APCost(Mesh)");

            // The TextMeshPro components sit on the same objects as the LocalizedText ones, and
            // the burn animation fades them directly through their alpha.
            headlineTextGUI = Find.ComponentOnGameObject<TextMeshPro>(headlineText.gameObject);
            descriptionTextGUI = Find.ComponentOnGameObject<TextMeshPro>(descriptionText.gameObject);

            replenishingOverlay = Find.ChildByName(this, "Canvas/ReplenishingOverlay");
            disabledOverlay = Find.ChildByName(this, "Canvas/DisabledOverlay");

            iconSlot0 = Find.ComponentOnChild<Image>(this, "Canvas/Icons/IconSlot0");
            iconSlot1 = Find.ComponentOnChild<Image>(this, "Canvas/Icons/IconSlot1");
            iconSlot2 = Find.ComponentOnChild<Image>(this, "Canvas/Icons/IconSlot2");

            iconSlot0.gameObject.SetActive(false);
            iconSlot1.gameObject.SetActive(false);
            iconSlot2.gameObject.SetActive(false);

            replenishingOverlay.SetActive(false);
            disabledOverlay.SetActive(false);

            cancel = Find.ChildByName(this, "Canvas/Cancel");
            trash = Find.ChildByName(this, "Canvas/Trash");

            isSelectedGlow = Find.ChildByName(this, "BackGroundGlow");

            putBackOutline = Find.ComponentOnChild<Renderer>(this, "PutBackOutline");
            putBackOutline.enabled = false;
        }

        public override void RenderAsAbility(CardUIModel model)
        {
            // Rendering can be requested before Awake has run, so initialisation is done here as
            // well.
            if (!isInitiated) {
                Init();
            }
            AbilityKey abilityKey = model.ability.abilityKey;
            this.abilityKey = abilityKey;

            // Fills the ability field that the text, cost and dice checks below read from.
            AbilityFactory.TryGetAbility(abilityKey, out ability);

            // When the title key is missing, the raw headline shows the ability key so the card
            // can still be identified.
            if (string.IsNullOrEmpty(ability.titleLocalizedKey)) {
                headlineText.ShowRawText($"??? ({abilityKey})");
            } else {
                headlineText.ShowString(ability.titleLocalizedKey);
            }

            if (string.IsNullOrEmpty(ability.descrLocalizedKey)) {
                descriptionText.ShowRawText("LOC ID NOT SET!");
            } else {
                descriptionText.ShowString(ability.descrLocalizedKey);
            }


            string apCostString = ability.costActionPoint ? "1" : "0";
            actionPointCostTextGUI.text = apCostString;

            // _MainTex_ST holds tiling in x,y and offset in z,w. A tiling of 0.5 shows half of the
            // icon texture: offset 0 picks the left half for cards that cost an action point, and
            // offset 0.5 picks the right half for free cards.
            var block = new MaterialPropertyBlock();
            if (ability.costActionPoint) {
                block.SetVector("_MainTex_ST", new Vector4(0.5f, 1.0f, 0.0f, 0.0f));
            }
            else {
                block.SetVector("_MainTex_ST", new Vector4(0.5f, 1.0f, 0.5f, 0.0f));
            }

            apIcon.SetPropertyBlock(block);

            // Disabled takes priority: a card that is both replenishing and disabled shows only
            // the disabled overlay.
            replenishingOverlay.SetActive(model.isReplenishing && !model.isDisabled);
            disabledOverlay.SetActive(model.isDisabled);

            // ==================================================
            // TMP of Icons Caching
            ConvertCanvasRenderer();
            // The sprite quad created just above replaces the UI Image, so the Image is hidden and
            // the quad's SpriteRenderer gets the art for this ability key.
            icon.gameObject.SetActive(false);
            cardArtSpriteRenderer.sprite = CardArtSpriteAtlas.GetSprite(abilityKey);
            // ==================================================

            bool diceDamage = ability.diceType != PrefabRegistries.DiceType.None;

            // Both flags can be true together, and RenderIcons then spreads them over two slots.
            RenderIcons(diceDamage, model.isReplenishable);

            SetMaterialBasedOnCardType(model.cardCategory);

            // Re-rendering a card clears any cancel or trash marker left over from a previous
            // drag.
            RenderAsCancel(false);
            RenderAsTrash(false);
        }

        /// <summary>
        /// Creates the art quad only the first time it is needed, under the icon's parent. It
        /// copies the icon's position and rotation, and the rect's width and height become the
        /// quad's x and y local scale, so the quad covers exactly where the Image was. The
        /// SpriteRenderer reference is refreshed on every call.
        /// </summary>
        private void ConvertCanvasRenderer()
        {
            // Unity's implicit bool conversion is false for an object that was never assigned or
            // has been destroyed, so a destroyed quad is rebuilt here.
            if (cardArtQuad == false) {
                cardArtQuad = Instantiate(CardArtSpriteAtlas.cardArtQuad);
                cardArtQuad.name = "CardArt";
                cardArtQuad.transform.SetParent(icon.transform.parent);
                cardArtQuad.transform.localScale = new Vector3(
                    icon.rectTransform.rect.width,
                    icon.rectTransform.rect.height, 1);
                cardArtQuad.transform.localPosition = icon.rectTransform.localPosition;
                cardArtQuad.transform.localRotation = icon.rectTransform.localRotation;

            }

            cardArtSpriteRenderer = cardArtQuad.GetComponent<SpriteRenderer>();
        }

        /// <summary>
        /// All slots are cleared first so stale icons from an earlier ability don't stay on. With
        /// dice damage and replenishable both true, slot 1 shows the dice and slot 2 the replenish
        /// icon. With only one true, that icon goes in slot 0. With neither, nothing shows.
        /// </summary>
        private void RenderIcons(bool diceDamage, bool isReplenishable)
        {
            iconSlot0.gameObject.SetActive(false);
            iconSlot1.gameObject.SetActive(false);
            iconSlot2.gameObject.SetActive(false);

            if (diceDamage & isReplenishable) {
                iconSlot1.gameObject.SetActive(true);
                iconSlot2.gameObject.SetActive(true);

                iconSlot1.sprite = CommonRegistry.Instance.cardIconDice;
                iconSlot2.sprite = CommonRegistry.Instance.cardIconReplenishable;

                return;
            }

            if (diceDamage | isReplenishable) {
                iconSlot0.gameObject.SetActive(true);
                iconSlot0.sprite = diceDamage ? CommonRegistry.Instance.cardIconDice : CommonRegistry.Instance.cardIconReplenishable;
            }
        }

        /// <summary>
        /// The outline and the card mesh are always set opposite to each other, so only one of them
        /// is visible.
        /// </summary>
        public override void RenderAsPutBackInHand(bool showAsPutaBack)
        {
            putBackOutline.enabled = showAsPutaBack;
            cardRenderer.enabled = !showAsPutaBack;
        }

        private void SetMaterialBasedOnCardType(CardCategory cardType)
        {
            if (cardType == CardCategory.ClassCard) {
                cardRenderer.material = specialMat;
            } else if (cardType == CardCategory.ChestCard) {
                cardRenderer.material = normalMat;
            } else {
                RG.LogWarn($"No material found for CardType {cardType.ToString()}. Using normalMaterial.");
                cardRenderer.material = normalMat;
            }
        }

        public override void RenderAsCancel(bool cancel)
        {
            this.cancel.SetActive(cancel);
        }

        public override void RenderAsTrash(bool trash)
        {
            this.trash.SetActive(trash);
        }

        public override void RenderAsSelectedInHand(bool isSelected)
        {
            isSelectedGlow.SetActive(isSelected);
        }

        public override void ShowUI(bool show)
        {
            // Hides the mesh and the canvas while the GameObject stays active, unlike
            // CardUIBase.Show, which deactivates the whole object.
            cardRenderer.enabled = show;
            canvas.SetActive(show);
        }

        /// <summary>
        /// Makes sure the art quad exists, then writes dissolve and tint to the card mesh. The
        /// value is clamped to 0..1 and the tint is a grey of 1 - burn; for example, burn 0.25
        /// gives dissolve 0.25 and colour (0.75, 0.75, 0.75). The new property block replaces any
        /// block set on cardRenderer before.
        /// </summary>
        public override void SetBurnAmount(float burn)
        {
            ConvertCanvasRenderer();
            burn = Mathf.Clamp01(burn);
            var block = new MaterialPropertyBlock();
            block.SetFloat("_Dissolve", burn);

            Color whiteish = new Color(1.0f - burn, 1.0f - burn, 1.0f - burn);
            block.SetColor("_Color", whiteish);

            cardRenderer.SetPropertyBlock(block);
        }
        
        public override void DoBurnAnimation()
        {
            StartCoroutine(BurnAnimation());
        }

        /// <summary>
        /// Runs for 1.75 seconds of frame time, with progress lerp = elapsed / 1.75. Text alpha is
        /// 1 - 2·lerp, so it reaches zero at lerp 0.5 (about 0.875 s), and the icon and art quad
        /// are hidden from that point on. For example, at 0.7 s lerp is 0.4, text alpha is 0.2, the
        /// icon is at 0.8 of white and burn is 0.4. The last frame clamps lerp to 1, which leaves
        /// the card fully dissolved.
        /// </summary>
        private IEnumerator BurnAnimation()
        {
            const float time = 1.75f;
            float elapsed = 0.0f;

            while (elapsed < time) {
                elapsed += Time.deltaTime;
                float lerp = Mathf.Clamp01(elapsed / time);
                headlineTextGUI.alpha = 1.0f - lerp * 2;
                descriptionTextGUI.alpha = 1.0f - lerp * 2;
                // Multiplying a colour by a float also scales its alpha, so the icon becomes
                // partly transparent as well as darker.
                icon.color = Color.white * (1.0f - lerp / 2);
                icon.enabled = lerp < 0.5f;
                cardArtQuad.SetActive(lerp < 0.5f);

                SetBurnAmount(lerp);
                yield return null;
            }

        }
        
        public override void ResetBurn()
        {
            // Undoes the burn animation's changes, including showing cardArtQuad again.
            headlineTextGUI.alpha = 1;
            descriptionTextGUI.alpha = 1;
            icon.color = Color.white;
            icon.enabled = true;
            // SetBurnAmount creates the art quad if it was never made, so the quad exists by the
            // next line.
            SetBurnAmount(0.0f);
            cardArtQuad.SetActive(true);
        }

        private void OnDestroy()
        {
            // Stops any LeanTween tweens still running on this card's GameObject.
            LeanTween.cancel(this.gameObject);
        }

        public override void RenderAsInactive(bool isInactive)
        {
        }
    }
}
