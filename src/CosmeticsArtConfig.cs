/*
 * Holds the sprite assets for cosmetic items, cosmetic categories and hero portraits, and turns an
 * enum value or a rank's bundle of unlocks into a CosmeticsArt with a sprite, localized title and
 * description. Each lookup first builds the localized text with the fallback sprite. It then swaps
 * in a sprite from the lazily built CardArts table, from a MultiCosmetic whose fields fit the
 * bundle, or from a MultiCategory whose page set equals the bundle's categories. The serialized
 * sprites and lists must be filled before CardArts is first read, because that table is cached
 * from then on. Separate switch-based helpers map hero ids, classes and portrait types to profile
 * pictures.
 */
using System;
using System.Collections.Generic;
using Fidelity.Localization;
using Fidelity.Singleton;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(menuName = "ScriptableObjects/Cosmetics Art Config")]
public class CosmeticsArtConfig : ScriptableObject
{
  /// <summary>
  /// Cache behind CardArts, keyed by boxed enum values of several enum types. Boxed enum equality
  /// compares the type as well as the value, so equal numbers from different enums stay distinct
  /// keys. It is null until the first read.
  /// </summary>
  private Dictionary<Enum, (Sprite, Sprite)> _cardArts;

  /// <summary>
  /// Every result starts with this sprite, and it stays when no table entry, multi-cosmetic or
  /// multi-category matches.
  /// </summary>
  public Sprite fallbackCosmeticTexture;

  public Sprite lockedCosmetic;

  // Categories (Rect)
  [Header("Add Category art here")]
  public Sprite guardianCategory;
  public Sprite hunterCategory;
  public Sprite assassinCategory;
  public Sprite sorcererCategory;
  public Sprite bardCategory;
  public Sprite warlockCategory;
  public Sprite barbarianCategory;
  public Sprite drawLineCategory;
  public Sprite gloveCategory;
  public Sprite baseplateCategory;
  public Sprite maskCategory;
  public Sprite dice12Category;
  public Sprite skinSubCategory;

  // Categories (Square)
  public Sprite guardianCategorySquare;
  public Sprite hunterCategorySquare;
  public Sprite assassinCategorySquare;
  public Sprite sorcererCategorySquare;
  public Sprite bardCategorySquare;
  public Sprite warlockCategorySquare;
  public Sprite barbarianCategorySquare;
  public Sprite drawLineCategorySquare;
  public Sprite gloveCategorySquare;
  public Sprite baseplateCategorySquare;
  public Sprite maskCategorySquare;
  public Sprite dice12CategorySquare;
  public Sprite skinSubCategorySquare;

  /// <summary>
  /// The per-class icon lists are copied into CardArts on its first read, with one icon used for
  /// both the rect and square format. A cosmeticID repeated within one list makes that build throw.
  /// </summary>
  [Header("Add Guardian Art manually to this list")]
  [SerializeField] public List<GuardianConfig> guardianConfigs = new();

  [Header("Add Hunter Art manually to this list")]
  [SerializeField] public List<HunterConfig> hunterConfigs = new();

  [Header("Add Assassin Art manually to this list")]
  [SerializeField] public List<AssassinConfig> assassinConfigs = new();

  [Header("Add Sorcerer Art manually to this list")]
  [SerializeField] public List<SorcererConfig> sorcererConfigs = new();

  [Header("Add Bard Art manually to this list")]
  [SerializeField] public List<BardConfig> bardConfigs = new();

  [Header("Add Warlock Art manually to this list")]
  [SerializeField] public List<WarlockConfig> warlockConfigs = new();

  [Header("Add Barbarian Art manually to this list")]
  [SerializeField] public List<BarbarianConfig> barbarianConfigs = new();

  [Header("Add DrawLine Art manually to this list")]
  [SerializeField] public List<DrawLineConfig> drawLineConfigs = new();

  [Header("Add Glove Art manually to this list")]
  [SerializeField] public List<GloveConfig> gloveConfigs = new();

  [Header("Add Baseplate Art manually to this list")]
  [SerializeField] public List<BaseplateConfig> baseplateConfigs = new();

  [Header("Add Mask Art manually to this list")]
  [SerializeField] public List<MaskConfig> maskConfigs = new();

  [Header("Add Dice12 Art manually to this list")]
  [SerializeField] public List<Dice12Config> dice12Configs = new();

  // Profile Pictures
  [Header("Profile Pictures")]
  public Sprite guardianProfilePicture;

  public Sprite hunterProfilePicture;
  public Sprite assassinProfilePicture;
  public Sprite sorcererProfilePicture;
  public Sprite bardProfilePicture;
  public Sprite warlockProfilePicture;
  public Sprite barbarianProfilePicture;
  public Sprite friendProfilePicture;
  public Sprite enemyProfilePicture;

  /// <summary>
  /// Scanned in order by the RankUnlockInfo overload of GetArtForCosmetic; the first entry whose
  /// fields fit the bundle supplies the sprite.
  /// </summary>
  public List<MultiCosmetic> multiCosmetics = new();
  /// <summary>
  /// Scanned in order by the RankUnlockInfo overload of GetArtForCategory; the first entry whose
  /// page set equals the bundle's supplies the sprite.
  /// </summary>
  public List<MultiCategory> multiCategories = new();

  /// <summary>
  /// Built once on first access: thirteen PageType entries map to (rect, square) category sprites,
  /// then every per-class config entry is added. Dictionary.Add throws ArgumentException on a
  /// duplicate key. Because _cardArts is assigned before the loops run, a later read after such a
  /// throw returns only the entries added before it.
  /// </summary>
  private Dictionary<Enum, (Sprite, Sprite)> CardArts {
    get {
      // Once the cache exists, later changes to the serialized sprites or lists are not seen.
      if (_cardArts != null) return _cardArts;

      _cardArts = new() {
        {ProgressionViewBase.PageType.SkinSubCategory, (skinSubCategory, skinSubCategorySquare)},
        {ProgressionViewBase.PageType.GuardianCosmetics, (guardianCategory, guardianCategorySquare)},
        {ProgressionViewBase.PageType.HunterCosmetics, (hunterCategory, hunterCategorySquare)},
        {ProgressionViewBase.PageType.AssassinCosmetics, (assassinCategory, assassinCategorySquare)},
        {ProgressionViewBase.PageType.SorcererCosmetics, (sorcererCategory, sorcererCategorySquare)},
        {ProgressionViewBase.PageType.BardCosmetics, (bardCategory, bardCategorySquare)},
        {ProgressionViewBase.PageType.WarlockCosmetics, (warlockCategory, warlockCategorySquare)},
        {ProgressionViewBase.PageType.DrawLineCosmetic, (drawLineCategory, drawLineCategorySquare)},
        {ProgressionViewBase.PageType.GloveCosmetics, (gloveCategory, gloveCategorySquare)},
        {ProgressionViewBase.PageType.BaseplateCosmetics, (baseplateCategory, baseplateCategorySquare)},
        {ProgressionViewBase.PageType.MaskCosmetics, (maskCategory, maskCategorySquare)},
        {ProgressionViewBase.PageType.Dice12Cosmetics, (dice12Category, dice12CategorySquare)},
        {ProgressionViewBase.PageType.BarbarianCosmetics, (barbarianCategory, barbarianCategorySquare)}
      };

      // Config icons fill both tuple slots, so squareFormat makes no difference for individual
      // cosmetics.
      foreach (var guardianConfig in guardianConfigs)
        _cardArts.Add(guardianConfig.cosmeticID, (guardianConfig.icon, guardianConfig.icon));

      foreach (var guardianConfig in hunterConfigs)
        _cardArts.Add(guardianConfig.cosmeticID, (guardianConfig.icon, guardianConfig.icon));

      foreach (var guardianConfig in assassinConfigs)
        _cardArts.Add(guardianConfig.cosmeticID, (guardianConfig.icon, guardianConfig.icon));

      foreach (var guardianConfig in sorcererConfigs)
        _cardArts.Add(guardianConfig.cosmeticID, (guardianConfig.icon, guardianConfig.icon));

      foreach (var guardianConfig in bardConfigs)
        _cardArts.Add(guardianConfig.cosmeticID, (guardianConfig.icon, guardianConfig.icon));

      foreach (var guardianConfig in warlockConfigs)
        _cardArts.Add(guardianConfig.cosmeticID, (guardianConfig.icon, guardianConfig.icon));

      foreach (var guardianConfig in barbarianConfigs)
        _cardArts.Add(guardianConfig.cosmeticID, (guardianConfig.icon, guardianConfig.icon));

      foreach (var guardianConfig in drawLineConfigs)
        _cardArts.Add(guardianConfig.cosmeticID, (guardianConfig.icon, guardianConfig.icon));

      foreach (var guardianConfig in gloveConfigs)
        _cardArts.Add(guardianConfig.cosmeticID, (guardianConfig.icon, guardianConfig.icon));

      foreach (var guardianConfig in baseplateConfigs)
        _cardArts.Add(guardianConfig.cosmeticID, (guardianConfig.icon, guardianConfig.icon));

      foreach (var guardianConfig in maskConfigs)
        _cardArts.Add(guardianConfig.cosmeticID, (guardianConfig.icon, guardianConfig.icon));

      foreach (var guardianConfig in dice12Configs)
        _cardArts.Add(guardianConfig.cosmeticID, (guardianConfig.icon, guardianConfig.icon));

      return _cardArts;
    }
  }

  /// <summary>
  /// Gets the profile picture for a hero.
  /// </summary>
  /// <param name="boardPieceId">The boardPieceId (hero) to get the profile picture for.</param>
  public Sprite GetProfilePicture(DataKeys.BoardPieceId boardPieceId)
  {
    // HeroRogue maps to the assassin picture; any id that is not one of the seven listed heroes
    // gives null.
    return boardPieceId switch {
      DataKeys.BoardPieceId.HeroGuardian => guardianProfilePicture,
      DataKeys.BoardPieceId.HeroSorcerer => sorcererProfilePicture,
      DataKeys.BoardPieceId.HeroRogue => assassinProfilePicture,
      DataKeys.BoardPieceId.HeroHunter => hunterProfilePicture,
      DataKeys.BoardPieceId.HeroBard => bardProfilePicture,
      DataKeys.BoardPieceId.HeroWarlock => warlockProfilePicture,
      DataKeys.BoardPieceId.HeroBarbarian => barbarianProfilePicture,
      _ => null
    };
  }

  /// <summary>
  /// Maps a hero id to its portrait type, with HeroRogue becoming HeroAssassin. Every other id
  /// returns the caller's defaultValue, so a non-hero id passed with PortraitType.Enemy yields
  /// Enemy.
  /// </summary>
  public PortraitType GetPortraitType(DataKeys.BoardPieceId id, PortraitType defaultValue)
  {
    return id switch {
      DataKeys.BoardPieceId.HeroGuardian => PortraitType.HeroGuardian,
      DataKeys.BoardPieceId.HeroHunter => PortraitType.HeroHunter,
      DataKeys.BoardPieceId.HeroRogue => PortraitType.HeroAssassin,
      DataKeys.BoardPieceId.HeroSorcerer => PortraitType.HeroSorcerer,
      DataKeys.BoardPieceId.HeroBard => PortraitType.HeroBard,
      DataKeys.BoardPieceId.HeroWarlock => PortraitType.HeroWarlock,
      DataKeys.BoardPieceId.HeroBarbarian => PortraitType.HeroBarbarian,
      _ => defaultValue
    };
  }

  /// <summary>
  /// True for the seven Hero values; Enemy, Friend and None give false.
  /// </summary>
  public bool IsHeroPortrait(PortraitType portraitType)
  {
    return portraitType switch {
      PortraitType.HeroGuardian => true,
      PortraitType.HeroHunter => true,
      PortraitType.HeroAssassin => true,
      PortraitType.HeroSorcerer => true,
      PortraitType.HeroBard => true,
      PortraitType.HeroWarlock => true,
      PortraitType.HeroBarbarian => true,
      _ => false
    };
  }

  /// <summary>
  /// Covers the seven heroes plus Enemy and Friend; None and any other value give null.
  /// </summary>
  public Sprite GetProfilePictureForPortraitType(PortraitType portraitType)
  {
    return portraitType switch {
      PortraitType.HeroHunter => hunterProfilePicture,
      PortraitType.HeroAssassin => assassinProfilePicture,
      PortraitType.HeroGuardian => guardianProfilePicture,
      PortraitType.HeroSorcerer => sorcererProfilePicture,
      PortraitType.HeroBard => bardProfilePicture,
      PortraitType.HeroWarlock => warlockProfilePicture,
      PortraitType.HeroBarbarian => barbarianProfilePicture,
      PortraitType.Enemy => enemyProfilePicture,
      PortraitType.Friend => friendProfilePicture,
      _ => null
    };
  }

  /// <summary>
  /// Class-based counterpart of GetProfilePicture; unlisted classes give null.
  /// </summary>
  public Sprite GetProfileSpriteByClass(DataKeys.CharacterClass characterClass)
  {
    return characterClass switch {
      DataKeys.CharacterClass.Assassin => assassinProfilePicture,
      DataKeys.CharacterClass.Hunter => hunterProfilePicture,
      DataKeys.CharacterClass.Warlock => warlockProfilePicture,
      DataKeys.CharacterClass.Bard => bardProfilePicture,
      DataKeys.CharacterClass.Sorcerer => sorcererProfilePicture,
      DataKeys.CharacterClass.Guardian => guardianProfilePicture,
      DataKeys.CharacterClass.Barbarian => barbarianProfilePicture,
      _ => null
    };
  }

  /// <summary>
  /// Value type: the methods build a copy and set sprite afterwards. titleID and descriptionID hold
  /// the localization keys, while title and description hold the looked-up text or a missing-text
  /// placeholder.
  /// </summary>
  public struct CosmeticsArt
  {
    public Sprite sprite;
    public string title;
    public string titleID;
    public string description;
    public string descriptionID;
  }

  [Serializable]
  public class GuardianConfig
  {
    public DataKeys.GuardianCosmetic cosmeticID;
    public Sprite icon;
  }

  [Serializable]
  public class HunterConfig
  {
    public DataKeys.HunterCosmetic cosmeticID;
    public Sprite icon;
  }

  [Serializable]
  public class AssassinConfig
  {
    public DataKeys.AssassinCosmetic cosmeticID;
    public Sprite icon;
  }

  [Serializable]
  public class SorcererConfig
  {
    public DataKeys.SorcererCosmetic cosmeticID;
    public Sprite icon;
  }

  [Serializable]
  public class BardConfig
  {
    public DataKeys.BardCosmetic cosmeticID;
    public Sprite icon;
  }

  [Serializable]
  public class WarlockConfig
  {
    public DataKeys.WarlockCosmetic cosmeticID;
    public Sprite icon;
  }

  [Serializable]
  public class BarbarianConfig
  {
    public DataKeys.BarbarianCosmetic cosmeticID;
    public Sprite icon;
  }

  [Serializable]
  public class DrawLineConfig
  {
    public DataKeys.DrawLineCosmetic cosmeticID;
    public Sprite icon;
  }

  [Serializable]
  public class GloveConfig
  {
    public DataKeys.GloveCosmetic cosmeticID;
    public Sprite icon;
  }

  [Serializable]
  public class BaseplateConfig
  {
    public DataKeys.BaseplateCosmetic cosmeticID;
    public Sprite icon;
  }

  [Serializable]
  public class MaskConfig
  {
    public DataKeys.MaskCosmetic cosmeticID;
    public Sprite icon;
  }

  [Serializable]
  public class Dice12Config
  {
    public DataKeys.Dice12Cosmetic cosmeticID;
    public Sprite icon;
  }

  /// <summary>
  /// Members are numbered implicitly by position, so None is 8 and HeroBarbarian 9. Inserting or
  /// reordering members changes the numbers stored in any serialized field of this type.
  /// </summary>
  public enum PortraitType
  {
    HeroHunter,
    HeroAssassin,
    HeroGuardian,
    HeroSorcerer,
    HeroBard,
    HeroWarlock,
    Enemy,
    Friend,
    None,
    HeroBarbarian
  }

  /// <summary>
  /// A field left at its None value requires the bundle to hold no cosmetic of that enum type. Any
  /// other value must appear among the bundle's unlocks. bal does the matching.
  /// </summary>
  [Serializable]
  public class MultiCosmetic
  {
    public DataKeys.GuardianCosmetic guardian;
    public DataKeys.HunterCosmetic hunter;
    public DataKeys.AssassinCosmetic assassin;
    public DataKeys.SorcererCosmetic sorcerer;
    public DataKeys.BardCosmetic bard;
    public DataKeys.WarlockCosmetic warlock;
    public DataKeys.BarbarianCosmetic barbarian;
    public DataKeys.DrawLineCosmetic drawLine;
    public DataKeys.GloveCosmetic glove;
    public DataKeys.BaseplateCosmetic baseplate;
    public DataKeys.MaskCosmetic mask;
    public DataKeys.Dice12Cosmetic dice12;
    public Sprite rect;
    public Sprite square;
  }

  [Serializable]
  public class MultiCategory
  {
    public List<ProgressionViewBase.PageType> categories;
    public Sprite rect;
    public Sprite square;
    private HashSet<ProgressionViewBase.PageType> _categories;
    /// <summary>
    /// Built once from categories on first read, so later edits to the list are not reflected. A
    /// null list makes the HashSet constructor throw ArgumentNullException.
    /// </summary>
    public HashSet<ProgressionViewBase.PageType> Categories => _categories ??= new(categories);
  }

  /// <summary>
  /// Maps each cosmetic enum type to the page that holds it, so a single value can be turned into
  /// its category. PageType itself is not a key.
  /// </summary>
  private readonly Dictionary<Type, ProgressionViewBase.PageType> _instanceToCategory = new() {
    {typeof(DataKeys.GuardianCosmetic), ProgressionViewBase.PageType.GuardianCosmetics},
    {typeof(DataKeys.HunterCosmetic), ProgressionViewBase.PageType.HunterCosmetics},
    {typeof(DataKeys.AssassinCosmetic), ProgressionViewBase.PageType.AssassinCosmetics},
    {typeof(DataKeys.SorcererCosmetic), ProgressionViewBase.PageType.SorcererCosmetics},
    {typeof(DataKeys.BardCosmetic), ProgressionViewBase.PageType.BardCosmetics},
    {typeof(DataKeys.WarlockCosmetic), ProgressionViewBase.PageType.WarlockCosmetics},
    {typeof(DataKeys.DrawLineCosmetic), ProgressionViewBase.PageType.DrawLineCosmetic},
    {typeof(DataKeys.GloveCosmetic), ProgressionViewBase.PageType.GloveCosmetics},
    {typeof(DataKeys.BaseplateCosmetic), ProgressionViewBase.PageType.BaseplateCosmetics},
    {typeof(DataKeys.MaskCosmetic), ProgressionViewBase.PageType.MaskCosmetics},
    {typeof(DataKeys.Dice12Cosmetic), ProgressionViewBase.PageType.Dice12Cosmetics},
    {typeof(DataKeys.BarbarianCosmetic), ProgressionViewBase.PageType.BarbarianCosmetics}
  };

  /// <summary>
  /// Text is built first with the fallback sprite. The sprite is then replaced when CardArts has
  /// the value: Item2 for squareFormat, Item1 otherwise.
  /// </summary>
  public CosmeticsArt GetArtForCosmetic(Enum e, bool squareFormat = false)
  {
    var art = GetLocalizationForCosmetic(e);
    if (CardArts.TryGetValue(e, out var arts))
      art.sprite = squareFormat ? arts.Item2 : arts.Item1;
    return art;
  }

  public CosmeticsArt GetArtForCategory(Enum e, bool squareFormat = false)
  {
    // Any HunterCosmetic value, for example, becomes PageType.HunterCosmetics and gets that
    // category's art and category text. A PageType or any unmapped enum is looked up as given.
    var instance = e.GetType();
    return GetArtForCosmetic(_instanceToCategory.TryGetValue(instance, out var category) ? category : e, squareFormat);
  }

  public CosmeticsArt GetArtForCosmetic(ProgressionDataController.RankUnlockInfo e, bool squareFormat = false)
  {
    // A single unlock uses the per-value path; zero or several unlocks go through the
    // multi-cosmetic search.
    if (e.Unlocks.Count == 1)
      return GetArtForCosmetic(e.Unlocks[0], squareFormat);
    // Title and description join each unlock's text with " / ", and the sprite stays as set there
    // unless a MultiCosmetic matches.
    var art = GetLocalizationForCosmetic(e);
    // The & operator evaluates every bal call, and a MultiCosmetic matches only when each field
    // passes. Unlocks of types with no field here, such as PageType, do not affect the match. Two
    // unlocks of one type still pass a field that names just one of them.
    foreach (var multi in multiCosmetics)
      if (bal(multi.guardian, DataKeys.GuardianCosmetic.None, ref e) &
          bal(multi.hunter, DataKeys.HunterCosmetic.None, ref e) &
          bal(multi.assassin, DataKeys.AssassinCosmetic.None, ref e) &
          bal(multi.assassin, DataKeys.AssassinCosmetic.None, ref e) &
          bal(multi.sorcerer, DataKeys.SorcererCosmetic.None, ref e) &
          bal(multi.bard, DataKeys.BardCosmetic.None, ref e) &
          bal(multi.warlock, DataKeys.WarlockCosmetic.None, ref e) &
          bal(multi.barbarian, DataKeys.BarbarianCosmetic.None, ref e) &
          bal(multi.drawLine, DataKeys.DrawLineCosmetic.None, ref e) &
          bal(multi.glove, DataKeys.GloveCosmetic.None, ref e) &
          bal(multi.baseplate, DataKeys.BaseplateCosmetic.None, ref e) &
          bal(multi.mask, DataKeys.MaskCosmetic.None, ref e) &
          bal(multi.dice12, DataKeys.Dice12Cosmetic.None, ref e))
      {
        art.sprite = squareFormat ? multi.square : multi.rect;
        break;
      }

    return art;
  }

  public CosmeticsArt GetArtForCategory(ProgressionDataController.RankUnlockInfo e, bool squareFormat = false)
  {
    // A single unlock gets the category art of that value through the Enum overload.
    if (e.Unlocks.Count == 1)
      return GetArtForCategory(e.Unlocks[0], squareFormat);
    // Each unlock becomes a page: PageType values are kept as they are, and cosmetic values go
    // through _instanceToCategory. Any other enum type throws. The set drops duplicates, so two
    // guardian cosmetics give one GuardianCosmetics page.
    HashSet<ProgressionViewBase.PageType> pages = new();
    foreach (var unlock in e.Unlocks)
    {
      if (unlock.GetType() == typeof(ProgressionViewBase.PageType))
        pages.Add((ProgressionViewBase.PageType) unlock);
      else if (_instanceToCategory.TryGetValue(unlock.GetType(), out var localized))
        pages.Add(localized);
      else
        throw new Exception($"Enum type {unlock.GetType()} (value {unlock}) not supported in GetArtForMultiCategory");
    }

    // The text still comes from the individual unlocks, not from the category keys.
    var art = GetLocalizationForCosmetic(e);
    // SetEquals ignores order. A guardian unlock and a hunter unlock match a MultiCategory listing
    // HunterCosmetics then GuardianCosmetics, but not one that also lists BardCosmetics.
    foreach (var category in multiCategories)
      if (category.Categories.SetEquals(pages))
      {
        art.sprite = squareFormat ? category.square : category.rect;
        break;
      }

    return art;
  }

  private CosmeticsArt GetLocalizationForCosmetic(Enum e)
  {
    string title;
    string description;
    // PageType values use category keys. GuardianCosmetics becomes "guardiancosmetics" and loses
    // its trailing s, giving Cosmetics/category/guardiancosmetic/title. DrawLineCosmetic has no
    // trailing s and stays drawlinecosmetic.
    if (e.GetType() == typeof(ProgressionViewBase.PageType))
    {
      var txt = e.ToString().ToLower();
      if (txt.EndsWith("s"))
        txt = txt[..^1];
      title = $"Cosmetics/category/{txt}/title";
      description = $"Cosmetics/category/{txt}/description";
    }
    else
    {
      // Other enums use Cosmetics/<type>/<value>/title. Here <type> is the lower-cased type name
      // with any "datakeys." text removed, and <value> is the lower-cased value name.
      title = $"Cosmetics/{e.GetType().ToString().ToLower().Replace("datakeys.", "")}/{e.ToString().ToLower()}/title";
      description = $"Cosmetics/{e.GetType().ToString().ToLower().Replace("datakeys.", "")}/{e.ToString().ToLower()}/description";
    }

    CosmeticsArt art = new() {
      sprite = fallbackCosmeticTexture, title = Singleton<Locale>.Instance.GetString(title), titleID = title,
      description = Singleton<Locale>.Instance.GetString(description), descriptionID = description
    };
    // A looked-up string equal to its key is treated as a missing entry and replaced with a
    // visible placeholder, while titleID and descriptionID keep the keys.
    if (art.title == title)
      art.title = $"({e.ToString().ToLower()}) Missing Title Localization";
    if (art.description == description)
      art.description = "Missing Description Localization";
    return art;
  }

  private CosmeticsArt GetLocalizationForCosmetic(ProgressionDataController.RankUnlockInfo e)
  {
    // The first unlock's art is copied whole, including its sprite and keys; later unlocks only
    // append their text. With no unlocks every field stays null, sprite included.
    CosmeticsArt art = new();
    foreach (var unlock in e.Unlocks)
    {
      var text = GetLocalizationForCosmetic(unlock);
      if (art.title == null) art = text;
      else
      {
        art.title += $" / {text.title}";
        art.description += $" / {text.description}";
      }
    }

    return art;
  }

  /// <summary>
  /// Checks one MultiCosmetic field against the bundle. When value equals the None marker, it
  /// returns false if any unlock has type T and true otherwise. For any other value it returns true
  /// when some unlock equals value. Boxed enum Equals compares the type too, so a value matches
  /// only an unlock of the same enum. e is passed by ref but not changed.
  /// </summary>
  private static bool bal<T>(T value, T none, ref ProgressionDataController.RankUnlockInfo e)
  {
    if (value.Equals(none))
    {
      foreach (var unlock in e.Unlocks)
        if (unlock.GetType() == typeof(T))
          return false;
      return true;
    }

    foreach (var unlock in e.Unlocks)
      if (value.Equals(unlock))
        return true;
    return false;
  }
}
