using System;
using System.Collections.Generic;
using Boardgame.Board;
using Boardgame.Board.HeatMaps;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.LevelLoading;
using Boardgame.SerializableEvents;
using UnityEngine;

namespace Boardgame.BoardEntities.AI
{
    

    /// <summary>
    /// Plans the town boss's turn as a list of queued events. Its phase lives in effect states on
    /// the piece (TownBossThrone, TownBossEngaging, KingShockwaveCharge, the TownBossHP limiters),
    /// so each plan re-reads them rather than trusting fields from the previous turn.
    /// </summary>
    public class TownBossBehaviour : Behaviour
    {
        /// <summary>
        /// Chosen during planning and acted on at the end of PlanNextAction. Any value other than
        /// DoNotForceEndTurn queues an end-turn event, and the two Summon values also choose where
        /// the walls are aimed.
        /// </summary>
        private enum ForceEndTurnFlag
        {
            DoNotForceEndTurn,
            SummonWallsFromPiecePositionAndForceEndTurn,
            SummonWallsFromThronePositionAndForceEndTurn,
            SkipWallSummonAndForceEndTurn
        };

        public struct PointAndDist
        {
            public IntPoint2D tile; 
            public int dist;

            public PointAndDist(IntPoint2D tile, int distance)
            {
                this.tile = tile;
                this.dist = distance;
            }    
        }
        

        /// <summary>
        /// Index 1 to 4 selects the health threshold in CheckHealthThresholdReached. It is rebuilt
        /// from the limiter effect states by ConfirmDataIsCorrect and bumped by GoToEngagedMode.
        /// </summary>
        private int _attackPhaseIndex = 0;
        
        /// <summary>
        /// A downed hand rises again once its current/max health ratio reaches this value. For
        /// example, 5 of 10 health gives 0.5 and rises, while 4 of 10 does not.
        /// </summary>
        private const float HAND_RISE_THRESHOLD = 0.5f;
        /// <summary>
        /// Static, so it is shared by every instance of this behaviour. It starts at 1x1 and is
        /// only recreated when the board size differs.
        /// </summary>
        private static HeatMap _targetHeatMap = new HeatMap(1,1);
        private static HeatMapFactory _factory = null;
        private Piece? _currentTarget = null;
        private int _pieceNetworkID;
        private ForceEndTurnFlag _forceEndTurnFlag;
        private const int TELPORT_DISTANCE_FROM_PLAYERS = 15;
        /// <summary>
        /// Filled lazily from the LevelManager by CheckLevelSetup. Once it is non-empty it is never
        /// reloaded.
        /// </summary>
        private List<IntPoint2D[]> _wallConnectionLocations = new List<IntPoint2D[]>();
        /// <summary>
        /// Stays Invalid until CheckLevelSetup copies it from the level. PlanNextAction returns
        /// early while it is still Invalid.
        /// </summary>
        private IntPoint2D _throneLocation = IntPoint2D.Invalid;
        
        
        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel, LevelManager levelManager)
        {
            if (!boardQuery.pieceMemory.isAwake)
            {
                boardQuery.pieceMemory.WakeUp();
                events.Add(new SerializableEventSetVisualStateFlag(boardQuery.piece.networkID, BoardPiece.PieceVisualStateFlag.ElvenKingSitting));
            }

            CurrentScore = 123f;

            // Reset every plan so that a forced end from a previous turn cannot carry over.
            _forceEndTurnFlag = ForceEndTurnFlag.DoNotForceEndTurn;
            // Set only when the berserk branch sends the boss back to the throne. Hand raising and
            // hand spawning then target _throneLocation instead of the boss's current tile.
            bool firstTimeSpawningHand = false;
            var boss = boardQuery.piece;
            events.Add(SerializableEvent.CreateRemoveEffectState(boardQuery.piece.networkID, DataKeys.EffectStateType.UnitSpawnCounter));
            _pieceNetworkID = boss.networkID;
            // Must run before the phase branches below, because CheckHealthThresholdReached
            // depends on the _attackPhaseIndex it rebuilds.
            ConfirmDataIsCorrect(boss);
            IntPoint2D newPosition = IntPoint2D.Invalid;
            
            //confirm the wall and throne POIs are configured
            if (!CheckLevelSetup( levelManager )) return;

            // Order matters: a pending shockwave charge takes precedence over the throne and
            // engaged states, so a charge begun last turn always fires or resolves first.
            if (boss.HasEffectState(DataKeys.EffectStateType.KingShockwaveCharge))
            {
                FireShockwaveAndGoToThrone(boardQuery, boardModel, pieceAndTurnController, boss);
            }
            else if (boss.HasEffectState(DataKeys.EffectStateType.TownBossThrone))
            {
                // With one turn or less of the throne state left, the boss leaves the throne this
                // turn instead of raising walls again.
                if (boss.effectSink.GetEffectStateDurationTurnsLeft(DataKeys.EffectStateType.TownBossThrone) <= 1)
                {
                    newPosition = GoToEngagedMode(boss, pieceAndTurnController, boardModel, boardQuery);
                }
                else
                {
                    if (boss.HasEffectState(DataKeys.EffectStateType.Berserk))
                    {
                        events.Add(
                            new SerializableEventUseAbility(boss.networkID, boss.gridPos.min,
                                DataKeys.AbilityKey.EnemyTownBossHeal, boss.gridPos.min));
                    }

                    SpawnWalls(boss);
                }
            }
            else if (boss.HasEffectState(DataKeys.EffectStateType.TownBossEngaging))
            {
                
                var result = CheckHealthThresholdReached(boss);
                
                // The first time the boss is Berserk without TownBossHP50, it goes back to the
                // throne and any shockwave charge is dropped. Adding TownBossHP50 keeps this from
                // repeating on later turns.
                if (!boss.HasEffectState(DataKeys.EffectStateType.TownBossHP50) &&
                    boss.HasEffectState(DataKeys.EffectStateType.Berserk))
                {
                    SendRemoveStatusEvent(DataKeys.EffectStateType.KingShockwaveCharge);
                    if (!boss.HasEffectState(DataKeys.EffectStateType.TownBossHP50) &&
                        boss.HasEffectState(DataKeys.EffectStateType.Berserk))
                    {
                        SendAddStatusEvent(DataKeys.EffectStateType.TownBossHP50);
                        SendToThroneLocation(boardQuery, boardModel, pieceAndTurnController, boss);
                        
                    }

                    firstTimeSpawningHand = true;
                    newPosition = _throneLocation;
                }
                else
                {
                    //still want to "charge his spell" if health drops below threshold
                    if (result && (!boss.HasEffectState(DataKeys.EffectStateType.KingShockwaveCharge)))
                    {
                        events.Add(SerializableEvent.CreateUseAbility( boss.networkID, DataKeys.AbilityKey.ElvenKingShockwaveChargeup, boss.gridPos.min, boss.gridPos.min));
                        _forceEndTurnFlag = ForceEndTurnFlag.SummonWallsFromPiecePositionAndForceEndTurn;
                    }
                    else
                    {
                        newPosition = AttackWithAbilities(boss, boardQuery, boardModel, pieceAndTurnController);
                    
                        // Walls are added only once the attack has used all remaining action
                        // points.
                        boss.effectSink.TryGetStat(Stats.Type.ActionPoints, out int ap, -1);
                        if (ap == 0)
                        {
                            SpawnWalls(boss,false,true);
                        }
                    }
                }
            }

            // Hand handling runs after the phase logic so it can use newPosition and
            // firstTimeSpawningHand from this turn.
            PickUpHealedHands(pieceAndTurnController, boss, firstTimeSpawningHand);

            CheckDeadHandsAndRespawnCounter(boss, boardQuery, boardModel, pieceAndTurnController,firstTimeSpawningHand,  newPosition);


            if (_forceEndTurnFlag != ForceEndTurnFlag.DoNotForceEndTurn)
            {
                // Teleporting into battle sets SkipWallSummonAndForceEndTurn, so that turn ends
                // without walls.
                if (_forceEndTurnFlag != ForceEndTurnFlag.SkipWallSummonAndForceEndTurn)
                {
                    SpawnWalls(boss,_forceEndTurnFlag == ForceEndTurnFlag.SummonWallsFromThronePositionAndForceEndTurn, true);
                }
                events.Add(new SerializableEventEndTurn(boss.networkID));
            }
        }

        /// <summary>
        /// Scans every tile in row-major order. If several tiles carry the flag, the last one found
        /// wins. If none do, the default-constructed IntPoint2D is returned.
        /// </summary>
        public static IntPoint2D GetThroneTile(TileSet tileSet)
        {
            IntPoint2D tileLoc = new IntPoint2D();
            
            //find throne tile
            for (int y = 0; y < tileSet.SizeY; y++)
            {
                for (int x = 0; x < tileSet.SizeX; x++)
                {
                    if (tileSet.HasTileFlag(x, y, TileFlags.ThroneLocation))
                    {
                        tileLoc = new IntPoint2D(x,y);
                    }
                }
            }

            return tileLoc;
        }

        /// <summary>
        /// sees if we are past the five hp thresholds, using the current attack phase (each represents a %phase)
        /// </summary>
        bool CheckHealthThresholdReached(Piece boss)
        {
            boss.effectSink.TryGetStat(Stats.Type.Health, out int curHp, -1);
            boss.effectSink.TryGetStatMax(Stats.Type.Health, out int maxHp, -1);

            float hpPhasePercentThreshold = 0;
            switch (_attackPhaseIndex)
            {
                case 1:
                    hpPhasePercentThreshold = 0.8f;
                    break;
                case 2:
                    hpPhasePercentThreshold = 0.6f;
                    break;
                case 3:
                    hpPhasePercentThreshold = 0.4f;
                    break;
                case 4:
                    hpPhasePercentThreshold = 0.2f;
                    break;
                default:
                    hpPhasePercentThreshold = 0;

                    break;
            }

            int hpValue = (int)(maxHp * hpPhasePercentThreshold);
            return (curHp - hpValue) <= 0;
        }

		private void SendToThroneLocation(BoardQuery boardQuery, BoardModel boardModel,
			PieceAndTurnController pieceAndTurnController, Piece piece)
		{
			// Teleports to the throne, then swaps the engaged state for throne plus untargetable
			// in one status event. The turn is then forced to end with walls aimed from the
			// throne.
			events.Add(new SerializableEventUseAbility(_pieceNetworkID, _throneLocation ,
				DataKeys.AbilityKey.TeleportRotateSit, boardQuery.piece.gridPos.min));
			SendSetStatusesEvent(new DataKeys.EffectStateType[]
				{DataKeys.EffectStateType.TownBossThrone, DataKeys.EffectStateType.Untargetable}, new[]
				 {DataKeys.EffectStateType.TownBossEngaging});
			_forceEndTurnFlag = ForceEndTurnFlag.SummonWallsFromThronePositionAndForceEndTurn;
		}

		void FireShockwaveAndGoToThrone(BoardQuery boardQuery, BoardModel boardModel,
			PieceAndTurnController pieceAndTurnController, Piece piece)
		{
			// If the shockwave can be used, it fires and the limiter advances. Otherwise the
			// charge is dropped and the boss either returns to the throne (the first berserk time)
			// or re-engages without teleporting.
			if (CanUseAbility((piece), DataKeys.AbilityKey.BossShockwave))
			{
				events.Add(SerializableEvent.CreateUseAbility(piece.networkID,
					DataKeys.AbilityKey.BossShockwave, piece.gridPos.min, piece.gridPos.min));
				IncrementHpLimiterEffect(piece);
				SendRemoveStatusEvent(DataKeys.EffectStateType.KingShockwaveCharge);
			}
			else
			{
				SendRemoveStatusEvent(DataKeys.EffectStateType.KingShockwaveCharge);
				if (!piece.HasEffectState(DataKeys.EffectStateType.TownBossHP50) &&
				    piece.HasEffectState(DataKeys.EffectStateType.Berserk))
				{
					SendAddStatusEvent(DataKeys.EffectStateType.TownBossHP50);
					SendToThroneLocation(boardQuery, boardModel, pieceAndTurnController, piece);
				}
				else
				{
					GoToEngagedMode(piece, pieceAndTurnController, boardModel, boardQuery, true);
				}
			}
		}

		/// <summary>
		/// When engaged or charging, this maps the first limiter state found to a phase: HP20 gives
		/// 1, HP40 gives 2, HP60 gives 3 and HP80 gives 4. Any other effect met before a limiter
		/// sets 5 and the scan continues. If no limiter is present the phase ends at 5, or stays as
		/// it was when there are no effects at all.
		/// </summary>
		void ConfirmDataIsCorrect(Piece p)
		{
			var effects = p.effectSink.GetActiveStatusEffects();
			if (p.HasEffectState(DataKeys.EffectStateType.TownBossEngaging) ||
			    p.HasEffectState(DataKeys.EffectStateType.KingShockwaveCharge))
			{
				//has both: one, though, might be the soon-to-be-removed TownBossHPLimiter... but they shouldn't be left over as that indicates a deeper bug
				bool limitHit = false;
				for (int i = 0; i < effects.Length; i++)
				{
					switch (effects[i])
					{
						case DataKeys.EffectStateType.TownBossHP20:
							_attackPhaseIndex = 1;
							limitHit = true;
							break;
						case DataKeys.EffectStateType.TownBossHP40:
							limitHit = true;
							_attackPhaseIndex = 2;
							break;
						case DataKeys.EffectStateType.TownBossHP60:
							limitHit = true;
							_attackPhaseIndex = 3;
							break;
						case DataKeys.EffectStateType.TownBossHP80:
							limitHit = true;
							_attackPhaseIndex = 4;
							break;
 
						default:
							_attackPhaseIndex = 5;
							break;
					}

					if (limitHit)
					{
						break;
					}
				}
			}
			else
			{
				// Any state other than engaged or charging is treated as the throne phase. The
				// missing throne and untargetable states are re-added, and the phase resets to 0.
				if (!p.HasEffectState(DataKeys.EffectStateType.TownBossThrone))
				{
					SendAddStatusEvent(DataKeys.EffectStateType.TownBossThrone);
				}

				if (!p.HasEffectState(DataKeys.EffectStateType.Untargetable))
				{
					SendAddStatusEvent(DataKeys.EffectStateType.Untargetable);
				}

				_attackPhaseIndex = 0;
			}
		}

		void SendAddStatusEvent(DataKeys.EffectStateType status)
		{
			// The -1 is passed as the duration for every status added through this helper.
			events.Add(SerializableEvent.CreateAddEffectState(_pieceNetworkID, status, -1));
		}

		void SendRemoveStatusEvent(DataKeys.EffectStateType status)
		{
			events.Add(SerializableEvent.CreateRemoveEffectState(_pieceNetworkID, status));
		}

		void SendSetStatusesEvent(DataKeys.EffectStateType[] effectsToAdd, DataKeys.EffectStateType[] effectsToRemove)
		{
			events.Add(SerializableEvent.CreateSetEffectStatuses(_pieceNetworkID, effectsToAdd, effectsToRemove));
		}

		/// <summary>
		/// searches the grid for any dead hand states; if they are above 50% hp, they will go to the boss
		/// </summary>
		private void PickUpHealedHands(PieceAndTurnController pieceAndTurnController, Piece piece, bool goneToThroneThisActionPoint)
		{
			foreach (var p in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, false))
			{
				if (p.HasPieceType(DataKeys.PieceType.MadElvenKingHand) &&
				    p.HasEffectState(DataKeys.EffectStateType.BossHandOnGroundState))
				{
					p.effectSink.TryGetStat(Stats.Type.Health, out var curHp, -1);
					p.effectSink.TryGetStatMax(Stats.Type.Health, out var maxHp, -1);
					// The float casts keep this from becoming integer division, where 5/10 would
					// give 0.
					if ((float)curHp / (float)maxHp >= HAND_RISE_THRESHOLD)
					{
						if (goneToThroneThisActionPoint)
						{
							events.Add(SerializableEvent.CreateUseAbility(piece.networkID,
								DataKeys.AbilityKey.EnemyRaiseBossHands, p.gridPos.min, _throneLocation));
						}
						else
						{
							events.Add(SerializableEvent.CreateUseAbility(piece.networkID,
								DataKeys.AbilityKey.EnemyRaiseBossHands, p.gridPos.min, piece.gridPos.min));
						}
					}
				}
			}
		}

		/// <summary>
		/// this ensures that event if they forgot to set the level's settings, the behaviour still works
		/// </summary>
		private bool CheckLevelSetup( LevelManager levelManager)
		{     

			if (_wallConnectionLocations.Count <= 0)
			{
				_wallConnectionLocations = levelManager.townBossWallConnectionLocations;
				if (_wallConnectionLocations.Count <= 0)
				{
					Debug.LogError("Walls POIs are not configured on this level!");
					return false;

				}
			}

			if (_throneLocation == IntPoint2D.Invalid)
			{
				_throneLocation = levelManager.elvenThroneLocation;
				if (_throneLocation == IntPoint2D.Invalid)
				{
					Debug.LogError("Throne location not configured on this level!");
					return false;

				}
			}

			return true;
		}

		/// <summary>
		/// Returns null whenever any piece is already in the healing state, so at most one hand
		/// heals at a time. Otherwise it picks a hand using the shared deterministic random source,
		/// which keeps every client's choice the same.
		/// </summary>
		private Piece? PickHandForHealing(PieceAndTurnController pieceAndTurnController)
		{
			//ensure they aren't healing
			List<Piece> healingPieces = new List<Piece>();
			foreach (var p in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, false))
			{
				if (p.HasEffectState(DataKeys.EffectStateType.BossHandHealState))
				{
					
					healingPieces.Add(p);
				}
			}

			if (healingPieces.Count > 0)
			{
				
				return null;
			}

			List<Piece> validPieces = new List<Piece>();
			foreach (var p in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, false))
			{
				if (p.HasPieceType(DataKeys.PieceType.MadElvenKingHand))
				{
					validPieces.Add(p);
				}
			}

			if (validPieces.Count <= 0)
			{
				return null;
			}

			rnd.DeterministicShuffle(ref validPieces);
			return validPieces[0];
		}

		IntPoint2D GoToEngagedMode(Piece piece, PieceAndTurnController pieceAndTurnController, BoardModel boardModel,
			BoardQuery boardQuery, bool stayingOnMap = false)
		{
			var destination = piece.gridPos.min;
			
			//pick a hand to go off and heal - like, immediately...
			Piece? handToHeal = PickHandForHealing(pieceAndTurnController);
			// A hand is sent to heal only while the boss is Berserk.
			if (piece.HasEffectState(DataKeys.EffectStateType.Berserk) && handToHeal != null)
			{
				events.Add(new SerializableEventUseAbility(_pieceNetworkID, handToHeal.gridPos.min,
					DataKeys.AbilityKey.EnemyBossHandGoToHealingState, boardQuery.piece.gridPos.min));	
			}
			//go to engage mode - this will show an icon on the hp slider in the UI
			
			IntPoint2D ipoMaxDistFromPlayers = IntPoint2D.Invalid;
			
			
			//FIRST - move him to a point that's 15 away from ALL players - this will "move" him into a new location on the map, if possible
			//find the player to pretend we're teleporting from...
			var players = pieceAndTurnController.GetPlayerPieces();
			// Picks a random player as the origin of the move map. The boss then lands on the
			// farthest reachable tile that player can see.
			rnd.DeterministicShuffle(ref players);


			var moveMap = boardModel.tileSet.GetMoves(players[0], players[0].gridPos, TELPORT_DISTANCE_FROM_PLAYERS,
				pieceAndTurnController, boardModel); 

			int currentHighestPlayerDistance  = 0;
			IntPoint2D currentSelectedTile = IntPoint2D.Invalid;
			moveMap.ForEachMove((t, a, d) =>
			{
				// The strict greater-than keeps the first tile found among equally distant ones.
				if (d > currentHighestPlayerDistance)
				{
					if (boardModel.CanPieceMoveToPosition(new TileRect(t), null, false) &&
					    boardModel.CanSeeTile(players[0], players[0].gridPos.min, t))
					{
						currentSelectedTile = t;
						currentHighestPlayerDistance = d;
						
					}
				}
			});

			ipoMaxDistFromPlayers = currentSelectedTile;
			
			//SECOND - he must now move to be 3 tiles away (rectangular) from the center of the pit. if possible, do this
			IntPoint2D pitCenter = new IntPoint2D(21, 19);
			int fencePos = 3;
			IntPoint2D destinationTopLeft = new IntPoint2D(pitCenter.x - fencePos, pitCenter.y - fencePos);
			// With fencePos 3, the square is 7x7 (49 tiles) starting at pitCenter minus 3 on each
			// axis.
			IntPoint2D size = new IntPoint2D(fencePos * 2 + 1, fencePos * 2 + 1); //+1 each because need to account for center
			TileRect rect = new TileRect(destinationTopLeft, size);
			List<IntPoint2D> possiblePoints = new List<IntPoint2D>();
			foreach (var point in rect.Points)
			{
				if (boardModel.TileExist(point) &&
				    pieceAndTurnController.FindPieceWithPosition(point) == null &&
				    boardModel.IsWalkable(point))
				{
					possiblePoints.Add(point);

				}
			}

			// Any free, walkable tile in that square takes priority over the far-from-players tile
			// chosen above.
			if (possiblePoints.Count > 0)
			{
				rnd.DeterministicShuffle(ref possiblePoints);
				ipoMaxDistFromPlayers = possiblePoints[0];
				
			}
			
			// Re-reads the phase from the current limiter state before the increment below, so the
			// increment starts from the state actually on the piece.
			ConfirmDataIsCorrect(piece);

			SendSetStatusesEvent(
				new DataKeys.EffectStateType[] {DataKeys.EffectStateType.TownBossEngaging},
				new[] {DataKeys.EffectStateType.TownBossThrone, DataKeys.EffectStateType.Untargetable});


			_attackPhaseIndex++;

			// Advancing the limiter at the same moment as the phase keeps _attackPhaseIndex and
			// the HP limiter state moving together.
			IncrementHpLimiterEffect(piece);

			
			// When stayingOnMap is true, no teleport is queued and no end turn is forced, so the
			// caller's turn continues.
			if (!stayingOnMap)
			{
				//only teleport if not going to the throne location
				if (ipoMaxDistFromPlayers != IntPoint2D.Invalid)
				{
					var ev = new SerializableEventUseAbility(piece.networkID, ipoMaxDistFromPlayers,
						DataKeys.AbilityKey.TeleportToBattle, piece.gridPos.min);
					destination = ipoMaxDistFromPlayers;
					events.Add(ev);
				}
				else
				{
					//move him to be close to the player

					foreach (var p in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, false))
					{
						if (p.IsPlayer())
						{
							// Used only when no tile was found. The boss teleports next to the
							// first player that has a free tile nearby.
							if (boardModel.GetClosestFreeTileTo(p.gridPos, int.MaxValue, out var position))
							{
								var ev = new SerializableEventUseAbility(piece.networkID, position,
									DataKeys.AbilityKey.TeleportToBattle, piece.gridPos.min);
								destination = position;
								events.Add(ev);
								break;
							}
						}
					}
				}


				_forceEndTurnFlag = ForceEndTurnFlag.SkipWallSummonAndForceEndTurn;
			}

			return destination;
		}

		/// <summary>
		/// addWalls prefers TownBossAddXWalls and falls back to the plain wall ability when it
		/// cannot be used. useThrone aims the ability from the throne instead of the boss's tile.
		/// </summary>
		void SpawnWalls(Piece piece, bool useThrone = false, bool addWalls = false)
		{
			if (addWalls && CanUseAbility(piece, DataKeys.AbilityKey.TownBossAddXWalls))
			{
				var ev = new SerializableEventUseAbility(piece.networkID, piece.gridPos.min,
					DataKeys.AbilityKey.TownBossAddXWalls, useThrone ? _throneLocation : piece.gridPos.min);
				events.Add(ev);
			}
			else if (CanUseAbility(piece, DataKeys.AbilityKey.TownBossWallAbility))
			{
				var ev = new SerializableEventUseAbility(piece.networkID, piece.gridPos.min,
					DataKeys.AbilityKey.TownBossWallAbility, useThrone ? _throneLocation : piece.gridPos.min);
				events.Add(ev);
			}
		}

		private IntPoint2D AttackWithAbilities(Piece piece, BoardQuery boardQuery, BoardModel boardModel, PieceAndTurnController pieceAndTurnController)
		{
			piece.effectSink.TryGetStat(Stats.Type.ActionPoints, out var ap, -1);
			
			//try spell attack first
			var attackKey = TryGetUsableAbilityWithAttribute(piece, Ability.AbilityAttribute.SpellAbility);
			//spell attack only works on specific ap
			if (ap != 2)
			{
				attackKey = DataKeys.AbilityKey.Invalid;
			}

			//if spell attack didn't work, try the melee attack
			if (attackKey == DataKeys.AbilityKey.Invalid)
			{
				attackKey = TryGetUsableAbilityWithAttribute(piece, Ability.AbilityAttribute.MeleeAttack);
			}

			//bail if we don't iave an attack to use
			if (attackKey == DataKeys.AbilityKey.Invalid)
			{
				return IntPoint2D.Invalid;
			}
			
			var ability = AbilityFactory.GetAbility(attackKey);
			
			//check to see we have a valid enemy to attack
			var attackTarget = boardQuery.FindAttackTarget();
			
			IntPoint2D finalLocation = piece.gridPos.min;
			
			
			//make sure the heat maps are init'ed
			TileSet tileSet = boardModel.tileSet;
			if (tileSet.SizeX != _targetHeatMap.SizeX || tileSet.SizeY != _targetHeatMap.SizeY)
			{
				_targetHeatMap = boardModel.CreateHeatMap();
			}

			// Hot spots are on player tiles, so the heat value at the boss's tile reads as its
			// distance to the nearest player within the ability's max range.
			_factory = new HeatMapFactory(pieceAndTurnController, boardModel);
			

			_factory.AttachTo(_targetHeatMap, HeatMapFactory.PieceLookupType.AllPieces);


			foreach (var p in pieceAndTurnController.GetPlayerPieces())
			{
				_factory.AddHotSpot(p.gridPos);
			}

			_factory.UpdateMoveMap(tileSet, ability.maxRange, boardQuery.piece.Team, false);


			// Without a valid target in range, the last target is kept. A new one is chosen only
			// when there is none: the first visible player in shuffled order, or else the first in
			// that order.
			if (!attackTarget.Valid)
			{
				//don't have a player in range or LOS
				if (_currentTarget == null)
				{
					//not currently attacking anyone, so, have to pick someone to currently attack
					List<Piece> players = pieceAndTurnController.GetPlayerPieces();

					if (players.Count > 0)
					{
						//go through players in random order and see if we have LOS, first one we see, this is our attack target
						rnd.DeterministicShuffle(ref players);
						for (int i = 0; i < players.Count; i++)
						{
							if (boardModel.CanSeeTile(piece, piece.gridPos.min, players[i].gridPos.min))
							{
								_currentTarget = players[i];
								break;
							}
						}

						if (_currentTarget == null)
						{
							//we didn't find a player with LOS, so just pick the first player
							_currentTarget = players[0];
						}
					}
				}
			}
			else
			{
				_currentTarget = attackTarget.piece;
			}

			var result = new TileRect(finalLocation);
			int minDistRange = _targetHeatMap.GetMinHeatValue(boardQuery.piece.gridPos);
			// The boss moves only when the nearest player lies outside the ability's min/max
			// range, or when the target is out of sight.
			if (minDistRange < ability.minRange || minDistRange > ability.maxRange ||
			    !boardModel.CanSeeTile(piece, piece.gridPos.min, _currentTarget.gridPos.min))
			{
				//either too far away from player, or do not have LOS to it:
				//move towards him
				var movePosition = piece.gridPos;
				if (_currentTarget != null &&
				    MoveTowardsAdjacentTile(boardQuery, boardQuery.piece.gridPos, _currentTarget.gridPos,
					    boardQuery.piece.GetMoveRange(), boardModel, out movePosition) != MoveResult.Success)
				{
					//if we fail to move towards the player (blocking, etc), throw out some position based off his walk range, so that he can sorta do a move

					int currentHighestPlayerDistance  = 0;
					IntPoint2D currentSelectedTile = IntPoint2D.Invalid;
					boardModel.tileSet.GetMoves(_currentTarget, _currentTarget.gridPos, 4,
							pieceAndTurnController, boardModel).ForEachMove((t, a, d) =>
					{
						if (d > currentHighestPlayerDistance)
						{
							if (boardModel.CanPieceMoveToPosition(new TileRect(t), null, false) &&
							    boardModel.CanSeeTile(_currentTarget, _currentTarget.gridPos.min, t))
							{
								currentSelectedTile = t;
								currentHighestPlayerDistance = d;
							}
						}
					});
					
					// When pathing fails, a non-melee attack teleports the boss to the farthest
					// tile within 4 of the target that the target can see. Melee stays on the
					// partial move.
					if (currentSelectedTile != IntPoint2D.Invalid && attackKey != DataKeys.AbilityKey.EnemyMelee)
					{
						
						//can't get to player, so find a tile away from player as a point to throw this guy towards for now
						//but only do this if his ability will work if he is teleoroted (it's probably a spell!)
						var ev = new SerializableEventUseAbility(piece.networkID, currentSelectedTile,
							DataKeys.AbilityKey.Teleportation, movePosition.min);
						
						events.Add(ev);
						return currentSelectedTile;
					}
					else
					{
						result = movePosition;
						return  movePosition.min;
					}

				}
				else
				{
					//successful move, so store new position as the final location
					result = movePosition;
				}
			}

			bool eventAdded = false;
			// The attack is queued only with line of sight from the boss's current position.
			// Either way, the returned tile is where the boss ends its move.
			if (boardModel.CanSeeTile(piece, piece.gridPos, _currentTarget.gridPos.min))
			{
				events.Add(SerializableEvent.CreateUseAbility(piece.networkID,
					attackKey, _currentTarget.gridPos.min, result.min));
				eventAdded= true;
			}


			if (!eventAdded)
			{
				return result.min;
			}

			return result.min;

		}

		/// <summary>
		/// Sorts the living hands into first and secondary slots per side. Each side may have at
		/// most two hands, and a third throws.
		/// </summary>
		void CheckDeadHandsAndRespawnCounter(Piece piece, BoardQuery bq, BoardModel bm, PieceAndTurnController ptc, bool goneToThroneThisActionPoint, IntPoint2D newPosition)
		{
			Piece? rightHand = null; 
			Piece? rightSecondaryHand = null; 
			Piece? leftHand = null; 
			Piece? leftSecondaryHand = null; 
			int aliveHands = 0;
			//pick any dead hands (that aren't healed, since they'll be going "to sleep"
			foreach (var p in ptc.Pieces(PieceAndTurnController.SearchPiece.All, false))
			{
				if (p.HasPieceType(DataKeys.PieceType.MadElvenKingHand))
				{
					switch (p.boardPieceId)
					{
						case DataKeys.BoardPieceId.MadElvenKingHandRight:
							if (rightHand == null)
							{
								rightHand = p;
								aliveHands++;
							}
							else if (rightSecondaryHand == null)
							{
								rightSecondaryHand = p;
								aliveHands++;
							}
							else
							{
								throw new Exception($"Elven King piece {piece} found more than two right hands when checking for hands that are still alive which should not be possible!");
							}
							break;
						
						case DataKeys.BoardPieceId.MadElvenKingHandLeft:
							if (leftHand == null)
							{
								leftHand = p;
								aliveHands++;
							}
							else if (leftSecondaryHand == null)
							{
								leftSecondaryHand = p;
								aliveHands++;
							}
							else
							{
								throw new Exception($"Elven King piece {piece} found more than two left hands when checking for hands that are still alive which should not be possible!");
							}
							break;

					}
				}

			
			}

			// In round 1, a boss with no hands at all plays the hands intro ability.
			if (aliveHands == 0 && ptc.CurrentRound == 1)
			{
				events.Add(SerializableEvent.CreateUseAbility(piece.networkID, DataKeys.AbilityKey.EnemyBossHandsIntro, piece.gridPos.min, piece.gridPos.min));

			}
			
			CheckFirstPairHandIfHandSpawnIsRequiredAndDoItIfSo(rightHand, true, piece, newPosition, ptc, bm);
			CheckFirstPairHandIfHandSpawnIsRequiredAndDoItIfSo(leftHand, false, piece, newPosition, ptc, bm);
			
			//ok, if the first pair of hands were just spawned, we want to see if we need this second set of hands
			//that is IF the first pair has been destroyed (where the Status will have been CLEARED the turn AFTER the
			//destruction (logically), or if the king has gone to berserk mode during the spawning of the hands which need
			//to spawn (detected by the first set of hands having been *spawned* this turn instead of previous turn
			
			//the above must still be true
			//and finally, if the second set of hands don't already exist
			CheckSecondPairHandIfHandSpawnIsRequiredAndDoItIfSo(rightSecondaryHand, true, goneToThroneThisActionPoint, piece, newPosition, bm, out var rightFirstTimeSpawningHand);
			CheckSecondPairHandIfHandSpawnIsRequiredAndDoItIfSo(leftSecondaryHand, false, goneToThroneThisActionPoint, piece, newPosition, bm, out var leftFirstTimeSpawningHand);
			
			if (rightFirstTimeSpawningHand || leftFirstTimeSpawningHand)
			{
				SendAddStatusEvent(DataKeys.EffectStateType.BerserkHandsActivated);
			}
		}

		/// <summary>
		/// A missing first-pair hand returns through a counter state on the boss. The first plan
		/// with no hand adds the counter. When 1 turn is left, the hand spawns on a random free
		/// tile and the counter is removed, even if no tile was free. Round 1 skips the counter and
		/// spawns immediately.
		/// </summary>
		void CheckFirstPairHandIfHandSpawnIsRequiredAndDoItIfSo(Piece? hand, bool isRightHand, Piece piece, IntPoint2D newPosition, PieceAndTurnController ptc, BoardModel bm)
		{ 
			if (hand != null)
			{
				return;
			}
			var spawnHandAbility = isRightHand ? DataKeys.AbilityKey.EnemySpawnRightBossHand : DataKeys.AbilityKey.EnemySpawnLeftBossHand;
			var respawnCooldownState = isRightHand ? DataKeys.EffectStateType.ElvenHand1RespawnCooldown : DataKeys.EffectStateType.ElvenHand3RespawnCooldown;
			
			//respawn counter requires a bit of calculation:
			bool hasRespawnCounter = piece.HasEffectState(respawnCooldownState);

			if (hasRespawnCounter)
			{
				if (piece.effectSink.GetEffectStateDurationTurnsLeft(respawnCooldownState) == 1)
				{
					var pos = bm.GetRandomFreeTile(rnd);
					if (pos != IntPoint2D.Invalid)
					{
						// The spawn is aimed from this turn's destination when there is one,
						// otherwise from the boss's current tile.
						events.Add(SerializableEvent.CreateUseAbility(piece.networkID, spawnHandAbility, pos, newPosition != IntPoint2D.Invalid ? newPosition : piece.gridPos.min ));

					}

					SendRemoveStatusEvent(respawnCooldownState);
				}
				return;
				//not ready to respawn
			}
			else
			{
				if (ptc.CurrentRound == 1)
				{
					var pos = bm.GetRandomFreeTile(rnd);
					if (pos != IntPoint2D.Invalid)
					{
						events.Add(SerializableEvent.CreateUseAbility(piece.networkID, spawnHandAbility, pos, newPosition != IntPoint2D.Invalid ? newPosition : piece.gridPos.min ));

					}
					return;
				}
				
				SendAddStatusEvent(respawnCooldownState);
					
			

			}


		}

		/// <summary>
		/// A missing second-pair hand waits for BerserkHandsActivated and then respawns on the same
		/// counter rule as the first pair. Before that flag, a Berserk boss spawns it immediately
		/// and reports firstTimeSpawningHand, which the caller turns into BerserkHandsActivated.
		/// </summary>
		void CheckSecondPairHandIfHandSpawnIsRequiredAndDoItIfSo(Piece? hand, bool isRightHand, bool goneToThroneThisActionPoint, Piece piece, IntPoint2D newPosition, BoardModel bm, out bool firstTimeSpawningHand)
		{
			firstTimeSpawningHand = false;

			if (hand != null)
			{
				return;
			}
			var spawnHandAbility = isRightHand ? DataKeys.AbilityKey.EnemySpawnRightBossHand : DataKeys.AbilityKey.EnemySpawnLeftBossHand;
			var respawnCooldownState = isRightHand ? DataKeys.EffectStateType.ElvenHand2RespawnCooldown : DataKeys.EffectStateType.ElvenHand4RespawnCooldown;
			bool hasRespawnCounter = piece.HasEffectState(respawnCooldownState);

			
			//if the first pair of hands have been destroyed
			if (piece.HasEffectState(DataKeys.EffectStateType.BerserkHandsActivated))
			{
				
				//and don't have a counter -> init counter
				if (hasRespawnCounter)
				{
					//handle respawn COUNTER
					if (piece.effectSink.GetEffectStateDurationTurnsLeft(respawnCooldownState) == 1)
					{
						var pos = bm.GetRandomFreeTile(rnd);
						if (pos != IntPoint2D.Invalid)
						{
							events.Add(SerializableEvent.CreateUseAbility(piece.networkID, spawnHandAbility, pos, newPosition != IntPoint2D.Invalid ? newPosition : piece.gridPos.min ));

						}
						SendRemoveStatusEvent(respawnCooldownState);
					
					}
					else
					{
						return;
					}

				}
				else
				{
					SendAddStatusEvent(respawnCooldownState);
					return;
				}
			}
			//if they have gone berserk but the first set of hands haven't been destroyed
			//and the hands DON'T have an init marker
			else if (piece.HasEffectState(DataKeys.EffectStateType.Berserk))
			{
				var pos = bm.GetRandomFreeTile(rnd);
				if (pos != IntPoint2D.Invalid)
				{
					if (goneToThroneThisActionPoint)
					{
						events.Add(SerializableEvent.CreateUseAbility(piece.networkID, spawnHandAbility, pos, _throneLocation ));	
					}
					else
					{
						// The boss is aimed from the throne while in the throne state, otherwise
						// from this turn's destination or its current tile.
						events.Add(SerializableEvent.CreateUseAbility(piece.networkID, spawnHandAbility, pos, piece.HasEffectState(DataKeys.EffectStateType.TownBossThrone)? _throneLocation : newPosition != IntPoint2D.Invalid ? newPosition : piece.gridPos.min ));	
					}

					firstTimeSpawningHand = true;
				}

			}
		}

        /// <summary>
        /// Moves the boss one or more steps along the limiter chain HP20, HP40, HP60, HP80,
        /// removing the old state and adding the new one in a single event. Health at 30% while in
        /// HP20 jumps to HP80. Health still at 70% gives only the next step, HP40. Leaving HP80
        /// removes it and adds nothing.
        /// </summary>
        private void IncrementHpLimiterEffect(Piece p)
		 {
			DataKeys.EffectStateType makeThis = DataKeys.EffectStateType.Undefined;
			DataKeys.EffectStateType removeThis = DataKeys.EffectStateType.Undefined;
		 
			DataKeys.EffectStateType newEffect = DataKeys.EffectStateType.TownBossHP20;
		 
			p.effectSink.TryGetStat(Stats.Type.Health, out var curHealth, -1);
			p.effectSink.TryGetStatMax(Stats.Type.Health, out var maxHealth, -1);

			// The float cast prevents integer division, where 30/50 would otherwise give 0.
			float percentDur = curHealth / (float)maxHealth;
			if (percentDur < 0.2f)
			{
				newEffect = DataKeys.EffectStateType.Undefined;
			}	
			else if (percentDur < 0.4f)
			{
				newEffect = DataKeys.EffectStateType.TownBossHP80;
			}		
			else if (percentDur < 0.6f)
			{
				newEffect = DataKeys.EffectStateType.TownBossHP60;
			}		
			else if (percentDur < 0.8f)
			{
				newEffect = DataKeys.EffectStateType.TownBossHP40;
			}

			//make sure we haven't gone below the last state
			if (p.HasEffectState(DataKeys.EffectStateType.TownBossHP20))
			{
				removeThis = DataKeys.EffectStateType.TownBossHP20;
				if (newEffect != DataKeys.EffectStateType.TownBossHP40  &&
				    newEffect != DataKeys.EffectStateType.TownBossHP20 &&
				    newEffect != DataKeys.EffectStateType.Undefined)
				{
					makeThis = newEffect;
					
				}
				else
				{
					makeThis = DataKeys.EffectStateType.TownBossHP40;
				}
			}
			else if (p.HasEffectState(DataKeys.EffectStateType.TownBossHP40))
			{
				removeThis = DataKeys.EffectStateType.TownBossHP40;
				if (newEffect != DataKeys.EffectStateType.TownBossHP60 &&
				    newEffect != DataKeys.EffectStateType.TownBossHP40 &&
				    newEffect != DataKeys.EffectStateType.TownBossHP20 &&
				    newEffect != DataKeys.EffectStateType.Undefined)
				{
					makeThis = newEffect;

				}
				else
				{
					makeThis = DataKeys.EffectStateType.TownBossHP60;
				}
			}
			else if (p.HasEffectState(DataKeys.EffectStateType.TownBossHP60))
			{
				removeThis = DataKeys.EffectStateType.TownBossHP60;
				if (newEffect != DataKeys.EffectStateType.TownBossHP80 &&
				    newEffect != DataKeys.EffectStateType.TownBossHP60 &&
				    newEffect != DataKeys.EffectStateType.TownBossHP40 &&
				    newEffect != DataKeys.EffectStateType.TownBossHP20 &&
				    newEffect != DataKeys.EffectStateType.Undefined)
				{
					makeThis = newEffect;

				}
				else
				{
					makeThis = DataKeys.EffectStateType.TownBossHP80;
				}
			}
			else if (p.HasEffectState(DataKeys.EffectStateType.TownBossHP80))
			{
					removeThis = DataKeys.EffectStateType.TownBossHP80;
				
			}
			//this is the one that a unitialized TownBoss state will go to (with the intro animation)
			//OR, if it is in Engage mode, but hasn't yet actually engaged, it will go to there with no animatin
			//OR, if it is spawning at the beginning of the scenario, it will spawn at full health (same as engage mode)
			else if (p.HasEffectState(DataKeys.EffectStateType.TownBossEngaging) || p.LastAttackerPhotonID == -1)
			{
				makeThis = DataKeys.EffectStateType.TownBossHP20;

			}


			// An Undefined add or remove becomes an empty array, so the event never carries
			// Undefined.
			var addMe = makeThis == DataKeys.EffectStateType.Undefined ? new DataKeys.EffectStateType[0] : new[] {makeThis};
			var removeMe = removeThis == DataKeys.EffectStateType.Undefined ? new DataKeys.EffectStateType[0] : new[] {removeThis};
			
			SendSetStatusesEvent(addMe, removeMe); 
		 }

	}
}
