/*
 * Plays an ability's board effects: particles on the target tiles, effect states on the defenders,
 * tile layers, gas ignition, damage, pushback and the pieces the ability spawns. BuildSequence
 * runs the particles, effect states and tile layer in one lambda node, then appends the spawn
 * sequence. InternalAwake must run first because it caches the Ability component that the instance
 * methods read, and it also warms the emitter. The static helpers compute pushback tiles, snap
 * pieces, hit positions and animation delays. Random choices come from abilityContext.Random, and
 * every shuffle uses DeterministicShuffle.
 */
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.PrefabRegistries;
using Boardgame.Sequence;
using UnityEngine;
using UnityEngine.Serialization;
using Boardgame.SerializableEvents;
using Boardgame.BoardPiece;
using Boardgame.Board;
using Boardgame.Data;
using Prototyping;
using Utils;
using System;

namespace Boardgame.GameplayEffects
{
	/// <summary>
	/// Note: do not use awake for initialization in this class and subclasses, needs to be guaranteed called after Ability.abilityKey assigned by inheritance chain.
	/// </summary>
	[RequireComponent(typeof(Ability))]
	public abstract class GameplaySequence : AbilitySequenceBuilder
	{
		/// <summary>
		/// Caps how many tile layers AddTilesToTileLayer may place, as a fraction of the full AoE
		/// square. For example, range 1 gives 9 tiles, and a rate of 0.6 gives RoundToInt(5.4) = 5
		/// candidates at most.
		/// </summary>
		[SerializeField]
		[Range(0f, 1f)]
		public float tileLayerSpawnRate = 1f;
		/// <summary>
		/// Raises the AoE tile particles in ShowTileParticles. The center particle there is emitted
		/// without it.
		/// </summary>
		[Header("Offset for explosion and tiles effect to avoid z fighting with ground")]
		public float offsetY = 0;

		/// <summary>
		/// Delay units per second for gas ignition. A tile's delay of n fires once about n / 10
		/// seconds have passed since ignition began.
		/// </summary>
		private const float gasExplodeRate = 10f;

		/// <summary>
		/// Inspector settings for one pooled VFX, looked up by id through VFXRegistry.
		/// </summary>
		[Serializable]
		public struct ParticleSetting
		{
			public DataKeys.VFXId vfxId;
			[FormerlySerializedAs("waitSeconds")]
			public float duration;
			/// <summary>
			/// A value of 0 means the 5 second default and a negative value means 9999 seconds; see
			/// GetTimeUntilRecycle.
			/// </summary>
			public float recycleEffectAfterSeconds;
			public bool faceTarget;
			public int pushback;
			
			/// <summary>
			/// Maps the configured recycle time to a delay. For example, 0 gives 5, -1 gives 9999
			/// and 2.5 gives 2.5.
			/// </summary>
			public float GetTimeUntilRecycle()
			{
				if (this.recycleEffectAfterSeconds == 0) return 5f;
				if (this.recycleEffectAfterSeconds < 0) return 9999f;
				return this.recycleEffectAfterSeconds;
			}
			/// <summary>
			/// Returns null for VFXId.None without touching the registry. Any other id is resolved
			/// on each call.
			/// </summary>
			public GameObject GetVFXPrefab()
			{
				if (this.vfxId == DataKeys.VFXId.None)
					return null;
				return VFXRegistry.Instance.GetVFX(this.vfxId);
			}

			/// <summary>
			/// Returns false and a default pooled object when no prefab resolves. Otherwise it
			/// places the instance at pos in spawnHolder's local space, plays every child
			/// ParticleSystem and schedules its return to the pool, so the caller does not release
			/// it.
			/// </summary>
			public bool AquireAndPlay(Vector3 pos, Transform spawnHolder, out PooledGameObject pooled)
			{
				if (GetVFXPrefab() == null)
				{
					pooled = default;
					return false;
				}
				pooled = GameObjectPool.Instance.AquireGameObject(GetVFXPrefab(), spawnHolder);
				pooled.gameObject.transform.localPosition = pos;
				ParticleSystem[] parts = pooled.gameObject.GetComponentsInChildren<ParticleSystem>();
				for (int i = 0, iMax = parts.Length; i < iMax; i++)
				{
					parts[i].Play();
				}
				GameObjectPool.Instance.ReleaseAfterTime(pooled, GetTimeUntilRecycle());
				return true;
			}

			/// <summary>
			/// Checks only that an id is set, not that the registry returns a prefab for it.
			/// </summary>
			public bool Valid()
			{
				return this.vfxId != DataKeys.VFXId.None;
			}
		}

		[Serializable]
		public struct TileEffectParticleSystem
		{
			/// <summary>
			/// The particle this struct wraps; ShowTileParticles reads only this field of the
			/// struct.
			/// </summary>
			public ParticleSetting particle;
			public float spiralDelay;
			public float radiusDelay;
			public float randomDelayMin;
			public float randomDelayMax;
		}
	
		[FormerlySerializedAs("tileEffects")]
		[Header("Tile highlights will show onHit if specified")]
		public TileEffectParticleSystem tileParticleCenter;

		[FormerlySerializedAs("tileHighlightFallback"), FormerlySerializedAs("tileHighlightParticles")]
		public ParticleSetting tileParticleAOE;

		internal ParticlesPlayback.IPlaybackRunner particlePlayback;

		/// <summary>
		/// Created on the first AboveTarget request in GetSpellOriginTransform and reused
		/// afterwards, being moved on every such call.
		/// </summary>
		private GameObject aboveTargetGO;

		/// <summary>
		/// Warmed in InternalAwake and used for the tile particles and the gas fire effects.
		/// </summary>
		protected ParticleEmitter emitter = new ParticleEmitter();
		/// <summary>
		/// Null until InternalAwake runs, and nearly every instance method dereferences it.
		/// </summary>
		protected Ability Ability { get; private set; }

		// Do not use awake in this class and subclasses, will not be called in the correct order in relationship to Ability.abilityKey

		// Do not remove - called to ensure child-classes awake is also called after Ability.abilityKey assigned by inheritance chain.
		protected override void InternalAwake()
		{
			// Must be assigned first, because the HailOfArrows check below reads
			// Ability.abilityKey.
			Ability = GetComponent<Ability>();
			// The center particle is gated on its id, while the AOE particle below is gated on a
			// resolved prefab.
			if (tileParticleCenter.particle.vfxId != DataKeys.VFXId.None)
			{
				RG.Log($"[GameplaySequence] - >>>>>>>>>>> Warming up {tileParticleCenter.particle.vfxId}");
				emitter.Warmup(tileParticleCenter.particle.GetVFXPrefab());
			}
			if (tileParticleAOE.GetVFXPrefab() != null)
			{
				RG.Log($"[GameplaySequence] - >>>>>>>>>>> Warming up {tileParticleAOE.GetVFXPrefab()}");
				emitter.Warmup(tileParticleAOE.GetVFXPrefab());
			}
			else
			{
				// Only HailOfArrows logs a missing AOE prefab; other abilities without one stay
				// silent.
				if (Ability.abilityKey == DataKeys.AbilityKey.HailOfArrows)
				{
					RG.Log("[GameplaySequence] - tileParticleAOE.prefab is not assigned");
				}
			}
		}

		/// <summary>
		/// What a subclass without a sequence of its own builds: the tile particles, the ability's
		/// effect states on the defenders and its tile layer, then the pieces the ability spawns.
		/// </summary>
		internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
		{
			// Spawn settings are computed now, when the sequence is built, because
			// GetSpawnBoardPiecesSequence evaluates them eagerly. Spawn tiles are therefore chosen
			// before the lambda adds tile layers or applies effect states.
			var sequence = new SequentialSequence();
			// The three steps run in order when this node executes: particles, then effect states,
			// then tile layers.
			sequence.AddSequence(new LambdaSequenceNode(() =>
			{
				ShowTileParticles(abilityContext);
				ApplyEffectStates(abilityContext);
				AddTilesToTileLayer(abilityContext);
			}));
			sequence.AddSequence(GetSpawnBoardPiecesSequence(gameContext, abilityContext, abilityContext.pieceAndTurnController, gameContext.gameDataAPI));
			return sequence;
		}

		/// <summary>
		/// Only queues a SerializableEvent with the new tile; moving the piece on the board is left
		/// to callers such as TriggerPushback.
		/// </summary>
		public static void OnPieceUpdatedPosition(int pieceId, IntPoint2D to)
		{
			var eventRequest = SerializableEvent.CreateOnPieceUpdatedPosition(pieceId, to);
			SerializableEventQueue.GetInstance().SendEventRequest(eventRequest);
		}

		/// <summary>
		/// Unlike ParticleSetting.AquireAndPlay, this schedules no release, so the caller owns
		/// returning the pooled object.
		/// </summary>
		internal static PooledGameObject AquireAndPlayParticleSystem(GameObject prefab, Transform parent, float scale = 1)
		{
			PooledGameObject pooled = GameObjectPool.Instance.AquireGameObject(prefab, parent);
			// Multiplies whatever local scale the pooled instance already has instead of setting
			// it.
			pooled.gameObject.transform.localScale *= scale;
			ParticleSystem[] parts = pooled.gameObject.GetComponentsInChildren<ParticleSystem>();
			for (int i = 0, iMax = parts.Length; i < iMax; i++)
			{
				parts[i].Play();
			}
			return pooled;
		}


		/// <summary>
		/// Post animation time tune in seconds, this sequence runs 30 fps fixed - so we want a precisely animated spell.
		/// The animation hit time is given as seconds with the frame number in hundredths, which is converted to seconds at 30 fps.
		/// </summary>
		internal static float CalcAnimationHitTimeDelay(
			PieceConfigData pieceConfig,
			Damage damage,
			float animationHitTime)
		{
			// The fractional part of the hit time holds a frame count. For example, 2.25 gives 2
			// seconds and frame 25, so 2 + 25 / 30 ≈ 2.833 seconds.
			float seconds = Mathf.Floor(animationHitTime);
			float frame = Mathf.Floor((animationHitTime - seconds) * 100);
			return seconds + frame / 30;
		}

		/// <summary>
		/// True when a player attacks a defender whose back-facing direction lies within the
		/// threshold angle of the line from attacker to defender. Null pieces, a non-player
		/// attacker or a missing GameObject give false.
		/// </summary>
		internal bool IsBlockedFromFront(
            Piece attacker,
            Piece defender,
            AbilityContext abilityContext)
        {
            if (attacker == null || defender == null)
                return false;

            if (!attacker.IsPlayer())
                return false;

            GameObject gameObject = defender.GameObject;
            if (gameObject == null)
                return false;

            // Despite its name, this vector points from the attacker's tile center to the
            // defender's.
            Vector3 vectorTowardsAttacker = defender.gridPos.GetWorldCenter(abilityContext.boardModel) - attacker.gridPos.GetWorldCenter(abilityContext.boardModel);
            Vector3 expectedShieldDirection = gameObject.transform.forward * -1;
            // Both vectors are flattened onto the ground plane, so height differences do not
            // affect the angle.
            expectedShieldDirection.y = 0;
            Vector3 flattenedVectorTowardsAttacker = new Vector3(vectorTowardsAttacker.x, 0, vectorTowardsAttacker.z);
            // If the two tiles share a center, the normalized vector is zero, the dot product is 0
            // and the angle is π/2. That exceeds the threshold, so the result is not blocked.
            float angle = Mathf.Acos(Vector3.Dot(expectedShieldDirection.normalized, flattenedVectorTowardsAttacker.normalized));

            // These hardcoded values is computed from this:
            // Create a long stick of piece length.
            // From the middle at edge of the stick exend a stick of length 1.
            // Measure angle between two lines:
            // 1. Perpendicular to the long stick and connected to long stick.
            // 2. Directed towards end of short stick
            return angle < 1.413716733455658;
        }

		/// <summary>
		/// Each defender costs exactly one random draw, made in defender order, and the effects
		/// apply only when that draw is below applyAndDisableTargetEffectsProbability.
		/// </summary>
		protected void ApplyEffectStates(AbilityContext abilityContext)
		{
			foreach (Target target in abilityContext.defenders)
				if (abilityContext.Random.Value < this.Ability.applyAndDisableTargetEffectsProbability)
					this.ApplyEffectStates(target.piece, abilityContext);
		}

		protected void ApplyEffectStates(Piece defender, AbilityContext abilityContext)
		{
			// If caster failed in their check the edge "kill" piece turned against them. It will apply the bonus effects to itself instead of the attacked
			if (abilityContext.damage.IsCritFail && abilityContext.attacker.piece == defender) return;
			
			// The team is captured before the target effects are enabled, so a team change caused
			// by those effects (for example a charm) can be detected below.
			Team defenderTeam = defender.Team;
			defender.EnableEffectStates(this.Ability.targetEffects);
			foreach (DataKeys.EffectStateType effect in this.Ability.disableStatusesOnTarget)
			{
				if (defender.HasEffectState(effect))
					defender.DisableEffectState(effect);
			}

			// When the defender has just moved to the attacker's team and is not confused, its Key
			// effect state is transferred to the attacker.
			if (defender.Team != defenderTeam && defender.Team == abilityContext.attacker.piece.Team)
			{
				if (!defender.IsConfused() && defender.HasEffectState(DataKeys.EffectStateType.Key))
				{
					// Move the key to attacker.
					abilityContext.attacker.EnableEffectState(DataKeys.EffectStateType.Key);
					defender.DisableEffectState(DataKeys.EffectStateType.Key);
				}
			}
		}

		/// <summary>
		/// Show tile particles on the target tile and on the walkable tiles of the area of effect.
		/// </summary>
		internal void ShowTileParticles(AbilityContext abilityContext)
		{
			Vector3 posForTile = abilityContext.boardModel.GetLocalPosForTile(abilityContext.targetTile);

			if (this.tileParticleCenter.particle.GetVFXPrefab() != null)
				this.emitter.Emit(this.tileParticleCenter.particle.GetVFXPrefab(), posForTile);
			if (this.tileParticleAOE.GetVFXPrefab() == null)
				return;

			// aoe
			int areaOfEffectRange = this.Ability.GetAreaOfEffectRange();
			// The AoE is a square of side 2r + 1 centered on the target tile. For example, range 1
			// covers the 9 tiles from (x-1, y-1) to (x+1, y+1), the target included.
			int aoeSideLength = areaOfEffectRange * 2 + 1;
			for (int row = 0; row < aoeSideLength; ++row)
			{
				for (int col = 0; col < aoeSideLength; ++col)
				{
					TileRect rect = new TileRect(new IntPoint2D(abilityContext.targetTile.x - areaOfEffectRange + col, abilityContext.targetTile.y - areaOfEffectRange + row));
					if (!abilityContext.boardModel.IsWalkable(rect)) // For cases when AOE goes off board
						continue;
					// Offsets the target tile's local position by one unit per tile. Tiles are
					// checked for walkability, but their positions are not looked up individually.
					Vector3 rectLocalPos = new Vector3(posForTile.x + -areaOfEffectRange + col, (posForTile.y + this.offsetY), posForTile.z + -areaOfEffectRange + row);
					this.emitter.Emit(this.tileParticleAOE.GetVFXPrefab(), rectLocalPos);
				}
			}
		}

		/// <summary>
		/// Sequence to ignite all gas connected
		/// to the tile in the area.
		/// </summary>
		protected ISequenceNode IgniteGas(TileRect area, AbilityContext abilityContext)
		{
			// Wrapped in a lazy node, so the gas map is searched when the node runs rather than
			// when the sequence is built. The coroutine then yields one frame per pass until
			// IgniteGasContinue reports no gas left.
			return new LazySequenceNode((s) => s.AddSequence(new CoroutineSequenceNode(IgniteGas())));

			System.Collections.IEnumerator IgniteGas()
			{
				// Maps each gas tile connected to the area to its ignition delay.
				var gasMap = abilityContext.boardModel.FindInterconnectedTilesInLayer(TileEffect.Gas, area);
				var gasExplodeStart = Time.time;

				while (IgniteGasContinue(abilityContext, gasMap, gasExplodeStart) != 0)
					yield return null;
			}
		}

		/// <summary>
		/// Returns number of gas tiles to ignite. When there are 0, IgniteGas is done.
		/// </summary>
		private int IgniteGasContinue(
			AbilityContext abilityContext,
			Dictionary<IntPoint2D, int/* delay*/> gasToIgnite,
			float gasExplodeStart)
		{
			if (gasToIgnite == null || gasToIgnite.Count == 0) return 0;

			List<IntPoint2D> exploded = new List<IntPoint2D>();
			// Converts the elapsed time to delay units. For example, 0.25 seconds gives (int)(0.25
			// / 0.1) = 2, so tiles with a delay of 0, 1 or 2 ignite on this pass.
			var timeDiff = (int)((Time.time - gasExplodeStart) / (1f / gasExplodeRate));
			var vfx = VFXRegistry.Instance.GetVFX(DataKeys.VFXId.PfireTile);

			foreach (var gas in gasToIgnite)
			{
				var pos = gas.Key;
				// For each ready tile, the code plays the explosion sound and fire effect, removes
				// the gas layer and damages any piece standing there with the ability's damage.
				if (gas.Value <= timeDiff)
				{
					var localPosForTile = abilityContext.boardModel.GetLocalPosForTile(pos);
					MotherbrainAudio.OnExplosion(localPosForTile);
					emitter.Emit(vfx, localPosForTile);
					abilityContext.boardModel.RemoveTileLayer(TileEffect.Gas, pos);
					var victim = abilityContext.pieceAndTurnController.FindPieceWithPosition(pos, PieceAndTurnController.SearchPiece.All);
					if (victim != null) // if it exist, deal damage
					{
						DealAttackDamage(new Target(victim), abilityContext);
					}
					exploded.Add(pos);
				}
			}

			// Ignited tiles are removed after the foreach, because removing entries from the
			// dictionary while enumerating it would throw.
			for (int i = 0, iMax = exploded.Count; i < iMax; i++)
			{
				gasToIgnite.Remove(exploded[i]);
			}

			return gasToIgnite.Count;
		}

		/// <summary>
		/// Should not overlap other pieces, otherwise stop one tile earlier. Immovable piece should have its own tile as answer.
		/// </summary>
		public static IntPoint2D GetPushBackTile(IntPoint2D direction, Piece defender, int numTiles, BoardModel boardModel)
		{
			// An immovable piece stays on its own min tile.
			if (defender.HasPieceType(DataKeys.PieceType.Immovable))
				return new IntPoint2D(defender.gridPos.min.x, defender.gridPos.min.y);

			MoveSet set = boardModel.GetMovesInRange(defender.gridPos, numTiles, defender);

			// Aim for ragdolling without collissions
			IntPoint2D defenderNewMinPos = defender.gridPos.min;
			IntPoint2D nextMinPos = defender.gridPos.min;

			// The offset is reduced to unit steps per axis. For example, (3, -1) becomes (1, -1),
			// so the push moves diagonally one tile per step.
			direction.x = Math.Sign(direction.x);
			direction.y = Math.Sign(direction.y);
			
			// A zero direction, such as attacker and defender sharing a min tile, leaves the piece
			// where it is.
			if (direction.x == 0 && direction.y == 0)
			{
				return defender.gridPos.min;
			}

			// Keeps stepping while the next tile is both free for this piece and within the
			// numTiles move set, then returns the last tile that passed. If the first step already
			// fails, the piece's own tile is returned.
			do
			{
				defenderNewMinPos = nextMinPos;
				nextMinPos += direction;
			}
			while (boardModel.CanPieceMoveToPosition(new TileRect(nextMinPos), defender) && set.IsMove(nextMinPos));
			return defenderNewMinPos;
		}

		public static IntPoint2D GetPushBackTile(Piece attacker, Piece defender, int numTiles, BoardModel boardModel)
		{
			// The direction runs from the attacker's min tile to the defender's, so the push
			// carries the defender away from the attacker.
			return GetPushBackTile(defender.gridPos.min - attacker.gridPos.min, defender, numTiles, boardModel);
		}

		public static void SnapPieceToTile(Piece piece, IntPoint2D tile, BoardModel boardModel)
		{
			// If the piece is already on the tile, or has no GameObject, the method returns early
			// and gridPos is left unchanged.
			if (piece.gridPos.min == tile)
				return;

			GameObject piecesGo = piece.GameObject;
			if (piecesGo == null)
				return;

			// gridPos is updated before the visuals, so both branches below read the new position.
			piece.gridPos = piece.gridPos.GetMoveTo(tile);

			if (piecesGo.TryGetComponent(out BaseGrabbableMiniature miniature))
			{
				miniature.SnapToTile();
			} else
			{
				var targetWorldPos = piece.gridPos.GetWorldCenter(boardModel);
				// Pieces without a grabbable miniature tween to the new tile center over 0.4
				// seconds with a bounce ease.
				LeanTween.moveLocal(piecesGo, targetWorldPos, 0.4f).setEase(LeanTweenType.easeOutBounce);
			}
		}
		
		public static void TriggerPushback(IntPoint2D direction, Piece defender, int numTiles, BoardModel boardModel)
		{
			// Both stats must exist on the defender or this throws. The push happens only when the
			// defender is not overkilled, or when OverrideOverkillAnimation is 1.
			if (defender.effectSink.TryGetStat(Stats.Type.Overkilled, out int isOverkilled))
			{
				if (defender.effectSink.TryGetStat(Stats.Type.OverrideOverkillAnimation, out int overrideOverkillAnimation))
				{
					if (isOverkilled == 0 || overrideOverkillAnimation == 1)
					{
						IntPoint2D pushbackTile = GetPushBackTile(direction, defender, numTiles, boardModel);
						// The position event is queued before the piece is snapped locally.
						OnPieceUpdatedPosition(defender.networkID, pushbackTile);
						SnapPieceToTile(defender, pushbackTile, boardModel);
					}
				} else
				{
					throw new Exception("Failed to get OverrideOverkillAnimation stat on piece when attempting to determine if to wobble piece or not!");
				}
			} else
			{
				throw new Exception("Failed to get Overkilled stat on piece when attempting to determine if to wobble piece or not!");
			}
		}

		public static void TriggerPushback(Piece attacker, Piece defender, int numTiles, BoardModel boardModel)
		{
			TriggerPushback(defender.gridPos.min - attacker.gridPos.min, defender, numTiles, boardModel);
		}

		public enum SpellOrigin
		{
			CharacterShoot,
			MidPoint,
			RightHand, // Chop rat
			AboveTarget,
			LeftHand,
			Head,
			AboveCaster,
			Base,
		}
		
		public enum SpellTarget
		{
			Tile,
			MidPoint,
		}

		[Serializable]
		public struct TransformSettings
		{
			[SerializeField]
			public SpellTarget spellTarget;
			[SerializeField]
			public SpellOrigin spellOrigin;
			[SerializeField, DrawIf(nameof(spellOrigin), SpellOrigin.AboveTarget)]
			public float aboveTargetHeight;
		}

		/// <summary>
		/// Get "origin" transform. In track-order atm
		/// </summary>
		public Transform GetSpellOriginTransform(TransformSettings settings, AbilityContext abilityContext, Piece overridePiece = null)
		{
			// Name given to the shared helper object created for the AboveTarget origin.
			const string aboveTargetTransformName = "AboveTargetTransform";
			var attacker = abilityContext.attacker;
			// An override piece supplies its own assets in place of the attacker's.
			var pieceAssets = overridePiece == null ? attacker.pieceAssets : overridePiece.GetPieceInternalAssets();

			switch (settings.spellOrigin)
			{
				case SpellOrigin.CharacterShoot: return pieceAssets.shootTransform;
				case SpellOrigin.MidPoint: return pieceAssets.midTransform;
				// Hand, head and base origins break out of the switch when their transform is
				// null, which falls back to shootTransform below.
				case SpellOrigin.RightHand:
					if (pieceAssets.rightHandTransform != null) return pieceAssets.rightHandTransform;
					break;
				case SpellOrigin.LeftHand:
					if (pieceAssets.leftHandTransform != null) return pieceAssets.leftHandTransform;
					break;
				case SpellOrigin.Head:
					if (pieceAssets.headTransform != null) return pieceAssets.headTransform;
					break;
				case SpellOrigin.Base:
					if (pieceAssets.basePlateTransform != null) return pieceAssets.basePlateTransform;
					break;
				case SpellOrigin.AboveCaster: return pieceAssets.characterHeightMarker;
				case SpellOrigin.AboveTarget:
					{

						// The GameObject is created without a parent, so its localPosition is also
						// its world position.
						if(this.aboveTargetGO == null) {
							aboveTargetGO = new GameObject();
							aboveTargetGO.name = aboveTargetTransformName;
						}
						Transform spawnPositionsParent = aboveTargetGO.transform;
						// Because the same transform is reused, a later AboveTarget call moves any
						// transform returned earlier.
						spawnPositionsParent.transform.localPosition = abilityContext.boardModel.GetLocalPosForTile(abilityContext.targetTile) + (Vector3.up * settings.aboveTargetHeight);

						return spawnPositionsParent;
					}
			}
			return pieceAssets.shootTransform;
		}

		public static Vector3 GetHitPosition(SpellTarget spellTarget, IntPoint2D targetTile, float offsetY, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
		{
			// The offset and midpoint options apply only when a piece occupies the target tile. An
			// empty tile returns the plain tile position.
			Piece defenderPiece = pieceAndTurnController.FindPieceWithPosition(targetTile, PieceAndTurnController.SearchPiece.All);
			if (defenderPiece != null)
			{
				switch (spellTarget)
				{
					case SpellTarget.Tile:
						return boardModel.GetLocalPosForTile(targetTile) + Vector3.up * offsetY;
					// A missing midTransform falls through to the tile position, without offsetY.
					case SpellTarget.MidPoint:
						if (defenderPiece.GetPieceInternalAssets().midTransform != null)
							return defenderPiece.GetPieceInternalAssets().midTransform.position;
						break;
				}
			}
			return boardModel.GetLocalPosForTile(targetTile);
		}

		protected void AddTilesToTileLayer(AbilityContext abilityContext)
		{
			Board.TileEffect effect = this.Ability.addTileEffectToTile;
			if (effect == TileEffect.None)
				return;
			// Only tiles that exist and are visible from the target tile within the AoE range can
			// receive the layer. Vision-blocking pieces are passed in.
			VisibilityCalculator calc = new VisibilityCalculator();
			TileSet tileSet = abilityContext.boardModel.tileSet;
			IntPoint2D targetTile = abilityContext.targetTile;
			int range = this.Ability.GetAreaOfEffectRange();
			calc.SetupAndCalculate(tileSet, new TileRect(abilityContext.targetTile), abilityContext.pieceAndTurnController.GetVisionBlockingPieces(), range, false);
			int aoeTilesLeft = targetTile.x - range;
			int aoeTilesRight = targetTile.x + range;
			int aoeTilesBottom = targetTile.y - range;
			int aoeTilesTop = targetTile.y + range;
			// The full square size, used both as the list capacity and as the base for
			// tileLayerSpawnRate.
			int capacity = (range * 2 + 1) * (range * 2 + 1);
			List<IntPoint2D> visibleAoeTiles = new List<IntPoint2D>(capacity);
			for (int y = aoeTilesBottom; y <= aoeTilesTop; ++y)
			{
				for (int x = aoeTilesLeft; x <= aoeTilesRight; ++x)
				{
					if (tileSet.TileExist(x, y))
					{
						if (calc.IsVisible(x, y, true))
							visibleAoeTiles.Add(new IntPoint2D(x, y));
					}
				}
			}

			// For example, range 2 gives a capacity of 25, and a rate of 0.6 gives 15 candidates.
			// If only 10 tiles are visible, the first 10 after the shuffle are tried.
			int spawnTileCount = Mathf.RoundToInt(capacity * tileLayerSpawnRate);
			IRnd random = abilityContext.Random;
			random.DeterministicShuffle<IntPoint2D>(ref visibleAoeTiles);
			int maxTiles = Mathf.Min(visibleAoeTiles.Count, spawnTileCount);
			for (int i = 0; i < maxTiles; ++i)
			{
				// Each candidate then makes its own probability roll, so fewer than maxTiles
				// layers may be placed.
				if (random.Value < this.Ability.addTileEffectProbabilityPerTile)
				{
					// Remove one of the tiles if spawning the opposite one
					if (abilityContext.boardModel.GetTileEffectState(visibleAoeTiles[i]).IsActive(TileEffect.Corruption) && 
						this.Ability.addTileEffectToTile == TileEffect.Water)
					{
						abilityContext.boardModel.RemoveTileLayer(TileEffect.Corruption, visibleAoeTiles[i]);
					}
					else if (abilityContext.boardModel.GetTileEffectState(visibleAoeTiles[i]).IsActive(TileEffect.Water) && 
						this.Ability.addTileEffectToTile == TileEffect.Corruption)
					{
						abilityContext.boardModel.RemoveTileLayer(TileEffect.Water, visibleAoeTiles[i]);
					}
					else
					{
						abilityContext.boardModel.AddTileLayer(this.Ability.addTileEffectToTile, new TileRect(visibleAoeTiles[i]));
					}
				}
			}
		}

		public void DealAndShowDamage(AbilityContext abilityContext)
		{
			// NoDamage abilities skip every defender. Otherwise each defender takes damage in
			// array order.
			if (this.Ability.damageMode == Ability.DamageMode.NoDamage)
				return;
			
			Target[] defenders = abilityContext.defenders;
			for(int i = 0, iMax = defenders.Length; i < iMax; i++)
			{
				DealAttackDamage(defenders[i], abilityContext);
			}
		}

		/// <summary>
		/// Forwards the ability's damage, target tile, attacker and controllers from the context to
		/// Damage.DealDamage and returns its result.
		/// </summary>
		internal static int DealAttackDamage(Target targetPiece, AbilityContext abilityContext, bool skipDamagePushback = false)
		{
			return Damage.DealDamage(
				targetPiece,
				abilityContext.damage, 
				abilityContext.targetTile, 
				abilityContext.attacker,
				abilityContext.pieceAndTurnController, 
				abilityContext.boardModel, 
				abilityContext.overkillController,
				skipDamagePushback);
		}

		/// <summary>
		/// Each validation failure below returns an empty list. Only the first check, no piece id
		/// and an empty random list, returns without logging.
		/// </summary>
		protected List<PieceSpawnSettings> GetAbilityPieceSpawnSettings(
			AbilityContext abilityContext,
			PieceAndTurnController pieceAndTurnController,
			IPieceConfigProvider pieceConfigProvider)
		{
			var spawns = new List<PieceSpawnSettings>();
			if (this.Ability.pieceToSpawn == DataKeys.BoardPieceId.None && Ability.randomPieceList.Length == 0)
				return spawns;
			if (this.Ability.usePieceToSpawn == Ability.SpawnMode.UsePieceToSpawn &&
				this.Ability.pieceToSpawn == DataKeys.BoardPieceId.None)
			{
				RG.LogError("InvalidSpawnSettings! BoardPieceId NONE on ability " + this.Ability);
				return spawns;
			}
			if (this.Ability.spawnAmount == Ability.SpawnAmount.RandomAmount && this.Ability.spawnMaxAmount <= 0)
			{
				RG.LogError("InvalidSpawnSettings! SpawnRandomAmount, but MaxAmount is set to 0 on ability " + this.Ability);
				return spawns;
			}
			if (this.Ability.usePieceToSpawn == Ability.SpawnMode.PickRandomFromList && Ability.randomPieceList.Length == 0)
			{
				RG.LogError("InvalidSpawnSettings! randomPieceList is empty on ability " + this.Ability);
				return spawns;
			}
			// The presence check compares only pieceToSpawn, against both the live pieces and the
			// removed pieces.
			if (this.Ability.skipPieceSpawnIfAlreadyExists)
			{
				bool present = false;
				foreach (var piece in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All))
				{
					if (piece.boardPieceId == this.Ability.pieceToSpawn)
					{
						present = true;
						break;
					}
				}
				if (!present)
				{
					if (pieceAndTurnController.FindRemovedPiece(this.Ability.pieceToSpawn) != null)
					{
						present = true;
					}
				}
				if (present)
				{
					return spawns;
				}
			}
			var attacker = abilityContext.attacker;
			var random = abilityContext.Random;
			var amount = 1;
			var predefinedSpawnTiles = new List<IntPoint2D>();
			// Filling the AoE spawns one piece per AoE tile and uses those tiles in their
			// enumeration order.
			if (this.Ability.spawnFillAOE)
			{
				abilityContext.areaOfEffect.ForEachMove((tile, actionType, distance) => predefinedSpawnTiles.Add(tile)); // Load all move into save list.
				amount = predefinedSpawnTiles.Count;
			}
			else if (this.Ability.spawnAmount == Ability.SpawnAmount.RandomAmount)
			{
				amount = random.Range(this.Ability.spawnMinAmount, this.Ability.spawnMaxAmount);
			}
			TransientBoardState transientBoardState = Board.TransientBoardState.CreateTransientBoardState(abilityContext.boardModel, pieceAndTurnController, -1);
			// This strategy replaces any AoE tiles with shuffled free spawn points within
			// spawnMaxDistance of the target. For example, an amount of 3 with 5 free points keeps
			// the first 3 after the shuffle, while 2 free points lower the amount to 2.
			if (this.Ability.spawnDistanceStrategy == Ability.SpawnDistanceStrategy.RandomWithinRange)
			{
				// Spawn pieces randomly but not further away from the AoE tile
				IntPoint2D spawnPos = abilityContext.targetTile;
				predefinedSpawnTiles = abilityContext.boardModel.FindAllFreeSpawnPointsInside(spawnPos, this.Ability.spawnMaxDistance, ref transientBoardState);
				random.DeterministicShuffle(ref predefinedSpawnTiles);
				if (predefinedSpawnTiles.Count > amount)
				{
					predefinedSpawnTiles.RemoveRange(amount, predefinedSpawnTiles.Count - amount);
				}
				amount = Mathf.Min(amount, predefinedSpawnTiles.Count);
			}
			for (var i = 0; i < amount; i++)
			{
				// With PickRandomFromList, each spawn draws its own piece from randomPieceList.
				var boardPieceId = this.Ability.usePieceToSpawn == Ability.SpawnMode.UsePieceToSpawn
					? Ability.pieceToSpawn : random.RandomElement(Ability.randomPieceList);
				// Spawns use player id 0 unless they copy the performer's id.
				PlayerId playerId = new PlayerId(0);
				if (this.Ability.useSamePlayerIdAsPerformer)
				{
					pieceAndTurnController.TryGetPlayerIdFromPieceId(abilityContext.attacker.piece.networkID, out playerId);
				}

				Inventory inventory = null;
				if (this.Ability.copyInventoryFromPerformer)
				{
					// Each spawn gets its own copy of the performer's inventory, and extra abilities
					// from inventoryItems are added to that copy.
					inventory = Inventory.Deserialize(new System.IO.BinaryReader(new System.IO.MemoryStream(new GameStateBinaryWriter(abilityContext.attacker.piece.inventory).ToArray())));
				}
				foreach (DataKeys.AbilityKey ability in this.Ability.inventoryItems)
				{
					if (inventory == null)
						inventory = new Inventory();

					inventory.TryAddAbilityToInventory(null, ability, false);
				}

				var pieceSpawnSettings = new PieceSpawnSettings(boardPieceId, abilityContext.attacker.piece.Team)
					.SetInventory(inventory)
					.SetPlayerId(playerId);
				
				// Spawn tile priority: a predefined tile by index, then the target tile for the
				// snake bosses, then a PVP rat placed beyond the max distance, then any free tile
				// near the target. transientBoardState is shared across all iterations.
				if (predefinedSpawnTiles.Count > 0)
				{
					pieceSpawnSettings.SetSpawnTile(predefinedSpawnTiles[i]);
				}
				else if (boardPieceId == DataKeys.BoardPieceId.SnakeBoss || boardPieceId == DataKeys.BoardPieceId.SnakeTailBoss)
				{
					pieceSpawnSettings.SetSpawnTile(abilityContext.targetTile);
				}
				else if (GameHub.GetGameMode == GameHub.GameMode.PVP && boardPieceId == DataKeys.BoardPieceId.Rat)
				{
					// In PVP mode new spawned Rats should not spawn in column 1, 2, 19 or 20
					pieceSpawnSettings.FindFreeSpawnTileFurtherThanMaxDistance(
						new TileRect(abilityContext.targetTile),
						pieceConfigProvider,
						ref transientBoardState,
						abilityContext.boardModel,
						this.Ability.spawnMaxDistance,
						TransientBoardState.Flag.LevelEntry);
				}
				else
				{
					pieceSpawnSettings.FindFreeSpawnTile(
						new TileRect(abilityContext.targetTile),
						pieceConfigProvider,
						ref transientBoardState,
						abilityContext.boardModel,
						this.Ability.spawnMaxDistance,
						TransientBoardState.Flag.LevelEntry);
				}

				if (this.Ability.useBloodhoundOnSpawnedUnit)
				{
					PieceSpawnSettings.BloodHoundStatus bloodhound =
						this.Ability.wakeUpOnSpawn ? PieceSpawnSettings.BloodHoundStatus.EnableAndWakeUp : PieceSpawnSettings.BloodHoundStatus.Enabled;
					pieceSpawnSettings.SetHasBloodhound(bloodhound);
				}

				if (this.Ability.freeActionOnWakeUp)
				{
					pieceSpawnSettings.SetFreeActionOnWakeUp(true);
				}

				if (this.Ability.useRandomRotation)
				{
					pieceSpawnSettings.SetRandomRotation(random);
				}
				if (this.Ability.spawnAliveForRounds > 0)
				{
					pieceSpawnSettings.SetAliveForRounds(this.Ability.spawnAliveForRounds);
				}
				if (this.Ability.roundRotationToClosestCardinalDirection)
				{
					// Rounds the rotation to a multiple of 90. For example, 130 becomes 90 *
					// Round(1.44) = 90, so a random rotation set above is snapped too.
					pieceSpawnSettings.SetFixedRotation(90 * Mathf.Round(pieceSpawnSettings.rotation / 90));
				}
				if (this.Ability.maxHealthMultiplier != 1) {
					pieceSpawnSettings.SetMaxHealthMultiplier(this.Ability.maxHealthMultiplier);
				}

				// Overrides the team given to the constructor. UncharmedBaseTeam is used, so a
				// charmed performer still spawns for its base team.
				switch (this.Ability.spawnTeam)
				{
					case Ability.TeamMode.MyTeam:
						pieceSpawnSettings.Team = abilityContext.attacker.piece.UncharmedBaseTeam;
						break;
					case Ability.TeamMode.OpponentTeam:
						pieceSpawnSettings.Team = TeamData.GetOtherTeam(abilityContext.attacker.piece.UncharmedBaseTeam);
						break;
					case Ability.TeamMode.Teamless:
						pieceSpawnSettings.Team = Team.None;
						break;
				}

				// A confused performer passes the Confused state on to everything it spawns.
				if (attacker.piece.IsConfused())
				{
					pieceSpawnSettings.AddEffectState(DataKeys.EffectStateType.Confused);
				}
				for (int j = 0; j < this.Ability.effectStatesTypeToApplyToSpawnedPiece.Length; ++j)
				{
					pieceSpawnSettings.AddEffectState(this.Ability.effectStatesTypeToApplyToSpawnedPiece[j]);
				}
				if (this.Ability.setSpawnedAssociatedPiece)
				{
					pieceSpawnSettings.AssociatedPieces = new int[1]
					{
					  abilityContext.attacker.piece.networkID
					};
				}
				pieceSpawnSettings.SetSpawnParticleEffect(this.Ability.spawnVFX);
				// A spawn that found no position is logged and dropped, and no network id is
				// generated for it.
				if (pieceSpawnSettings.pos == IntPoint2D.Invalid)
				{
					RG.Log("Cannot spawn piece without position!! " + this.Ability.abilityKey.ToString() + ", " + attacker.piece?.ToString());
				}
				else
				{
					pieceSpawnSettings.SetNetworkId(NetworkIDController.GenerateLocalNetworkID());
					spawns.Add(pieceSpawnSettings);

				}
			}
			return spawns;
		}

		/// <summary>
		/// Spawns immediately through the controller, unlike GetSpawnBoardPiecesSequence below,
		/// which wraps the spawns in a sequence node.
		/// </summary>
		protected void SpawnBoardPieces(
			AbilityContext abilityContext,
			PieceAndTurnController pieceAndTurnController,
			IPieceConfigProvider pieceConfigProvider)
		{
			var spawns = GetAbilityPieceSpawnSettings(abilityContext, pieceAndTurnController, pieceConfigProvider);
			if (spawns.Count > 0)
			{
				pieceAndTurnController.SpawnPieces(spawns, Ability.delayBetweenSpawns);
			}
		}

		protected ISequenceNode GetSpawnBoardPiecesSequence(GameContext gameContext,
			AbilityContext abilityContext,
			PieceAndTurnController pieceAndTurnController,
			IPieceConfigProvider pieceConfigProvider)
		{
			// Returns null when there is nothing to spawn, so BuildSequence may append a null
			// node.
			var spawns = GetAbilityPieceSpawnSettings(abilityContext, pieceAndTurnController, pieceConfigProvider);
			if (spawns.Count > 0)
			{
				return PieceAndTurnController.GetSpawnPiecesSequence(gameContext, spawns, Ability.delayBetweenSpawns);
			}
			return null;
		}

		/// <summary>
		/// Looks up the key in the Locale singleton's current strings.
		/// </summary>
		private string GetLocalizedText(string localizationKey)
		{
			return Fidelity.Singleton.Singleton<Fidelity.Localization.Locale>.Instance.GetString(localizationKey);
		}
	}
}
