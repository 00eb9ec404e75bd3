/*
 * Implements AILogger with methods that do nothing, for pieces whose AI decisions are not
 * recorded. AILoggerMonoBehaviour only attaches to an EventAILogger, so a piece using this logger
 * never feeds the inspector. Each call costs only the call itself and the argument building at the
 * call site.
 */
using System.Collections.Generic;
using Boardgame.Board;
using DataKeys;

namespace Boardgame.BoardEntities.AI
{
    public class NullAILogger : AILogger
    {

        public void PrepareNewRound(int newRound)
        {
        }

        public  void Log(string log){}
        public  void LogPlanToExecute(SerializableEvents.SerializableEvent[] events) { }
        public  void LogTileRect(string label, Data.TileRect tr) { }
        public  void LogFindTarget(string s) { }
        public  void LogMemory(PieceMemory memory, int currentTurn){}
        public  void LogPathFindingFullPath(List<Data.IntPoint2D> fullPath){}
        public  void LogPathFindingNumSteps(int numSteps){}
        public  void LogBehaviour(string s, Behaviour behaviour){}
        public void LogIntPoint(string s, in Data.IntPoint2D p){}
        public  void LogAbility(string s, AbilityKey ability){}
        public  void LogInt(string s, int i){}
        public  void LogFloat(string s, float f){}
        public  void LogBool(string s, bool b){}
        public  void LogPiece(string s, Piece p){}
        /// <summary>
        /// All three LogAttackTarget overloads are empty, so unlike EventAILogger the BoardQuery
        /// overload never calls FindAttackTarget.
        /// </summary>
        public void LogAttackTarget(string s, in AttackTarget at){}
        public void LogAttackTarget(in AttackTarget at) { }
        public void LogAttackTarget(BoardQuery boardQuery) { }
        public  void LogTryPassRandom(float randomNumber, float threshold){}
        public  void LogCanUseAbility(AbilityKey ability, bool canUse, int cooldown) { }
        public  void LogAbilityCanOnlyBeUsedIfEnemySawAnyPlayerAtStartOfTurn(AbilityKey ability, bool canUse) { }
        public void LogAbilityAttribute(string s, BoardEntities.Abilities.Ability.AbilityAttribute attrib) { }
    }
}
