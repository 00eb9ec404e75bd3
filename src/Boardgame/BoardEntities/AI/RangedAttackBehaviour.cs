/*
 * Plans a monster's ranged attack: it picks a target, moves to a tile within the ability's range
 * if it must, and records a use-ability event. PlanNextAction runs only for awake pieces that
 * players can see, shuffles the piece's abilities, and tries each ranged ability that passes its
 * usability check and random chance until TryActionWithAbility succeeds. The target is a splash
 * point near an exploding lamp, a splash point on a tile effect, or the closest piece with the
 * lowest health. A static heat map shared by every instance is filled with hot spots at the target
 * and at all player pieces, then used to check range and to pick a move tile through GetMove.
 * CurrentScore is set to -1 on failure, to a movement score when the piece can only move, and to
 * score after an attack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using Boardgame.Board;
using Boardgame.Board.HeatMaps;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.SerializableEvents;
using Fidelity.Collections;
using UnityEngine;

namespace Boardgame.BoardEntities.AI {
	/// <summary>
	/// For monster boards, making the monsters target things in range, but stay back.
	/// </summary>
	public class RangedAttackBehaviour : Behaviour {
		/// <summary>
		/// Returns this so it can be chained where the behaviour is created; the value becomes
		/// CurrentScore only after an attack event is added.
		/// </summary>
		public RangedAttackBehaviour OverrideScore(float newScore) {
			score = newScore;
			return this;
		}

		float score = 4;
		DataKeys.AbilityKey forcedAbilityKey = DataKeys.AbilityKey.Invalid;

		/// <summary>
		/// Static fields, shared by every instance; the factory is replaced on each attempt and
		/// reattached to the shared map.
		/// </summary>
		static HeatMapFactory factory;
		/// <summary>
		/// Starts at 1 by 1 so the first attempt on any real board fails the size check and builds
		/// a board-sized map.
		/// </summary>
		static HeatMap targetHeatMap = new HeatMap(1, 1);

		public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel) {
			if (!boardQuery.pieceMemory.isAwake) {
				return;
			}
			if (!boardModel.IsVisibleInFogOfWarIgnoreDarkness(boardQuery.piece.gridPos.min)) {
				Logger.Log("Abort, no players can see me");
				return;
			}

			// ToArray produces a new array, so shuffling it leaves the order in the piece config
			// untouched while giving each ranged ability a random turn.
			var abilities = boardQuery.piece.GetPieceConfig().Abilities.ToArray();
			Shuffle.ShuffleArray(abilities);

			foreach (var abilityKey in abilities) {
				if (AbilityFactory.AbilityHasAttribute(abilityKey, Ability.AbilityAttribute.RangedAttack) &&
					CanUseAbility(boardQuery.piece, abilityKey) &&
					GetPassesRandomChance(abilityKey)) {

					var ability = AbilityFactory.GetAbility(abilityKey);
					if (TryActionWithAbility(boardQuery, pieceAndTurnController, ability, boardModel)) {
						break;
					}
				}
			}
		}

		private bool TryActionWithAbility(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, Ability ability, BoardModel boardModel) {
			// Teleport-advance abilities are dropped early when no teleport target exists for the
			// teams that the ability's team modes resolve to for this piece.
			if (ability.abilityAttributes.Contains(Ability.AbilityAttribute.TeleportAdvance)) {
				var teams = new List<Team>(3);
				foreach (var teamMode in ability.validEffectTeams) {
					teams.Add(TeamData.GetAbilityTeamFromTeamMode(boardQuery.piece.Team, teamMode));
				}

				if (boardQuery.GetValidTeleportationAdvanceTargets(teams.ToArray(), ability.validEffectTargets).Count == 0) {
					return false;
				}
			}

			var minRange = ability.minRange;
			var maxRange = ability.maxRange;
			Logger.LogAbility("Try use ability: ", ability.abilityKey);

			IntPoint2D? targetPosition = null;

			//Attack available target in direct attack range, with least health
			var targetsWithinAttackRange = boardQuery.GetVisiblePriorityAttackTargets();

			var visionRange = boardQuery.piece.GetVisionRange();
			// Walks backwards so that RemoveAt does not shift entries that are yet to be checked;
			// targets beyond the piece's vision range and barricades are dropped.
			for (int i = targetsWithinAttackRange.Count - 1; i >= 0; i--) {
				if (!boardQuery.IsWithinViewDistance(targetsWithinAttackRange[i].gridPos.min, visionRange)) {
					targetsWithinAttackRange.RemoveAt(i);
				} else if (targetsWithinAttackRange[i].boardPieceId == DataKeys.BoardPieceId.Barricade) {
					targetsWithinAttackRange.RemoveAt(i);
				}
			}

			// Lamps are considered only for abilities with ShouldConsiderAttackLamps, and then
			// only on 67 percent of attempts.
			bool shouldShootBarrel = ability.abilityAttributes.Contains(Ability.AbilityAttribute.ShouldConsiderAttackLamps);
			shouldShootBarrel &= GetPassesRandomChance(chanceToShootBarrel);
			Logger.LogBool("Will try to shoot a barrel if it hurts an enemy: ", shouldShootBarrel);
			if (shouldShootBarrel) {
				var explosionTiles = new List<IntPoint2D>();
				foreach (var piece in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.NonTurnQueue)) {
					if (piece.HasPieceType(DataKeys.PieceType.ExplodingLamp)) {
						if (boardQuery.IsVisible(piece.gridPos)) {
							explosionTiles.Add(piece.gridPos.min);
						}
					}
				}

				// Each visible lamp tile is scored by how many remaining targets fall within 2
				// tiles of it.
				targetPosition = FindBestSplashTarget(boardQuery, targetsWithinAttackRange, explosionTiles, 2);
				if (targetPosition.HasValue) {
					Logger.LogIntPoint("Found best visible attack target: ", targetPosition.Value);
				} else {
					Logger.LogPiece("Found best visible attack target: ", null);
				}
			}

			if (!targetPosition.HasValue) {
				// Abilities with no piece targets but with tile-effect targets aim at a matching
				// tile; tiles whose position equals a target's min corner are removed from the
				// candidates before scoring.
				if (ability.validAbilityTargets.Count == 0 && ability.validTileEffectTargets.Length > 0) {
					var targetTiles = GetTilesWithEffect(ability.validTileEffectTargets, boardModel);

					targetsWithinAttackRange.ForEach(piece => targetTiles.Remove(piece.gridPos.min));
					targetPosition = FindBestSplashTarget(boardQuery, targetsWithinAttackRange, targetTiles, ability.areaOfEffectRange);
					if (targetPosition.HasValue) {
						Logger.LogIntPoint("Found best visible attack target: ", targetPosition.Value);
					} else {
						Logger.LogPiece("Found best visible attack target: ", null);
					}
				} else {
					// With no targets left, best is null and targetPosition stays empty, which
					// aborts below.
					var best = boardQuery.GetClosestWithLowestHealth(targetsWithinAttackRange);

					Logger.LogPiece("Found best visible attack target: ", best);
					targetPosition = best?.gridPos.min;
				}
			}

			if (!targetPosition.HasValue) {
				Logger.Log("Abort, cannot see any targets.");
				return false;
			}

			var targetTile = targetPosition.Value;
			var tileSet = boardModel.tileSet;
			// The shared map is rebuilt only when the board size changes; otherwise it is reused
			// and refilled through the factory.
			if (tileSet.SizeX != targetHeatMap.SizeX || tileSet.SizeY != targetHeatMap.SizeY) {
				targetHeatMap = boardModel.CreateHeatMap(); // Let GC pick up old map
			}
			factory = new HeatMapFactory(pieceAndTurnController, boardModel);
			factory.AttachTo(targetHeatMap, HeatMapFactory.PieceLookupType.AllPieces);

			// Mark target enemy
			factory.AddHotSpot(targetTile.x, targetTile.y);

			// Mark all player positions. This is necessary to make sure the enemy does not want to move into 
			// melee range of a missed target.
			var playerPieces = pieceAndTurnController.GetPlayerPieces();
			// Player pieces are added as whole rects, while the target is a single tile.
			for (int i = 0; i < playerPieces.Count; i++) {
				factory.AddHotSpot(playerPieces[i].gridPos);
			}

			// Update range
			factory.UpdateMoveMap(tileSet, maxRange, boardQuery.piece.Team);

			// The piece counts as in range when the lowest heat value over its own rect lies
			// between minRange and maxRange inclusive.
			bool isInRange = IsInRange(targetHeatMap, boardQuery.piece.gridPos, minRange, maxRange);
			Logger.LogBool("Standing in correct range ", isInRange);
			var attackTileTarget = boardQuery.piece.gridPos.min;

			if (!isInRange) {
				// Needs to move first
				if (!GetMove(boardQuery, pieceAndTurnController, boardModel, minRange, maxRange, targetTile, out var targetPos)) {
					Logger.Log("No targets in range");
					CurrentScore = -1;
					return false;
				}

				// The move goal is the single tile chosen by GetMove, and range is checked again
				// at the tile where the move really ends.
				var adjustedBoundingBox = new TileRect(targetPos);
				TileRect onScreenEndMove;
				var moveResult = MoveTowardsTile(boardQuery, boardQuery.piece.gridPos, adjustedBoundingBox, boardQuery.piece.GetMoveRange(), out onScreenEndMove, boardModel);
				Logger.Log("Needs to move towards target");

				if (moveResult == MoveResult.Invalid) {
					Logger.Log("This is an invalid move");
					CurrentScore = -1;
					return false;
				}

				if (IsInRange(targetHeatMap, onScreenEndMove, minRange, maxRange)) {
					Logger.Log("Standing in correct range ");
					attackTileTarget = onScreenEndMove.min;
				} else {
					Logger.Log("Cannot move to a good spot, abort!");
					// Returning true with the movement score stops PlanNextAction from trying
					// other abilities, even though no use-ability event is added this time.
					CurrentScore = BehaviourScores.RangedAttackMovement;
					return true;
				}
			}

			Logger.LogIntPoint("Attacking target on tile ", targetTile);

			{
				var networkId = boardQuery.piece.networkID;
				// The event carries both the target tile and the tile the attack is made from,
				// which is either the current tile or the end of the move.
				events.Add(SerializableEvent.CreateUseAbility(networkId, ability.abilityKey, targetTile, attackTileTarget));
				TryEndTurnAfterAttack(boardQuery.piece);
			}

			CurrentScore = score;
			return true;
		}

		private bool GetMove(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel,
			int minRange, int maxRange, IntPoint2D targetTile, out IntPoint2D moveTile) {
			// In PVP two stricter searches run first, each keeping fog visibility and line of
			// sight to the target: the first refuses any tile with active effect layers this
			// round, and the second refuses only LimitArena tiles.
			var currentRound = pieceAndTurnController.CurrentRound;
			var bm = boardModel;

			//Try to find tiles that are away from effects, in FoW, and within attack range of target
			if (GameHub.GetGameMode == GameHub.GameMode.PVP) {
				if (targetHeatMap.FindClosestTileWithinHeatRange(boardQuery.piece.gridPos.min, minRange, maxRange, boardModel, out moveTile,
					(moveSuggestion, dist) =>
						// Pos is valid, because it is within range
						!bm.GetTileEffectState(moveSuggestion).HasActiveLayers(currentRound) &&
						bm.IsVisibleInFogOfWar(moveSuggestion) &&
						bm.CanSeeTile(boardQuery.piece, moveSuggestion, targetTile))) {
					return true;
				}

				// Take tiles with effects, but not LimitArena
				if (targetHeatMap.FindClosestTileWithinHeatRange(boardQuery.piece.gridPos.min, minRange, maxRange, boardModel, out moveTile,
					(moveSuggestion, dist) =>
						!bm.GetTileEffectState(moveSuggestion).IsActive(TileEffect.LimitArena) &&
						bm.IsVisibleInFogOfWar(moveSuggestion) &&
						bm.CanSeeTile(boardQuery.piece, moveSuggestion, targetTile))) {

					return true;
				}
			}

			//Try to find tiles that are in FoW, and within attack range of target
			if (targetHeatMap.FindClosestTileWithinHeatRange(boardQuery.piece.gridPos.min, minRange, maxRange, boardModel, out moveTile,
					(moveSuggestion, dist) =>
						bm.IsVisibleInFogOfWar(moveSuggestion) && bm.CanSeeTile(boardQuery.piece, moveSuggestion, targetTile))) {

				return true;
			}

			return false;
		}

		private List<IntPoint2D> GetTilesWithEffect(TileEffect[] validTileEffectTargets, BoardModel boardModel) {
			var validTiles = new List<IntPoint2D>();
			boardModel.ForEachTileEffect((IntPoint2D tile, TileEffect tileEffect) => {
				if (validTileEffectTargets.Contains(tileEffect)) {
					validTiles.Add(tile);
				}
			});
			return validTiles;
		}

		/// <summary>
		/// With min 2 and max 4, a rect whose lowest heat is 3 passes, while one at 1 or 5 fails.
		/// </summary>
		bool IsInRange(HeatMap map, TileRect pos, int min, int max) {
			var result = map.GetMinHeatValue(pos);
			return result >= min && result <= max;
		}

		const float chanceToShootBarrel = 0.67f;

		/// <summary>
		/// Finds the tile that, if it were to be splash hit, would hit the most targets at once.
		/// </summary>
		private static IntPoint2D? FindBestSplashTarget(BoardQuery boardQuery, List<Piece> visibleTargets,
			IReadOnlyList<IntPoint2D> potentialTiles, int splashRadius) {

			if (visibleTargets.Count == 0) return null;
			if (potentialTiles.Count == 0) return null;

			var enemyInTargetZone = new int[potentialTiles.Count];
			for (int i = 0; i < potentialTiles.Count; i++) {
				IntPoint2D point = potentialTiles[i];
				// A square of side 2r+1 centred on the tile; with r = 2 and tile (5, 5) the zone
				// starts at (3, 3) with size 5.
				TileRect zone = new TileRect(point.x - splashRadius, point.y - splashRadius, splashRadius * 2 + 1);

				for (int p = 0; p < visibleTargets.Count; p++) {
					// A negative DistanceTo is counted as the target touching the zone.
					if (visibleTargets[p].gridPos.DistanceTo(zone) < 0) {
						enemyInTargetZone[i]++;
					}
				}
			}

			var mostTargetsHit = 0;
			IntPoint2D? bestPoint = null;
			for (int i = 0; i < enemyInTargetZone.Length; i++) {
				// Strict greater-than keeps the earliest tile when counts tie, and tiles that hit
				// nothing are never chosen, so the result is null when no tile hits any target.
				if (enemyInTargetZone[i] > mostTargetsHit) {
					mostTargetsHit = enemyInTargetZone[i];
					bestPoint = potentialTiles[i];
				}
			}

			return bestPoint;
		}
	}
}
