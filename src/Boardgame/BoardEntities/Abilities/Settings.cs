/*
 * Per-ability configuration: cooldown, action point cost, presentation toggles, die damage use and
 * valid target piece types.
 */
using System;
using System.Collections.Generic;
using Boardgame.Board;
using Boardgame.Data;
using Boardgame.BoardEntities.Abilities;
using UnityEngine;
using DataKeys;
using static Boardgame.BoardEntities.Abilities.Ability;

namespace Boardgame.BoardEntities.Abilities
{
    [Serializable]
    public struct Settings
    {
        public int cooldown;
        public int actionPointCost;
        public bool wobbleTargetPiece;
        public bool faceTargetTile;
        public bool useDieDamage;
        /// <summary>
        /// Copies of this struct share these sets, since only the references are copied.
        /// </summary>
        public HashSet<PieceType> validAbilityTargets;
        public HashSet<PieceType> validEffectTargets;
    }
}
