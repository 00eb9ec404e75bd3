/*
 * Logging contract for AI turns, with PrepareNewRound taking the round number and the other
 * members recording text, plans, paths, memory, behaviours, abilities, attack targets and labelled
 * values.
 */
using System.Collections.Generic;
using Boardgame.SerializableEvents;
using UnityEngine;
using Boardgame.BoardEntities.Abilities;
using UnityEngine.SceneManagement;
using Boardgame.Data;
using Boardgame.Board;
using static Boardgame.BoardEntities.Abilities.Ability;
using DataKeys;


namespace Boardgame.BoardEntities.AI
{
    public interface AILogger
    {
        void PrepareNewRound(int currentRound);
        void Log(string log);
        void LogPlanToExecute(SerializableEvent[] events);
        void LogTileRect(string label, TileRect tr);
        void LogMemory(PieceMemory memory, int currentTurn);
        void LogPathFindingFullPath(List<IntPoint2D> fullPath);
        void LogPathFindingNumSteps(int numSteps);
        void LogBehaviour(string s, Behaviour behaviour);
        /// <summary>
        /// The in modifier passes the point by read-only reference, so an implementation can read
        /// but not reassign it; LogAttackTarget uses the same.
        /// </summary>
        void LogIntPoint(string s, in IntPoint2D p);
        void LogAbility(string s, AbilityKey ability);
        void LogInt(string s, int i);
        void LogFloat(string s, float f);
        void LogBool(string s, bool b);
        void LogPiece(string s, Piece p);
        void LogAttackTarget(string s, in AttackTarget at);
        /// <summary>
        /// Overloads: with a label, without one, or taken from a BoardQuery instead of an
        /// AttackTarget.
        /// </summary>
        void LogAttackTarget(in AttackTarget at);
        void LogAttackTarget(BoardQuery boardQuery);
        void LogTryPassRandom(float randomNumber, float threshold);
        void LogCanUseAbility(AbilityKey ability, bool canUse, int cooldown);
        void LogAbilityCanOnlyBeUsedIfEnemySawAnyPlayerAtStartOfTurn(AbilityKey ability, bool status);
        void LogAbilityAttribute(string s, AbilityAttribute attrib);
    }
}
