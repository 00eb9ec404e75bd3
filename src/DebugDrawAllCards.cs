/*
 * Lays out one card for every ability key that AbilityFactory can resolve, after initialising the
 * factory and the card art atlas, which must happen first. Each card is named after its key and
 * rendered as a chest card.
 */
using System.Linq;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Cards;
using UnityEngine;

public class DebugDrawAllCards : MonoBehaviour
{
    public Boardgame.Cards.CardUIBase cardPrefab;
    private void Start()
    {
        AbilityFactory.Init(transform);
        CardArtSpriteAtlas.Init();
        
        var keys = System.Enum.GetValues(typeof(DataKeys.AbilityKey)).Cast<DataKeys.AbilityKey>();
        var i = 0;
        foreach (var key in keys)
        {
            if (AbilityFactory.TryGetAbility(key, out var ability))
            {
                var card = Instantiate(cardPrefab);
                // Places cards in a grid 12 wide, 1.5 apart horizontally and 2.4 vertically. For
                // example, i=13 lands at x=1.5, y=2.4. Since i counts only the cards actually
                // created, the grid has no gaps.
                card.transform.position = new Vector3(1.5f*(i%12), 2.4f*(Mathf.FloorToInt(i/12)), 0.0f);
                card.gameObject.name = "card " + key;

                i++;
                
                var model = new CardUIModel
                {
                    cardCategory = CardCategory.ChestCard,
                    ability = ability
                };

                card.RenderAsAbility(model);
            }
        }
    }
}
