/*
 * Collects a piece's AI decisions as text for the current and previous round and mirrors them into
 * an attached AILoggerMonoBehaviour. Each Log call appends a line to the round text, forwards it
 * to Prototyping.RG.Log under the AI tag, and copies the whole text to the inspector if one is
 * set. The typed helpers only build a string and call Log. PrepareNewRound moves the round text
 * into prevLog, and memory dumps made while no inspector is attached are held until one attaches.
 */
using System;
using System.Collections.Generic;
using Boardgame.Board;
using DataKeys;
using UnityEngine;

namespace Boardgame.BoardEntities.AI
{


  public class EventAILogger : AILogger
  {
    public const string LOG_TAG= "AI";

    private string                    log;
    private string                    prevLog;
    private string                    targetPieceDescr;
    private string            cachedDebugMemory;
    
    private PathFindingDebugData      pathfindingDebugData;
    private int                       targetTileX;
    private int                       targetTileY;
    private AILoggerMonoBehaviour loggerInspector;

    public struct PathFindingDebugData
    {
      public List<Data.IntPoint2D> path;
    }


    /// <summary>
    /// Attaching copies the current texts at once, so the inspector does not wait for the next log
    /// call. A pending memory dump is handed over once and then cleared. Passing null detaches.
    /// </summary>
    public void SetLoggingInspector(AILoggerMonoBehaviour loggerInspector)
    {
      this.loggerInspector = loggerInspector;
      if(loggerInspector != null)
      {
        this.loggerInspector.log     = log;
        this.loggerInspector.prevLog = prevLog;
        if (!String.IsNullOrEmpty(cachedDebugMemory)) {
            loggerInspector.memory = cachedDebugMemory;
            cachedDebugMemory = "";
        }
      }
    }
    
    
    /// <summary>
    /// Example: PrepareNewRound(4) moves the current text to prevLog and restarts log as "Current
    /// round: 4" plus a newline.
    /// </summary>
    public void PrepareNewRound(int currentRound)
    {
      prevLog = log;
      log = "Current round: " + currentRound + "\n";
      if (loggerInspector != null)
      {
        loggerInspector.prevLog = prevLog;
        loggerInspector.log = log;
      }
    }

    public void Log(string str)
    {
      log += str + "\n";
      Prototyping.RG.Log(LOG_TAG, str);
      if (loggerInspector != null)
      {
        loggerInspector.log = log;
      }
    }

    /// <summary>
    /// Events are joined on one line, each prefixed by "  :::", so two events give the header
    /// followed by "  :::&lt;first&gt;  :::&lt;second&gt;". Log then adds a single newline.
    /// </summary>
    public void LogPlanToExecute(SerializableEvents.SerializableEvent[] events)
    {
      string str = "Create plan! (events: " + events.Length + ") \n";

      for (int i = 0; i < events.Length; i++)
      {
        str += "  :::" + events[i].ToString();
      }

      Log(str);
    }

    public void LogTileRect(string label, Data.TileRect tr)
    {
      Log(label + tr);
    }



    /// <summary>
    /// Without an inspector, the newest dump replaces any cached one. With an inspector, the cache
    /// is cleared and the dump is written directly.
    /// </summary>
    public void LogMemory(PieceMemory memory, int currentTurn)
    {
      string debugMemory = string.Format("Current turn: {0}\n", currentTurn);
      debugMemory += memory.DebugMemory();
      if (loggerInspector == null)
      {
        cachedDebugMemory = debugMemory;
        return;
      }
      cachedDebugMemory = "";
      loggerInspector.memory = debugMemory;
    }

    /// <summary>
    /// The path is only stored here and reaches the inspector when LogPathFindingNumSteps runs.
    /// </summary>
    public void LogPathFindingFullPath(List<Data.IntPoint2D> fullPath)
    {
      pathfindingDebugData.path = fullPath;
    }

    public void LogPathFindingNumSteps(int numSteps)
    {
      if(loggerInspector != null)
      {
        loggerInspector.LogPathFinding(pathfindingDebugData);
      }
    }

    public void LogBehaviour(string s, Behaviour behaviour)
    {
      Log(s + behaviour);
    }

    public void LogIntPoint(string s, in Data.IntPoint2D p)
    {
      Log(s + p);
    }

    public void LogAbility(string s, AbilityKey ability)
    {
      Log(s + ability);
    }

    public void LogInt(string s, int i)
    {
      Log(s + i);
    }

    public void LogFloat(string s, float f)
    {
      Log(s + f);
    }
    public void LogBool(string s, bool b)
    {
      Log(s + b);
    }
    
    public void LogPiece(string s, Piece p)
    {
      Log(s + p);
    }

    /// <summary>
    /// Writes the labelled target to the log, then records its description and passes it to the
    /// inspector through the overload below.
    /// </summary>
    public void LogAttackTarget(string s, in Board.AttackTarget at)
    {
      Log(s + at);
      LogAttackTarget(in at);
    }
    public void LogAttackTarget(in Board.AttackTarget at)
    {
      targetPieceDescr = at.ToString();
      if(loggerInspector != null)
      {
        loggerInspector.LogAttackTarget(in at);
      }
    }

    public void LogAttackTarget(BoardQuery boardQuery)
    {
      AttackTarget at = boardQuery.FindAttackTarget();
      LogAttackTarget(in at);
    }

    public void LogTryPassRandom(float randomNumber, float threshold)
    {
      Log("Pass randomness check: " + randomNumber + " < " + threshold);
    }

    public void LogCanUseAbility(AbilityKey ability, bool canUseAbility, int cooldown) 
    {
      Log("Check ability cooldown, Can use ability: " + ability + ": " + canUseAbility + " (cooldown: " + cooldown + ")");
    }

    public void LogAbilityCanOnlyBeUsedIfEnemySawAnyPlayerAtStartOfTurn(AbilityKey ability, bool status) {
      Log("Ability only valid if I saw player at start of my turn: "+ status);
    }
    
    
    public void LogAbilityAttribute(string s, BoardEntities.Abilities.Ability.AbilityAttribute attrib) 
    {
      Log(s + attrib);
    }
  }
}
