using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using Boardgame.Cards;
using Boardgame.NonVR.Ui;
using Fidelity.Localization;
using Fidelity.VectorExtensions;
using Prototyping;
using TMPro;
using UnityEngine;

namespace Boardgame.NonVR.Cards
{
	/// <summary>
	/// Handles the local client's cards in hand in NonVR mode.
	/// </summary>
	public class NonVRCardHandView : MonoBehaviour
	{
		/// <summary>
		/// Delegate for card related events. Exposes the relevant card hand card and card slot.
		/// </summary>
		/// <param name="cardHandCard">The <see cref="NonVRCardHandCard"/> relevant to this event.</param>
		/// <param name="cardSlot">The <see cref="GameObject"/> of the card slot relevant to this event.</param>
		public delegate void CardDelegate(NonVRCardHandCard cardHandCard, GameObject cardSlot);

		private enum CardHandAnimationState
		{
			Concealed,
			Concealing,
			Revealed,
			Revealing
		}

		private class CardHolder
		{
			public NonVRCardHandCard cardHandCard;
			public GameObject cardSlot;
		}

		/// <summary>
		/// Current settings for the card hand.
		/// </summary>
		public NonVRCardHandSettings cardHandSettings;

		/// <summary>
		/// The card-related positive action for this card hand.
		/// </summary>
		public enum CardHandPositiveAction
		{
			Use,
			Offer
		}

		/// <summary>
		/// Notifies someone that Card Pointer Was Down
		/// </summary>
		public event CardDelegate CardPointerDown;

		/// <summary>
		/// Notifies someone that Card Pointer Was Up
		/// </summary>
		public event CardDelegate CardPointerUp;
		
		[SerializeField]
		private RectTransform holderRectTransform; 
		
		[SerializeField]
		private RectTransform cardsContainerRectTransform;

		[Header("Control Prompts")]

		[SerializeField]
		private RectTransform cardControlPromptsRectTransform;

		[SerializeField]
		private UIElementSwitcher cardUseActionPrompt;

		[SerializeField]
		private UIElementSwitcher cardOfferActionPrompt;

		[SerializeField]
		private UIElementSwitcher cardDiscardActionPrompt;

		[SerializeField]
		private UIElementSwitcher closeActionPrompt;

		[SerializeField]
		private Transform previousCardPromptTransform;

		[SerializeField]
		private Transform nextCardPromptTransform;

		[Header("Previewing Card Hands")]

		[SerializeField]
		private CanvasGroup previewedHeroNameObject;

		[SerializeField]
		private LocalizedText previewedHeroNameLocalizer;

		[SerializeField]
		private TMP_Text previewedHeroNameText;

		[SerializeField]
		private SelectPlayerPieceButton previousPieceSelectButton;

		[SerializeField]
		private SelectPlayerPieceButton nextPieceSelectButton;

		[SerializeField]
		private float cardPieceButtonOffset;

		[SerializeField]
		private Transform cardPieceButtonMinOffsetLeft;

		[SerializeField]
		private Transform cardPieceButtonMinOffsetRight;

		[Header("Card Counter")]

		[SerializeField]
		private Transform cardsCounterParent;

		[SerializeField]
		private Transform cardsCounterVisiblePosition;

		[SerializeField]
		private Transform cardsCounterHiddenPosition;

		[SerializeField]
		private LocalizedText cardsInHandLocalizer;

		//Storage for the card holders
		//Card holders are not directly part of the SortedCardHandItems
		//Since they bring MonoBehaviour scope with them, and we want
		//to avoid having to instantiate a ton of MonoBehaviours every
		//time we want to sort a deck (and subsequent GC needs)
		private List<CardHolder> cardHolders = new List<CardHolder>();
		
		private ICardCategoryProvider cardCategoryProvider;
		private NonVRCardHandController cardHandController;
		private Rect cardHoldersRect;

		private CardHandAnimationState cardHandAnimationState;
		private System.Action cardHandConcealAnimationCompleteCallback;
		private int numCards;
		
		private int hoveredCardIndex = -1;
		private int selectedCardIndex = -1;

		private CosmeticsArtConfig cosmeticsArtConfig;

		private Color heroNameTextColor;
		private string previewedHeroName;

		private bool cardsCounterAnimationState;

		private int previewedHeroNameAnimationId = -1;
		private int cardsCounterAnimationId = -1;

		public bool CardHandIsConcealed => cardHandAnimationState is CardHandAnimationState.Concealed or CardHandAnimationState.Concealing;

		[System.NonSerialized]
		public NonVrFillableMeterMana powderBar;
		
		[System.NonSerialized]
		public NonVrMerchantTradeCardSlot merchantTradeCardSlot;
		
		[System.NonSerialized]
		public NonVrBeggarTradeCardSlot beggarTradeCardSlot;
		
		public int CardsInHandCount()
		{
			return numCards;
		}
		
		/// <summary>
		/// Initializes this instance.
		/// </summary>
		/// <param name="cardCategoryProvider">The card category provider.</param>
		/// <param name="cardHandController">The card hand controller.</param>
		public void Initialize(ICardCategoryProvider cardCategoryProvider, NonVRCardHandController cardHandController)
		{
			this.cardHandController = cardHandController;
			this.cardCategoryProvider = cardCategoryProvider;
			cardHandAnimationState = CardHandAnimationState.Revealed;

			NonVrHudView nonVrHudView = transform.root.GetComponentInChildren<NonVrHudView>(true);
			if (nonVrHudView != null)
			{
				powderBar =                 nonVrHudView.GetPowderBar();
				merchantTradeCardSlot =     nonVrHudView.GetMerchantTradeCardSlot();
				beggarTradeCardSlot =       nonVrHudView.GetBeggarTradeCardSlot();
			}

			cosmeticsArtConfig = CommonRegistry.Instance.cosmeticsArtConfigRegistry;
		}

		/// <summary>
		/// Gets the card from holder.
		/// </summary>
		/// <param name="cardHolderIndex">The card holder index.</param>
		/// <returns>null if the cardHolderIndex is out of bounds, otherwise the CardHandCard</returns>
		public NonVRCardHandCard GetCardFromHolder(int cardHolderIndex)
		{
			return cardHolderIndex >= 0 && cardHolderIndex < cardHolders.Count ? cardHolders[cardHolderIndex].cardHandCard : null;
		}

		/// <summary>
		/// Tries to get the GameObject for the card slot at the specified index
		/// </summary>
		/// <param name="cardHolderIndex">The card holder index.</param>
		public GameObject TryGetCardSlot(int cardHolderIndex)
		{
			if (cardHolderIndex >= 0 && cardHolderIndex < cardHolders.Count)
				return cardHolders[cardHolderIndex].cardSlot;
			
			return null;
		}
		
		/// <summary>
		/// Holders are only ever added, never removed. Surplus holders stay alive and are just
		/// hidden, so indices stay stable and the pointer closures stay valid.
		/// </summary>
		private void EnsureCardHolderCapacity(int size)
		{
			while (cardHolders.Count < size)
			{
				int cardHolderIndex = cardHolders.Count;

				CardHolder cardHolder = new CardHolder();
				GameObject cardSlot = Instantiate(cardHandSettings.cardHolderPrefab, cardsContainerRectTransform);
				GameObject card = Instantiate(cardHandSettings.cardHandCardPrefab, cardsContainerRectTransform);

				NonVRCardHandCard cardHandCard = card.GetComponent<NonVRCardHandCard>();
				cardHandCard.Initialize(cardHolderIndex);

				NonVRCardInteraction cardInteraction = cardHandCard.Card.CardInteraction;
				// cardHolderIndex is a fresh local per loop pass, so each closure captures its own
				// index rather than the final count.
				cardInteraction.onPointerDown += _ => OnCardMouseDown(cardHolderIndex);
				cardInteraction.onPointerUp += _ => OnCardMouseUp(cardHolderIndex);

				cardHolder.cardSlot = cardSlot;
				cardHolder.cardHandCard = cardHandCard;
				
				cardSlot.SetActive(false);
				card.SetActive(false);

				// New holders take the current preview state. Existing ones are refreshed in
				// UpdatePreviewedPiece.
				cardHolder.cardHandCard.SetIsPreview(cardHandController.IsPreviewingOtherPieceCards);
				cardHolders.Add(cardHolder);
			}
		}

		private void OnCardMouseDown(int cardHolderIndex)
		{
			CardDelegate pEvent = CardPointerDown;
			// Presses are ignored while the hand is animating or hidden, but releases are always
			// forwarded, so a press that began before a conceal still gets its matching up event.
			if(pEvent == null || cardHandAnimationState != CardHandAnimationState.Revealed || !isActiveAndEnabled)
			{
				return;
			}

			CardHolder cardHolder = cardHolders[cardHolderIndex];
			pEvent(cardHolder.cardHandCard, cardHolder.cardSlot);
		}
		
		private void OnCardMouseUp(int cardHolderIndex)
		{
			CardDelegate pEvent = CardPointerUp;
			if(pEvent == null)
			{
				return;
			}

			CardHolder cardHolder = cardHolders[cardHolderIndex];
			pEvent(cardHolder.cardHandCard, cardHolder.cardSlot);
		}

		/// <summary>
		/// Conceals the entire card hand using a lowering animation. If already lowered the animationComplete callback will be invoked synchronously.
		/// </summary>
		/// <param name="onAnimationComplete">On animation complete.</param>
		public void ConcealHand(System.Action onAnimationComplete)
		{
			RG.Log("NonVRCardHand", $"NonVRCardHandView.ConcealHand(), currentState={cardHandAnimationState}, callback=" + (onAnimationComplete == null ? "NO" : "YES"));

			// Callbacks accumulate with +=, so several ConcealHand calls during one conceal each
			// get notified once, when it completes.
			if (onAnimationComplete != null)
			{
				if (cardHandConcealAnimationCompleteCallback != null)
				{
					RG.Log("NonVRCardHand", "  Appending to existing callback.");
				}

				cardHandConcealAnimationCompleteCallback += onAnimationComplete;
			}
			switch (cardHandAnimationState)
			{
				// Already hidden: the state briefly goes to Concealing so the completion handler
				// runs its normal path and invokes the callbacks synchronously.
				case CardHandAnimationState.Concealed:
					cardHandAnimationState = CardHandAnimationState.Concealing;
					OnCardHandConcealAnimationComplete();
					break;
				case CardHandAnimationState.Concealing:
					// Nothing to do here, animation will fire callback already
					break;
				case CardHandAnimationState.Revealed:
				case CardHandAnimationState.Revealing:
					// Moving down by the container's full height pushes the hand below its
					// revealed position at y = 0.
					float verticalPosition = -cardsContainerRectTransform.rect.height;
					LeanTween.cancel(holderRectTransform.gameObject);
					LeanTween
						.moveLocalY(
							holderRectTransform.gameObject,
							verticalPosition,
							cardHandSettings.cardHandLowerTweenDuration)
						.setEase(cardHandSettings.cardHandLowerTweenType)
						.setOnStart(OnCardHandConcealAnimationStart)
						.setOnComplete(OnCardHandConcealAnimationComplete);
					break;
				default:
					throw new System.ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Animate the card hand back to its revealed state.
		/// </summary>
		public void RevealHand()
		{
			RG.Log("NonVRCardHand", $"NonVRCardHandView.RevealHand(), currentState={cardHandAnimationState}");

			switch (cardHandAnimationState)
			{
				case CardHandAnimationState.Concealed:
					{
						LeanTween.cancel(holderRectTransform.gameObject);
						LeanTween
							.moveLocalY(
								holderRectTransform.gameObject,
								0,
								cardHandSettings.cardHandRaiseTweenDuration)
							.setEase(cardHandSettings.cardHandRaiseTweenType)
							.setOnStart(OnCardHandRevealAnimationStart)
							.setOnComplete(OnCardHandRevealAnimationComplete);
					}
					break;
				case CardHandAnimationState.Concealing:
					// Callback already registered, this will flip Concealing into Revealing
					if (cardHandConcealAnimationCompleteCallback == null)
					{
						RG.Log("NonVRCardHand", $"  Setting callback to NonVRCardHandView.RevealHand().");
					}
					else
					{
						RG.Log("NonVRCardHand", $"  Appending NonVRCardHandView.RevealHand() to existing callback.");
					}

					// Revealing is deferred until the conceal finishes. RevealHand then runs from
					// Concealed and starts the raise tween.
					cardHandConcealAnimationCompleteCallback += RevealHand;
					break;
				case CardHandAnimationState.Revealed:
				case CardHandAnimationState.Revealing:
					break;
				default:
					throw new System.ArgumentOutOfRangeException();
			}
		}

		private void OnCardHandConcealAnimationStart()
		{
			RG.Log("NonVRCardHand", "NonVRCardHandView.OnCardHandConcealAnimationStart()");
			cardHandAnimationState = CardHandAnimationState.Concealing;

			MotherbrainAudio.OnCardHandHide(NonVRCameraAudio.Transform);
		}

		private void OnCardHandConcealAnimationComplete()
		{
			RG.Log("NonVRCardHand", "NonVRCardHandView.OnCardHandConcealAnimationComplete(), callback=" + (cardHandConcealAnimationCompleteCallback == null ? "NO" : "YES"));
			cardHandAnimationState = CardHandAnimationState.Concealed;
			// The callback list is cleared before invoking it. A callback that calls
			// ConcealHand again re-enters while the state is already Concealed.
			if (cardHandConcealAnimationCompleteCallback != null)
			{
				System.Action callback = cardHandConcealAnimationCompleteCallback;
				cardHandConcealAnimationCompleteCallback = null;
				callback();
			}
		}

		private void OnCardHandRevealAnimationStart()
		{
			RG.Log("NonVRCardHand", "NonVRCardHandView.OnCardHandRevealAnimationStart()");
			cardHandAnimationState = CardHandAnimationState.Revealing;

			MotherbrainAudio.OnCardHandShow(NonVRCameraAudio.Transform);
		}

		private void OnCardHandRevealAnimationComplete()
		{
			RG.Log("NonVRCardHand", "NonVRCardHandView.OnCardHandRevealAnimationComplete()");
			cardHandAnimationState = CardHandAnimationState.Revealed;
		}

		/// <summary>
		/// Updates the card hand with the specified inventory data.
		/// </summary>
		/// <param name="sortedItems">The sorted list of items to display.</param>
		/// <param name="piece">Referencing piece used for card color.</param>
		public void UpdateCardHand(CardHandController.SortedCardHandItems sortedItems, Piece piece)
		{
			if (piece?.GameObject == null)
			{
				RG.LogError("NonVRCardHand", $"Can't UpdateCardHand, given piece doesn't exist");
				return;
			}

			RG.Log("NonVRCardHand", $"NonVRCardHandView.UpdateCardHand(), piece={piece}");

			// Hover is cleared before holders are hidden and re-laid out, so prompts are not left
			// parented to a card that is about to change.
			SetHoveredCardIndex(-1);

			foreach (CardHolder cardHolder in cardHolders)
			{
				GameObject cardHandCardObject = cardHolder.cardHandCard.gameObject;
				LeanTween.cancel(cardHandCardObject);
				cardHandCardObject.SetActive(false);
			}

			numCards = sortedItems.Count;
			int maxNumberOfCards = piece.inventory.MaxNumberOfCards;
			
			// Slots are laid out before the cards are snapped onto them in the loop below.
			// CalculateCardSlots also ensures holder capacity itself.
			CalculateCardSlots(sortedItems, maxNumberOfCards);
			EnsureCardHolderCapacity(numCards);

			// Finalize cards and set card ability
			for (int cardIndex = 0; cardIndex < numCards; cardIndex++)
			{
				CardHolder cardHolder = cardHolders[cardIndex];
				NonVRCardHandCard cardHandCard = cardHolder.cardHandCard;
				
				Inventory.Item inventoryItem = sortedItems.GetInventoryItem(cardIndex);
				GameObject cardHandCardObject = cardHandCard.gameObject;

				cardHandCard.Card.SetAbility(inventoryItem, cardCategoryProvider.GetCardCategory(inventoryItem.abilityKey), piece);

				cardHandCard.SetVisible(true);
				cardHandCardObject.SetActive(true);
				// Each card starts exactly at its slot's pose. Hover animations move it away and
				// lowering returns it to the slot.
				cardHandCardObject.transform.SetFrom(cardHolder.cardSlot.transform);
				
				RG.Log("NonVRCardHand", $"  #{cardIndex} {inventoryItem.abilityKey}");
			}

			UpdateCardCount(numCards, maxNumberOfCards);
		}

		private void CalculateCardSlots(CardHandController.SortedCardHandItems inventoryData, int maxNumberOfCards)
		{
			int numCards = inventoryData.Count;
			// Fill ratio drives both spacing and fan strength. With 3 of 10 cards the ratio is
			// 0.3, so spacing is 30% of the way from max to min and the arc and rotation are
			// scaled to 30%. A maxNumberOfCards of zero gives a division by zero and an infinite
			// or NaN ratio.
			float inventoryFillRatio = (float)numCards / (float)maxNumberOfCards;
			float cardSpace = Mathf.Lerp(cardHandSettings.cardFanCardSpaceMax, cardHandSettings.cardFanCardSpaceMin, inventoryFillRatio);	//To visually fit the entire hand in the view, we compress the width each card takes up.
			float betweenCategorySpace = 0.0f;	//To indicate to the player that a category gap exists, we use this to move cards away from each other without compressing the size of the card.
			float totalFannedCardsWidth = (numCards * cardSpace) + (inventoryData.GetNumberOfSpacesBetweenCategories() * betweenCategorySpace);	//We need to know the entire width of the hand, so we can use it to centre the cards.
			
			//The cardlocations list stores the relative distance that each card's rect's *CENTER* should be.
			List<float> cardLocations = new List<float>(numCards);

			//We want the entire hand to be center aligned, so figure out the left most bounds and use that to shift the hand rightwards so it ends up centered around the x: 0 position.
			//We also start off with half a card width, since we use the cardHoldersRect to track the bounds of the hand, not the centers of the cardslot holders.
			float cardHoldersRectLeftBounds = cardSpace * 0.5f;

			for (int cardLocationIndex = 0; cardLocationIndex < numCards; cardLocationIndex++)
			{
				//After the first card, if the card is the beginning of a new category,
				//increment the left most bounds by the extra space we want to put between category groups.
				if (inventoryData.EmptySlotToLeftOfCard(cardLocationIndex))
				{
					cardHoldersRectLeftBounds += betweenCategorySpace;
				}

				//Map of distance to center position is stored in cardLocations List<float>
				cardLocations.Add(cardHoldersRectLeftBounds);
				
				//Increment the bounds ready for the next card.
				cardHoldersRectLeftBounds += cardSpace;
			}
			
			Vector3 screenSpaceRectMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			Vector3 screenSpaceRectMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			Vector3[] corners = new Vector3[4];

			// A fixed seed keeps the random offsets stable across re-layouts, so cards do not jump
			// when the hand is rebuilt with the same count.
			Unity.Mathematics.Random random = new Unity.Mathematics.Random(cardHandSettings.cardFanRandomSeed);

			EnsureCardHolderCapacity(numCards);

			for (int cardIndex = 0; cardIndex < numCards; cardIndex++)
			{
				//Transform card to its localspace position
				//This position is later transformed to worldspace, but isn't set as such to avoid dependency on the transforms
				const float halfCard = 0.5f;
				float horizontalPosition = cardLocations[cardIndex];
				// With one card the divisor would be zero, so a single card is pinned to the
				// middle (0), which gives it no rotation bias and sin(0) = 0 arc height.
				float handPosition = numCards == 1 ? 0.0f : cardIndex / (float)(numCards - 1);	//Range [0,1] denoting horizontal position in the hand (on the x axis)
				float cardRotationZ = Mathf.Lerp(cardHandSettings.cardFanAngleZLeft, cardHandSettings.cardFanAngleZRight, handPosition);	//Rotation around the Z axis
				// Sin(PI * handPosition) is 0 at both ends and 1 in the middle, so the middle card
				// sits highest. For example, at handPosition 0.5 the offset is the full lerped Y
				// offset.
				float verticalPosition = Mathf.Sin(Mathf.PI * handPosition) * Mathf.Lerp(cardHandSettings.cardFanOffsetYLeft, cardHandSettings.cardFanOffsetYRight, handPosition);	//Arc shape of the hand
				// Only a fraction (offset minus half of it, so half of cardFanRandomOffsetY) of
				// the configured random Y offset is used. The generator is reseeded with
				// cardFanRandomSeed on every layout, so the same hand always gets the same jitter.
				float randomOffset = (cardHandSettings.cardFanRandomOffsetY -cardHandSettings.cardFanRandomOffsetY * halfCard) * random.NextFloat();	//Random offset along the Y axis
				RectTransform cardTransform = (RectTransform)cardHolders[cardIndex].cardSlot.transform;
				
				// Subtracting half the total width centres the hand on x = 0. For example, 4 cards
				// with 100 spacing sit at 50, 150, 250 and 350, which minus 200 gives -150, -50,
				// 50 and 150.
				cardTransform.localPosition = new Vector3(horizontalPosition - totalFannedCardsWidth * halfCard, verticalPosition * inventoryFillRatio + randomOffset, 0.0f);
				cardTransform.localRotation = Quaternion.Euler(0.0f, 0.0f, cardRotationZ * inventoryFillRatio);
				
				//Clamp the card interaction prompts to the edge of their respective cards.
				if (cardIndex == 0 || cardIndex == (numCards - 1))
				{
					//Get world space corners of card slot
					cardTransform.GetWorldCorners(corners);
					
					//Find min max corners of card slot
					for (int j = 0, cornersLength = corners.Length; j < cornersLength; j++)
					{
						ref Vector3 corner = ref corners[j];
						screenSpaceRectMin = Vector3.Min(screenSpaceRectMin, corner);
						screenSpaceRectMax = Vector3.Max(screenSpaceRectMax, corner);

						//Clamp left card interaction prompt
						Vector3 localPositionLeft = previousPieceSelectButton.transform.position;
						// The left button follows the hand's left edge but may never move right of
						// its minimum marker, so it stays clear of the centre with small hands.
						// The right button is clamped the same way on the other side.
						localPositionLeft.x = Mathf.Clamp(screenSpaceRectMin.x - cardPieceButtonOffset, float.MinValue, cardPieceButtonMinOffsetLeft.transform.position.x);
						previousPieceSelectButton.transform.position = localPositionLeft;
						previousCardPromptTransform.position = localPositionLeft;

						//Clamp right card interaction prompt
						Vector3 localPositionRight = nextPieceSelectButton.transform.position;
						localPositionRight.x = Mathf.Clamp(screenSpaceRectMax.x + cardPieceButtonOffset, cardPieceButtonMinOffsetRight.transform.position.x, float.MaxValue);
						nextPieceSelectButton.transform.position = localPositionRight;
						nextCardPromptTransform.position = localPositionRight;
					}
				}
			}

			// With no cards the min and max still hold float.MaxValue and MinValue, so they must
			// not be turned into a rect. An empty rect makes hit testing in GetCardIndexAtPosition
			// always miss.
			if (numCards == 0)
			{
				cardHoldersRect = Rect.zero;
			}
			else
			{
				// The bounds are kept in container-local space, because GetCardIndexAtPosition
				// tests local points against them.
				Vector3 localSpaceMin = cardsContainerRectTransform.InverseTransformPoint(screenSpaceRectMin);
				Vector3 localSpaceMax = cardsContainerRectTransform.InverseTransformPoint(screenSpaceRectMax);
				cardHoldersRect = Rect.MinMaxRect(localSpaceMin.x, localSpaceMin.y, localSpaceMax.x, localSpaceMax.y);
			}

		}
		
		/// <summary>
		/// Convert a card hand card object into its corresponding index.
		/// </summary>
		/// <param name="cardHandCard">The card hand card object to convert.</param>
		/// <returns>The index that the card hand card corresponds to.</returns>
		public int GetCardIndex(NonVRCardHandCard cardHandCard)
		{
			EnsureCardHolderCapacity(numCards);

			for (int i = 0; i < numCards; i++)
			{
				if (cardHandCard == cardHolders[i].cardHandCard)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Gets the card index at position.
		/// </summary>
		/// <param name="screenPosition">The screen position.</param>
		/// <returns><c>-1</c> if no card is hit, else the index of the card being hit</returns>
		public int GetCardIndexAtPosition(Vector3 screenPosition)
		{
			// Hit testing is disabled unless the hand is fully revealed and active, so hovering
			// cannot start during a raise or lower.
			if (cardHandAnimationState != CardHandAnimationState.Revealed || !isActiveAndEnabled)
			{
				return -1;
			}

			int cardIndex = -1;

			Camera activeCamera = RG.ActiveCamera;

			// A null camera is passed, which treats the canvas as screen-space overlay. The z
			// value from the active camera does not affect that mapping.
			if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
				    cardsContainerRectTransform,
				    screenPosition.WithZ(activeCamera.nearClipPlane),
				    null,
				    out Vector2 localPositionWithinRect) &&
			    cardHoldersRect.Contains(localPositionWithinRect))
			{
				float bestHorizontalDistance = float.MaxValue;
				
				EnsureCardHolderCapacity(numCards);
				
				// Inside the hand bounds, the card whose centre is horizontally nearest wins.
				// Overlapping fanned cards are therefore split at the midpoints between centres,
				// not by their rotated shapes.
				for (int j = 0; j < numCards; j++)
				{
					Vector3 cardCenter = ((RectTransform)cardHolders[j].cardSlot.transform).TransformNormalizedPosition(0.5f, 0.5f);

					float horizontalDistance = Mathf.Abs(cardsContainerRectTransform.InverseTransformPoint(cardCenter).x - localPositionWithinRect.x);
					if (horizontalDistance < bestHorizontalDistance)
					{
						cardIndex = j;
						bestHorizontalDistance = horizontalDistance;
					}
				}
			}

			return cardIndex;
		}

		/// <summary>
		/// Returns the number of active cards in the hand and not prompts.
		/// </summary>
		/// <returns>the number of active cards in the hand.</returns>
		public int GetActiveCardsCount()
		{
			int activeCards = 0;
			foreach (var cardHolder in cardHolders)
			{
				activeCards += cardHolder.cardHandCard.gameObject.activeInHierarchy ? 1 : 0;
			}
			return activeCards;
		}
		
		private void UpdateCardCount(int numCards, int maxCardCount)
		{
			// The count turns the enemy colour once the hand is at or over its limit.
			bool atMaxCards = (numCards >= maxCardCount);
			ColorConfig colorConfig = CommonRegistry.Instance.colorConfigs;
			string currentCardCountColorRGBString = "#" + ColorUtility.ToHtmlStringRGB(atMaxCards ? colorConfig.GetColorForPieceNameFromType(ColorConfig.PieceType.Enemy) : colorConfig.DefaultColor);

			cardsInHandLocalizer.SetTemplateArgument(0, numCards);
			cardsInHandLocalizer.SetTemplateArgument(1, maxCardCount);
			cardsInHandLocalizer.SetTemplateArgument(2, currentCardCountColorRGBString);
		}

		/// <summary>
		/// Sets the index of the hovered card to the specified value.
		/// </summary>
		/// <returns>Whether the hovered card index changed to a different value than it was originally</returns>
		/// <param name="value">The index of the card to be hovered over. Value of <c>-1</c> deselects the current hovered card.</param>
		public bool SetHoveredCardIndex(int value)
		{
			//Set interaction prompt parent and pose when raising card for active cards.
			//Reset prompts when lowering cards.
			bool showInteractionPrompts = value >= 0;
			// value must be -1 or a valid holder index, since any other non-negative value indexes
			// cardHolders directly.
			if (showInteractionPrompts)
			{
				cardControlPromptsRectTransform.SetParent(cardHolders[value].cardHandCard.transform);
				cardControlPromptsRectTransform.localPosition = Vector3.zero;
				cardControlPromptsRectTransform.localScale = Vector3.one;
				cardControlPromptsRectTransform.localRotation = Quaternion.identity;
			}

			// Prompt visibility is updated even when the index does not change, so repeated calls
			// re-apply it.
			cardControlPromptsRectTransform.gameObject.SetActive(showInteractionPrompts);
			previousCardPromptTransform.gameObject.SetActive(showInteractionPrompts);
			nextCardPromptTransform.gameObject.SetActive(showInteractionPrompts);

			if (value == hoveredCardIndex)
			{
				return false;
			}

			// With no card raised there is nothing to lower, so depth is fixed at once. Otherwise
			// it is fixed when the lowering tween completes.
			if (hoveredCardIndex == -1)
			{
				// Reorganizing Ordering
				FixCardDepthOrdering(cardHolders, value);
			}
			else
			{
				LTDescr cardTween = AnimateCardLower(cardHolders, hoveredCardIndex, value);
				cardTween.setTime(cardHandSettings.cardLowerTweenDuration);
				cardTween.setEase(cardHandSettings.cardLowerTweenType);
			}

			if (value != -1)
			{
				CardHolder cardHolder = this.cardHolders[value];
				LTDescr cardTween = AnimateCardRaise(cardHolder.cardHandCard.gameObject, (RectTransform)cardHolder.cardSlot.transform, this.cardHandSettings.cardRaiseDistance, this.cardHandSettings.GetCardRaiseScale());
				cardTween.setTime(cardHandSettings.cardRaiseTweenDuration);
				cardTween.setEase(cardHandSettings.cardRaiseTweenType);
			}

			hoveredCardIndex = value;

			return true;
		}
		
		/// <summary>
		/// Sets the index of the selected card to the specified value.
		/// </summary>
		/// <param name="value">The index of the card to be selected.</param>
		public void SetSelectedCardIndex(int value)
		{
			if (value == selectedCardIndex) return;
			else if( selectedCardIndex != -1 ) cardHolders[selectedCardIndex].cardHandCard.SetSelected(false);

			if( value != -1 ) cardHolders[value].cardHandCard.SetSelected(true);

			selectedCardIndex = value;
		}

		private static LTDescr AnimateCardRaise(GameObject cardGO, RectTransform cardSlotTransform, float raisedDistance, float raisedScaleFactor)
		{
			Vector3 fromPosition = Vector3.zero;
			Quaternion fromRotation = Quaternion.identity;
			Vector3 fromScale = Vector3.one;

			Vector3 toPosition = Vector3.zero;
			Quaternion toRotation = Quaternion.identity;
			Vector3 toScale = new Vector3(raisedScaleFactor, raisedScaleFactor, 1.0f);

			Transform cardTransform = cardGO.transform;
			
			// Cancelling with the callback flag set completes any pending tween on this card
			// first, so a pending lower's depth fix still runs before the raise starts.
			LeanTween.cancel(cardGO, true);
			return LeanTween.value(cardGO, 0.0f, 1.0f, 1.0f)
				.setOnStart(() =>
				{
					fromPosition = cardTransform.position;
					fromRotation = cardTransform.localRotation;
					fromScale = cardTransform.localScale;

					// The target takes the slot centre in world space but replaces Y with the
					// raise distance as an absolute world Y, so every raised card lands at the
					// same height.
					toPosition = cardSlotTransform.TransformNormalizedPosition(0.5f, 0.5f).WithY(raisedDistance);
					// The raised card is moved last among its siblings so it draws above its
					// neighbours.
					cardTransform.SetAsLastSibling();
				})
				.setOnUpdate((float t) =>
				{
					cardTransform.position = Vector3.LerpUnclamped(fromPosition, toPosition, t);
					cardTransform.localRotation = Quaternion.SlerpUnclamped(fromRotation, toRotation, t);
					cardTransform.localScale = Vector3.LerpUnclamped(fromScale, toScale, t);
				});
		}

		private static LTDescr AnimateCardLower(List<CardHolder> cardHolders, int loweredCardIndex, int nextRaisedCardIndex)
		{
			CardHolder loweredCardHolder = cardHolders[loweredCardIndex];
			GameObject cardHandCardObject = loweredCardHolder.cardHandCard.gameObject;
			Transform cardSlotTransform = loweredCardHolder.cardSlot.transform;

			Vector3 fromPosition = Vector3.zero;
			Quaternion fromRotation = Quaternion.identity;
			Vector3 fromScale = Vector3.one;

			Vector3 toPosition = Vector3.zero;
			Quaternion toRotation = Quaternion.identity;
			Vector3 toScale = Vector3.one;

			Transform cardTransform = cardHandCardObject.transform;

			LeanTween.cancel(cardHandCardObject, true);

			return LeanTween.value(cardHandCardObject, 0.0f, 1.0f, 1.0f)
				.setOnStart(() =>
				{
					// Lowering works in local space because the slot pose it returns to is stored
					// in local space.
					fromPosition = cardTransform.localPosition;
					fromRotation = cardTransform.localRotation;
					fromScale = cardTransform.localScale;

					toPosition = cardSlotTransform.localPosition;
					toRotation = cardSlotTransform.localRotation;
					toScale = cardSlotTransform.localScale;
				})
				.setOnUpdate((float t) =>
				{
					cardTransform.localPosition = Vector3.LerpUnclamped(fromPosition, toPosition, t);
					cardTransform.localRotation = Quaternion.SlerpUnclamped(fromRotation, toRotation, t);
					cardTransform.localScale = Vector3.LerpUnclamped(fromScale, toScale, t);
				})
				.setOnComplete(() =>
				{
					FixCardDepthOrdering(cardHolders, nextRaisedCardIndex);
				});
		}

		/// <summary>
		/// Walking back to front and sending each card to the front of the sibling list keeps
		/// holder order as draw order, with later cards on top. The card being raised is skipped
		/// and so stays on top.
		/// </summary>
		private static void FixCardDepthOrdering(IReadOnlyList<CardHolder> cardHolders, int nextRaisedCardIndex)
		{
			// Reorganizing Ordering
			for (int i = cardHolders.Count - 1; i >= 0; i--)
			{
				if (i == nextRaisedCardIndex)
				{
					continue;
				}

				CardHolder holder = cardHolders[i];
				holder.cardSlot.transform.SetAsFirstSibling();
				holder.cardHandCard.transform.SetAsFirstSibling();
			}
		}

		/// <summary>
		/// Registers a callback for when one of the preview hero buttons is clicked.
		/// </summary>
		/// <param name="onShowHeroClicked">Callback fired when button is clicked.</param>
		public void SetPreviewHeroButtonClickCallback(System.Action<int> onShowHeroClicked)
		{
			previousPieceSelectButton.SetButtonClickedCallback(onShowHeroClicked);
			nextPieceSelectButton.SetButtonClickedCallback(onShowHeroClicked);
		}

		/// <summary>
		/// SetupPreviousPlayerPieceSelectionButton
		/// </summary>
		/// <param name="previousPiece"></param>
		/// <param name="pieceAndTurnController"></param>
		public void SetupPreviousPlayerPieceSelectionButton(Piece previousPiece, PieceAndTurnController pieceAndTurnController)
		{
			previousPieceSelectButton.SetPieceAndPortrait(previousPiece, pieceAndTurnController, cosmeticsArtConfig, -1);
		}

		/// <summary>
		/// SetupNextPlayerPieceSelectionButton
		/// </summary>
		/// <param name="nextPiece"></param>
		/// <param name="pieceAndTurnController"></param>
		public void SetupNextPlayerPieceSelectionButton(Piece nextPiece, PieceAndTurnController pieceAndTurnController)
		{
			nextPieceSelectButton.SetPieceAndPortrait(nextPiece, pieceAndTurnController, cosmeticsArtConfig, 1);
		}

		/// <summary>
		/// Unsets the previous and next player piece portraits
		/// </summary>
		public void HidePlayerPieceSelectionButton()
		{
			EnableHeroNamePlate(false);
			
			previousPieceSelectButton.SetPieceAndPortrait(null, null,null, -1);
			nextPieceSelectButton.SetPieceAndPortrait(null, null, null, 1);
		}

		private void EnableHeroNamePlate(bool enable)
		{
			previewedHeroNameObject.gameObject.SetActive(enable);
		}

		/// <summary>
		/// Update the name plate text if needed
		/// </summary>
		/// <param name="previewedPiece">The currently previewed piece</param>
		/// <param name="pieceAndTurnController">The PieceAndTurnController instance</param>
		public void UpdatePreviewedPiece(Piece previewedPiece, PieceAndTurnController pieceAndTurnController)
		{
			int pieceNetworkId = previewedPiece.networkID;
			if (pieceAndTurnController.TryGetPlayerPieceIndexFromPieceId(pieceNetworkId, out int customerPlayerPieceIndex))
			{
				for (int i = 0, n = cardHolders.Count; i < n; i++)
				{
					cardHolders[i].cardHandCard.SetIsPreview(cardHandController.IsPreviewingOtherPieceCards);
				}
				
				List<Piece> playerPiecesBySpawnOrder = pieceAndTurnController.GetPlayerPiecesSortedBySpawnOrder(PlayerHub.MyPlayerID);

				// With fewer than two own heroes there is nothing to switch between, so the plate
				// stays hidden.
				if (playerPiecesBySpawnOrder.Count < 2)
				{
					EnableHeroNamePlate(false);
					return;
				}

				// shouldShow fades the plate in when preview starts. shouldChange fades it out
				// when preview ends while it is still shown.
				bool shouldShow = !previewedHeroNameObject.gameObject.activeInHierarchy && cardHandController.IsPreviewingOtherPieceCards;
				bool shouldChange = previewedHeroNameObject.gameObject.activeInHierarchy && !cardHandController.IsPreviewingOtherPieceCards;

				//We're in a skirmish so don't use the player's name
				string heroName;
				if (GameHub.GameModeSkirmish)
				{
					heroName = PieceDataUtil.GetPieceName(previewedPiece, pieceAndTurnController);
				}
				else
				{
					heroName = PlayerHub.GetFilteredPlayerNickName(PlayerHub.MyPlayerID);
					// Always true here, because counts under two returned above. The suffix is the
					// hero's 1-based spawn position, for example "Name - 2".
					if (playerPiecesBySpawnOrder.Count > 1)
					{
						for (int i = 0; i < playerPiecesBySpawnOrder.Count; i++)
						{
							if (playerPiecesBySpawnOrder[i] == previewedPiece)
							{
								heroName += string.Format(" - {0}", i + 1);
								break;
							}
						}
					}
				}

				void StopPreviewedNamePlateAnimation()
				{
					if(previewedHeroNameAnimationId > -1) 
						LeanTween.cancel(previewedHeroNameAnimationId);
				}

				if (shouldShow)
				{
					// Fade in new name plate
					void UpdateUiVisual(float time)
					{
						previewedHeroNameText.alpha = time;
						previewedHeroNameObject.alpha = time;
						
						previewedHeroNameLocalizer.Refresh();
					}

					void OnComplete()
					{
						StopPreviewedNamePlateAnimation();
						previewedHeroNameAnimationId = LeanTween.value(0, 1, cardHandSettings.namePlateAnimationTime)
							.setOnUpdate(UpdateUiVisual)
							.setEase(cardHandSettings.namePlateShowAnimationTweenType)
							.id;
					}

					// Alpha is reset before the text changes, so a half-faded plate from an
					// earlier tween does not flash the new name.
					previewedHeroNameObject.alpha = 0; // Start fresh no matter what
					heroNameTextColor = CommonRegistry.Instance.colorConfigs.GetColorForPlayerSlot(PlayerHub.MyPlayerSlot, customerPlayerPieceIndex);
					previewedHeroNameLocalizer.SetTemplateArgument(0,
						"<color=#" + ColorUtility.ToHtmlStringRGB(heroNameTextColor) + ">" + heroName + "</color>");
					previewedHeroNameLocalizer.Refresh();
					previewedHeroNameText.alpha = 0;
					EnableHeroNamePlate(true);
					OnComplete();
				}
				else if (previewedHeroNameObject.gameObject.activeInHierarchy)
				{
					void OnHide(System.Action onHideComplete)
					{
						EnableHeroNamePlate(cardHandController.IsPreviewingOtherPieceCards);
						heroNameTextColor = CommonRegistry.Instance.colorConfigs.GetColorForPlayerSlot(PlayerHub.MyPlayerSlot, customerPlayerPieceIndex);
						previewedHeroNameLocalizer.SetTemplateArgument(0,
							"<color=#" + ColorUtility.ToHtmlStringRGB(heroNameTextColor) + ">" + heroName + "</color>");
						previewedHeroNameLocalizer.Refresh();
						previewedHeroNameText.alpha = 0;

						onHideComplete?.Invoke();
					}

					if (shouldChange)
					{
						void UpdateUiVisual(float time)
						{
							previewedHeroNameText.alpha = time;
							previewedHeroNameObject.alpha = time;
							previewedHeroNameLocalizer.Refresh();
						}

						StopPreviewedNamePlateAnimation();
						previewedHeroNameAnimationId = LeanTween.value(1, 0, cardHandSettings.namePlateAnimationTime)
							.setOnUpdate(UpdateUiVisual)
							.setOnComplete(() => OnHide(null))
							.setEase(cardHandSettings.namePlateHideAnimationTweenType)
							.id;
					}
					else if (!heroName.Equals(previewedHeroName, System.StringComparison.OrdinalIgnoreCase))
					{
						// The plate fades out, swaps its text in OnHide, then fades back in
						// through OnShow.
						void OnHideComplete()
						{
							OnHide(OnShow);
						}

						void OnShow()
						{
							StopPreviewedNamePlateAnimation();
							void UpdateUiVisual(float time)
							{
								previewedHeroNameText.alpha = time;
								previewedHeroNameObject.alpha = time;
								previewedHeroNameLocalizer.Refresh();
							}

							previewedHeroNameAnimationId = LeanTween.value(0, 1, cardHandSettings.namePlateAnimationTime)
								.setOnUpdate(UpdateUiVisual)
								.setEase(cardHandSettings.namePlateShowAnimationTweenType)
								.id;
						}

						StopPreviewedNamePlateAnimation();
						// Change Name Plate
						void UpdateUiVisualOut(float time)
						{
							previewedHeroNameText.alpha = time;
							previewedHeroNameObject.alpha = time;
							previewedHeroNameLocalizer.Refresh();
						}

						previewedHeroNameAnimationId = LeanTween.value(1, 0, cardHandSettings.namePlateAnimationTime)
							.setOnUpdate(UpdateUiVisualOut)
							.setOnComplete(OnHideComplete)
							.setEase(cardHandSettings.namePlateHideAnimationTweenType)
							.id;
					}
				}
			}
		}

		/// <summary>
		/// Animated in or out the visibility of the cards counter depending on the bool passed and animationStateValue
		/// </summary>
		/// <param name="show">visibility state</param>
		public void AnimateCardsCounter(bool show)
		{
			// The requested state is tracked rather than the position, so repeated calls with the
			// same value do nothing even while a tween is running.
			if (show == cardsCounterAnimationState) return;

			cardsCounterAnimationState = show;

			if (cardsCounterAnimationId > -1) 
			{
				LeanTween.cancel(cardsCounterAnimationId);
				cardsCounterAnimationId = -1;
			}
			
			// Animate
			Vector3 targetPosition = show ? cardsCounterVisiblePosition.position : cardsCounterHiddenPosition.position;
			// The tween starts from the current position, so reversing mid-animation continues
			// smoothly instead of snapping.
			Vector3 startposition = cardsCounterParent.transform.position;

			void PerformAnimation(float time)
			{
				cardsCounterParent.position = Vector3.Lerp(startposition, targetPosition, time);
			}

			cardsCounterAnimationId = LeanTween.value(0, 1, cardHandSettings.cardCounterAnimationTime)
				.setDelay(0.2f)
				.setOnUpdate(PerformAnimation)
				.setEase(cardHandSettings.cardCounterAnimationType)
				.id;
		}

		/// <summary>
		/// Updates the card control prompts based on the current card's positive action.
		/// </summary>
		/// <param name="action"></param>
		public void SetPositiveCardAction(CardHandPositiveAction action)
		{
			cardUseActionPrompt.gameObject.SetActive(false);
			cardOfferActionPrompt.gameObject.SetActive(false);
			
			switch(action)
			{
				case CardHandPositiveAction.Offer:
					cardOfferActionPrompt.gameObject.SetActive(true);
					break;
				case CardHandPositiveAction.Use:
				// Any unknown action falls back to showing the use prompt.
				default:
					cardUseActionPrompt.gameObject.SetActive(true);
					break;
			}
		}
		
		/// <summary>
		/// Switches the active action prompt from the cancel card action to the cancel trading action
		/// </summary>
		/// <param name="useTradingCancel"></param>
		public void SetWhetherTradeCancelActionShown(bool useTradingCancel)
		{
			if (useTradingCancel)
			{
				closeActionPrompt.Activate2();
			}
			else
			{
				closeActionPrompt.Activate1();
			}
		}

		/// <summary>
		/// Switches the active card action prompts depending on whether the card can be used or not by ability.
		/// </summary>
		/// <param name="canUse"></param>
		public void ShowWhetherCanUseCard(bool canUse)
		{
			if (canUse)
			{
				cardUseActionPrompt.Activate1();
			}
			else
			{
				cardUseActionPrompt.Activate2();
			}
		}
		
		/// <summary>
		/// Switches the active card action prompts depending on whether the card can be offered or not by ability.
		/// </summary>
		/// <param name="canOffer"></param>
		public void ShowWhetherCanOfferCardToNPC(bool canOffer)
		{
			if (canOffer)
			{
				cardOfferActionPrompt.Activate1();
			}
			else
			{
				cardOfferActionPrompt.Activate2();
			}
		}

		/// <summary>
		/// Switches the active card action prompts depending on whether the card can be trashed or not.
		/// </summary>
		/// <param name="canTrash"></param>
		public void ShowWhetherCanTrashCard(bool canTrash)
		{
			if (canTrash)
			{
				cardDiscardActionPrompt.Activate1();
			}
			else
			{
				cardDiscardActionPrompt.Activate2();
			}
		}
	}
}
