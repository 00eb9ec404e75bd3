/*
 * Test scene component that initializes a card hand view with a random category provider and the
 * scene camera, then ticks the view every frame.
 */
using Boardgame;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Cards;
using Prototyping;
using UnityEngine;

public class CardmanagementTestSetup : MonoBehaviour
{
    public int selectedCardIndex = -1;
    public int grabbedCardIndex = -1;

    public GameObject hero;

    public DataKeys.AbilityKey getCard;

    public Transform leftHandTransform;
    public Transform rightHandTransform;
    public Transform cameraTransform;

    public CardHandView cardHandView;

    public DataKeys.AbilityKey[] cards;

    private ICardCategoryProvider cardCategoryProvider;

    void Start()
    {
        cardCategoryProvider = new RandomCardCategoryProvider();
        // GrabDummy is passed as the grab callback and returns null for every card.
        cardHandView.Initialize(cameraTransform, GrabDummy, cardCategoryProvider);
        // Sets up the ability factory with this transform.
        AbilityFactory.Init(this.transform);
    }

    void Update()
    {
        cardHandView.Tick();
    }

    Grabbable GrabDummy(Card card)
    {
        return null;
    }
}
