/*
 * Works out how much damage a defender returns to a melee attacker. GetCounterDamage gates on the
 * PhysicalMelee tag, and CalculateCounterDamageAmount sums the defender's innate counter stats and
 * any configured status effects it has. Each source counts only when the attacker stands in one of
 * that source's allowed directions. Directions are bit flags: the signed angle between the
 * defender's facing and the line to the attacker is bucketed into one direction, and its bit is
 * tested against the allowed mask.
 */
using System.Collections.Generic;
using UnityEngine;
using DataKeys;
using Types;
using Boardgame;
using Boardgame.BoardEntities;

/// <summary>
/// Calculates counter damage inflicted on the Attacker.
/// Angles are defined starting from Front, and increases as it goes around the Piece.
/// Each angle represents an 45 degree angle, for instance Front covers between -22.5 and 22.5 degrees.
/// </summary>
public static class CounterDamage {

    /// <summary>
    /// Outcome kinds returned by GetCounterDamage; Blocked still carries the computed amount
    /// alongside the type.
    /// </summary>
    public enum CounterDamageType
    {
        None = 0,
        Blocked = 1,
        Damage = 2,
    }
    public static (CounterDamageType counterType, int counterDamage) GetCounterDamage(ICollection<DamageTag> damageTags, Piece attacker, Piece target, BoardModel boardModel)
    {
        // Only physical melee hits trigger counters; any other tag set, or a null attacker, yields
        // (None, 0).
        if (damageTags.Contains(DamageTag.PhysicalMelee) && attacker is not null)
        {
            int counterDamage = CalculateCounterDamageAmount(attacker, target, boardModel);

            // A zero total also yields None. Example: an innate counter of 2 plus an effect adding
            // 3 gives 5, returned as Damage, or as Blocked with 5 when the attacker is immune.
            if (counterDamage > 0) 
            {
                if (!attacker.IsImmuneToDamage())
                {
                    return (CounterDamageType.Damage, counterDamage);
                }
                else
                {
                    return (CounterDamageType.Blocked, counterDamage);
                }
            }
        }

        return (CounterDamageType.None, 0);
    }
    
   private static int CalculateCounterDamageAmount(Piece attacker, Piece defender, BoardModel boardModel)
    {
        if(attacker == null || defender == null)
        {
            return 0;
        }

        int counterAmount = 0;

        GameObject defenderObject = defender.GameObject;

        // Direction is measured between the pieces' grid world centers, from the defender to the
        // attacker.
        Vector3 vectorToAttacker = attacker.gridPos.GetWorldCenter(boardModel) - defender.gridPos.GetWorldCenter(boardModel);
        Vector3 defenderForward = defenderObject.transform.forward;

        // The direction stat is cast to a byte mask; the innate extra damage is checked only after
        // the innate direction test has passed.
        if (CheckIfAngleIsValidForCounterDamage((byte)defender.GetStat(Boardgame.BoardEntities.Stats.Type.InnateCounterDirections), defenderForward, vectorToAttacker))
        {
            counterAmount += defender.GetStat(Boardgame.BoardEntities.Stats.Type.InnateCounterDamage);

            if (CheckExtraDamageStatus(defender))
            {
                counterAmount += defender.GetStat(Boardgame.BoardEntities.Stats.Type.InnateCounterDamageExtraDamage);
            }
        }

        // Each configured effect the defender has contributes separately, with its own direction
        // mask, whether or not the innate counter applied.
        foreach (EffectStateType effectState in StatusEffectsConfig.effectsCausingCounterDamage)
        {
            if (defender.HasEffectState(effectState))
            {
                StatusEffectData data = StatusEffectsConfig.GetConfigFor(effectState);
               
                if (CheckIfAngleIsValidForCounterDamage(data.counterAttackDirections, defenderForward, vectorToAttacker))
                {
                    counterAmount += data.counterAttackDamage;
                }
            }
        }

        return counterAmount;
    }
    
    //Find relative direction for object
    private static CounterDamageDirections CalcRelativeDirection(Vector3 defenderForward, Vector3 vectorToAttacker)
    {
        // Signed angle about the world up axis, between -180 and 180; the branches below map
        // positive angles to right-hand directions and negative ones to left-hand directions.
        float angle = Vector3.SignedAngle(defenderForward, vectorToAttacker, Vector3.up);

        //Is front, atAngle 0, range: -22.5 - 22.5
        if (AngleInRange(angle, -22.5f, 22.5f))
        {
            return CounterDamageDirections.Front;
        }

        //Is front right, at angle 45, range: 22.5 - 67.5
        if (AngleInRange(angle, 22.5f, 67.5f))
        {
            return CounterDamageDirections.FrontRight;
        }

        //Is right, at angle 90, range: 67.5 - 112.5
        if (AngleInRange(angle, 67.5f, 112.5f))
        {
            return CounterDamageDirections.Right;
        }

        //Is back right, at angle 135, range: 112.5 - 157.5
        if (AngleInRange(angle, 112.5f, 157.5f))
        {
            return CounterDamageDirections.BackRight;
        }

        //Is front left, at angle -45, range: -67.5 - -22.5
        if (AngleInRange(angle, -67.5f, -22.5f))
        {
            return CounterDamageDirections.FrontLeft;
        }

        //Is left, at angle -90, range: -67.5 - -112.5
        if (AngleInRange(angle, -112.5f, -67.5f))
        {
            return CounterDamageDirections.Left;
        }

        //Is back left, at angle -135, range: -112.5 - -157.5
        if (AngleInRange(angle, -157.5f, -112.5f))       
        {
            return CounterDamageDirections.BackLeft;
        }

        //Is back, at angle -180/180, range: 157.5 - 180 - -180 - -157.5
        if (angle > 157.5f || angle < 202.5f)
        {
            return CounterDamageDirections.Back;
        }

        return CounterDamageDirections.None;
    }

    private static bool CheckIfAngleIsValidForCounterDamage(byte validDirections, Vector3 defenderForward, Vector3 vectorToAttacker)
    {
        //Everything is valid
        if (validDirections == byte.MaxValue || validDirections == 0)
        {
            return true;
        }

        return DirectionIsValid(validDirections, CalcRelativeDirection(defenderForward, vectorToAttacker));
    }

    private static bool CheckExtraDamageStatus(Piece defender)
    {
        // A missing piece config or status list means no extra damage; any one matching status is
        // enough.
        DataKeys.EffectStateType[] statuses = defender.GetPieceConfig()?.InnateCounterDamageExtraStatus;

        if(statuses is not null)
        {
            foreach (EffectStateType state in statuses)
            {
                if (defender.HasEffectState(state))
                {
                    return true;
                }
            }
        }

        return false;
    }
  
    private static bool AngleInRange(float angle, float minAngle, float maxAngle)
    {
        // Bounds are exclusive, so an angle of exactly 22.5 matches neither the Front range nor
        // the FrontRight range.
        return angle > minAngle && angle < maxAngle;
    }
    
    private static bool DirectionIsValid(byte validDirections, CounterDamageDirections direction)
    {
        // Each direction value is used directly as its bit, so a direction passes when its bit is
        // set in the mask.
        byte bitDirection= (byte)direction;

        return (validDirections & bitDirection) != 0;
    }

    /// <summary>
    /// Builds the mask used by the direction checks by OR-ing the directions together; an empty
    /// array gives 0, which those checks treat as every direction.
    /// </summary>
    public static byte GetCombinedCounterDamageAngle(CounterDamageDirections[] directions)
    {
        byte bitValue = 0;

        foreach (CounterDamageDirections direction in directions)
        {
            bitValue |= (byte)direction;
        }

        return bitValue;
    }
}
