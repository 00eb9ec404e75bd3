/*
 * Shows a piece's AI log in Unity inspector text areas. Init stores the turn controller and board
 * model, then, when the piece's AI logger is an EventAILogger, registers this component with it.
 * That logger then writes the log, previous log, memory and target text straight into the public
 * fields. OnDestroy unregisters the component so the logger stops writing into a destroyed object.
 */
using UnityEngine;
using Boardgame.Board;
using DataKeys;

namespace Boardgame.BoardEntities.AI
{
  // Used for visualizing logs
  public class AILoggerMonoBehaviour : MonoBehaviour
  {

    [SerializeField] [TextArea(5, 20)]
    public string log;
    [SerializeField] [TextArea(5, 20)]
    public string prevLog;
    [SerializeField] [TextArea(5, 20)]
    public string targetPiece;
    [SerializeField] [TextArea(5, 20)]
    public string memory;  
    
    private EventAILogger             logger;
    private AttackTarget              lastAttackTarget;


    private PieceAndTurnController      pieceAndTurnController;
    private BoardModel                  boardModel;


    public void Init(Piece piece, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
    {
      this.pieceAndTurnController = pieceAndTurnController;
      this.boardModel = boardModel;
      // A piece without an AI has no logger to attach to, so the text fields stay empty.
      if (piece.pieceAI == null)
        return;
      if (piece.pieceAI.aiLogger is EventAILogger)
      {
        logger = (EventAILogger)piece.pieceAI.aiLogger;
        logger.SetLoggingInspector(this);
      }
    }
    
    private void OnDestroy()
    {
      if (logger != null)
      {
        logger.SetLoggingInspector(null);
      }
    }


    public void LogAttackTarget(in AttackTarget attackTarget)
    {
      targetPiece = attackTarget.ToString();
      lastAttackTarget = attackTarget;
    }

    public void LogPathFinding(EventAILogger.PathFindingDebugData pathData)
    {
    }
  }
}
