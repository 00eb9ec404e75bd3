/*
 * Makes the piece's forced attack target a random tangled piece, chosen from the priority
 * attackable targets of both teams. It queues no events and sets no score itself.
 */
using System.Collections.Generic;
using Boardgame.Board;
using Boardgame.Board.HeatMaps;
using Boardgame.Data;
using Boardgame.SerializableEvents;

namespace Boardgame.BoardEntities.AI
{
    public class HostileTowardsEntangledBehaviour : Behaviour
    {
        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            List<Piece> entanglePieces = new List<Piece>();
            List<List<Piece>> groups = new List<List<Piece>>();
            // One list is gathered per team, so a tangled piece on the piece's own team can be
            // picked as well as one on the other team.
            groups.Add(boardQuery.GetPriorityAttackableTargets(boardQuery.piece.Team, -1, -1));
            groups.Add(boardQuery.GetPriorityAttackableTargets(TeamData.GetOtherTeam(boardQuery.piece.Team), -1, -1));
            foreach (var list in groups)
            {
                foreach (var piece in list)
                    if (piece.IsTangled())
                        entanglePieces.Add(piece);
            }

            // If no tangled piece is found, the attack target is left as it was.
            if (entanglePieces.Count <= 0)
                return;

            Piece attackPiece = rnd.RandomElement(entanglePieces);
            boardQuery.OverrideAttackTarget(attackPiece);
        }
    }
}
