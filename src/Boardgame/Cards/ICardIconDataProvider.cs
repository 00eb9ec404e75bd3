/*
 * Builds the list of card icon data for an ability as held by a given piece.
 */
using System.Collections.Generic;
using Utils;
using UnityEngine;
using Boardgame.LayerCake;
using Boardgame.BoardEntities;
using Boardgame.CharacterClasses;
using Boardgame.BoardEntities.Abilities;

namespace Boardgame.Cards
{
    public interface ICardIconDataProvider
    {
        List<CardIconData> GetIconData(Ability ability, Piece piece);
    }
}
