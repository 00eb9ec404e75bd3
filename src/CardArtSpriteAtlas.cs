/*
 * Builds a lookup from ability keys to card-art sprites out of the common registry's mappings and
 * serves sprites from it. Init must run before GetSprite because Init creates the dictionary.
 * Entries without an icon map to the registry's fallback icon, and unknown keys fall back to the
 * sprite mapped for AbilityKey.Invalid, if there is one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DataKeys;

/// <summary>
/// Manages card art textures as Sprites
/// </summary>
public static class CardArtSpriteAtlas
{
    public static GameObject cardArtQuad;

    static Dictionary<AbilityKey, Sprite> cardArtTextures { get; set; }

    public static void Init()
    {
        var registry = CommonRegistry.Instance;
        cardArtTextures = new Dictionary<AbilityKey, Sprite>();
        var entries = registry.cardArtMappings.cardArts.ToArray();
        cardArtQuad = registry.cardArtSpriteRenderer;
        BuildTexturesDependencies(entries);
    }

    public static void BuildTexturesDependencies(CardArtMapping[] cardConfigs)
    {
        foreach (var cardConfig in cardConfigs)
        {

            // The first mapping for an ability wins; later duplicates are ignored.
            if (!cardArtTextures.ContainsKey(cardConfig.ability))
            {
                if (cardConfig.icon)
                {
                    cardArtTextures.Add(cardConfig.ability, cardConfig.icon);
                }
                else
                {
                    cardArtTextures.Add(cardConfig.ability, CommonRegistry.Instance.fallbackCardIcon);
                }
            }
        }
    }

    /// <summary>
    /// Throws when neither the key nor AbilityKey.Invalid is present.
    /// </summary>
    public static Sprite GetSprite(AbilityKey key)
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
}
