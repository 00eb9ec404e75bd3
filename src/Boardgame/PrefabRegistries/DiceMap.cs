/*
 * Serializable pairing of a dice type with its GameObject.
 */
using System;
using UnityEngine;

namespace Boardgame.PrefabRegistries
{
    [Serializable]
    public class DiceMap
    {
        public DiceType diceType;
        public GameObject gameObject;
    }
}
