/*
 * Answers board questions for one AI piece on its turn: which tiles it can reach or see, where it
 * should flee, which enemies it should attack and whether a target is in melee range. The
 * constructor looks up the piece, computes its move set once, notes whether any lure is on the
 * board and recalculates a visibility calculator. That calculator is static, so every instance
 * reads the visibility of the piece whose query was built most recently. Walk distances come from
 * the level's shared move heat map, while the flee searches build fresh heat maps seeded with hot
 * spots on the threatening pieces. The attack and flee answers are cached per instance after the
 * first call.
 */
using System;
using System.Collections.Generic;
using Boardgame.Board.HeatMaps;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.AI;
using Boardgame.Data;
using UnityEngine;
using Utils;

namespace Boardgame.Board
{
	public class BoardQuery
	{
		private readonly LevelHeatMaps levelHeatMaps;
		/// <summary>
		/// Shared by all instances. Each constructor recalculates it for its own piece, which
		/// overwrites what earlier queries see.
		/// </summary>
		private static VisibilityCalculator currentPieceVisibility;
		private TileRect position;
		public readonly PieceAndTurnController pieceAndTurnController;
		private readonly BoardModel boardModel;
		/// <summary>
		/// Null until the first FindAttackTarget or OverrideAttackTarget call; once set, later
		/// calls reuse it.
		/// </summary>
		private AttackTarget? cachedAttackTarget;
		private IntPoint2D cachedFleeTarget = IntPoint2D.Invalid;
		/// <summary>
		/// A separate flag is needed because Invalid is itself a cacheable answer meaning no flee
		/// tile was found.
		/// </summary>
		private bool hasCachedFleeTarget;
		public readonly IRnd rnd;
		public MoveSet validMoves { get; private set; }

		public Piece piece { get; private set; }

		public bool monsterBaitExists { get; private set; }

		public int PieceId { get; private set; }

		public PieceMemory pieceMemory => piece.pieceAI?.memory;

		/// <summary>
		/// The piece must already exist in the controller. validMoves is computed only here, so
		/// later board changes are not reflected in it.
		/// </summary>
		public BoardQuery(TileSet tileSet, int pieceId, LevelHeatMaps levelHeatMaps, PieceAndTurnController pieceAndTurnController, BoardModel boardModel, IRnd rnd)
		{
			this.levelHeatMaps = levelHeatMaps;
			this.pieceAndTurnController = pieceAndTurnController;
			this.boardModel = boardModel;
			this.rnd = rnd;
			PieceId = pieceId;
			piece = pieceAndTurnController.GetPiece(pieceId);
			validMoves = tileSet.GetMoves(piece, piece.gridPos, piece.GetMoveRange(), pieceAndTurnController, boardModel);
			List<Piece> lures = new List<Piece>();
			foreach (Piece other in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, includeInactivePieces: false))
			{
				if (other.HasPieceType(DataKeys.PieceType.Lure))
				{
					lures.Add(other);
				}
			}
			// Any active lure on the board, of any team, enables lure prioritising in
			// GetPriorityAttackableTargets.
			monsterBaitExists = lures.Count > 0;
			if (currentPieceVisibility == null)
			{
				currentPieceVisibility = new VisibilityCalculator();
			}
			currentPieceVisibility.SetupAndCalculate(tileSet, piece.gridPos, pieceAndTurnController.GetVisionBlockingPieces(), piece.GetVisionRange(), piece.CanSeeUphill());
		}

		/// <summary>
		/// Picks the tile from validMoves, within moveRange and not in invalidTiles, that scores
		/// highest on a heat map seeded from the pieces to flee from. The first call's result is
		/// cached, so later calls return it whatever arguments they pass. Returns false when no
		/// tile qualified.
		/// </summary>
		public bool FindFleeFromPiecesTile(int moveRange, Team team, out IntPoint2D targetPos, List<Piece> piecesToFleeFrom, List<IntPoint2D> invalidTiles = null)
		{
			if (hasCachedFleeTarget)
			{
				targetPos = cachedFleeTarget;
				return targetPos != IntPoint2D.Invalid;
			}
			HeatMap heatMap = boardModel.CreateHeatMap();
			HeatMapFactory heatMapFactory = boardModel.levelHeatMaps.HeatMapFactory;
			heatMapFactory.AttachTo(heatMap, HeatMapFactory.PieceLookupType.AllPieces);
			foreach (Piece fleeFrom in piecesToFleeFrom)
			{
				heatMapFactory.AddHotSpot(fleeFrom.gridPos);
			}
			// An unbounded cost lets the heat spread over the whole reachable board, so distant
			// tiles still get a value.
			int maxMoveCost = int.MaxValue;
			heatMapFactory.UpdateMoveMap(boardModel.tileSet, maxMoveCost, team);
			int maxDist = int.MinValue;
			IntPoint2D furthestPos = IntPoint2D.Invalid;
			bool endsUpOnTileEffect = false;
			int currentRound = pieceAndTurnController.CurrentRound;
			bool hasInvalidTileList = invalidTiles != null && invalidTiles.Count > 0;
			validMoves.ForEachMove(delegate(IntPoint2D tile, ActionType action, int dist)
			{
				if (dist <= moveRange)
				{
					if (hasInvalidTileList)
					{
						foreach (IntPoint2D invalidTile in invalidTiles)
						{
							if (tile.Equals(invalidTile))
							{
								return;
							}
						}
					}
					bool onTileEffect = boardModel.GetTileEffectState(tile).HasActiveLayers(currentRound);
					int heatValue = heatMap.GetHeatValue(tile);
					// In PVP, tiles with active effects lose heat. For example, with an avoidance
					// setting of 3, a LimitArena tile loses 6.
					heatValue -= PvpTileEffectPenalty(tile, onTileEffect);
					// On a tie, an effect-free tile replaces a best tile that has an active
					// effect. Between two effect-free tiles, the newer one wins on a coin flip. A
					// tied tile with an effect never displaces the current best.
					if (heatValue == maxDist)
					{
						if (!onTileEffect & endsUpOnTileEffect)
						{
							endsUpOnTileEffect = false;
							furthestPos = tile;
						}
						else if (!onTileEffect && rnd.Value < 0.5f)
						{
							furthestPos = tile;
						}
					}
					else if (heatValue > maxDist)
					{
						endsUpOnTileEffect = onTileEffect;
						furthestPos = tile;
						maxDist = heatValue;
					}
				}
			});
			hasCachedFleeTarget = true;
			cachedFleeTarget = furthestPos;
			targetPos = cachedFleeTarget;
			return cachedFleeTarget != IntPoint2D.Invalid;
		}

		private int PvpTileEffectPenalty(IntPoint2D tile, bool isTileEffect)
		{
			if (GameHub.GetGameMode == GameHub.GameMode.PVP && isTileEffect)
			{
				int multiplier = 1;
				if (boardModel.GetTileEffectState(tile).IsActive(TileEffect.LimitArena))
				{
					multiplier = 2;
				}
				return PVPGameConfiguration.Instance.AdditionalTileEffectAvoidance * multiplier;
			}
			return 0;
		}

		/// <summary>
		/// Searches up to four times the normal move range for a tile far from every player piece
		/// and preferably hidden from all players. Each tile scores its heat, plus 3 when no player
		/// can see it, minus 1 on an active tile effect; for example heat 4, unseen and on an
		/// effect gives 6. Only scores above 0 count, and the first tile to reach the top score
		/// wins ties. Unlike the other flee search, this result is not cached.
		/// </summary>
		public bool FindFleeToFOWTile(out IntPoint2D targetPos)
		{
			List<Piece> playerPieces = pieceAndTurnController.GetPlayerPieces();
			HeatMap heatMap = boardModel.CreateHeatMap();
			HeatMapFactory heatMapFactory = boardModel.levelHeatMaps.HeatMapFactory;
			heatMapFactory.AttachTo(heatMap, HeatMapFactory.PieceLookupType.AllPieces);
			int i = 0;
			for (int count = playerPieces.Count; i < count; i++)
			{
				heatMapFactory.AddHotSpot(playerPieces[i].gridPos);
			}
			int maxMoveCost = int.MaxValue;
			heatMapFactory.UpdateMoveMap(boardModel.tileSet, maxMoveCost, piece.Team);
			IntPoint2D furthestPos = IntPoint2D.Invalid;
			int currentRound = pieceAndTurnController.CurrentRound;
			MoveSet moves = boardModel.tileSet.GetMoves(piece, piece.gridPos, piece.GetMoveRange() * 4, pieceAndTurnController, boardModel);
			int currentHighest = 0;
			moves.ForEachMove(delegate(IntPoint2D tile, ActionType action, int dist)
			{
				int heat = heatMap.GetHeatValue(tile);
				if (!pieceAndTurnController.CanAnyPlayerSeeTile(tile))
				{
					heat += 3;
				}
				if (boardModel.GetTileEffectState(tile).HasActiveLayers(currentRound))
				{
					heat--;
				}
				if (heat > currentHighest)
				{
					furthestPos = tile;
					currentHighest = heat;
				}
			});
			targetPos = furthestPos;
			return furthestPos != IntPoint2D.Invalid;
		}

		/// <summary>
		/// Replaces any cached target, so FindAttackTarget returns this piece without running the
		/// normal selection.
		/// </summary>
		public void OverrideAttackTarget(Piece target)
		{
			cachedAttackTarget = new AttackTarget(this, target, piece);
		}

		/// <summary>
		/// Computes the target once per query. Then, on every call where the target is visible, it
		/// alerts each same-team ally in the turn queue that is within 4 tiles and visible to this
		/// piece. Allies are therefore alerted even for a cached or overridden target.
		/// </summary>
		public AttackTarget FindAttackTarget()
		{
			if (!cachedAttackTarget.HasValue)
			{
				AttackTarget computedTarget = ComputeAttackTarget();
				cachedAttackTarget = computedTarget;
			}
			AttackTarget attackTarget = cachedAttackTarget.Value;
			if (attackTarget.pieceVisible && attackTarget.piece != null)
			{
				float alertRange = 4f;
				TileRect myPos = piece.gridPos;
				foreach (Piece ally in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.TurnQueue, includeInactivePieces: false))
				{
					if (piece.Team == ally.Team && myPos.DistanceTo(ally.gridPos) <= alertRange && IsVisible(ally.gridPos) && ally.pieceAI != null && ally.pieceAI.memory != null)
					{
						ally.pieceAI.memory.AlertPlayerPosition(attackTarget.piece.gridPos.min);
					}
				}
			}
			return attackTarget;
		}

		public List<Piece> GetVisiblePriorityAttackTargets(int moveRange = -1)
		{
			return GetVisiblePriorityAttackTargets(TeamData.GetOtherTeam(piece.Team), piece.GetVisionRange(), moveRange);
		}

		/// <summary>
		/// Applies the same filtering as GetPriorityAttackableTargets, then drops targets this
		/// piece cannot see. Targets kept only through an alerted position or the bloodhound
		/// fallback are therefore removed unless they are actually visible.
		/// </summary>
		public List<Piece> GetVisiblePriorityAttackTargets(Team targetTeam, int viewRange = -1, int moveRange = -1)
		{
			List<Piece> priorityAttackableTargets = GetPriorityAttackableTargets(targetTeam, viewRange, moveRange);
			// Walks backwards so RemoveAt does not shift entries that are still to be checked.
			for (int i = priorityAttackableTargets.Count - 1; i >= 0; i--)
			{
				if (!IsVisible(priorityAttackableTargets[i].gridPos))
				{
					priorityAttackableTargets.RemoveAt(i);
				}
			}
			return priorityAttackableTargets;
		}

		public List<Piece> GetVisibleAttackTargets(int moveRange = -1)
		{
			return GetVisibleAttackTargets(TeamData.GetOtherTeam(piece.Team), moveRange);
		}

		public List<Piece> GetVisibleAttackTargets(Team targetTeam, int moveRange = -1)
		{
			List<Piece> allAttackableTargets = GetAllAttackableTargets(targetTeam, moveRange);
			for (int i = allAttackableTargets.Count - 1; i >= 0; i--)
			{
				if (!IsVisible(allAttackableTargets[i].gridPos))
				{
					allAttackableTargets.RemoveAt(i);
				}
			}
			return allAttackableTargets;
		}

		public List<Piece> GetPriorityAttackableTargets()
		{
			return GetPriorityAttackableTargets(TeamData.GetOtherTeam(piece.Team), piece.GetVisionRange());
		}

		/// <summary>
		/// Builds the list of targets this piece should focus on. A moveRange of -1 skips the reach
		/// check; otherwise targets whose nearest tile has negative heat or heat beyond moveRange
		/// are dropped. Targets must be visible and within viewRange unless they stand on the tile
		/// this piece was alerted to. Special lists then replace the result in order, so the last
		/// non-empty one wins: bloodhound fallback, then lures, then frenzy targets, then scorpion
		/// targets.
		/// </summary>
		public List<Piece> GetPriorityAttackableTargets(Team targetTeam, int viewRange = -1, int moveRange = -1)
		{
			if (viewRange == -1)
			{
				viewRange = piece.GetVisionRange();
			}
			List<Piece> targets = new List<Piece>();
			List<Piece> lureTargets = new List<Piece>();
			List<Piece> reachableTargets = new List<Piece>();
			List<Piece> frenzyTargets = new List<Piece>();
			List<Piece> scorpionTargets = new List<Piece>();
			bool lureActive = monsterBaitExists && targetTeam != piece.Team;
			bool isFrenzied = piece.HasEffectState(DataKeys.EffectStateType.Frenzy);
			bool isSandScorpion = piece.boardPieceId == DataKeys.BoardPieceId.SandScorpion;
			bool hasAlertedPosition = pieceMemory?.HasAlertedPosition ?? false;
			IntPoint2D alertedPosition = pieceMemory?.AlertedPosition ?? IntPoint2D.Invalid;
			foreach (Piece other in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, includeInactivePieces: false))
			{
				if (other == piece || other.IsDead() || other.IsDead() || other.IsNonAttackable() || other.HasAnyEffectState(StatusEffectsConfig.effectsNotTargetableByEnemies) || other.GetStat(Stats.Type.BarkArmor, 0) > 0)
				{
					continue;
				}
				// Frenzy and scorpion targets are collected before the team check below, so they
				// can come from any team and ignore reach and visibility.
				if (isFrenzied && other.HasEffectState(DataKeys.EffectStateType.FrenzyTarget))
				{
					frenzyTargets.Add(other);
				}
				if (isSandScorpion && other.HasEffectState(DataKeys.EffectStateType.ScorpionFrenzyTarget))
				{
					scorpionTargets.Add(other);
				}
				// Outside PVP, confused pieces and pieces typed to be ignored when charmed are
				// never targets.
				if (other.Team == Team.None || other.Team != targetTeam || (GameHub.GetGameMode != GameHub.GameMode.PVP && (other.IsConfused() || other.HasEffectState(DataKeys.EffectStateType.ConfusedPermanentVisualOnly) || other.HasPieceType(DataKeys.PieceType.IgnoreWhenCharmed))))
				{
					continue;
				}
				if (moveRange > -1)
				{
					int minHeatValue = levelHeatMaps.MoveMap.GetMinHeatValue(other.gridPos);
					if (minHeatValue < 0 || minHeatValue > moveRange)
					{
						continue;
					}
				}
				reachableTargets.Add(other);
				// Only the rect's min corner is compared with the remembered alert tile.
				bool isAlertedPosition = hasAlertedPosition && alertedPosition == other.gridPos.min;
				bool withinViewDistance = IsWithinViewDistance(other.gridPos, viewRange);
				if (!isAlertedPosition && (!IsVisible(other.gridPos) || !withinViewDistance))
				{
					continue;
				}
				targets.Add(other);
				if (lureActive && other.boardPieceId == DataKeys.BoardPieceId.Lure)
				{
					lureTargets.Add(other);
				}
			}
			// With bloodhound memory, every reachable target is used when none passed the sight
			// checks.
			if (pieceMemory != null && pieceMemory.hasBloodhoundEnabled && targets.Count == 0)
			{
				targets = reachableTargets;
			}
			if (lureActive && lureTargets.Count > 0)
			{
				targets = lureTargets;
			}
			if (isFrenzied && frenzyTargets.Count > 0)
			{
				targets = frenzyTargets;
			}
			if (isSandScorpion && scorpionTargets.Count > 0)
			{
				targets = scorpionTargets;
			}
			return targets;
		}

		public List<Piece> GetAllAttackableTargets()
		{
			return GetAllAttackableTargets(TeamData.GetOtherTeam(piece.Team), piece.GetVisionRange());
		}

		/// <summary>
		/// Works like the priority search but without the visibility, alert or special-list
		/// handling. A moveRange of -1 means no reach limit.
		/// </summary>
		public List<Piece> GetAllAttackableTargets(Team targetTeam, int moveRange = -1)
		{
			List<Piece> targets = new List<Piece>();
			foreach (Piece other in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, includeInactivePieces: false))
			{
				if (other == piece || other.IsDead() || other.IsNonAttackable() || other.HasAnyEffectState(StatusEffectsConfig.effectsNotTargetableByEnemies) || other.GetStat(Stats.Type.BarkArmor, 0) > 0 || other.Team == Team.None || other.Team != targetTeam || (GameHub.GetGameMode != GameHub.GameMode.PVP && (other.IsConfused() || other.HasEffectState(DataKeys.EffectStateType.ConfusedPermanentVisualOnly) || other.HasPieceType(DataKeys.PieceType.IgnoreWhenCharmed))))
				{
					continue;
				}
				if (moveRange > -1)
				{
					int minHeatValue = levelHeatMaps.MoveMap.GetMinHeatValue(other.gridPos);
					if (minHeatValue < 0 || minHeatValue > moveRange)
					{
						continue;
					}
				}
				targets.Add(other);
			}
			return targets;
		}

		/// <summary>
		/// Returns visible pieces of the listed teams that have at least one of the listed piece
		/// types. Key carriers, stealthed or invisible pieces and pieces that cannot be moved or
		/// teleported are skipped. A piece matching several types is added once.
		/// </summary>
		public List<Piece> GetValidTeleportationAdvanceTargets(Team[] teamsToConsider, List<DataKeys.PieceType> pieceTypesToConsider)
		{
			List<Piece> targets = new List<Piece>();
			foreach (Piece other in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, includeInactivePieces: false))
			{
				if (other == piece || Array.IndexOf(teamsToConsider, other.Team) < 0 || !IsVisible(other.gridPos) || other.HasAnyEffectState(DataKeys.EffectStateType.Key, DataKeys.EffectStateType.KeyEndChest, DataKeys.EffectStateType.Stealthed, DataKeys.EffectStateType.PVPStealthed, DataKeys.EffectStateType.Invisibility) || other.HasPieceType(DataKeys.PieceType.Immovable) || other.HasPieceType(DataKeys.PieceType.NonTeleportable))
				{
					continue;
				}
				foreach (DataKeys.PieceType pieceType in pieceTypesToConsider)
				{
					if (other.HasPieceType(pieceType))
					{
						targets.Add(other);
						break;
					}
				}
			}
			return targets;
		}

		/// <summary>
		/// Finds the portal whose route (walk to the portal plus walk from its paired exit to the
		/// goal) beats walking straight by more than 5. For example, a direct cost of 20 sets the
		/// bar at 15, so a portal 6 away whose exit is 8 from the goal costs 14 and is chosen. If
		/// this piece's tile has heat -1, any route with known costs qualifies. Returns Invalid
		/// when no route is better.
		/// </summary>
		public IntPoint2D FindPortalToShortcutThrough(HeatMap targetHeatMap)
		{
			HeatMap moveMap = GetMoveMap(piece);
			int heatValue = targetHeatMap.GetHeatValue(piece.gridPos.min);
			int bestCost = ((heatValue == -1) ? int.MaxValue : (heatValue - 5));
			IntPoint2D portalPos = IntPoint2D.Invalid;
			foreach (Piece portal in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, includeInactivePieces: false))
			{
				if (portal.boardPieceId == DataKeys.BoardPieceId.Portal && portal.pieceAI.memory.TryGetAssociatedPiece(pieceAndTurnController, out var associatedPiece))
				{
					int costToPortal = moveMap.GetHeatValue(portal.gridPos.min);
					int costFromExit = targetHeatMap.GetHeatValue(associatedPiece.gridPos.min);
					if (costToPortal != -1 && costFromExit != -1)
					{
						int cost = costToPortal + costFromExit;
						if (cost < bestCost)
						{
							bestCost = cost;
							portalPos = portal.gridPos.min;
						}
					}
				}
			}
			return portalPos;
		}

		/// <summary>
		/// Returns an invalid default while the piece is asleep. An aggroed, chasing piece keeps
		/// its chase target while that piece is in the turn queue, alive and targetable. Otherwise
		/// it picks from the priority targets: GetPVPTargetPiece in PVP, the strongest and most
		/// damaged target for Team.One, and the closest, most wounded target for other teams.
		/// </summary>
		private AttackTarget ComputeAttackTarget()
		{
			if (pieceMemory != null && !pieceMemory.isAwake)
			{
				return default(AttackTarget);
			}
			if (piece.HasEffectState(DataKeys.EffectStateType.Aggroed) && pieceMemory != null && pieceMemory.IsChasing)
			{
				pieceAndTurnController.TryGetPiece(pieceMemory.ChasingPiece, out var chasedPiece, PieceAndTurnController.SearchPiece.TurnQueue);
				if (chasedPiece != null && !chasedPiece.IsDead() && !chasedPiece.HasAnyEffectState(StatusEffectsConfig.effectsNotTargetableByEnemies))
				{
					return new AttackTarget(this, chasedPiece, piece);
				}
			}
			Team otherTeam = TeamData.GetOtherTeam(piece.Team);
			List<Piece> priorityAttackableTargets = GetPriorityAttackableTargets(otherTeam);
			Piece target;
			if (GameHub.GetGameMode == GameHub.GameMode.PVP)
			{
				target = GetPVPTargetPiece(priorityAttackableTargets, piece.Team);
			}
			else
			{
				target = ((otherTeam != TeamData.GetOtherTeam(piece.Team) || piece.Team == Team.One) ? GetStrongestWithMostDamage(priorityAttackableTargets, false) : GetClosestWithLowestHealth(priorityAttackableTargets));
			}
			if (target != null)
			{
				return new AttackTarget(this, target, piece);
			}
			return default(AttackTarget);
		}

		/// <summary>
		/// When this piece sees no target, falls back to the first player piece of another team
		/// that is visible to this team, taking status effects into account.
		/// </summary>
		private Piece GetPVPTargetPiece(List<Piece> visibleTargets, Team myTeam)
		{
			if (visibleTargets.Count > 0)
			{
				return GetClosestWithLowestHealth(visibleTargets);
			}
			foreach (Piece playerPiece in pieceAndTurnController.GetPlayerPieces())
			{
				if (playerPiece.Team != Team.None && playerPiece.Team != myTeam && VisibilityHelper.IsVisibleByTeamConsideringStatusEffects(playerPiece, myTeam))
				{
					return playerPiece;
				}
			}
			return null;
		}

		/// <summary>
		/// Uses the level's shared move map when it was built for this attacker; otherwise asks for
		/// a map for that piece.
		/// </summary>
		public HeatMap GetMoveMap(Piece attacker)
		{
			if (attacker.networkID != levelHeatMaps.MoveMapPieceId)
			{
				return levelHeatMaps.GetPieceMoveMap(attacker);
			}
			return levelHeatMaps.MoveMap;
		}

		/// <summary>
		/// A target is in melee range when its nearest tile has heat within move range + 1; for
		/// example, move range 3 allows heat up to 4. Otherwise it is in range when some
		/// neighbouring tile is reachable within move range and no wall separates it from the
		/// target's min corner.
		/// </summary>
		public bool GetIsInMeleeRange(Piece attacker, TileRect target)
		{
			int meleeRange = attacker.GetMoveRange() + 1;
			HeatMap moveMap = GetMoveMap(attacker);
			int minHeatValue = moveMap.GetMinHeatValue(target);
			if (minHeatValue > -1 && minHeatValue <= meleeRange)
			{
				return true;
			}
			foreach (TileRect neighbouringTile in target.GetNeighbouringTiles())
			{
				minHeatValue = moveMap.GetHeatValue(neighbouringTile.min);
				if (minHeatValue > -1 && minHeatValue <= attacker.GetMoveRange() && !boardModel.tileSet.WallInTheWayOfMove(target.min, neighbouringTile.min))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The score is 5000, minus 100 per tile of distance, plus missing health, so distance
		/// dominates and wounds break ties. For example, walk distance 3 and health 4 of 10 gives
		/// 5000 - 200 + 6 = 4806. Targets with walk distance 0 or -1 give a negative distance and
		/// are skipped. On equal scores the earlier target is kept.
		/// </summary>
		public Piece GetClosestWithLowestHealth(List<Piece> visibleTargets)
		{
			if (visibleTargets.Count == 0)
			{
				return null;
			}
			int bestScore = int.MinValue;
			Piece result = null;
			for (int i = 0; i < visibleTargets.Count; i++)
			{
				int distance = GetWalkDistance(visibleTargets[i].gridPos) - 1;
				if (distance >= 0)
				{
					int maxHealth = visibleTargets[i].GetStatMax(Stats.Type.Health, 0);
					int health = visibleTargets[i].GetStat(Stats.Type.Health);
					int damage = maxHealth - health;
					distance *= 100;
					int score = 5000 - distance + damage;
					if (score > bestScore)
					{
						bestScore = score;
						result = visibleTargets[i];
					}
				}
			}
			return result;
		}

		public Piece GetStrongest(List<Piece> visibleTargets, bool exludeDontTeleportTargets)
		{
			return InternalGetStrongest(visibleTargets, withDamage: false, exludeDontTeleportTargets);
		}

		public Piece GetStrongestWithMostDamage(List<Piece> visibleTargets, bool exludeDontTeleportTargets)
		{
			return InternalGetStrongest(visibleTargets, withDamage: true, exludeDontTeleportTargets);
		}

		/// <summary>
		/// The score is PowerIndex * 10000, plus or minus 100 per missing health point, plus (50 -
		/// walk distance), so power dominates, then damage, then closeness. For example, power 2, 3
		/// missing health and walk 4 gives 20000 + 300 + 46 = 20346 with damage, or 19746 without.
		/// Unreachable targets are skipped. With exclusion on, immovable targets are skipped, and
		/// key holders score int.MinValue, which never beats the starting best, so they are never
		/// picked.
		/// </summary>
		private Piece InternalGetStrongest(List<Piece> visibleTargets, bool withDamage, bool exludeDontTeleportTargets)
		{
			if (visibleTargets.Count == 0)
			{
				return null;
			}
			Piece result = null;
			int bestScore = int.MinValue;
			foreach (Piece visibleTarget in visibleTargets)
			{
				int distanceBonus = 50;
				int walkDistance = GetWalkDistance(visibleTarget.gridPos);
				if (walkDistance < 0)
				{
					continue;
				}
				int powerIndex = visibleTarget.GetPieceConfig().PowerIndex;
				int damage = visibleTarget.GetStatMax(Stats.Type.Health) - visibleTarget.GetStat(Stats.Type.Health);
				int powerScore = powerIndex * 10000;
				damage *= 100;
				if (!withDamage)
				{
					damage = -damage;
				}
				int score = powerScore + damage + (distanceBonus - walkDistance);
				if (exludeDontTeleportTargets)
				{
					if (visibleTarget.HasPieceType(DataKeys.PieceType.Immovable))
					{
						continue;
					}
					if (visibleTarget.effectSink.HasEffectState(DataKeys.EffectStateType.Key) || visibleTarget.effectSink.HasEffectState(DataKeys.EffectStateType.KeyEndChest))
					{
						score = int.MinValue;
					}
				}
				if (score > bestScore)
				{
					bestScore = score;
					result = visibleTarget;
				}
			}
			return result;
		}

		/// <summary>
		/// Both overloads read the level's shared move map, whichever piece it was built for.
		/// </summary>
		public int GetWalkDistance(IntPoint2D tile)
		{
			return levelHeatMaps.MoveMap.GetHeatValue(tile);
		}

		public int GetWalkDistance(TileRect tile)
		{
			return levelHeatMaps.MoveMap.GetMinHeatValue(tile);
		}

		public int GetViewDistance(IntPoint2D tile)
		{
			return currentPieceVisibility.GetViewDistance(tile);
		}

		/// <summary>
		/// A negative distance counts as out of range.
		/// </summary>
		public bool IsWithinViewDistance(IntPoint2D tile, int viewDistance)
		{
			int distance = currentPieceVisibility.GetViewDistance(tile);
			if (distance < 0 || distance > viewDistance)
			{
				return false;
			}
			return true;
		}

		public bool IsWithinViewDistance(TileRect tile, int viewDistance)
		{
			int distance = currentPieceVisibility.GetViewDistance(tile);
			if (distance < 0 || distance > viewDistance)
			{
				return false;
			}
			return true;
		}

		public int GetViewDistance(TileRect tile)
		{
			return currentPieceVisibility.GetViewDistance(tile);
		}

		public bool IsVisible(TileRect rect)
		{
			return currentPieceVisibility.IsVisible(rect);
		}

		public bool IsVisible(IntPoint2D tile)
		{
			return currentPieceVisibility.IsVisible(tile);
		}

		/// <summary>
		/// Picks a random tile inside the move map's bounds and asks for the nearest unoccupied
		/// destination to it.
		/// </summary>
		public bool FindRandomReachableDestination(out TileRect destination)
		{
			IntPoint2D loc = default(IntPoint2D);
			HeatMap moveMap = levelHeatMaps.MoveMap;
			loc.x = rnd.Range(0, moveMap.SizeX - 1);
			loc.y = rnd.Range(0, moveMap.SizeY - 1);
			return moveMap.FindClosestNonOccupiedDestination(position.GetMoveTo(loc), out destination);
		}

		/// <summary>
		/// Checks this piece's own tiles against the fog of war; the other overload also takes
		/// darkness into account.
		/// </summary>
		public bool IsVisibleInFowIgnoreDarkness()
		{
			return boardModel.IsVisibleInFogOfWarIgnoreDarkness(piece.gridPos);
		}

		public bool IsVisibleInFow()
		{
			return boardModel.IsVisibleInFogOfWar(piece.gridPos);
		}
	}
}
