// Engine run-time part (card hand and character selection): the prefabs PrefabRegistry holds for the desktop card hand view and the character selection.
using UnityEngine;
using static Player.Build;

namespace Player
{
    public static class Cards
    {
        /// <summary>Sets the card hand view and character selection prefabs on the PrefabRegistry.</summary>
        public static void FillPrefabRegistry(Component registry)
        {
            Set(registry, "cardHandViewPrefab", Views.View("NonVrCardHandView"));
            Set(registry, "characterSelection", Views.View("NonVrCharacterSelection"));
        }
    }
}
