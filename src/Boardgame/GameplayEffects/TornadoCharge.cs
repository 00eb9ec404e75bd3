/*
 * Moves the attacking piece in a series of straight-line dashes across the board and damages
 * pieces it passes over. BuildSequence creates a TornadoChargeSequence, and its constructor plans
 * every dash at once. It builds an enemy heat map, lists visible tiles it could charge to, sorts
 * them, and picks targets with the ability context's random source. Each dash becomes a tween
 * child node whose update callback damages pieces on the tiles already passed. A final node then
 * commits the end tile to the board. The public fields at the bottom tune speed, number of dashes,
 * targeting odds and search range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Board;
using Boardgame.Board.HeatMaps;
using Boardgame.Data;
using Boardgame.Sequence;
using Prototyping;
using UnityEngine;
using Utils;

namespace Boardgame.GameplayEffects
{
	internal class TornadoCharge : GameplaySequence
	{
		/// <summary>
		/// A candidate destination. travelDistance is its distance from the charge origin, and
		/// stepsToEnemy is its heat-map step count, with int.MaxValue meaning no route.
		/// </summary>
		private class ChargeTile
		{
			public IntPoint2D pos;
			public int travelDistance;
			public int stepsToEnemy;
		}

		private class TornadoChargeSequence : SequentialSequence
		{
			private readonly TornadoCharge config;
			private readonly BoardModel   bm;
			private readonly Target attacker;
			private readonly AbilityContext abilityContext;
			private readonly IntPoint2D start;
			private readonly IntPoint2D defaultTargetTile;
			private readonly IRnd rng;
			private readonly GameContext gameContext;

			/// <summary>
			/// chargeableEmptyTiles is rebuilt and sorted before each random pick. Tiles behind
			/// targetable pieces go into both lists, so either list can supply them.
			/// </summary>
			private List<ChargeTile> chargeableEmptyTiles        = new List<ChargeTile>();
			private List<ChargeTile> chargeableTilesAdjacentToPieces = new List<ChargeTile>();

			/// <summary>
			/// All planning happens here through Run, so the child nodes exist before the sequence
			/// starts playing. The sequence doesn't plan at play time.
			/// </summary>
			public TornadoChargeSequence( AbilityContext abilityContext, TornadoCharge config, GameContext gameContext )
			{
				this.config = config;
				this.abilityContext = abilityContext;
				this.gameContext = gameContext;
				bm = abilityContext.boardModel;
				attacker = abilityContext.attacker;
				start = attacker.piecePosition;
				defaultTargetTile = abilityContext.targetTile;
				
				RG.Log($"Tornado: random seed: {abilityContext.randomSeed}");
				rng = abilityContext.Random;

				Run();
			}

			private void Run()
			{
				var attackerWorldPos = attacker.gameObject.transform.position;

				var position = start;
				var target = IntPoint2D.Invalid;

				// Candidates are limited to the smaller of the piece's vision and the ability's
				// max range.
				var visionRange = Math.Min( attacker.piece.GetVisionRange(), config.Ability.maxRange );


				// A target tile other than the start counts as a player-chosen first destination.
				// If that tile fails IsValidTarget, Run returns before adding any node, so the
				// whole ability does nothing.
				if (defaultTargetTile != position)
				{
					//preselected target path:
					Log("Incoming target tile: " + defaultTargetTile);
					if( IsValidTarget(position, defaultTargetTile) == false)
					{
						Log("Invalid target tile.");
						return;
					}

					target = defaultTargetTile;
				}
				
				var enemyHeatmap = CreateTargetHeatmap();

				IntPoint2D? finalEnd = null;

				for( var i = 0 ; i < config.numberOfCharges ; i++ ) {
					//----- CALCULTE PATH -----
					List<IntPoint2D> pathTiles;
					// A target is picked at random only when none is pending. That happens on the
					// first dash without a chosen tile, and on every later dash unless
					// back-and-forth mode has set the previous position.
					if (target.IsValid == false) {
						CalculateVisibleTiles( position,  visionRange, enemyHeatmap );
						SortVisibleTilesByDistanceAndImportance();
						target = GetRandomTarget();
					}

					// An invalid target skips only this dash. The loop goes on to the next one.
					if (target.IsValid == false) {
						Log($"Invalid target: {target}");
						continue;
					}

					Log("Next target: " + target);

					//make sure we dont return to the same tile again before doing a few tries of randoming new targets:
					pathTiles = new List<IntPoint2D>();
					// Because of the pre-decrement, the loop makes at most nine attempts. A path
					// with one entry holds only the start tile, so the piece wouldn't move.
					var tries = 10;
					while (--tries > 0) {
						pathTiles = CalculatePath( position, target );
						
						if( pathTiles.Count > 1)
							break;

						target = GetRandomTarget();
					}

					var numTiles = pathTiles.Count;
					// If every attempt failed, all remaining dashes are dropped. Dashes already
					// added still play.
					if( numTiles <= 1) {
						Log("No path found. Abort.");
						break;
					}
					Log("Path length: " + (numTiles - 1));

					// On later dashes the leading tile is the previous dash's end point, so it is
					// left out of the damage pass.
					if( i > 0 && pathTiles[0] == position )
						pathTiles.RemoveAt(0);

					//ready for the dash attack!

					target = pathTiles[ pathTiles.Count - 1 ];

					var targetWorldPos = abilityContext.boardModel.GetLocalPosForTile( target );
					var fromWorldPos = abilityContext.boardModel.GetLocalPosForTile( position );
					// Duration is distance over chargeSpeed. For example, 3 world units at speed 6
					// gives a 0.5-second dash.
					var delay = (targetWorldPos - fromWorldPos).magnitude / config.chargeSpeed;

					var dashSequence = new TweenSequenceNode(
						LeanTween.move( attacker.gameObject, targetWorldPos, delay )
						         .setEaseInOutQuad()
						         .setOnUpdate(tweenTimeInOut => OnChargeMoved(tweenTimeInOut / 2f, pathTiles))
					);
					AddSequence(dashSequence);
					finalEnd = target;
					// In back-and-forth mode the next dash heads back to where this one started.
					// Otherwise the next iteration picks a new random target.
					target = config.moveBackAndForthBetweenTwoPoints ? position : IntPoint2D.Invalid;
					position = pathTiles[ pathTiles.Count - 1 ];
				}

				// The dash tweens only move the GameObject. The board position is updated once, to
				// the last dash's end tile, after all dashes.
				if( finalEnd.HasValue )
					AddSequence( new UpdatePiecePositionSequence( attacker.piece.networkID, finalEnd.Value, abilityContext.randomSeed, gameContext ) );
				else
					Log("No destinations found to charge.");

			}

			/// <summary>
			/// The hot spots are pieces the ability wants to target, excluding the attacker, within
			/// maxRangeToSeek (chessboard distance) of it. The factory then spreads step counts
			/// from them over the tile set up to that range, for the attacker's team.
			/// </summary>
			protected HeatMap CreateTargetHeatmap() {
				var heatMapFactory = new HeatMapFactory( gameContext.pieceAndTurnController, abilityContext.boardModel );
				var attackerAndFriendlyTriggerHeatMap = abilityContext.boardModel.CreateHeatMap();
				heatMapFactory.AttachTo( attackerAndFriendlyTriggerHeatMap, HeatMapFactory.PieceLookupType.AllPieces );

				//add triggerTiles
				var pieces = abilityContext.pieceAndTurnController.Pieces( PieceAndTurnController.SearchPiece.All );
				foreach( var piece in pieces ) {
					if( WantsToTargetPiece(piece) && piece != attacker.piece && IntPoint2D.ChessboardDistance(piece.gridPos.min, attacker.piece.gridPos.min) <= config.maxRangeToSeek )
						heatMapFactory.AddHotSpot( piece.gridPos );
				}

				heatMapFactory.UpdateMoveMap(
					abilityContext.boardModel.tileSet,
					config.maxRangeToSeek,
					abilityContext.attacker.piece.Team );

				return attackerAndFriendlyTriggerHeatMap;
			}

			/// <summary>
			/// Follows the Bresenham line and keeps the longest prefix that stays walkable,
			/// non-interactable and free of walls between consecutive tiles. It then trims trailing
			/// tiles that hold pieces so the dash ends on an empty tile. For example, with [start,
			/// A, B, C], where C is blocked and B holds a piece, the first pass leaves [start, A,
			/// B] and the second leaves [start, A].
			/// </summary>
			private List<IntPoint2D> CalculatePath( IntPoint2D from, IntPoint2D to ) {
				var path = IntPoint2D.Bresenhams( from, to ).ToList();

				if( path.Count <= 1) {
					Log("Bresenham found no path.");
					return path;
				}

				var lastValidIndex = -1;
				for( var i = 0; i < path.Count ; i++ ) {
					if (i == 0)
					{
						//ignore the start tile, no validation (to make sure the maximum path from bresenham is always from?=>target)
						lastValidIndex = i;
						continue;
					}
					
					if (IsWalkableAndNotInteractable(path[i]) == false)
						break;

					if (i > 0 && bm.tileSet.WallInTheWayOfMove(path[i-1], path[i]))
						break;

					lastValidIndex = i;
				}

				//strip away invalid tiles
				for( var i = path.Count - 1 ;i > lastValidIndex ;i-- ) {
					path.RemoveAt( i );
				}

				//strip away pieces
				for( var i = path.Count - 1 ; i >= 0 ; i-- ) {
					// Trimming stops at the start tile even if the attacker stands there, so at
					// least the start tile always remains.
					if( path[ i ] == start || gameContext.pieceAndTurnController.FindPieceWithPosition( path[ i ], PieceAndTurnController.SearchPiece.All ) == null )
						break;
					path.RemoveAt( i );
				}

				return path;
			}

			private bool IsWalkableAndNotInteractable(IntPoint2D tile)
			{
				return bm.IsWalkable(tile) && bm.IsInteractable(tile) == false;
			}

			/// <summary>
			/// Null pieces are rejected, and so are pieces whose grid origin is the charge's start
			/// tile, which excludes the attacker.
			/// </summary>
			bool CanUseAbilityEffectOnPiece(Piece piece) {
				if (piece != null && piece.gridPos.min != start)
					return config.Ability.IsValidEffect(piece, abilityContext.attacker.piece.Team);

				return false;
			}

			private IntPoint2D GetRandomTarget()
			{
				// With targetUnitProbability 0.3, a roll of 0.2 tries tiles behind pieces first. A
				// roll of 0.5, or an empty list of such tiles, falls back to chargeableEmptyTiles.
				var targetType = rng.Range(0f, 1f);
				var isPrioritizingPieceTiles = targetType <= config.targetUnitProbability;
				var target = IntPoint2D.Invalid;

				if( isPrioritizingPieceTiles )
				{
					target = GetRandomTile(chargeableTilesAdjacentToPieces);

					if (target.IsValid)
					{
						return target;
					}
				}

				target = GetRandomTile(chargeableEmptyTiles);
				return target;
			}

			// ReSharper disable once SuggestBaseTypeForParameter
			private IntPoint2D GetRandomTile(List<ChargeTile> chargeableTiles)
			{
				var count = chargeableTiles.Count;
				if (count == 0)
				{
					return IntPoint2D.Invalid;
				}

				// The pick is drawn only from the end of the sorted list, starting at three
				// quarters of its length. With 8 tiles, minIndex is 6. With 1 tile, minIndex is 0.
				var minIndex = (int)Mathf.Floor(count * 0.75f);
				var index = rng.Range(minIndex, count);
				
				Log($"Tile count: {count}. Random tile index: {index}");

				return chargeableTiles[index].pos;
			}

			/// <summary>
			/// Scans the square of side 2*range+1 around pos. Empty visible tiles become
			/// candidates. A targetable piece that isn't at the edge of the range adds the tile one
			/// step beyond it along the line from pos, if that tile is visible and empty or holds
			/// the attacker.
			/// </summary>
			private void CalculateVisibleTiles( IntPoint2D pos, int range, HeatMap enemyHeatmap)
			{
				chargeableEmptyTiles.Clear();
				var tile = IntPoint2D.Invalid;
				for (var x = pos.x - range; x <= pos.x + range; x++) {
					for (var y = pos.y - range; y <= pos.y + range; y++) {
						tile.x = x;
						tile.y = y;
						if (tile != pos && IsValidTarget(pos, tile)) {
							var dist = ( int ) IntPoint2D.Distance( pos, tile );
							var piece = gameContext.pieceAndTurnController.FindPieceWithPosition(tile, PieceAndTurnController.SearchPiece.All);
							if (piece == null) {
								var stepsToEnemy = enemyHeatmap.GetSteps(tile.x, tile.y);
								// A -1 from the heat map is treated as no route. Mapping it to
								// int.MaxValue makes those tiles sort toward the front of the
								// list, away from the picked tail.
								if( stepsToEnemy == -1 )
									stepsToEnemy = int.MaxValue;
								chargeableEmptyTiles.Add(new ChargeTile() {pos = new IntPoint2D( tile.x, tile.y ), travelDistance = dist, stepsToEnemy = stepsToEnemy});
							} else if (dist != range && CanUseAbilityEffectOnPiece(piece) && WantsToTargetPiece(piece)) {
								//We want to be able to target pieces directly, if the attack would let the TornadoCharge
								//hit its target before being pushed back.
								//given the large amount of calculations required to verify all the edge cases
								//(pieces that we only target based on a path to its back (vulnerableTo needed for example),
								//we decided to not harden this much, as its only tied to two monsters, in a very early spot
								//in the game, making whatever kinks we might miss more forgiving.
								//It's worth noting that this function would likely require some extraneous heatmapping for some of the
								//vulnerableToX abilities, while the regular pathing functions would need to handle pathing beyond targets.

								var dir = tile - pos;
								// Dividing by dist turns the offset into a single step on straight
								// and diagonal lines. For example, (2,2) over a distance of 2
								// gives (1,1).
								dir = new IntPoint2D(dir.x / dist, dir.y / dist);
								var potentialTile = tile + dir;
								var pieceBehindTarget = gameContext.pieceAndTurnController.FindPieceWithPosition(potentialTile, PieceAndTurnController.SearchPiece.All);
								if( IsValidTarget(pos,  potentialTile))
								{
									//add piece behind to the queue!
									if( pieceBehindTarget == null || pieceBehindTarget == abilityContext.attacker.piece ) {
										// With stepsToEnemy set to 1, these tiles get no steps
										// penalty when tryToStayWithinDistanceFromEnemy is at
										// least 1, which places them near the picked tail.
										var triggerTile = new ChargeTile() {pos = potentialTile, travelDistance = dist + 1, stepsToEnemy = 1}; //put it with low priority
										chargeableTilesAdjacentToPieces.Add( triggerTile );
										chargeableEmptyTiles.Add( triggerTile );
									}
								}
							}
						}
					}
				}
			}

			bool WantsToTargetPiece(Piece piece)
			{
				return config.Ability.IsValidTarget(piece, attacker.piece.Team);
			}

			/// <summary>
			/// Tiles are ordered by travel distance, ascending. The steps term, weighted five
			/// times, moves tiles more than tryToStayWithinDistanceFromEnemy steps from an enemy
			/// toward the front. For example, with threshold 2, tile a (steps 5, distance 3)
			/// against tile b (steps 1, distance 4) gives -1 + (-1)*5 = -6, so a comes first. The
			/// randomly picked tail ends up with the farthest tiles near enemies.
			/// </summary>
			private void SortVisibleTilesByDistanceAndImportance() {
				chargeableEmptyTiles.Sort((a, b) => {
					var distWeight = a.travelDistance.CompareTo( b.travelDistance );
					var stepsA = -Math.Max( 0, a.stepsToEnemy - config.tryToStayWithinDistanceFromEnemy );
					var stepsB = -Math.Max( 0, b.stepsToEnemy - config.tryToStayWithinDistanceFromEnemy );
					var stepsWeight = stepsA.CompareTo( stepsB );
					
					return distWeight + stepsWeight * 5;
				} );

				var logTiles = "";
				for( var i = 0 ; i < chargeableEmptyTiles.Count ; i++ ) {
					logTiles += JsonUtility.ToJson( chargeableEmptyTiles[i], true );
				}
				
				Log( "Sorted Tiles: " + logTiles );
			}

			private bool IsValidTarget(IntPoint2D fromPos, IntPoint2D target) {
				
				// The start tile is always accepted, so the charge can return to it even while the
				// attacker still occupies it.
				if( target == start )
					return true;
				
				return bm.TileExist( target ) && bm.IsWalkable( target ) && bm.IsInteractable( target ) == false &&
				       bm.CanSeeTile((Piece)null, fromPos, target);
			}

			/// <summary>
			/// Checks the first floor(count * tweenTime) path tiles on each tween update. Any tile
			/// it has checked is marked invalid, so later updates skip it.
			/// </summary>
			private void OnChargeMoved(float tweenTime, List<IntPoint2D> pathTiles) {
				var numTilesToValidate = Mathf.FloorToInt( pathTiles.Count * tweenTime );
				for( var i = 0 ; i < numTilesToValidate ; i++ ) {

					if( pathTiles[ i ].IsValid ) {
						var piece = gameContext.pieceAndTurnController.FindPieceWithPosition(pathTiles[i], PieceAndTurnController.SearchPiece.All );
						
						if( CanUseAbilityEffectOnPiece(piece) )
						{
							piece.AnimateWobble();
							DealAttackDamage( new Target( piece ), abilityContext, false);
						}

						pathTiles[ i ] = IntPoint2D.Invalid; //make sure cant hit a piece more than ones
					}
				}
			}

			private void Log(string msg)
			{
				RG.Log( "TornadoCharge" , msg );
			}
			
		}

		/// <summary>
		/// Measured in world units per second of dash. See the delay computation in Run.
		/// </summary>
		public float chargeSpeed;
		/// <summary>
		/// The maximum number of dashes planned. Dashes can be skipped, or the rest dropped, when
		/// no target or path is found.
		/// </summary>
		public int numberOfCharges;
		[Range(0, 1)]
		public float targetUnitProbability;
		public bool moveBackAndForthBetweenTwoPoints;
		/// <summary>
		/// A step count to enemies that incurs no penalty in the tile sort. Tiles farther away are
		/// ranked toward the front of the list.
		/// </summary>
		public int tryToStayWithinDistanceFromEnemy;
		/// <summary>
		/// Limits both which pieces become heat-map hot spots and how far the heat map spreads.
		/// </summary>
		public int maxRangeToSeek;

		internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext) {
			return new TornadoChargeSequence( abilityContext, this, gameContext );
		}
	}
}
