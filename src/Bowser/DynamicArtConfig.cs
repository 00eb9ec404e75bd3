/*
 * An asset listing the candidate textures for each dynamic art category, plus the material used
 * for the texture array. getDynamicArtTextures builds a new dictionary on every access, holding
 * the serialized lists themselves and keyed by every TextureType value. DynamicArtHandler looks up
 * each enum value in it, so a new TextureType needs both a list and an entry here.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bowser
{
    [CreateAssetMenu(menuName = "ScriptableObjects/Dynamic Art Config")]
    public class DynamicArtConfig : ScriptableObject
    {
        public enum TextureType
        {
            Posters66x101,
            Posters66x101Landscape,
            Boxes30x24,
            Boxes30x30,
            Boxes40x35,
            Boxes10x15,
        }
        
        public Material textureArrayMaterial;

        [SerializeField]
        private List<Texture2D> posters66x101 = new List<Texture2D>();
        [SerializeField]
        private List<Texture2D> posters66x101Landscape = new List<Texture2D>();

        [SerializeField]
        private List<Texture2D> boxes30x24 = new List<Texture2D>();
        [SerializeField]
        private List<Texture2D> boxes30x30 = new List<Texture2D>();
        [SerializeField]
        private List<Texture2D> boxes40x35 = new List<Texture2D>();
        [SerializeField]
        private List<Texture2D> boxes10x15 = new List<Texture2D>();
        
        public Dictionary<TextureType, List<Texture2D>> getDynamicArtTextures => new Dictionary<TextureType, List<Texture2D>>
        {
            { TextureType.Posters66x101, posters66x101 },
            { TextureType.Posters66x101Landscape, posters66x101Landscape },
            
            { TextureType.Boxes30x24, boxes30x24 },
            { TextureType.Boxes30x30, boxes30x30 },
            { TextureType.Boxes40x35, boxes40x35 },
            { TextureType.Boxes10x15, boxes10x15 },
        };

        
    }
}
