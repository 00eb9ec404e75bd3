/*
 * Plans each turn for snake-boss pieces. Once a boss is awake it gets a pattern number from its
 * order among snake-boss pieces. It attacks while it still has its full action points, or one
 * fewer while Berserk. Otherwise it picks Raise, Lower or Teleport from its pattern by the current
 * round. Raise, Lower and Teleport each add a move event and an end-turn event to the inherited
 * events list, with CurrentScore set to 999. A static helper collects the flagged teleport tiles,
 * and OnTailDamaged hides a damaged tail and stuns every snake-boss piece.
 */
using Boardgame.Board;
using Boardgame.BoardEntities.Abilities;
using Boardgame.BoardgameActions;
using Boardgame.Data;
using Boardgame.SerializableEvents;
using System.Collections.Generic;
using System.Linq;

namespace Boardgame.BoardEntities.AI
{
	public class SnakeBossBehaviour : Behaviour
	{
		/// <summary>
		/// Moves a boss can take when it does not attack; the pattern arrays below index into these
		/// by round.
		/// </summary>
		private enum Move
		{
			Raise,
			Lower,
			Teleport,
		}

		/// <summary>
		/// Pattern for the first snake boss found; with five entries, round 7 gives index 2, which
		/// is a Raise.
		/// </summary>
		private Move[] pattern1 = new Move[]
		{
			Move.Raise,
			Move.Lower,
			Move.Raise,
			Move.Lower,
			Move.Teleport,
		};

		private Move[] pattern2 = new Move[]
		{
			Move.Raise,
			Move.Raise,
			Move.Lower,
			Move.Lower,
			Move.Teleport,
		};

		private Move[] pattern3 = new Move[]
		{
			Move.Lower,
			Move.Teleport,
			Move.Raise,
			Move.Teleport,
		};

		/// <summary>
		/// Maps a pattern number to its move array. Any other number, such as 4 for a fourth boss
		/// or an unassigned 0, yields a fresh one-entry array, so that piece teleports every round.
		/// </summary>
		private Move[] GetPattern(int i)
		{
			if (i == 1) return pattern1;
			else if (i == 2) return pattern2;
			else if (i == 3) return pattern3;
			else return new Move[]
				{
					Move.Teleport,
				};
		}

		/// <summary>
		/// Scans the whole tile set in y-then-x order and returns every tile with the SnakeBoss
		/// flag; an empty list is possible and leaves Teleport with nothing to do.
		/// </summary>
		public static List<IntPoint2D> GetSnakeSpawnTiles(TileSet tileSet)
		{
			List<IntPoint2D> retList = new List<IntPoint2D>();
			for (int y = 0; y < tileSet.SizeY; y++)
			{
				for (int x = 0; x < tileSet.SizeX; x++)
				{
					if (tileSet.HasTileFlag(x, y, TileFlags.SnakeBoss)) retList.Add(new IntPoint2D(x, y));
				}
			}
			return retList;
		}

		public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel, LevelLoading.LevelManager levelManager)
		{
			// Sleeping pieces plan nothing and leave events and score untouched.
			if (!boardQuery.pieceMemory.isAwake) return;

			// Pattern 0 means not yet assigned; once set, it stays in piece memory for later
			// turns.
			if (boardQuery.pieceMemory.BossAttackPattern == 0)
			{
				if (boardQuery.piece.boardPieceId == DataKeys.BoardPieceId.SnakeBoss)
				{
					// Counts snake-boss pieces in search order up to and including this one, so
					// the first boss found gets 1 and the second gets 2. If this piece is never
					// matched, the count ends as the total number of bosses.
					int snakeNumber = 0;
					pieceAndTurnController.FindFirstPiece(piece => {
						if (piece.boardPieceId == DataKeys.BoardPieceId.SnakeBoss)
						{
							snakeNumber++;
							if (piece.networkID == boardQuery.PieceId) return true;
						}
						return false;
					}, PieceAndTurnController.SearchPiece.All);
					boardQuery.pieceMemory.SetBossAttackPattern(snakeNumber);
				}
			}

			bool berserk = boardQuery.piece.HasEffectState(DataKeys.EffectStateType.Berserk);
			int ap = boardQuery.piece.GetActionPoints();
			int apPerTurn = boardQuery.piece.ActionPointsPerTurn;
			// Attacks only at the start of a turn: with 2 AP per turn it attacks at 2 AP, or at 1
			// AP while Berserk. Attack may add no event, but the score is still 999 and the move
			// pattern is skipped for this call.
			if (boardQuery.piece.boardPieceId == DataKeys.BoardPieceId.SnakeBoss && (ap == apPerTurn || (berserk && ap == apPerTurn - 1)))
			{
				Attack(boardQuery, levelManager);
				CurrentScore = 999f;
				return;
			}

			int pattern = boardQuery.pieceMemory.BossAttackPattern;
			Move[] theMove = GetPattern(pattern);
			// The round modulo the pattern length picks the move, so patterns repeat; for example,
			// pattern 3 (length 4) at round 6 gives index 2, which is a Raise.
			int index = pieceAndTurnController.CurrentRound % theMove.Length;
			Move selectedMove = theMove[index];

			switch (selectedMove)
			{
				case Move.Raise:
					// Raise and Lower act in place, passing the piece's own min corner as the
					// tile.
					events.Add(new SerializableEventBossSnakeMove(boardQuery.PieceId, BoardgameActionBossSnakeMove.SnakeAction.Raise, boardQuery.piece.gridPos.min));
					events.Add(new SerializableEventEndTurn(boardQuery.PieceId));
					CurrentScore = 999f;
					break;
				case Move.Lower:
					events.Add(new SerializableEventBossSnakeMove(boardQuery.PieceId, BoardgameActionBossSnakeMove.SnakeAction.Lower, boardQuery.piece.gridPos.min));
					events.Add(new SerializableEventEndTurn(boardQuery.PieceId));
					CurrentScore = 999f;
					break;
				case Move.Teleport:
					List<IntPoint2D> snakeSpawnTiles = GetSnakeSpawnTiles(levelManager.BoardModel.tileSet);
					// The shuffle draws from rnd, so which free spawn tile is chosen varies but
					// follows that generator's state.
					rnd.DeterministicShuffle(ref snakeSpawnTiles);
					foreach (IntPoint2D tile in snakeSpawnTiles)
					{
						// Occupied tiles are skipped. The inner break leaves the foreach after the
						// first free tile; if none is free, no event is added and the score is
						// left as it was.
						if (pieceAndTurnController.FindPieceWithPosition(tile, PieceAndTurnController.SearchPiece.All) != null) continue;
						events.Add(new SerializableEventBossSnakeMove(boardQuery.PieceId, BoardgameActionBossSnakeMove.SnakeAction.Move, tile));
						events.Add(new SerializableEventEndTurn(boardQuery.PieceId));
						CurrentScore = 999f;
						break;
					}
					break;
			}
		}

		/// <summary>
		/// Uses the short-range ability if the target is within its max range, else the long-range
		/// one if within that, else logs and adds nothing. For example, with short max 2 and long
		/// max 5, a distance of 3 picks long range.
		/// </summary>
		private void Attack(BoardQuery boardQuery, LevelLoading.LevelManager levelManager)
		{
			AttackTarget target = boardQuery.FindAttackTarget();
			// No attack is planned against a missing or unseen target.
			if (target.piece is null || target.pieceVisible == false) return;

			Ability shortRangeAbility = AbilityFactory.GetAbility(DataKeys.AbilityKey.SnakeBossShortRange);
			Ability longRangeAbility = AbilityFactory.GetAbility(DataKeys.AbilityKey.SnakeBossLongRange);
			float distance = IntPoint2D.Distance(boardQuery.piece.gridPos.min, target.piece.gridPos.min);
			DataKeys.AbilityKey key;
			if (distance <= shortRangeAbility.maxRange) key = DataKeys.AbilityKey.SnakeBossShortRange;
			else if (distance <= longRangeAbility.maxRange) key = DataKeys.AbilityKey.SnakeBossLongRange;
			else
			{
				Prototyping.RG.Log("Snake out of range, not attacking");
				return;
			}
			// Aimed at the target's min corner and cast from the boss's own min corner; no
			// end-turn event follows.
			events.Add(new SerializableEventUseAbility(boardQuery.PieceId, target.piece.gridPos.min, key, boardQuery.piece.gridPos.min));
		}

		/// <summary>
		/// Runs when a tail piece is damaged. The tail becomes Untargetable with its duration set
		/// to 3 and shows the hiding visual. Every snake-boss piece is then stunned and has its
		/// raised-head flag cleared.
		/// </summary>
		internal static void OnTailDamaged(Piece tail, PieceAndTurnController pieceAndTurnController)
		{
			tail.EnableEffectState(DataKeys.EffectStateType.Untargetable, -1);
			tail.effectSink.SetStatusEffectDuration(DataKeys.EffectStateType.Untargetable, 3);
			tail.SetPieceVisualStateFlag(Boardgame.BoardPiece.PieceVisualStateFlag.SnakeBossHiding, true);
			foreach (Piece piece in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, false))
			{
				if (piece.boardPieceId != DataKeys.BoardPieceId.SnakeBoss) continue;
				// Stunned with -1, and no duration is set here, unlike the tail's Untargetable
				// state.
				piece.EnableEffectState(DataKeys.EffectStateType.Stunned, -1);
				if (piece.PieceVisualState.HasFlag(Boardgame.BoardPiece.PieceVisualStateFlag.SnakeBossRaisedHead)) piece.SetPieceVisualStateFlag(Boardgame.BoardPiece.PieceVisualStateFlag.SnakeBossRaisedHead, false);
			}
		}
	}
}
