/*
 * A scene component that maps dice types to prefabs through an array filled in the inspector,
 * reached through a static Instance. Awake registers the component and throws if one is already
 * registered, and OnDestroy clears the registration. GetPrefab returns the prefab of the first
 * matching entry and otherwise throws.
 */
namespace Boardgame.PrefabRegistries
{
    using UnityEngine;
    using System;

    public class DiceRegistry : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and reset to null in OnDestroy.
        /// </summary>
        public static DiceRegistry Instance;

        [SerializeField]
        public DiceMap[] diceMapping;

        public void Awake()
        {
            if (Instance != null)
            {
                throw new Exception("BoardPieceRegistry duplicate instance!");
            }
            else
            {
                Instance = this;
            }
        }

        public void OnDestroy()
        {
            Instance = null;
        }

        /// <summary>
        /// returns a prefab for the requested dice type
        /// </summary>
        /// <param name="diceType">the type of dice needed</param>
        /// <returns>a GameObject that can be instantiated</returns>
        public GameObject GetPrefab(DiceType diceType)
        {
            // Linear search; when two entries share a type, the earlier one wins.
            for (int i = 0; i < diceMapping.Length; ++i)
            {
                if (diceMapping[i].diceType == diceType)
                {
                    return diceMapping[i].gameObject;
                }
            }
            //no match was found
            string specialNotice = $"No dice of type {diceType}\n";

            // Builds the exception text by listing each entry's index, type and object.
            for (int i = 0; i < diceMapping.Length; ++i)
            {
                specialNotice += $"dice [{i}] is of type {diceMapping[i].diceType}, and go: {diceMapping[i].gameObject}\n";
                if (diceMapping[i].diceType == diceType)
                {
                    return diceMapping[i].gameObject;
                }
            }
            // An empty diceMapping gives a message with only the first line.
            throw new Exception(specialNotice);
        }
    }
}
