/*
 * Builds a charge. The attacker's grid position is set to the destination at once, while LeanTween
 * tweens animate the piece along the path, and defenders are pushed aside and damaged as the
 * moving piece reaches their tiles. The ChargeSequence constructor picks the destination, lists
 * the path tiles with their step distance, and starts every tween. OnChargeMoved runs on tween
 * updates, maps the piece's world position to a tile, and resolves that tile together with any
 * nearer tiles that were skipped. Tick drops finished tweens. Once none remain, IsDone resolves
 * any tiles the animation never reached. With a bounce, the path is two Bresenham lines joined at
 * the bounce's entry and exit.
 */
using System;
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.Sequence;
using Prototyping;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Boardgame.GameplayEffects
{
	internal class Charge : GameplaySequence
	{
		internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
		{
			// All tweens are created in the ChargeSequence constructor, so the animation starts as
			// soon as this node is built.
			return new ChargeSequence(gameContext, abilityContext, this);
		}

		/// <summary>
		/// Number of tiles each hit defender is pushed, passed to TriggerPushback.
		/// </summary>
		public int pushbackTiles = 1;
		/// <summary>
		/// Divides distances to get durations: a distance of 5 at the default 10 takes 0.5 seconds.
		/// </summary>
		public float chargeSpeed = 10;

		private class ChargeSequence : SequenceNode
		{
			private Vector3 chargeDirection;
			/// <summary>
			/// Sign of the horizontal perpendicular to the current charge leg, expressed as a grid
			/// step. Defenders alternate between cross and crossNegative by their index.
			/// </summary>
			private IntPoint2D cross;
			private IntPoint2D crossNegative;

			private GameContext gameContext;
			private AbilityContext abilityContext;
			private Charge config;

			/// <summary>
			/// Ids of running tweens. The sequence counts as done only when this list is empty.
			/// </summary>
			private List<int> tweens = new List<int>();
			/// <summary>
			/// Indices into chargeDefenders that were already pushed and damaged, so each defender
			/// is hit at most once even when it covers several tiles.
			/// </summary>
			private HashSet<int> pushedBack = new HashSet<int>();
			/// <summary>
			/// Last tile that OnChargeMoved handled. It starts at the attacker's tile, so the
			/// starting tile itself is never resolved.
			/// </summary>
			private IntPoint2D lastChargedTile = IntPoint2D.Invalid;

			/// <summary>
			/// A path tile plus its step count along the path. Lower dist values are reached
			/// earlier.
			/// </summary>
			private struct ChargeTile
			{
				public IntPoint2D p;
				public int dist;
			}

			private List<ChargeTile> tilesToCharge = new List<ChargeTile>();
			private List<Target> chargeDefenders = new List<Target>();

			public ChargeSequence(GameContext gameContext, AbilityContext abilityContext, Charge config)
			{
				this.gameContext = gameContext;
				this.abilityContext = abilityContext;
				this.config = config;

				var attacker = abilityContext.attacker;
				Vector3 startLocalPos = attacker.gameObject.transform.position;
				IntPoint2D chargeTargetPosition = abilityContext.targetTile;

				var targetRect = new TileRect(chargeTargetPosition);
				if (!abilityContext.boardModel.CanPieceMoveToPosition(targetRect))
				{
					// When the destination cannot hold the piece, the closest free tile the board
					// model finds is used instead. If there is none, the constructor returns with
					// no tweens, and IsDone then reports done with nothing charged.
					if (abilityContext.boardModel.GetClosestFreeTileTo(targetRect, 2, out var freeTile, false))
					{
						chargeTargetPosition = freeTile;
					}
					else
					{
						return;
					}
				}

				if (abilityContext.targetTile == IntPoint2D.Invalid)
				{
					return;
				}

				IntPoint2D attackerPosition = attacker.piece.gridPos.min;

				lastChargedTile = attacker.piecePosition;
				// The logical move happens before any animation, and the tweens only follow it
				// visually.
				gameContext.pieceAndTurnController.SetPiecePosition(attacker.piece.networkID, chargeTargetPosition);

				tilesToCharge = new List<ChargeTile>();

				// A copy, so defenders found on the bounce leg are added without altering the
				// ability context's array.
				chargeDefenders = new List<Target>(abilityContext.defenders);

				if (abilityContext.bounces.Length > 0)
				{
					IntPoint2D fromTile = abilityContext.bounces[0].BounceEnter();
					IntPoint2D toTile = abilityContext.bounces[0].BounceExit();

					IntPoint2D[] firstLine = IntPoint2D.Bresenhams(attackerPosition, fromTile);
					IntPoint2D[] secondLine = IntPoint2D.Bresenhams(toTile, chargeTargetPosition);

					// Index 0 of each line is skipped because it is the attacker's own tile or the
					// bounce exit. Second-leg distances are offset by the first line's length, so
					// they sort after the first leg: with a 4-point first line, the first leg gets
					// 1 to 3 and the second leg starts at 5.
					for (int i = 1, length = firstLine.Length; i < length; ++i)
					{
						tilesToCharge.Add(new ChargeTile
						{
							p = firstLine[i],
							dist = i
						});
					}

					Ability ab = AbilityFactory.GetAbility(abilityContext.damage.AbilityKey);

					var offset = firstLine.Length;

					for (int i = 1, length = secondLine.Length; i < length; ++i)
					{
						tilesToCharge.Add(new ChargeTile
						{
							p = secondLine[i],
							dist = i + offset,
						});

						// Pieces along the second leg that the damage ability accepts become extra
						// defenders.
						var pieceOnTile = gameContext.pieceAndTurnController.FindPieceWithPosition(secondLine[i]);
						if (pieceOnTile != null && ab.IsValidEffect(pieceOnTile, attacker.piece.Team))
						{
							chargeDefenders.Add(new Target(pieceOnTile));
						}
					}

					var slidingTime = IntPoint2D.Distance(firstLine[0], fromTile) / config.chargeSpeed;
					var secondSlidingTime = IntPoint2D.Distance(toTile, chargeTargetPosition) / config.chargeSpeed;

					Transform attackerTransform = attacker.gameObject.transform;
					Vector3 attackVector = attacker.piece.GameObject.transform.forward;

					Vector3 chargeVector =
						new Vector3(fromTile.x, 0, fromTile.y) - new Vector3(firstLine[0].x, 0, firstLine[0].y);

					Vector3 secondChargeVector =
						new Vector3(chargeTargetPosition.x, 0, chargeTargetPosition.y) -
						new Vector3(toTile.x, 0, toTile.y);

					Vector3.SignedAngle(secondChargeVector, chargeVector, Vector3.up);

					// Cross from the first leg. It is recomputed from the second leg at the
					// bounce.
					Vector3 firstCross = Vector3.Cross(chargeVector, Vector3.up);
					cross = new IntPoint2D(Math.Sign(firstCross.x), Math.Sign(firstCross.z));
					crossNegative = cross * -1;

					attacker.piece.SetAnimationBool("Charge", true);

					// Wind-up: the piece steps back one tile width against the charge and tilts 45
					// degrees over 0.5 seconds. The main move is delayed by 0.5 seconds to follow
					// it.
					tweens.Add(LeanTween.move(attacker.gameObject, startLocalPos - chargeVector.normalized * abilityContext.boardModel.tileW, 0.5f).setEaseInOutSine().id);
					tweens.Add(LeanTween.rotateAround(attacker.gameObject, Vector3.Cross(Vector3.up, chargeVector),
						45,
						0.5f).setEaseInSine().id);

					tweens.Add(LeanTween.move(attacker.gameObject, gameContext.boardModel.GetLocalPosForTile(fromTile), slidingTime).setEaseOutSine().setDelay(0.5f)
						.setOnComplete(() =>
						{
							attackerTransform.position = gameContext.boardModel.GetLocalPosForTile(toTile);

							attackerTransform.rotation = Quaternion.LookRotation(secondChargeVector, Vector3.up);

							Vector3 secondCross = Vector3.Cross(secondChargeVector, Vector3.up);
							cross = new IntPoint2D(Math.Sign(secondCross.x), Math.Sign(secondCross.z));
							crossNegative = cross * -1;

							// Set to the bounce exit so that the teleport itself does not count as
							// reaching a new tile.
							lastChargedTile = toTile;

							// Added from inside the callback, so the list stays non-empty and
							// IsDone keeps returning false until the second leg ends.
							tweens.Add(LeanTween.move(attacker.gameObject,
									gameContext.boardModel.GetLocalPosForTile(chargeTargetPosition),
									secondSlidingTime).setEaseOutSine().setOnUpdate(OnChargeMoved)
								.id);

							var sequence = abilityContext.bounces[0].TriggerBounceActions();
							sequence.Start();
							sequence.Tick();
							if (!sequence.IsDone())
							{
								throw new Exception("TODO: Properly implement this");
							}
						}).setOnUpdate(OnChargeMoved).id);

					// The Charge animation flag is cleared after twice the combined travel time.
					tweens.Add(LeanTween.delayedCall(attacker.gameObject, (slidingTime + secondSlidingTime) * 2, () =>
					{
						attacker.piece.SetAnimationBool("Charge", false);
					}).id);
				}
				else
				{
					// Straight charge: the path tiles and their distances come directly from the
					// area of effect.
					abilityContext.areaOfEffect.ForEach((IntPoint2D tile, ActionType actionType, int distance) =>
					{
						tilesToCharge.Add(new ChargeTile
						{
							p = tile,
							dist = distance
						});
					});

					Vector3 targetLocalPos = abilityContext.boardModel.GetLocalPosForTile(chargeTargetPosition);
					chargeDirection = targetLocalPos - startLocalPos;
					float distance = chargeDirection.magnitude;
					chargeDirection.Normalize();

					// Despite its name, this holds a duration in seconds: the distance divided by
					// chargeSpeed.
					float speed = distance / config.chargeSpeed;
					Vector3 perpendicular = Vector3.Cross(chargeDirection, Vector3.up);
					cross = new IntPoint2D(Math.Sign(perpendicular.x), Math.Sign(perpendicular.z));
					crossNegative = cross * -1;

					attacker.piece.SetAnimationBool("Charge", true);

					tweens.Add(LeanTween.move(attacker.gameObject, startLocalPos - chargeDirection * abilityContext.boardModel.tileW, 0.5f).setEaseInOutSine().id);

					tweens.Add(LeanTween.rotateAround(attacker.gameObject,
							Vector3.Cross(Vector3.up, chargeDirection), 45,
							0.5f).setEaseInOutSine()
						.id);

					tweens.Add(LeanTween
						.move(attacker.gameObject, targetLocalPos, speed).setEaseInOutSine().setDelay(0.5f)
						.setOnUpdate(OnChargeMoved).id);

					// A -45 degree rotation over the travel time undoes the wind-up tilt.
					tweens.Add(LeanTween.rotateAround(attacker.gameObject, Vector3.Cross(Vector3.up, chargeDirection),
						-45,
						speed).setEaseInOutSine().setDelay(0.5f).id);

					tweens.Add(LeanTween.delayedCall(attacker.gameObject, speed * 2, () =>
					{
						attacker.piece.SetAnimationBool("Charge", false);
					}).id);
				}

				OnPieceUpdatedPosition(attacker.piece.networkID, chargeTargetPosition);
			}

			/// <summary>
			/// Acts only when the tile changes. Every remaining tile with a smaller dist is
			/// resolved first, which covers tiles skipped by a fast tween: with tiles at dist 1, 2
			/// and 3 and the piece jumping straight to the dist-3 tile, tiles 1 and 2 are resolved
			/// and then tile 3. Tiles not on the path are ignored.
			/// </summary>
			private void OnChargeMoved(float delta)
			{
				var attackerTile =
					abilityContext.boardModel.GetTileCoordinatesAtLocalPos(abilityContext.attacker.gameObject.transform
						.position);

				if (attackerTile != lastChargedTile)
				{
					lastChargedTile = attackerTile;

					var chargeTileIndex = tilesToCharge.FindIndex((chargeTile) => { return chargeTile.p.Equals(attackerTile); });
					RG.Log("charge", "Tile has index " + chargeTileIndex);
					if (chargeTileIndex < 0)
					{
						return;
					}

					var tileDist = tilesToCharge[chargeTileIndex].dist;

					bool changedArray = false;
					// Iterates backwards so that RemoveAt does not skip entries.
					for (int i = tilesToCharge.Count - 1; i >= 0; i--)
					{
						if (tilesToCharge[i].dist < tileDist)
						{
							ChargeNewTile(tilesToCharge[i].p);
							tilesToCharge.RemoveAt(i);
							changedArray = true;
						}
					}

					if (changedArray)
					{
						// Looked up again because the removals may have shifted the current tile's
						// index.
						chargeTileIndex = tilesToCharge.FindIndex((chargeTile) => { return chargeTile.p.Equals(attackerTile); });
						if (chargeTileIndex < 0)
						{
							return;
						}
					}

					ChargeNewTile(tilesToCharge[chargeTileIndex].p);
					tilesToCharge.RemoveAt(chargeTileIndex);

					abilityContext.attacker.piece.CheckFogOfWarState(gameContext.boardModel);
				}
			}

			/// <summary>
			/// Pushes and damages each defender not yet hit whose rectangle is at distance zero or
			/// less from the tile. Even indices are pushed toward cross and odd indices toward
			/// crossNegative.
			/// </summary>
			private void ChargeNewTile(IntPoint2D tile)
			{
				for (int j = 0, defenderLength = chargeDefenders.Count; j < defenderLength; j++)
				{
					if (!pushedBack.Contains(j))
					{
						var defenderRect = chargeDefenders[j].piece.gridPos;
						if (defenderRect.DistanceTo(tile) <= 0)
						{
							TriggerPushback(j % 2 == 0 ? cross : crossNegative, chargeDefenders[j].piece, config.pushbackTiles, gameContext.boardModel);
							DealAttackDamage(chargeDefenders[j], abilityContext);
							pushedBack.Add(j);
						}
					}
				}
			}

			public override void Tick()
			{
				// Swap-remove: order is lost, which does not matter because only the count is
				// used.
				for (int i = tweens.Count - 1; i >= 0; --i)
				{
					if (!LeanTween.isTweening(tweens[i]))
					{
						tweens[i] = tweens[tweens.Count - 1];
						tweens.RemoveAt(tweens.Count - 1);
					}
				}
			}

			/// <summary>
			/// When all tweens have finished, any tiles still listed are resolved here. The list is
			/// then cleared so that later calls do nothing more.
			/// </summary>
			public override bool IsDone()
			{
				if (tweens.Count == 0)
				{
					RG.Log("charge", "CHARGE IS OVER! Untouched tiles: " + tilesToCharge.Count);
					for (int i = 0; i < tilesToCharge.Count; i++)
					{
						ChargeNewTile(tilesToCharge[i].p);
					}
					tilesToCharge.Clear();
					
					return true;
				}

				return false;
			}
		}
	}
}
