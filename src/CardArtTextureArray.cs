/*
 * Packs card-art textures into one Texture2DArray bound to a shared material, so each card
 * renderer picks its art by a slice index set through a material property block. Init reads the
 * mappings from the common registry and sets the master texture limit to 0 while the array is
 * built. Each distinct ability gets a slice in dictionary order, and keyDict records that slice
 * for SetTextureFromArray. GetTexture returns the source texture directly rather than a slice.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DataKeys;

/// <summary>
/// Manages card art textures as Texture2DArrays
/// </summary>
public static class CardArtTextureArray
{
    /// <summary>
    /// Holds the source texture for each ability, filled in BuildTextureArray; the array's slice
    /// count equals this dictionary's size.
    /// </summary>
    public static Dictionary<AbilityKey, Texture2D> cardArtTextures { get; set; }
    public static Material arrayMaterial { get; set; }
    public static GameObject cardArtQuad;

    static Texture2DArray textureArray;
    public const int TEXTURE_SIZE = 512;
    static Dictionary<AbilityKey, int> keyDict;

    static bool isInitiated;
    static TextureFormat textureFormat;

    public static void Init()
    {
        if (isInitiated) return;

        var registry = CommonRegistry.Instance;
        cardArtTextures = new Dictionary<AbilityKey, Texture2D>();
        keyDict = new Dictionary<AbilityKey, int>();
        arrayMaterial = registry.cardArtArrayMaterial;
        cardArtQuad = registry.cardArtQuad;
        var entries = registry.cardArtMappings.cardArts.ToArray();
        // To stop the array initiation from failing, we have to disable texture streaming.
        // In practice however, we never unload the array, so this just allows us to not have to load the entire array every time it should be shown. 
        int mipmapMasterLimit = QualitySettings.masterTextureLimit;
        QualitySettings.masterTextureLimit = 0;
        BuildTextureArray(entries);
        // The previous limit is restored right after building, so only the copy into the array
        // runs at full resolution.
        QualitySettings.masterTextureLimit = mipmapMasterLimit;
    }

    public static void BuildTextureArray(CardArtMapping[] cardConfigs)
    {
        foreach (var cardConfig in cardConfigs)
        {

            if (!cardArtTextures.ContainsKey(cardConfig.ability))
            {
                if (cardConfig.icon)
                {
                    cardArtTextures.Add(cardConfig.ability, cardConfig.icon.texture);
                }
                else
                {
                    cardArtTextures.Add(cardConfig.ability, CommonRegistry.Instance.fallbackCardIcon.texture);
                }
            }
        }
        textureFormat = GetPlatformTexFormat();
        // Creates one slice per distinct ability, each TEXTURE_SIZE square with mipmaps; for
        // example, 40 abilities give a 512x512 array of 40 slices.
        textureArray = new Texture2DArray(TEXTURE_SIZE, TEXTURE_SIZE, cardArtTextures.Count, textureFormat, true);
        arrayMaterial.SetTexture("_Textures", textureArray);

        if(MotherbrainGlobalVars.IsRunningOnAndroidPlatform)
        {
            arrayMaterial.SetTextureScale("_Textures", new Vector2(1, 1));
        }
        else
        {
            arrayMaterial.SetTextureScale("_Textures", new Vector2(1, 1));
        }
        var distinctKeys = new List<AbilityKey>(cardArtTextures.Keys);
        for (int i = 0; i < cardArtTextures.Count; i++)
        {
            // The slice index is the position of the ability among the distinct abilities in
            // cardArtTextures.
            AbilityKey key = distinctKeys[i];
            // A texture whose size or format differs from the array is not copied. Its slice stays
            // unfilled, but its key is still mapped to that slice below.
            if (ValidateTexture(cardArtTextures[key]))
            {
                // Copies each mip level the source has into slice i. A 512 texture with a full
                // chain has 10 levels, 512 down to 1.
                for (int mip = 0; mip < cardArtTextures[key].mipmapCount; mip++)
                {
                    Graphics.CopyTexture(cardArtTextures[key], 0, mip, textureArray, i, mip);
                }
            }
            else
            {
                Prototyping.RG.LogWarn($"Texture {cardArtTextures[key].name} has an incorrect setup. Size should be {TEXTURE_SIZE} and format should be {TextureFormat.ASTC_4x4} and {TextureFormat.RGB24} on desktop/android respectively.");
            }

            keyDict.Add(key, i);
        }
    }

    static TextureFormat GetPlatformTexFormat()
    {
        // Returns ASTC_4x4 for this one platform value and RGB24 for every other platform;
        // ValidateTexture requires the source textures to match.
        if (MotherbrainGlobalVars.SelectedPlatform == MotherbrainPlatform.Quest)
        {
            return TextureFormat.ASTC_4x4;
        }
        else
        {
            return TextureFormat.RGB24;
        }
    }

    /// <summary>
    /// Requires exactly 512x512 and the format chosen by GetPlatformTexFormat, so it depends on
    /// textureFormat having been set earlier in BuildTextureArray.
    /// </summary>
    static bool ValidateTexture(Texture2D texture)
    {
        var formatValidate = texture.format == textureFormat;

        return (texture.width == TEXTURE_SIZE && texture.height == TEXTURE_SIZE) && formatValidate;
    }

    public static Texture2D GetTexture(AbilityKey key)
    {
        if (cardArtTextures.ContainsKey(key))
        {
            return cardArtTextures[key];
        }
        else if (cardArtTextures.ContainsKey(AbilityKey.Invalid))
        {
            return cardArtTextures[AbilityKey.Invalid];
        }

        throw new Exception("Card art texture missing key " + key + " and has no fallback texture");
    }

    public static void SetTextureFromArray(AbilityKey key, MeshRenderer mr)
    {
        // Defaults to slice 0 when neither the key nor Invalid is mapped, whereas GetTexture
        // throws in that case.
        int textureNr = 0;
        if(keyDict.ContainsKey(key))
        {
            textureNr = keyDict[key];
        }
        else if(keyDict.ContainsKey(AbilityKey.Invalid))
        {
            textureNr = keyDict[AbilityKey.Invalid];
        }
        // A new block carries only the index, so any values previously set in this renderer's
        // property block are replaced while the shared array material stays in place.
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        block.SetFloat("_TextureIndex", textureNr);
        mr.SetPropertyBlock(block);
    }
}
