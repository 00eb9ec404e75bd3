/*
 * A ScriptableObject holding each board piece's health and attack ranges, move range, abilities
 * and immunities, with a lookup keyed by piece ID that is built on demand. Setup fills the
 * dictionary once from the serialized list, and GetPieceWithId calls it before looking up. An
 * unknown ID returns the Invalid entry instead of throwing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bowser.GameIntegration
{
  [CreateAssetMenu(menuName = "Bowser/Motherbrain/Motherbrain Piece Stats")]
  public class MotherbrainPieceData : ScriptableObject
  {
    [Serializable]
    public struct PieceData
    {
      public string pieceId;
      public int minHealth;
      public int maxHealth;
      public int minAttack;
      public int maxAttack;
      public int maxMoveRange;
      public DataKeys.AbilityKey[] abilities;
      public DataKeys.EffectStateType[] immunities;

      /// <summary>
      /// Zero stats and a null pieceId, but empty arrays rather than null, so callers can read
      /// abilities and immunities Length without a null check.
      /// </summary>
      public static PieceData Invalid
      {
        get
        {
          var data = new PieceData();
          data.abilities = new DataKeys.AbilityKey[0];
          data.immunities = new DataKeys.EffectStateType[0];
          return data;
        }
      }

      public override string ToString()
      {
        return string.Format("[PieceData[{0}] health=({1},{2}), attack=({3},{4}), moveRange={5}, abilities={6}, immunities={7}]",
          pieceId, minHealth, maxHealth, minAttack, maxAttack, maxMoveRange, abilities?.Length, immunities?.Length);
      }
    }

    public List<PieceData> pieceDataList;

    /// <summary>
    /// Not serialized, so it is rebuilt by Setup after each load instead of being saved in the
    /// asset.
    /// </summary>
    [NonSerialized]
    public Dictionary<string, PieceData> pieceIdToDataLookup;

    public void Setup()
    {
      if (pieceIdToDataLookup != null)
        return;

      pieceIdToDataLookup = new Dictionary<string, PieceData>();
      foreach (PieceData data in pieceDataList)
      {
        // A duplicate pieceId in the list makes Dictionary.Add throw.
        pieceIdToDataLookup.Add(data.pieceId, data);
      }
    }

    public PieceData GetPieceWithId(string pieceId)
    {
      Setup();

      if (pieceIdToDataLookup == null)
        return PieceData.Invalid;

      if (pieceIdToDataLookup.TryGetValue(pieceId, out PieceData result))
        return result;

      return PieceData.Invalid;
    }
  }
}
