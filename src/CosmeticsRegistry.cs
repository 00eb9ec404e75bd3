/*
 * Defines serializable tables that pair cosmetic IDs with the meshes, materials, shaders or
 * prefabs that render them, plus a scene component that holds those tables. Each entry is a plain
 * class so Unity can show and save arrays of them in the inspector. CosmeticsRegistry publishes
 * itself through a static Instance in Awake and clears it in OnDestroy; a second instance's Awake
 * throws, and other code reaches the tables through that static reference.
 */
using System;
using UnityEngine;

/// <summary>
/// Guardian body, spear and shield meshes at LOD0 and LOD1, shared by all guardian cosmetics, with
/// the material chosen per cosmetic through guardianMaterials.
/// </summary>
[Serializable]
public class GuardianMap
{
    public Mesh guardianLOD0;
    public Mesh guardianLOD1;
    public Mesh spearLOD0;
    public Mesh spearLOD1;
    public Mesh shieldLOD0;
    public Mesh shieldLOD1;
    public GuardianMaterial[] guardianMaterials;
}

[Serializable]
public class GuardianMaterial
{
    public DataKeys.GuardianCosmetic guardianCosmeticID;
    public Material guardianMaterial;
}

[Serializable]
public class HunterMap
{
    public Mesh hunterLOD0;
    public Mesh hunterLOD1;
    public Mesh bowLOD0;
    public Mesh bowLOD1;
    public Mesh arrowLOD0;
    public Mesh arrowLOD1;
    public HunterMaterial[] hunterMaterials;
}

[Serializable]
public class HunterMaterial
{
    public DataKeys.HunterCosmetic hunterCosmeticID;
    public Material hunterMaterial;
}

[Serializable]
public class SorcererMap
{
    public Mesh sorcererLOD0;
    public Mesh sorcererLOD1;
    public Mesh staffLOD0;
    public Mesh staffLOD1;
    public SorcererMaterial[] sorcererMaterials;
}

/// <summary>
/// Sorcerer material entries also carry a staff material, so one cosmetic can restyle both body and
/// staff.
/// </summary>
[Serializable]
public class SorcererMaterial
{
    public DataKeys.SorcererCosmetic sorcererCosmeticID;
    public Material sorcererMaterial;
    public Material staffMaterial;
}

[Serializable]
public class AssassinMap
{
    public Mesh assassinLOD0;
    public Mesh assassinLOD1;
    public Mesh swordLOD0;
    public Mesh swordLOD1;
    public AssassinMaterial[] assassinMaterials;
}

/// <summary>
/// Like the sorcerer entries, each assassin cosmetic sets both a body material and a sword
/// material.
/// </summary>
[Serializable]
public class AssassinMaterial
{
    public DataKeys.AssassinCosmetic assassinCosmeticID;
    public Material assassinMaterial;
    public Material swordMaterial;
}


[Serializable]
public class MaskMap
{
    public Mesh maskMesh;
    public MaskMaterial[] maskMaterials;
}

[Serializable]
public class MaskMaterial
{
    public DataKeys.MaskCosmetic maskCosmeticID;
    public Material maskMaterial;
}

[Serializable]
public class Dice12Map
{
    public Dice12Material[] dice12Materials;
}

[Serializable]
public class Dice12Material
{
    public DataKeys.Dice12Cosmetic dice12CosmeticID;
    public Material dice12Material;
}

/// <summary>
/// Unlike the other old maps, each glove entry carries its own ID, meshes and material instead of
/// sharing meshes across a material list.
/// </summary>
[Serializable]
public class GloveMap
{
    public DataKeys.GloveCosmetic gloveCosmeticID;
    public Mesh leftGloveMesh;
    public Mesh rightGloveMesh;
    public Material gloveMaterial;
}

/// <summary>
/// Pair of shaders, read through CosmeticsRegistry.maskShaders.
/// </summary>
[Serializable]
public class ShadersMap
{
    public Shader defaultState;
    public Shader animationState;
}
    
/// <summary>
/// Newer-style entries: each maps one cosmetic ID to a whole prefab instead of separate meshes and
/// materials.
/// </summary>
[Serializable]
public class GuardianSkin
{
    public DataKeys.GuardianCosmetic cosmeticID;
    public GameObject skinPrefab;
}
    
[Serializable]
public class SorcererSkin
{
    public DataKeys.SorcererCosmetic cosmeticID;
    public GameObject skinPrefab;
}
    
[Serializable]
public class HunterSkin
{
    public DataKeys.HunterCosmetic cosmeticID;
    public GameObject skinPrefab;
}

[Serializable]
public class AssassinSkin
{
    public DataKeys.AssassinCosmetic cosmeticID;
    public GameObject skinPrefab;
}

[Serializable]
public class BardSkin
{
    public DataKeys.BardCosmetic cosmeticID;
    public GameObject skinPrefab;
}

[Serializable]
public class WarlockSkin
{
    public DataKeys.WarlockCosmetic cosmeticID;
    public GameObject skinPrefab;
}
[Serializable]
public class BarbarianSkin
{
    public DataKeys.BarbarianCosmetic cosmeticID;
    public GameObject skinPrefab;
}

[Serializable]
public class BaseplateMap
{
    public DataKeys.BaseplateCosmetic cosmeticID;
    public GameObject basePlatePrefab;
}

[Serializable]
public class Dice12SkinMap
{
    public DataKeys.Dice12Cosmetic cosmeticID;
    public GameObject dice12Prefab;
}

[Serializable]
public class MaskSkinMap
{
    public DataKeys.MaskCosmetic cosmeticID;
    public GameObject maskPrefab;
}

[Serializable]
public class GloveSkinMap
{
    public DataKeys.GloveCosmetic cosmeticID;
    public GameObject leftGlovePrefab;
    public GameObject rightGlovePrefab;
}

public class CosmeticsRegistry : MonoBehaviour
{

    /// <summary>
    /// Set by Awake and cleared by OnDestroy; null before the registry's Awake runs and after it is
    /// destroyed.
    /// </summary>
    public static CosmeticsRegistry Instance;

    /// <summary>
    /// This component only holds the arrays; matching an entry's cosmeticID is left to the code
    /// that reads them.
    /// </summary>
    [Header("New Maps")]
    [SerializeField]
    public GuardianSkin[] guardianSkinMap;
    [SerializeField]
    public SorcererSkin[] sorcererSkinMap;
    [SerializeField]
    public HunterSkin[] hunterSkinMap;
    [SerializeField]
    public AssassinSkin[] assassinSkinMap;
    [SerializeField]
    public BardSkin[] bardSkinMap;
    [SerializeField]
    public WarlockSkin[] warlockSkinMap;
    [SerializeField]
    public BarbarianSkin[] barbarianSkinMap;
    [SerializeField]
    public BaseplateMap[] baseplateMap;
    [SerializeField]
    public Dice12SkinMap[] diceSkinMap;
    [SerializeField]
    public MaskSkinMap[] maskSkinMap;
    [SerializeField]
    public GloveSkinMap[] gloveSkinMap;

    /// <summary>
    /// Both old maps carry the Obsolete attribute, so code that still references them gets a
    /// warning pointing to MaskSkinMap or GloveSkinMap; their data still serializes.
    /// </summary>
    [Header("Old Maps")]
    [SerializeField]
    [Obsolete("Use the new MaskSkinMap.", false)]
    public MaskMap[] maskMap;

    [SerializeField]
    [Obsolete("Use the new GloveSkinMap. It's much cooler")]
    public GloveMap[] gloveMap;
    /// <summary>
    /// Not marked Obsolete, unlike the two maps above.
    /// </summary>
    public ShadersMap maskShaders;

    public void Awake()
    {
        // A second registry throws here instead of replacing the first, so Instance keeps pointing
        // at the original.
        if (Instance != null)
            throw new Exception("CosmeticsRegistry duplicate instance!");
        Instance = this;
    }

    public void OnDestroy()
    {
        // Clearing the static reference lets a registry created later register without hitting the
        // duplicate check.
        Instance = null;
    }

}
