/*
 * Asset that ties at most one cosmetic item per category to a rank and exposes the chosen items as
 * a single list. Unlocks builds that list on first read, skipping every field left at None, and
 * caches it for the life of the object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Prototyping;

[CreateAssetMenu (menuName = "ScriptableObjects/Cosmetics")]
public class CosmeticsData : ScriptableObject
{
    public int Rank;
    public DataKeys.GuardianCosmetic GuardianCosmeticUnlock;
    public DataKeys.HunterCosmetic HunterCosmeticUnlock;
    public DataKeys.AssassinCosmetic AssassinCosmeticUnlock;
    public DataKeys.SorcererCosmetic SorcererCosmeticUnlock;
    public DataKeys.BardCosmetic BardCosmeticUnlock;
    public DataKeys.WarlockCosmetic WarlockCosmeticUnlock;
    public DataKeys.BaseplateCosmetic BaseplateCosmeticUnlock;
    public DataKeys.MaskCosmetic MaskCosmeticUnlock;
    public DataKeys.Dice12Cosmetic Dice12CosmeticUnlock;
    public DataKeys.GloveCosmetic GloveCosmeticUnlock;

    /// <summary>
    /// Cached result of Unlocks; null until the getter first runs.
    /// </summary>
    private List<Enum> _unlocks;
    public List<Enum> Unlocks
    {
        get
        {
            if (_unlocks != null)
                return _unlocks;

            // The list is created once and kept, so changing the fields after the first read does
            // not change what Unlocks returns.
            _unlocks = new List<Enum>(0);

            // Values of different enum types are boxed into one List<Enum> in this fixed order;
            // callers must check each item's type to know its category.
            if (GuardianCosmeticUnlock != DataKeys.GuardianCosmetic.None)
                _unlocks.Add(GuardianCosmeticUnlock);
            if (HunterCosmeticUnlock != DataKeys.HunterCosmetic.None)
                _unlocks.Add(HunterCosmeticUnlock);
            if (AssassinCosmeticUnlock != DataKeys.AssassinCosmetic.None)
                _unlocks.Add(AssassinCosmeticUnlock);
            if (SorcererCosmeticUnlock != DataKeys.SorcererCosmetic.None)
                _unlocks.Add(SorcererCosmeticUnlock);
            if (BardCosmeticUnlock != DataKeys.BardCosmetic.None)
                _unlocks.Add(BardCosmeticUnlock);
            if (WarlockCosmeticUnlock != DataKeys.WarlockCosmetic.None)
                _unlocks.Add(WarlockCosmeticUnlock);
            if (BaseplateCosmeticUnlock != DataKeys.BaseplateCosmetic.None)
                _unlocks.Add(BaseplateCosmeticUnlock);
            if (MaskCosmeticUnlock != DataKeys.MaskCosmetic.None)
                _unlocks.Add(MaskCosmeticUnlock);
            if (Dice12CosmeticUnlock != DataKeys.Dice12Cosmetic.None)
                _unlocks.Add(Dice12CosmeticUnlock);
            if (GloveCosmeticUnlock != DataKeys.GloveCosmetic.None)
                _unlocks.Add(GloveCosmeticUnlock);

            // An asset with every field at None caches an empty, non-null list, so this error is
            // logged only on the first read.
            if (_unlocks.Count == 0)
            {
                RG.LogError("Cosmetics or Rank is configured incorrectly!!");
            }

            return _unlocks;
        }
    }
}
