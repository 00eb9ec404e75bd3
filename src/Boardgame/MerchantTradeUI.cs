using System;
using System.Collections.Generic;
using UnityEngine;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Cards;
using Fidelity.UnityMisc;
using DataKeys;
using Boardgame.Data;

namespace Boardgame
{
    /// <summary>
    /// Merchant trade panel: one requested card plus up to four offered cards, each laid on a slot
    /// whose portrait and colour show the player offering it.
    /// </summary>
    public class MerchantTradeUI : MerchantTradeUIBase
    {
        private GameContext gameContext;
        private const float cardScale = 1f;
        private Vector3 heightOffset = new Vector3(0f, 10f, 0f);
        private ClickableButton exitButton;
        private GameObject exitButtonGO;
        private GameObject TradeBox;
        public Transform cardSlotRequestedAnchor;
        /// <summary>
        /// Ten offered slots form triangular rows by player count: 1 slot for one player, 2 for
        /// two, 3 for three, 4 for four (1+2+3+4 = 10).
        /// </summary>
        public Transform[] cardSlotOfferedAnchor = new Transform[10];
        public Card cardRequested;
        /// <summary>
        /// One offered card per possible player; the card count caps the supported player count at
        /// four.
        /// </summary>
        public Card[] cardOffered = new Card[4];

        public GameObject[] playerIconGO = new GameObject[10];
        public SpriteRenderer[] playerIcon = new SpriteRenderer[10];
        public SpriteRenderer[] playerIconColor = new SpriteRenderer[10];

        private const string pathExitButtion = "ShopBG/ExitButton";
        private const string pathCardSlotRequestedAnchor = "ShopBG/CardSlotRequestedAnchor";
        private const string pathCardSlotOfferedAnchor = "ShopBG/CardSlotOfferedAnchor";
        private const string pathTradeBox = "ShopBG/TradeBox";

        private const string pathPlayerIconGO = "PlayerTag";
        private const string pathPlayerIcon = "PlayerTag/PlayerPortraitFrame/PlayerPortrait";
        private const string pathPlayerIconColor = "PlayerTag/PlayerPortraitFrame/Color";

        public override void Init(GameContext gameContext, Action cancelTrade)
        {
            this.gameContext = gameContext;

            Transform thisTransform = transform;

            exitButton = Find.ComponentOnChild<ClickableButton>(thisTransform, pathExitButtion);
            exitButtonGO = exitButton.gameObject;

            TradeBox = Find.ChildByName(thisTransform, pathTradeBox);
            TradeBox.SetActive(false);

            cardSlotRequestedAnchor = Find.ChildByName(thisTransform, pathCardSlotRequestedAnchor).transform;

            // Slot children are named with the index appended, so slot 7 is looked up as
            // "ShopBG/CardSlotOfferedAnchor7".
            for (int i = 0; i < 10; i++)
            {
                //slots
                cardSlotOfferedAnchor[i] = Find.ChildByName(thisTransform, pathCardSlotOfferedAnchor + i).transform;

                //player icons and colors
                playerIconGO[i] = Find.ChildByName(cardSlotOfferedAnchor[i], pathPlayerIconGO);
                playerIcon[i] = Find.ComponentOnChild<SpriteRenderer>(cardSlotOfferedAnchor[i], pathPlayerIcon);
                playerIconColor[i] = Find.ComponentOnChild<SpriteRenderer>(cardSlotOfferedAnchor[i], pathPlayerIconColor);
            }

            var colorConfigProvider = CommonRegistry.Instance.colorConfigs;
            for (int j = 0; j < 4; j++)
            {
                // Row starts are the triangular numbers 0, 1, 3, 6; row j holds j+1 slots.
                int offset = -1; // index can't be negative so out of range error if offset is not set
                switch (j) // each new player count needs a new row of icons, so we cant just 0-index instead each 0-index is an offset into the next row of icons
                {
                    case 0: offset = 0; break;
                    case 1: offset = 1; break;
                    case 2: offset = 3; break;
                    case 3: offset = 6; break;
                }

                // set the icon color for the playercount
                for (int i = 0, limit = j + 1; i < limit; ++i)
                {
                    // Pre-colours every row with piece index 0; ArrangeOfferedCards later
                    // overwrites the colours of the row in use.
                    playerIconColor[i + offset].color = colorConfigProvider.GetColorForPlayerSlot(i, 0);
                }
            }

            //set up cards
            //card A is the card that the player requested
            cardRequested = CreateCard(cardSlotRequestedAnchor);
            cardRequested.GameObject.SetActive(true);

            //the other cards are the offered cards
            for (int i = 0; i < 4; i++)
            {
                // Offered cards start under the panel root and are reparented onto slot anchors
                // when the panel is arranged.
                cardOffered[i] = CreateCard(transform);
                cardOffered[i].GameObject.SetActive(true);
            }

            // The cancel callback is run when the exit button is pressed.
            exitButton.InitButton(0, "CANCEL", cancelTrade, false);
        }

        public override void OnTradeInteractionStarted(AbilityKey requestedCard, AbilityKey[] offeredCards, LevelMerchant merchant, PlayerId currentTradingPlayerId)
        {
            // Floats the panel 10 units above the merchant's lowest grid tile.
            transform.position = gameContext.boardModel.GetLocalPosForTile(merchant.MyPiece.gridPos.min) + heightOffset;

            // Arranged before the panel is shown so stale slots from an earlier player count are
            // never visible.
            ArrangeOfferedCards();

            gameObject.SetActive(true);

            // Only the trading player gets a cancel button; others only watch the trade.
            exitButtonGO.SetActive(PlayerHub.MyPlayerID == currentTradingPlayerId);
            
            ICardCategoryProvider cardCategoryProvider = gameContext.cardCategoryProvider;
            
            //we're creating invalid items that don't exist on any player, so we need to supply the card category from Card Category Provider
            cardRequested.SetAbility(new Inventory.Item() { abilityKey = requestedCard }, cardCategoryProvider.GetCardCategory(requestedCard)); 
            // Assumes offeredCards holds at least four entries; a shorter array throws here.
            for (int i = 0; i < 4; i++)
            {
                cardOffered[i].SetAbility(new Inventory.Item() { abilityKey = offeredCards[i] }, cardCategoryProvider.GetCardCategory(offeredCards[i]));
            }

            // Cancelling first stops a running hide tween whose completion would deactivate the
            // panel after it was reopened.
            LeanTween.cancel(gameObject);
            LeanTween.scale(gameObject, Vector3.one, 0.4f).setEaseOutElastic();
        }

        public override void Hide(bool playAnimation = true)
        {
            LeanTween.cancel(gameObject);
            if (playAnimation)
            {
                // Deactivation waits for the shrink to finish so the animation remains visible.
                LeanTween.scale(gameObject, Vector3.zero, 0.4f).setEaseInQuart().addOnComplete(() => gameObject.SetActive(false));
            }
            else
            {
                // Zero scale makes the next show start its grow tween from nothing.
                gameObject.transform.localScale = Vector3.zero;
                gameObject.SetActive(false);
            }
        }

        private Card CreateCard(Transform parent)
        {
            GameObject cardPrefab = CommonRegistry.Instance.cardPrefab;
            GameObject clonedCard = UnityEngine.Object.Instantiate(cardPrefab, parent);
            clonedCard.transform.localPosition = Vector3.zero;
            clonedCard.transform.localScale = new Vector3(cardScale, cardScale, cardScale);
            return Card.BuildNpcUiCard(clonedCard);
        }

        public override void OnHeldCardChanged(DataKeys.AbilityKey cardHeld)
        {
            // When the held card is the requested one, the trade box replaces the requested card
            // on its pedestal.
            bool shouldHideCardPedestal = (cardHeld == cardRequested.GetAbility());
            TradeBox.SetActive(shouldHideCardPedestal);
            cardRequested.GameObject.SetActive(!shouldHideCardPedestal);
        }

        public override Transform GetCardTradeTransform()
        {
            return cardSlotRequestedAnchor;
        }

        /// <summary>
        /// Shows one offered card per player piece and fills the matching icon row; the card for
        /// pieces[i] sits in slot iconOffset+i.
        /// </summary>
        public override void ArrangeOfferedCards()
        {
            List<Piece> pieces = gameContext.pieceAndTurnController.GetPlayerPieces();
            int playerCount = pieces.Count;

            // each new player count needs a new row of icons, so we cant just 0-index instead each 0-index is an offset into the next row of icons
            // AND we cant just use the coloridx from registry because each 0-offset row should match it's color index, so we would go out of bounds
            //     but more importantly we want each icon of a row to match the color of that row of icons
            int iconOffset = -1;
            // Any count outside 1 to 4 leaves iconOffset at -1, so the first index below is out of
            // range instead of silently using a wrong row.
            switch(playerCount)
            {
                case 1: iconOffset = 0; break;
                case 2: iconOffset = 1; break;
                case 3: iconOffset = 3; break;
                case 4: iconOffset = 6; break;
            }

            // Cards past the player count are hidden, e.g. with three players card 3 is off and
            // cards 0 to 2 use slots 3, 4 and 5.
            for (int i = 0, limit = cardOffered.Length; i < limit; ++i)
            {
                var cardTransform = cardOffered[i].Transform;

                bool isActive = i < playerCount;
                cardOffered[i].GameObject.SetActive(isActive);
                // only update portraits for activated cards 
                if (isActive)
                {
                    // set the icon portrait
                    playerIcon[i + iconOffset].sprite = GetPortrait(pieces[i].boardPieceId);

                    // lookup info about the player, which we use to color their icon
                    gameContext.pieceAndTurnController.TryGetPlayerSlotFromPieceId(pieces[i].networkID, out int playerIdx);
                    // Return values are ignored; a failed lookup leaves the out value at whatever
                    // the method assigned.
                    gameContext.pieceAndTurnController.TryGetPlayerPieceIndexFromPieceId(pieces[i].networkID, out int pieceIdx);

                    // set the icon color
                    // NOTE: GetColorForPlayerSlot needs a 0-index player idx, as well as the piece idx
                    playerIconColor[i + iconOffset].color = CommonRegistry.Instance.colorConfigs.GetColorForPlayerSlot(playerIdx, pieceIdx);

                    // anchor the card to a certain transform, so that the card scales as intended
                    cardTransform.parent = cardSlotOfferedAnchor[iconOffset + i];
                    cardTransform.localPosition = Vector3.zero;
                    cardTransform.localScale = new Vector3(cardScale, cardScale, cardScale);
                    cardTransform.localRotation = Quaternion.identity;
                }
            }

            // only show the icons that match the player count
            for (int i = 0, limit = playerIconGO.Length; i < limit; ++i)
            {
                // enable all icons of the current player count
                bool isActive = i >= iconOffset && i < iconOffset + playerCount;
                // Only the current row is visible, e.g. with two players icons 1 and 2 are on.
                playerIconGO[i].SetActive(isActive);
            }
        }

        private Sprite GetPortrait(DataKeys.BoardPieceId boardPieceId)
        {
            var artConfig = gameContext.commonRegistry.cosmeticsArtConfigRegistry;
            return artConfig.GetProfilePicture(boardPieceId);
        }

        public override void OnVRCameraTilted(float tiltAngle)
        {
            // Tilts the panel about its X axis to follow the VR camera tilt.
            transform.localRotation = Quaternion.Euler(tiltAngle, 0, 0);
        }
    }
}
