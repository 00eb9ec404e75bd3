/*
 * Extension helpers for minion pieces decide which pieces a minion auto-attacks, switch a minion
 * between staying on a tile and chasing a target, and track the minion's level and experience.
 * Level and experience are not stored on the minion but as stats on the piece that its AI memory
 * links to, so most level and experience calls first resolve that associated piece through the
 * PieceAndTurnController. Damage and kill experience go through AddMinionExperience, which scales
 * the gain by the current level, levels the minion up once per whole point and stores the
 * fractional remainder. SetMinionLevel keeps the level stat, the level effect states and the
 * visual indicator in step.
 */
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.BoardPiece;
using System;
using UnityEngine;
using Boardgame;
using System.Resources;
using DataKeys;
using GameData = Data.GameData;

namespace Boardgame
{
    public static class MinionHelper
    {
        /// <summary>
        /// Pieces with these IDs are never auto-attacked by minions; see
        /// MinionShouldAutoAttackPiece.
        /// </summary>
        private static readonly BoardPieceId[] PieceIdsToAvoid = new BoardPieceId[]
        {
            BoardPieceId.SporeFungus,
            BoardPieceId.SpiderEgg,
        };

        /// <summary>
        /// Pieces carrying any of these types are also excluded from auto-attacks.
        /// </summary>
        private static readonly PieceType[] PieceTypesToAvoid = new PieceType[]
        {
            PieceType.ExplodingLamp,
        };

        public const int WarlockProtectionDistance = 3; 

        /// <summary>
        /// Raw experience amounts, which are scaled by GetExperiencedValueByLevel before being
        /// added; a kill is worth three times a damage hit.
        /// </summary>
        public const float ExperienceForMinionWhenDealingDamage = 0.5f;
        public const float ExperienceForMinionWhenKillingPiece = 1.5f;

        public static bool MinionShouldAutoAttackPiece(Piece piece)
        {
            // True only when the piece's ID is not in PieceIdsToAvoid and the piece has none of
            // PieceTypesToAvoid.
            return Array.IndexOf(PieceIdsToAvoid, piece.boardPieceId) == -1 && !piece.HasAnyOf(PieceTypesToAvoid);
        }

        public static bool IsWarlockMinion(this Piece piece)
        {
            return piece.boardPieceId == BoardPieceId.WarlockMinion;
        }

        /// <summary>
        /// Reads the experience stat from the associated piece. A missing associated piece only
        /// logs a warning and yields 0, but a missing stat throws.
        /// </summary>
        public static float GetMinionExperiencePoints(this Piece minion, PieceAndTurnController pieceAndTurnController)
        {
            // Minion power levels are stored on the associated piece
            if (!minion.pieceAI.memory.TryGetAssociatedPiece(pieceAndTurnController, out Piece associatedPiece))
            {
                Debug.LogWarning($"Minion missing AssociatedPiece ({minion.pieceAI.memory.AssociatedPiece}): {minion}");
                return 0f;
            }

            if (associatedPiece.effectSink.TryGetStatUnscaled(Stats.Type.MinionExperiencePoints, out float experiencePoints, -1f))
            {
                return experiencePoints;
            }

            throw new Exception($"Failed to get experience for piece {minion}!");
        }

        /// <summary>
        /// Unlike the getter, this throws when the associated piece is missing, and also when
        /// writing the stat base value fails.
        /// </summary>
        public static void SetMinionExperiencePoints(this Piece minion, float value, PieceAndTurnController pieceAndTurnController)
        {
            // Minion power levels are stored on the associated piece
            if (!minion.pieceAI.memory.TryGetAssociatedPiece(pieceAndTurnController, out Piece associatedPiece))
            {
                throw new Exception($"Minion missing AssociatedPiece ({minion.pieceAI.memory.AssociatedPiece}): {minion}");
            }

            if (!associatedPiece.effectSink.TrySetStatBaseValue(Stats.Type.MinionExperiencePoints, value))
            {
                throw new Exception($"Failed to set experience for piece {minion}!");
            }
        }

        /// <summary>
        /// Throws when no associated piece can be resolved, so callers that need to tolerate that
        /// must check first, as AddMinionExperience does.
        /// </summary>
        public static int GetMinionLevel(this Piece minion, PieceAndTurnController pieceAndTurnController)
        {
            // Minion power levels are stored on the associated piece
            if (!minion.pieceAI.memory.TryGetAssociatedPiece(pieceAndTurnController, out Piece associatedPiece))
            {
                throw new Exception($"Minion missing AssociatedPiece ({minion.pieceAI.memory.AssociatedPiece}): {minion}");
            }

            return associatedPiece.GetStat(Stats.Type.MinionLevel, 0);
        }

        /// <summary>
        /// Puts the minion in stay mode: it stores the tile and round limit as the patrol target
        /// and swaps the hunting state for the stay state, so the two mode states are not left on
        /// together.
        /// </summary>
        public static void SetStayTile(this Piece minion, IntPoint2D tile, int untilRound)
        {
            minion.pieceAI.memory.SetPatrolTargetTile(tile, untilRound);

            minion.EnableEffectStateIfNotAlreadyEnabled(EffectStateType.CanaStay);
            minion.DisableEffectState(EffectStateType.CanaHunting);
        }

        public static void SetChaseTarget(this Piece minion, Piece target)
        {
            // A target with no health left is not recorded and hunting is turned off instead;
            // because stay is also cleared below, the minion then ends with neither mode state.
            if(target.GetHealth() > 0)
            {
                minion.pieceAI.memory.SetChaseTarget(target.networkID, 999);
                minion.EnableEffectStateIfNotAlreadyEnabled(EffectStateType.CanaHunting);
            }
            else
            {
                minion.DisableEffectState(EffectStateType.CanaHunting);
            }

            minion.DisableEffectState(EffectStateType.CanaStay);
        }

        /// <summary>
        /// Clears both memory targets and both mode states in one call; the two methods below each
        /// clear only one of them.
        /// </summary>
        public static void ClearChaseAndStayTargets(this Piece minion)
        {
            minion.pieceAI.memory.ClearChaseTarget();
            minion.pieceAI.memory.ClearPatrolTargetTile();

            minion.DisableEffectStates(new[] { EffectStateType.CanaHunting, EffectStateType.CanaStay });
        }

        public static void ClearStayTile(this Piece minion)
        {
            minion.pieceAI.memory.ClearPatrolTargetTile();
            minion.DisableEffectState(EffectStateType.CanaStay);
        }

        public static void ClearChaseTarget(this Piece minion)
        {
            minion.pieceAI.memory.ClearChaseTarget();
            minion.DisableEffectState(EffectStateType.CanaHunting);
        }

        /// <summary>
        /// Enables the state only when it is absent, so a state that is already on is not enabled a
        /// second time.
        /// </summary>
        static void EnableEffectStateIfNotAlreadyEnabled(this Piece minion, EffectStateType effectStateType)
        {
            if (!minion.HasEffectState(effectStateType))
            {
                minion.EnableEffectState(effectStateType);
            }
        }

        /// <summary>
        /// Divides a raw gain by the energy configured for reaching the next level, so the result
        /// is a fraction of one level. Only levels 1 to 3 are accepted, and any other level throws.
        /// Example: 0.5 damage experience at level 1, with a configured requirement of 2, gives
        /// 0.25.
        /// </summary>
        public static float GetExperiencedValueByLevel(float rawExperienceValue, int level)
        {
            float experienceAmount = rawExperienceValue;

            float roundsTowardsNextLevel = level switch
            {
                1 => GameData.AIDirectorConfig.CardEnergy_EnergyRequiredForMinionPowerLevel2,
                2 => GameData.AIDirectorConfig.CardEnergy_EnergyRequiredForMinionPowerLevel3,
                3 => GameData.AIDirectorConfig.CardEnergy_EnergyRequiredForMinionPowerLevel4,
                _ => throw new ArgumentException("Level was incorrect, this should never happen"),
            };

            return experienceAmount / roundsTowardsNextLevel;
        }

        public static void AddMinionDamageExperience(this Piece minion, PieceAndTurnController pieceAndTurnController)
        {
            minion.AddMinionExperience(ExperienceForMinionWhenDealingDamage, pieceAndTurnController);
        }

        public static void AddMinionKillExperience(this Piece minion, PieceAndTurnController pieceAndTurnController)
        {
            minion.AddMinionExperience(ExperienceForMinionWhenKillingPiece, pieceAndTurnController);
        }

        /// <summary>
        /// Only Warlock minions with a resolvable associated piece gain experience, and only while
        /// MinionLevelBoost is off. SetMinionLevel turns that state on exactly at level 4, so a
        /// minion at the top level stops gaining.
        /// </summary>
        static void AddMinionExperience(this Piece minion, float change, PieceAndTurnController pieceAndTurnController)
        {
            if ((minion.boardPieceId == BoardPieceId.WarlockMinion) &&
                minion.pieceAI.memory.TryGetAssociatedPiece(pieceAndTurnController, out Piece associatedPiece) &&
                !minion.HasEffectState(EffectStateType.MinionLevelBoost))
            {
                // Account for level, get "experienced" value 
                int minionLevel = minion.GetMinionLevel(pieceAndTurnController);
                float experiencedValue = GetExperiencedValueByLevel(change, minionLevel);

                // Each whole point of the running total is one level-up. Example: 0.9 stored plus
                // 0.25 gained is 1.15, so the loop levels up once and 0.15 is stored back.
                float experiencePoints = minion.GetMinionExperiencePoints(pieceAndTurnController) + experiencedValue;
                for (int i = Mathf.FloorToInt(experiencePoints); i > 0; --i)
                {
                    Debug.Log($"Minion {minion} owned by {associatedPiece} leveled up");
                    // Each call reads the current level and adds one, and SetMinionLevel clamps
                    // the result at 4, so surplus points cannot go past the top level. Once level
                    // 4 is reached, the leftover below is stored as 0.
                    minion.LevelUpMinion(pieceAndTurnController, false);
                }
                // Leftover experience
                minion.SetMinionExperiencePoints(minion.GetMinionLevel(pieceAndTurnController) == 4 ? 0 : experiencePoints % 1f, pieceAndTurnController);
            }
        }

        public static void ResetExperience(this Piece minion, PieceAndTurnController pieceAndTurnController)
        {
            minion.SetMinionExperiencePoints(0, pieceAndTurnController);
        }

        /// <summary>
        /// Passes the current level plus one to SetMinionLevel, which clamps it, so calling this at
        /// level 4 only reapplies level 4.
        /// </summary>
        public static void LevelUpMinion(this Piece minion, PieceAndTurnController pieceAndTurnController, bool skipAnimationDelay)
        {
            minion.SetMinionLevel(pieceAndTurnController, minion.GetMinionLevel(pieceAndTurnController) + 1, skipAnimationDelay);
        }

        public static void SetMinionLevel(this Piece minion, PieceAndTurnController pieceAndTurnController, int newLevel, bool skipAnimationDelay)
        {
            Debug.Log($"Setting minion level to {newLevel}: {minion}");

            // Out-of-range requests are clamped; for example, 5 becomes 4 and 0 becomes 1.
            newLevel = Mathf.Clamp(newLevel, 1, 4);

            // Changes a state only when it differs from the wanted value, which avoids redundant
            // enable or disable calls.
            void EnsureEffectState(EffectStateType effect, bool shouldBeEnabled)
            {
                var hasEffect = minion.HasEffectState(effect);
                if (shouldBeEnabled && !hasEffect)
                {
                    minion.EnableEffectState(effect);
                }
                else if(!shouldBeEnabled && hasEffect)
                {
                    minion.DisableEffectState(effect);
                }
            }

            // Exactly one of the four level states ends up enabled, and level 4 maps to
            // MinionLevelBoost.
            EnsureEffectState(EffectStateType.MinionLevel1, newLevel == 1);
            EnsureEffectState(EffectStateType.MinionLevel2, newLevel == 2);
            EnsureEffectState(EffectStateType.MinionLevel3, newLevel == 3);
            EnsureEffectState(EffectStateType.MinionLevelBoost, newLevel == 4);

            // Update minion visual indicator
            MinionVFXManager minionVFXManager = minion.GameObject.GetComponent<MinionVFXManager>();
            // A missing MinionVFXManager only logs a warning; the level states above and the stat
            // below are still updated.
            if (minionVFXManager)
            {
                minionVFXManager.ChangeLevel(newLevel, skipAnimationDelay);
            }
            else
            {
                Debug.LogWarning($"Minion missing MinionVFXManager component on gameobject: {minion}", minion.GameObject);
            }


            // Minion power levels are stored on the associated piece
            if (minion.pieceAI.memory.TryGetAssociatedPiece(pieceAndTurnController, out Piece associatedPiece))
            {
                // The stat is written last. If the associated piece cannot be found, the effect
                // states and visuals have already changed but the stored level has not.
                associatedPiece.effectSink.TrySetStatBaseValue(Stats.Type.MinionLevel, newLevel);
            }
            else
            {
                Debug.LogWarning($"Minion missing AssociatedPiece ({minion.pieceAI.memory.AssociatedPiece}): {minion}");
            }
        }
    }
}
