/*
 * Tags a scene object with the level sequence game type it stands for.
 */
namespace Boardgame
{
    using UnityEngine;

    public class AdventureLeafletType : MonoBehaviour
    {
        public LevelSequence.GameType adventureType;
    }
}
