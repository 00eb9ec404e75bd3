/*
 * Overrides a piece's turn while certain status effects are active, checking Downed, Panic,
 * Disoriented and Blinded in that order and stopping at the first that applies. Downed,
 * Disoriented and Blinded set the score to float.MaxValue; Panic sets -1 and leaves that turn to
 * another behaviour. With none of these, score and events are untouched. A Blinded piece moves
 * toward a random valid move, and a Disoriented piece with a melee ability melee-attacks a random
 * visible tile in melee range. The query is stored in bq for the helpers, so PlanNextAction must
 * set it first.
 */
using Boardgame.Board;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.SerializableEvents;

namespace Boardgame.BoardEntities.AI
{
    internal class StatusEffectBehaviour : Behaviour
    {
        private const string LOG_PREFIX = nameof(StatusEffectBehaviour);
        /// <summary>
        /// Set at the start of each PlanNextAction and read by every helper below.
        /// </summary>
        private BoardQuery bq;


        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            bq = boardQuery;

            // check if piece is Downed
            if (bq.piece.IsDowned())
            {
                Log("Downed");
                // A downed piece gets the top score but no events.
                CurrentScore = float.MaxValue;
                return;
            }

            // check if piece has Panic
            if (bq.piece.HasEffectState(DataKeys.EffectStateType.Panic))
            {
                Log("Unit has Panic, behaviour will be handled in other Behaviour class.");
                CurrentScore = -1;
                return;
            }

            // check if piece is Disoriented
            if (bq.piece.HasEffectState(DataKeys.EffectStateType.Disoriented))
            {
                Log("Unit is Disoriented");
                // The score is set before the melee check, so a disoriented piece without a melee
                // ability still wins with the maximum score and plans nothing.
                CurrentScore = float.MaxValue;

                if (!HasAbilityWithAttributes(bq.piece, Ability.AbilityAttribute.MeleeAttack))
                {
                    Log("Unit has no melee attack ability, will stand still this turn.");
                    return;
                }
                OnDisoriented(boardModel);
                return;
            }

            // check if piece is Blinded
            if (bq.piece.HasEffectState(DataKeys.EffectStateType.Blinded))
            {
                Log("Unit is Blinded");
                OnBlinded(boardModel);
                CurrentScore = float.MaxValue;
                return;
            }
        }

        /// <summary>
        /// Picks a random index among the valid moves with UnityEngine.Random and walks the
        /// flood-fill moves until that index is reached. For example, with 5 moves and a roll of 3,
        /// the fourth move found is chosen. The piece then moves toward it, limited to its move
        /// range.
        /// </summary>
        private void OnBlinded(BoardModel boardModel)
        {
			int validMoveCount = bq.validMoves.MoveCount;
			if (validMoveCount == 0) return;

			int selectedMove = UnityEngine.Random.Range(0, validMoveCount);

			int counter =0;
			// The counter is post-incremented, so the predicate matches when the number of moves
			// already seen equals the roll.
			FloodFillStep moveStep = bq.validMoves.FindFirstMove((IntPoint2D tile, Move move) => counter++ == selectedMove);
			Piece myPiece = bq.piece;
			// GetMoveTo turns the chosen coordinate into the rect the piece would occupy there.
			TileRect moveTo = myPiece.gridPos.GetMoveTo(moveStep.coordinates);
			int moveRange = myPiece.GetMoveRange();
			MoveTowardsTile(boardQuery: bq, 
				            from: myPiece.gridPos, 
				            to: moveTo, 
			                maxSteps: moveRange, 
			                out _, 
				            boardModel: boardModel);
        }

        /// <summary>
        /// With no tile in range nothing is planned; otherwise one tile is picked by a generator
        /// built from the current room code and then attacked.
        /// </summary>
        private void OnDisoriented(BoardModel boardModel)
        {
            // Find all possible targets
            var carrierTiles = GetVisibleTilesWithinMeleeRange(bq.piece.gridPos.min, bq.piece.GetVisionRange(), boardModel);
            if (carrierTiles.Count == 0)
            {
                Log("No targets in range");
                return;
            }

            // Unit MUST perform melee attack towards a random possible target
            IntPoint2D target = global::Utils.Rnd.Factory.Invoke(PlayerHub.GetCurrentRoomCode()).RandomElement(carrierTiles);
            MeleeAttack(target, boardModel);
        }

        /// <summary>
        /// Scans the square of side 2*maxDistance+1 around from, skipping from itself. It keeps
        /// tiles that exist, are in melee range and are in line of sight; maxDistance 1 checks the
        /// 8 surrounding tiles. A maxDistance below 1 returns an empty list.
        /// </summary>
        private System.Collections.Generic.List<IntPoint2D> GetVisibleTilesWithinMeleeRange(IntPoint2D from, int maxDistance, BoardModel boardModel)
        {
            var tileList = new System.Collections.Generic.List<IntPoint2D>();
            if (maxDistance < 1)
            {
                return tileList;
            }

            // One point is reused for the loop, and a new IntPoint2D is added for each match.
            var tilePos = IntPoint2D.Invalid;

            for (int xx = from.x - maxDistance; xx <= from.x + maxDistance; xx++)
            {
                for (int yy = from.y - maxDistance; yy <= from.y + maxDistance; yy++)
                {
                    tilePos.x = xx;
                    tilePos.y = yy;

                    if (tilePos == from) // we should not add ourself
                    {
                        continue;
                    }

                    if (IsVisibleAndWithinMeleeRange(new TileRect(tilePos), boardModel))
                    {
                        tileList.Add(new IntPoint2D(tilePos.x, tilePos.y));
                    }
                }
            }

            return tileList;
        }

        private bool IsVisibleAndWithinMeleeRange(TileRect tileRect, BoardModel boardModel)
        {
            // The checks are joined with &&, so the range and sight checks only run on tiles that
            // exist.
            return boardModel.TileExist(tileRect)
                   && bq.GetIsInMeleeRange(bq.piece, tileRect)
                   && boardModel.CanSeeTile(piece: null, from: bq.piece.gridPos, to: tileRect);
        }

        /// <summary>
        /// If the piece is not adjacent to the target, it first moves toward a tile next to it. A
        /// partial move logs, sets score 3 and returns without an attack event; an invalid move
        /// returns with nothing. After a successful move, the attack is cast from the adjacent tile
        /// reached.
        /// </summary>
        private void MeleeAttack(IntPoint2D target, BoardModel boardModel)
        {
            Piece myPiece = bq.piece;
            var abilityKey = TryGetUsableAbilityWithAttribute(myPiece, Ability.AbilityAttribute.MeleeAttack);
            if (abilityKey == DataKeys.AbilityKey.Invalid)
            {
                Logger.LogAbilityAttribute("Found no abilities that matches AbilityAttribute: ", Ability.AbilityAttribute.MeleeAttack);
                return;
            }

            TileRect myPos = myPiece.gridPos;
            bool alreadyAtTile = myPos.IsAdjacent(target);
            TileRect bestAdjacentTile;
            if (!alreadyAtTile)
            {
                MoveResult result = MoveTowardsAdjacentTile(bq, myPiece.gridPos, new TileRect(target), myPiece.GetMoveRange(), boardModel, out bestAdjacentTile);
                if (result != MoveResult.Success)
                {
                    if (result == MoveResult.Invalid) Log("Cannot move to adjacant tile");
                    if (result == MoveResult.Partial)
                    {
                        Log("Cannot reach my target this round");
                        CurrentScore = 3;
                    }
                    return;
                }
            }
            else
            {
                // Already adjacent, so the attack is cast from the piece's current rect.
                bestAdjacentTile = myPos;
            }

            Logger.LogAbility("Using ability: ", abilityKey);
            events.Add(SerializableEvent.CreateUseAbility(myPiece.networkID, abilityKey, target, bestAdjacentTile.min));

            TryEndTurnAfterAttack(myPiece);
        }

        private void Log(string msg) => Logger.Log($"{LOG_PREFIX}: {msg}");
    }
}
