/*
 * Asset, created from the editor menu, that lists body meshes, colours and materials together with
 * a starting body index.
 */
using UnityEngine;

namespace Bowser.GameIntegration
{
    [CreateAssetMenu(fileName = "Data", menuName = "Bowser/ChestCustomizationOptionsArray")]
    public class ChestCustomizationOptions : ScriptableObject
    {
        public int startBodyIndex;
        public Mesh[] bodies;
        public Color[] colors;
        public Material[] materials;
    }
}
