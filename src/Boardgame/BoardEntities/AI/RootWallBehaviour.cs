/*
 * Plans a RootWall cast on the current attack target. The cast needs, in this order, a passed
 * random chance roll for that ability, a valid and visible target, and the ability being usable.
 * When all pass, it queues the ability at the target's min tile from the piece's own min tile,
 * then an end turn, with CurrentScore 123; otherwise nothing is queued.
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
    public class RootWallBehaviour : Behaviour
    {

        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {

            if (!GetPassesRandomChance(AbilityKey.RootWall))
            {
                return;
            }
            var attackTarget = boardQuery.FindAttackTarget();
            if (attackTarget.Valid && attackTarget.pieceVisible)
            {
                if (!CanUseAbility(boardQuery.piece, AbilityKey.RootWall))
                {
                    return;
                }

                events.Add(new SerializableEventUseAbility(boardQuery.PieceId, attackTarget.piece.gridPos.min, AbilityKey.RootWall, boardQuery.piece.gridPos.min));
               
                events.Add(new SerializableEventEndTurn(boardQuery.PieceId));
                CurrentScore = 123;
            }
        }
    }
}
