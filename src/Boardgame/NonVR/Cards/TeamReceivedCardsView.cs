/*
 * Shows a popup of cards received by the team. AddAwaitingCard queues cards, or puts them in a
 * deferred list while the view is open or opening. ShowView sets the title from the card source
 * and count, fades in the canvas, and then OnCompleteShowView builds one slot per card and slides
 * the cards in one after another. After the last card, the view either auto-closes through
 * HideCards, which flies unburned owned cards away and fades the others out, or shows a continue
 * button that calls HideView at once. OnHideComplete destroys the shown cards, clears state,
 * raises ViewDisabled and reopens the view if cards were deferred. The EnableView, ViewEnabled,
 * DisableView and ViewDisabled actions surround these transitions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Boardgame.NonVR.Ui;
using Boardgame.NonVR.CameraControl;
using Boardgame.BoardEntities;
using Fidelity.Localization;

namespace Boardgame.NonVR.Cards
{
    public class TeamReceivedCardsView : MonoBehaviour
    {
        public bool Enabled { get; private set; }
        /// <summary>
        /// True only from the start of ShowView until OnCompleteShowView; HideView does not set it.
        /// </summary>
        public bool IsChangingState { get; private set; }
        public bool ShowCardAnimationRunning { get; private set; }
        public int AwaitingCardsCount => awaitingCards.Count;
        public PlayerReceivedCardView GetCardPrefab => cardPrefab;

        [SerializeField] private AnimationCurve hideMyCardScaleAnimationCurve;
        [SerializeField] private AnimationCurve hideMyCardMoveAnimationCurve;
        [SerializeField] private AnimationCurve hideMyCardAlphaAnimationCurve;

        [SerializeField] private GameObject view;
        [SerializeField] private Transform cardsParent;
        [SerializeField] private Transform gridParent;

        [SerializeField] private CanvasGroup canvasGroup;

        [SerializeField] private PlayerReceivedCardView cardPrefab;
        [SerializeField] private RectTransform receivedCardSlotPrefab;
        [SerializeField] private NonVrButton continueButton;
        [SerializeField] private LocalizedText titleLocalizer;

        [SerializeField] private bool autoClose;
        [SerializeField] private float autoCloseDelay;

        [SerializeField] private float showDelay = 0.3f;
        [SerializeField] private LeanTweenType showAnimationType = LeanTweenType.easeInOutSine;

        /// <summary>
        /// showedCards collects the cards whose entry tween has finished, awaitingCards holds the
        /// cards for the current or next showing, and awaitingCardsWhileAnimating holds cards that
        /// arrive while the view is busy.
        /// </summary>
        private readonly List<PlayerReceivedCardView> showedCards = new List<PlayerReceivedCardView>();
        private readonly List<PlayerReceivedCardView> awaitingCards = new List<PlayerReceivedCardView>();
        private readonly List<PlayerReceivedCardView> awaitingCardsWhileAnimating = new List<PlayerReceivedCardView>();

        /// <summary>
        /// Rebuilt with one slot per awaiting card on each ShowCards; Awake starts it empty so the
        /// first destroy loop does nothing.
        /// </summary>
        private RectTransform[] cardsSlots;

        /// <summary>
        /// Localization keys for the title: a solo key when one card is shown and a party key when
        /// several are, for each card source.
        /// </summary>
        private const string partyManaCardId = "Ui/cardHand/manaMeter/cardGainedByParty";
        private const string soloManaCardId = "Ui/cardHand/manaMeter/cardGained";
        private const string partyChestCardId = "Ui/cardHand/chest/cardGainedByParty";
        private const string soloChestCardId = "Ui/cardHand/chest/cardGained";
        private const string partyEnemyDropCardId = "Ui/cardHand/enemyDrop/cardGainedByParty";
        private const string soloEnemyDropCardId = "Ui/cardHand/enemyDrop/cardGained";
        private const string partyUndefinedCardId = "Ui/cardHand/other/cardGainedByParty";
        private const string soloUndefinedCardId = "Ui/cardHand/other/cardGained";

        /// <summary>
        /// Public Action fields rather than events, so any caller can also assign or invoke them;
        /// invocations are null-checked.
        /// </summary>
        public Action EnableView;
        public Action ViewEnabled;

        public Action DisableView;
        public Action ViewDisabled;

        

        private void Awake()
        {
            cardsSlots = new RectTransform[0];

            continueButton.onClick.AddListener(OnContinue);
            // The continue button stays hidden until the last card has arrived, and only when
            // autoClose is off.
            continueButton.gameObject.SetActive(false);
        }

        private void OnContinue()
        {
            
            // Closes with no delay and skips HideCards, so the cards simply fade out with the
            // canvas.
            HideView(0); //manual hiding
        }
        private void EnableContinueButton(bool enable)
        {
            continueButton.gameObject.SetActive(enable);
        }
        private void ShowCards()
        {
            for (int i = 0; i < cardsSlots.Length; i++)
            {
                // Removes the previous showing's slots before new ones are created.
                Destroy(cardsSlots[i].gameObject);
            }
            cardsSlots = new RectTransform[awaitingCards.Count];

            // Slots are instantiated from the last card to the first, so the last card's slot is
            // the first child of gridParent; with three cards, cardsSlots[2] is named CardSlot_0
            // and cardsSlots[0] CardSlot_2.
            for (int i = awaitingCards.Count - 1; i >= 0; i--)
            {
                RectTransform cardSlot = Instantiate(receivedCardSlotPrefab, gridParent);
                cardSlot.name = "CardSlot_" + (awaitingCards.Count - 1 - i);
                cardsSlots[i] = cardSlot;
            }

            for (int i = 0; i < awaitingCards.Count; i++)
            {
                awaitingCards[i].transform.SetParent(cardsParent);
                awaitingCards[i].transform.localScale = Vector3.one;

                // Each card starts at world x 0 level with its slot and slides across to it.
                Vector3 startPosition = new Vector3(0, cardsSlots[i].position.y, 0);
                ShowCard(awaitingCards[i], i, startPosition);
            }
        }

        private void UpdateCardSource(MotherTracker.Context cardSource)
        {
            // Reads the queue before any card is shown, so exactly one awaiting card selects the
            // solo title.
            bool isSolo = awaitingCards.Count == 1;
            string cardIdCategory;
            switch (cardSource)
            {
                case MotherTracker.Context.Chest:
                    cardIdCategory = isSolo ? soloChestCardId : partyChestCardId;
                    break;
                case MotherTracker.Context.Energy:
                    cardIdCategory = isSolo ? soloManaCardId : partyManaCardId;
                    break;
                case MotherTracker.Context.EnemyDrop:
                    cardIdCategory = isSolo ? soloEnemyDropCardId : partyEnemyDropCardId;
                    break;
                default:
                    cardIdCategory = isSolo ? soloUndefinedCardId : partyUndefinedCardId;
                    break;
            }
            titleLocalizer.ShowString(cardIdCategory);
        }
        private void ShowCard(PlayerReceivedCardView card, int index, Vector3 startPosition)
        {
            card.transform.position = startPosition;
            card.Enable = true;
            card.gameObject.SetActive(true);

            // Each card tweens for 0.5 s, delayed by index times showDelay; with the default 0.3,
            // the third card (index 2) starts after 0.6 s.
            LeanTween.value(0, 1, 0.5f).setOnUpdate((float val) =>
            {
                card.transform.position = Vector3.Lerp(startPosition, cardsSlots[index].position, val);
                card.SetGeneralAlpha(val);
            })
            .setEase(showAnimationType)
            .setDelay(index * showDelay)
            .setOnComplete(() => OnCompleteShowCard(card, index));
        }

        private void OnCompleteShowCard(PlayerReceivedCardView card, int index)
        {
            showedCards.Add(card);

            // All cards have the same duration and increasing delays, so the last index finishes
            // last and triggers closing or the continue button.
            if (index == awaitingCards.Count - 1)
            {
                if (autoClose)
                    HideCards();
                else
                    continueButton.gameObject.SetActive(true);
            }
            // Each card's name and hand-full texts fade in over 0.25 s after the card arrives.
            LeanTween.value(0, 1, 0.25f).setOnUpdate((float val) =>
            {
                card.SetDescriptionTextsAlpha(val);
            });
        }
        /// <summary>
        /// Unburned cards that belong to the local player fly off the screen; all others fade out.
        /// The view then fades after 2.5 s if any card flew off, otherwise after 1.25 s.
        /// </summary>
        private void HideCards()
        {
            bool isOwnedCard = false;
            for (int i = 0; i < showedCards.Count; i++) //animate current Showed cards
            {
                if (showedCards[i].IsMine && !showedCards[i].Burned)
                {
                    HideOwnedCard(showedCards[i]);
                    isOwnedCard = true;
                }
                else
                    HideCardOnAlpha(showedCards[i]);
            }
            HideView(isOwnedCard? 2.5f : 1.25f);
        }
        private void HideCardDescription(PlayerReceivedCardView card, float delay)
        {
            LeanTween.value(1, 0, 0.25f)
           .setDelay(delay)
           .setOnUpdate((float val) =>
           {
               card.SetDescriptionTextsAlpha(val);
           });
        }

        private void HideOwnedCard(PlayerReceivedCardView card)
        {
            Vector3 startPosition = card.transform.position;
            // Bottom centre of the screen in pixels; Screen.width / 2 is integer division.
            Vector3 endPosition = new Vector3(Screen.width / 2, 0, 0);

            card.SetGeneralAlpha(1);
            // The texts start fading 0.25 s after autoCloseDelay, at the same moment the move
            // begins.
            HideCardDescription(card, autoCloseDelay + 0.25f);

            LeanTween.value(0, 1, 1f)
            .setOnUpdate((float value) =>
            {
                // OnHideComplete can destroy the card while this tween is still running, and
                // Unity's == reports destroyed objects as null, so the update is skipped.
                if (card != null)
                {
                    card.transform.position = Vector3.Lerp(startPosition, endPosition, hideMyCardMoveAnimationCurve.Evaluate(value));
                    card.transform.localScale = Vector3.one * hideMyCardScaleAnimationCurve.Evaluate(value);
                    card.SetGeneralAlpha(hideMyCardAlphaAnimationCurve.Evaluate(value));
                }
            })
            .setDelay(autoCloseDelay + 0.25f);
        }

        private void HideCardOnAlpha(PlayerReceivedCardView card)
        {
            LeanTween.value(1, 0, 0.25f)
                     .setDelay(autoCloseDelay)
                     .setOnUpdate((float alpha) =>
                     {
                         if (card != null)
                         {
                             card.SetGeneralAlpha(alpha);
                         }
                     });
        }

        public void ShowView(MotherTracker.Context cardSource)
        {
            // Calls made while the view is open or opening are ignored; deferred cards are shown
            // from OnHideComplete instead.
            if (Enabled || IsChangingState)
                return;

            UpdateCardSource(cardSource);
            EnableView?.Invoke();
            IsChangingState = true;
            canvasGroup.alpha = 0f;
            EnableContinueButton(false);
            view.SetActive(true);

            // Fades in from 0 over 0.25 s after a 0.1 s delay; the cards are laid out only when
            // the fade completes.
            LeanTween.value(canvasGroup.alpha, 1, 0.25f)
                .setDelay(0.1f)
                .setOnUpdate((float val) =>
                 {
                     canvasGroup.alpha = val;
                 })
                 .setOnComplete(OnCompleteShowView);
        }
        private void OnCompleteShowView()
        {
            Enabled = true;
            IsChangingState = false;

            ShowCards();
            ViewEnabled?.Invoke();
        }

        public void HideView(float delay)
        {
            // DisableView fires at once, but Enabled stays true until the fade ends, so cards
            // added during the fade are deferred.
            DisableView?.Invoke();  
            LeanTween.value(canvasGroup.alpha, 0, 0.5f)
                   .setOnUpdate((float val) =>
                   {
                       canvasGroup.alpha = val;
                   })
                   .setDelay(delay)
                   .setOnComplete(OnHideComplete);
        }

        private void OnHideComplete()
        {
            view.SetActive(false);

            for (int i = 0; i < showedCards.Count; i++)
            {
                Destroy(showedCards[i].gameObject);
            }
            awaitingCards.Clear();
            showedCards.Clear();

            Enabled = false;
            IsChangingState = false;

            // Raised after Enabled is reset, so a listener can show the view again straight away.
            ViewDisabled?.Invoke();

            if (awaitingCardsWhileAnimating.Count > 0) //new cards awaiting
            {
                foreach (PlayerReceivedCardView card in awaitingCardsWhileAnimating)
                {
                    awaitingCards.Add(card);
                }

                awaitingCardsWhileAnimating.Clear();
                // Deferred cards are shown with the Energy title no matter where they came from.
                ShowView(MotherTracker.Context.Energy); //Show last update as default
            }
        }

        public void AddAwaitingCard(PlayerReceivedCardView card)
        {
            if (Enabled || IsChangingState)
                awaitingCardsWhileAnimating.Add(card);
            else
                awaitingCards.Add(card);
        }
        public void ClearAwaitingCards()
        {
            // Clears the lists only when the view is idle; otherwise it only logs a warning, and
            // closing the view clears them later.
            if (!Enabled && !IsChangingState)
            {
                awaitingCards.Clear();
                showedCards.Clear();
                awaitingCardsWhileAnimating.Clear();
            }
            else
                Debug.LogWarning("View is enabled and will be cleared once it's closed");
           
        }
    }
}
