/*
 * Ignores the ability key and returns ClassCard or ChestCard at random. Next(0, 2) yields 0 or 1,
 * and 1 maps to ClassCard.
 */
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Cards;
using Boardgame.Data;
using Prototyping;
using UnityEngine;
using DataKeys;
using System;

namespace Boardgame.Cards
{
    public class RandomCardCategoryProvider : ICardCategoryProvider
    {
        public CardCategory GetCardCategory(AbilityKey abilityKey)
        {
            var rand = new System.Random().Next(0,2);
            return rand != 0 ? CardCategory.ClassCard : CardCategory.ChestCard;
        }
    }
}
