/*
 * Maps an ability key to its card category, such as chest or class card.
 */
using Utils;
using UnityEngine;
using Boardgame.LayerCake;
using Boardgame.BoardEntities;
using Boardgame.CharacterClasses;

namespace Boardgame.Cards
{
    public interface ICardCategoryProvider
    {
       CardCategory GetCardCategory(DataKeys.AbilityKey abilityKey);
    }
}
