/*
 * Fills a LocalizedText with one piece's stats, abilities or immunities, chosen by labelType.
 * UpdateText runs on enable and from an inspector button. It prepares both data assets, then
 * dispatches to the string builder for the label type and shows the result as raw text. Lists are
 * joined with a localized delimiter, and an empty list shows a localized placeholder.
 */
using Bowser.GameIntegration;
using Boardgame.BoardEntities;
using Fidelity.Localization;
using InspectorToolkit;
using System;
using System.Text;
using UnityEngine;

namespace Bowser.GameIntegration
{
  public class MotherbrainPieceLabel : MonoBehaviour
  {
    public const string LIST_DELIMITER_KEY = "Parea/ListDelimiter";

    public enum LabelType
    {
      Stats,
      Abilities,
      Immunities
    }

    public DataKeys.BoardPieceId pieceId;
    public LabelType labelType;

    [Space(20)]
    public MotherbrainPieceData data;
    public MotherbrainAbilityData abilityData;
    public LocalizedText localizedText;

    void OnEnable()
    {
      UpdateText();
    }

    [ButtonMethod(ButtonMethodDrawOrder.BeforeInspector)]
    void UpdateText()
    {
      data.Setup();
      abilityData.Setup();

      switch (labelType)
      {
        case LabelType.Abilities:
          SetString(GetAbilitiesString());
          break;
        case LabelType.Immunities:
          SetString(GetImmunitiesString());
          break;
        case LabelType.Stats:
          SetString(GetStatsString());
          break;
        default:
          throw new NotSupportedException();
      }
    }

    void SetString(string newText)
    {
      data.Setup();
      localizedText.Refresh();
      localizedText.ShowRawText(newText);
    }

    string GetStatsString()
    {
      if (data == null)
        return "DataNotFound";

      MotherbrainPieceData.PieceData pieceData = data.GetPieceWithId(pieceId.ToString());

      var healthMin = pieceData.minHealth;
      var healthMax = pieceData.maxHealth;
      var attackMin = pieceData.minAttack;
      var attackMax = pieceData.maxAttack;

      // Equal bounds show one number, so min 4 and max 4 give "4", while min 3 and max 5 give
      // "3-5".
      string health = healthMin == healthMax ? healthMin.ToString() : string.Format("{0}-{1}", healthMin, healthMax);
      string attack = attackMin == attackMax ? attackMin.ToString() : string.Format("{0}-{1}", attackMin, attackMax);

      // Each localized stat string is used as a format with the value in place of {0}. The three
      // lines are joined by newlines and uppercased.
      return ((
        string.Format(StatTypeLocalization.GetLocalizationFor(Stats.Type.Health), health)) + "\n" +
        (string.Format(StatTypeLocalization.GetLocalizationFor(Stats.Type.AttackDamage), attack)) + "\n" +
        (string.Format(StatTypeLocalization.GetLocalizationFor(Stats.Type.MoveRange), pieceData.maxMoveRange))
      ).ToUpper();
    }

    string GetImmunitiesString()
    {
      if (data == null)
        return "DataNotFound";

      var builder = new StringBuilder();

      // An unknown piece ID yields the Invalid entry with an empty array, which shows the
      // no-immunities text.
      DataKeys.EffectStateType[] immunities = data.GetPieceWithId(pieceId.ToString()).immunities;

      var immunityCount = immunities.Length;
      var delimiter = GetListDelimiter();
      if (immunityCount > 0)
      {
        var addDelimiter = false;
        for (var i = 0; i < immunityCount; i++)
        {
          // The delimiter is written only before the second and later items, so two immunities
          // read "A, B" when the delimiter is ", ".
          if (addDelimiter)
            builder.Append(delimiter);

          StatusEffectsConfig.StatusEffectLocalizationData localizationData = StatusEffectsConfig.GetLocalizationFor(immunities[i]);
          builder.Append(localizationData.title);
          addDelimiter = true;
        }
      }
      else
      {
        builder.Append(Locale.Instance.GetString("Parea/Bestiary/NoImmunities"));
      }

      return builder.ToString();
    }

    string GetAbilitiesString()
    {
      if (data == null)
        return "DataNotFound";

      var builder = new StringBuilder();

      DataKeys.AbilityKey[] abilities = data.GetPieceWithId(pieceId.ToString()).abilities;

      var abilityCount = abilities.Length;
      var delimiter = GetListDelimiter();
      if (abilityCount > 0)
      {
        var addDelimiter = false;
        for (var i = 0; i < abilityCount; i++)
        {
          DataKeys.AbilityKey abilityKey = abilities[i];

          var localizationKey = abilityData.GetTitleLocalizedKey(abilityKey);
          // Abilities whose title key has no localized string are skipped. addDelimiter only turns
          // true after something is appended, so skipped entries leave no stray delimiter.
          if (Locale.Instance.TryGetString(localizationKey, out string result))
          {
            if (addDelimiter)
              builder.Append(delimiter);

            builder.Append(result);
            addDelimiter = true;
          }
        }
      }
      else
      {
        builder.Append(Locale.Instance.GetString("Parea/Bestiary/NoAbilties"));
      }

      return builder.ToString();
    }

    string GetListDelimiter()
    {
      return Locale.Instance.GetString(LIST_DELIMITER_KEY);
    }
  }
}
