/*
 * Plans a turn for a sand pile that tends a SandScorpion stored as removed at the pile's own min
 * tile. The pile acts only while awake and visible in fog of war. While the scorpion is below full
 * health it is healed by 1 directly during planning, with a heal notification, rather than through
 * a queued event. Once the scorpion is at full health, a SyncEmerge ability is queued on the
 * pile's tile.
 */
using Photon.Pun;
using System;
using UnityEngine;
using Fidelity.UnityMisc;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Board;
using Boardgame.Board.HeatMaps;
using Object = UnityEngine.Object;
using DataKeys;
using Boardgame.Data;
using Boardgame.SerializableEvents;

namespace Boardgame.BoardEntities.AI
{
    internal class SandPileBehaviour : Behaviour
    {
        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController,
            BoardModel boardModel)
        {
            if (!boardQuery.pieceMemory.isAwake)
            {
                Logger.Log("Abort, I am sleeping");
                return;
            }

            if (!boardModel.IsVisibleInFogOfWar(boardQuery.piece.gridPos,false))
            {
                Logger.Log("Abort, no players can see me");
                return;
            }

            var scorpion = pieceAndTurnController.FindRemovedPiece(boardQuery.piece.gridPos.min, BoardPieceId.SandScorpion);

            // With no scorpion at this tile, only the end turn below is queued, and the score is
            // still committed.
            if (scorpion != null)
            {
                // Example: a scorpion at 3 of 5 health is healed to 4 now and to 5 on a later
                // turn, then emerges on the turn after that.
                if (scorpion.GetHealth() < scorpion.GetMaxHealth(0))
                {
                    scorpion.effectSink.Heal(1);
                    Notification.ShowHeal(boardQuery.piece, boardQuery.piece.GameObject, 1);
                }
                else if (scorpion.GetHealth() == scorpion.GetMaxHealth(0))
                {
                    events.Add(SerializableEvent.CreateUseAbility(boardQuery.piece.networkID,AbilityKey.SyncEmerge,
                        boardQuery.piece.gridPos.min, boardQuery.piece.gridPos.min));
                }
            }

            // We heal a little or we summon.
            events.Add(SerializableEvent.CreateEndTurn(boardQuery.piece.networkID));
            CurrentScore = BehaviourScores.SandPile;
        }

    }
}
