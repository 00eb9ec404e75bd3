using UnityEngine;
using System.Collections.Generic;

namespace Bowser
{
    /// <summary>
    /// A TexturePacker object is used to build a Texture2DArray containing canvas patch data.
    /// We can then apply this texture to canvases using a corresponding custom shader/material.
    /// </summary>
    public class TexturePacker
    {
        /// <summary>
        /// Every layer of the array is this many pixels square, so each source texture copied in
        /// must match this size for Graphics.CopyTexture to succeed.
        /// </summary>
        const int TEXTURE_SIZE = 512;
        const TextureFormat TEXTURE_FORMAT = TextureFormat.RGB24;

        Texture2DArray textureArray;
        Material arrayMaterial;
        
        // We key on a combination of artConfig type + this unique texture id as a string_format
        // which produces a key that looks like: CanvasSquare_0
        // There can be multiple square paintings, each with 4 patches. these patches are 0 to 3
        Dictionary<string, int> keyToTextureIndex;

        public TexturePacker(Material textureArrayMaterial)
        {
            arrayMaterial = textureArrayMaterial;
        }

        public void CreateAndSetTextures(Dictionary<DynamicArtConfig.TextureType,List<MeshRenderer>> meshesByTextureType, Dictionary<DynamicArtConfig.TextureType, List<Texture2D>> spritesByTextureType, int size)
        {
            keyToTextureIndex = new Dictionary<string, int>();
            BuildTextureArray(spritesByTextureType, size);
            SetTextures(meshesByTextureType);
        }

        private void SetTextures(Dictionary<DynamicArtConfig.TextureType, List<MeshRenderer>> meshesByTextureType)
        {
            var textureTypes = System.Enum.GetValues(typeof(DynamicArtConfig.TextureType));

            // Casting the loop counter to the enum assumes the TextureType values run 0, 1, 2 with
            // no gaps; every value must also be a key in the dictionary or the lookup throws.
            for (int textureTypeIndex = 0; textureTypeIndex < textureTypes.Length; textureTypeIndex++)
            {
                DynamicArtConfig.TextureType currentTextureType = (DynamicArtConfig.TextureType)textureTypeIndex;

                List<MeshRenderer> meshRenderers = meshesByTextureType[currentTextureType];

                if (meshRenderers.Count > 0)
                {
                    for (int patchIndex = 0; patchIndex < meshRenderers.Count; patchIndex++)
                    {
                        // The patch index is the renderer's position in its list, so renderer
                        // order must match texture order in spritesByTextureType.
                        SetTextureFromArray(currentTextureType, patchIndex,  meshRenderers[patchIndex]);
                    }
                }
            }
        }

        private void SetTextureFromArray(DynamicArtConfig.TextureType type, int i, MeshRenderer mr)
        {
            // Construct the key using the "type" of artConfig (CanvasSquare) and the current patchIndex + i (0 to 3)
            string key = string.Format("{0}_{1}", type, i);

            // Identify the texture index based on our lookup table
            int textureIndex = 0;
            // A key with no packed texture falls back to layer 0 rather than failing, so a missing
            // texture shows as the first layer.
            if (keyToTextureIndex.ContainsKey(key)) {
                textureIndex = keyToTextureIndex[key];
            }

            mr.material = arrayMaterial;
            
            // A property block sets the layer per renderer while all renderers share the one array
            // material.
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            block.SetFloat("_TextureIndex", textureIndex);
            mr.SetPropertyBlock(block);
        }

        /// <summary>
        /// size is the layer count and must be at least the total number of textures across all
        /// types, or copying runs past the last layer.
        /// </summary>
        private void BuildTextureArray(Dictionary<DynamicArtConfig.TextureType, List<Texture2D>> spritesByTextureType, int size)
        {
            // Each texture is mipmapped for nicer rendering at a distance.
            textureArray = new Texture2DArray(TEXTURE_SIZE, TEXTURE_SIZE, size, TEXTURE_FORMAT, true);

            arrayMaterial.SetTexture("_Textures", textureArray);
            arrayMaterial.SetTextureScale("_Textures", new Vector2(0.5f, 0.5f));
       
            var textureTypes = System.Enum.GetValues(typeof(DynamicArtConfig.TextureType));

            int totalTextureIndex = 0;

            for (int textureTypeIndex = 0; textureTypeIndex < textureTypes.Length; textureTypeIndex++)
            {
                DynamicArtConfig.TextureType currentTextureType = (DynamicArtConfig.TextureType)textureTypeIndex;

                List<Texture2D> textures = spritesByTextureType[currentTextureType];

                if (textures.Count > 0)
                {
                    for (int patchIndex = 0; patchIndex < textures.Count; patchIndex++)
                    {
                        Texture2D t = textures[patchIndex];
                        // Copies each mip level the source has; the array was created with a full
                        // mip chain, so sources with fewer mips leave the remaining levels unset.
                        for (int i = 0; i < t.mipmapCount; i++)
                        {
                            Graphics.CopyTexture(t, 0, i, textureArray, totalTextureIndex, i);
                        }

                        string key = string.Format("{0}_{1}", currentTextureType, patchIndex);
                        // Add throws on a duplicate key, so this must run on a fresh dictionary,
                        // as CreateAndSetTextures provides.
                        keyToTextureIndex.Add(key, totalTextureIndex);
                        totalTextureIndex++;
                    }
                }
            }

        }
    }
}
