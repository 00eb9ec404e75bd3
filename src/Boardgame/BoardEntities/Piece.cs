/*
 * Models one board piece as game state separate from its Unity object. Stats and status effects
 * live in an EffectSink, while cards and gold live in an Inventory. AI memory and an NPC role
 * object are attached only when the piece's config flags call for them. Pieces are built only
 * through CreatePiece or Deserialize, both of which bind a PieceConfigData first, because nearly
 * every query reads that config. Components on the linked GameObject are found lazily and cached.
 * Inventory-changing methods raise the static OnInventoryChanged event with networkID. SerializeTo
 * and Deserialize must read and write fields in the same order.
 */
using Fidelity.UnityMisc;
using Utils;
using Boardgame.BoardEntities.AI;
using Boardgame.Haptic;
using System;
using System.Collections.Generic;
using System.IO;
using Boardgame.Data;
using Prototyping;
using UnityEngine;

namespace Boardgame.BoardEntities
{
	/// <summary>
	/// Abstract entity that can occupy a single tile on board.
	/// </summary>
	public class Piece : IGameStateSerializable
	{ 
		/// <summary>
		/// Unity object that renders this piece, assigned from outside. The cached component
		/// getters search it only while it is non-null.
		/// </summary>
		public GameObject GameObject;
		
		/// <summary>
		/// Created on first access, and only for non-player creatures or bots, or for portals.
		/// Because &amp;&amp; binds tighter than ||, the condition reads ((creature or bot) and not
		/// player) or portal. A player-flagged creature therefore gets null, and a portal gets an
		/// AI even without the creature flag. SerializeTo and Deserialize both decide from this
		/// null check whether AI memory is in the stream, so both sides must see the same config
		/// flags.
		/// </summary>
		public AI.PieceAI pieceAI
		{
			get
			{
				if (
					(IsCreature() || IsBot()) && !IsPlayer() || boardPieceId == DataKeys.BoardPieceId.Portal
				)
				{
					if (_pieceAI == null)
					{
						_pieceAI = new AI.PieceAI(this);
					}

					return _pieceAI;
				}

				return null;
			}
		}
        AI.PieceAI _pieceAI;
		/// <summary>
		/// Cached by GetPieceFogOfWar once found. It is never searched for again after that.
		/// </summary>
		BoardPiece.PieceFogOfWar pieceFogOfWar;
		/// <summary>
		/// Set by CreatePiece or Deserialize. GetPieceConfig throws while this is null.
		/// </summary>
		[SerializeField] private PieceConfigData pieceConfig;
		/// <summary>
		/// Set by InstantiateNPCClassIfNeeded for NPC-flagged configs and null otherwise. IsNPC
		/// tests exactly this.
		/// </summary>
		public NPC MyNPC { get; private set; }
		/// <summary>
		/// Dereferences MyNPC, so this is only valid when IsNPC() is true.
		/// </summary>
		public NPCState MyNPCState => MyNPC.GetNPCState();


		public EffectSink effectSink{ get; private set; }
		/// <summary>
		/// SetInventory, Deserialize and TransferDataFromPiece assign a new Inventory object to
		/// this property.
		/// </summary>
		public Inventory inventory { get; private set; } // Constant pointer, the innards of the class are mutable though

		/// <summary>
		/// Taken from CreatePiece's staticPieceId argument, which defaults to 0.
		/// </summary>
		public int StaticPieceHash { get; private set; }
		public bool IsStaticBoardPiece => StaticPieceHash > 0; // If this is nonzero, we can assume it is a piece on the board and not a dynamically spawned piece

		/// <summary>
		/// Written by SerializeTo and copied by TransferDataFromPiece. ToString shows it as
		/// spawnCounter.
		/// </summary>
		public uint PlayerSpawnedIndex { get; set; }
		
		/// <summary>
		/// Built once on the first ToString call, so it keeps the networkID from that moment.
		/// </summary>
		public string DebugString{ get; private set; }
		
		/// <summary>
		/// Tiles the piece covers. ForceSyncState places untracked-interactable pieces at its min
		/// corner.
		/// </summary>
		public Data.TileRect gridPos;
        /// <summary>
        /// Falls back to CharacterClass.None when the board piece id has no class mapping.
        /// </summary>
        public DataKeys.CharacterClass characterClass => MotherbrainGlobalVars.TryGetCharacterClassForBoardPieceId(boardPieceId, out var characterClass) ? characterClass : DataKeys.CharacterClass.None;
		/// <summary>
		/// Copied from config.ActionPoint. RestoreActionPoints uses it as the base each turn.
		/// </summary>
		public int ActionPointsPerTurn { get; private set; }

        /// <summary>
        /// These caches are searched again while null, except the Interactable. For that one,
        /// didCheckForCachedInteractable also remembers a missing component.
        /// </summary>
        PieceInternalAssets cachedPieceInternalAssets = null;
		Ui.StatusEffectsController cachedStatusEffectsController = null;
		Interactable cachedInteractable = null;
        bool didCheckForCachedInteractable = false;
        bool didCheckForCachedNPCType = false;
        NPCType cachedNPCType = NPCType.None;

		public DataKeys.BoardPieceId boardPieceId { get; private set; }
		/// <summary>
		/// Raw team, as serialized. The Team property may report the opposite side.
		/// </summary>
		Team team;

		/// <summary>
		/// Effective team. While any confusing effect is active, it returns
		/// TeamData.GetOtherTeam(team). For example, a confused Team.Two creature answers as the
		/// other team, and ExerciseZoneControl, SetIsTangled and RestoreActionPoints then act on
		/// that flipped value. UncharmedBaseTeam bypasses the flip.
		/// </summary>
		public Team Team
		{
			get
			{
				if (!IsConfused())
				{
					return team;
				}
				return TeamData.GetOtherTeam(team);
			}
		}

		public Team UncharmedBaseTeam
		{
			get { return team; }
			set { team = value; }
		}

		public float OverkillDuration { get; set; }

		/// <summary>
		/// The handler, when registered, receives every change of this state through
		/// OnStateUpdated.
		/// </summary>
		BoardPiece.PieceVisualState pieceVisualState;
		BoardPiece.IPieceVisualStateHandler visibleStateHandler;
		public BoardPiece.PieceVisualState PieceVisualState => pieceVisualState;

		/// <summary>
		/// Reset to 0 by RestoreActionPoints at the start of the piece's turn.
		/// </summary>
		public int attacksThisTurn;

		public int LastAttackerPhotonID { get; set; }
		public int KillerPhotonID { get; set; }
		public int AttackCount { get; set; }

		public int SpawnRotation => spawnRotation;
		
		/// <summary>
		/// int.MinValue until CreatePiece or Deserialize sets it. SerializeTo overwrites it with
		/// the current GameObject yaw.
		/// </summary>
		int spawnRotation = int.MinValue;
		/// <summary>
		/// Photon view id. CreatePiece treats -1 as an untracked piece. A reconnect can replace it
		/// through UpdateReconnectedPieceWithNewPhotonId.
		/// </summary>
		public int networkID { get; protected set; }

		/// <summary>
		/// Floor index to the card indices bought on that floor. Lists are created on demand by
		/// GetPurchasedCardIndices and serialized last in SerializeTo.
		/// </summary>
		Dictionary<int, List<int>> purchasedCardIndicesPerFloorIndex = new Dictionary<int, List<int>>();
		
		/// <summary>
		/// Static, so one subscription hears every piece. The argument is the changed piece's
		/// networkID.
		/// </summary>
		public static event CallbackPieceId OnInventoryChanged; 

		/// <summary>
		/// Static and shared by all pieces. Each CreatePiece call replaces it, with null if no
		/// module is passed.
		/// </summary>
		static IHapticModule pieceHapticModule;
		
		public delegate void CallbackPieceId(int pieceId);

		/// <summary>
		/// Sets up only the owned sinks and tracking defaults. Identity, config, team and stats
		/// come from CreatePiece or Deserialize.
		/// </summary>
		private Piece() // Private to force constructing with a the constructor that takes a config
		{
			effectSink = new EffectSink();
			inventory = new Inventory();
            LastAttackerPhotonID = -1; // Used during turn and after - for AI's that has "revenge" on the player for an at some point
            KillerPhotonID = -1; // Used in the end of a round - to track who killed the creature
            AttackCount = 0; // Used in the end of a round - to track the strongest creature
        }

		/// <summary>
		/// Sync pushes the current state at once, so a handler registered after the state was set
		/// does not start stale.
		/// </summary>
		public void RegisterPieceVisualStateHandler(BoardPiece.IPieceVisualStateHandler stateHandler)
		{
			visibleStateHandler = stateHandler;
			visibleStateHandler.Sync(pieceVisualState);
		}

		/// <summary>
		/// Leaves any existing handler in place when the GameObject has none. It requires
		/// GameObject to be non-null.
		/// </summary>
		private void ReregisterPieceVisualStateHandlers()
		{
			var stateHandler = GameObject.GetComponent<BoardPiece.IPieceVisualStateHandler>();
			if (stateHandler != null)
			{
				RegisterPieceVisualStateHandler(stateHandler);
			}
		}

		public void SetPieceVisualState(BoardPiece.PieceVisualState newVisualState)
		{
			pieceVisualState = newVisualState;
			visibleStateHandler?.OnStateUpdated(pieceVisualState);
		}

		/// <summary>
		/// Sets or clears one bit of the flag mask, then notifies the handler with the whole state.
		/// For example, value=false applies data &amp;= ~flag and leaves the other bits untouched.
		/// </summary>
		public void SetPieceVisualStateFlag(BoardPiece.PieceVisualStateFlag flag, bool value)
		{
			if (value)
			{
				pieceVisualState.data |= flag;
			}
			else
			{
				pieceVisualState.data &= ~flag;
			}
			visibleStateHandler?.OnStateUpdated(pieceVisualState);
		}

		public bool IsRogue() => boardPieceId == DataKeys.BoardPieceId.HeroRogue;

		/// <summary>
		/// Needs both a positive CorruptionAP stat and an active CorruptedRage; either alone
		/// returns false.
		/// </summary>
		public bool HasCorruptionAP() {
			return GetStat(Stats.Type.CorruptionAP) > 0 && HasEffectState(DataKeys.EffectStateType.CorruptedRage);
		}

        public bool IsCreature()
		{
			return GetPieceConfig().HasPieceType(DataKeys.PieceType.Creature);
		}

		public bool IsPlayer()
		{
			return GetPieceConfig().HasPieceType(DataKeys.PieceType.Player);
		}

		public bool IsDownable()
		{
			return GetPieceConfig().HasPieceType(DataKeys.PieceType.Downable);
		}

		/// <summary>
		/// True only outside PVP for pieces whose effective Team is Two, so confusion can switch
		/// it.
		/// </summary>
		public bool CanSeeUphill()
		{
			return GameHub.GetGameMode != GameHub.GameMode.PVP && Team == Team.Two;
		}

		public bool CannotDoActionsThisTurn() {
			return HasAnyEffectState(StatusEffectsConfig.effectsPreventingAction);
		}
		/// <summary>
		/// Looks up the configured list of effects that keep health from reaching zero.
		/// </summary>
		public bool CannotGoBelow1HP() {
			return HasAnyEffectState(StatusEffectsConfig.effectsPreventingHpToReachZero);
		}
		public bool IsBrittle() {
			return GetPieceConfig().HasPieceType(DataKeys.PieceType.Brittle) || HasAnyEffectState(StatusEffectsConfig.effectsBrittle);
		}
		public bool CannotCastSpellsThisTurn() {
			return HasAnyEffectState(StatusEffectsConfig.effectsPreventingSpellCasting);
		}

		/// <summary>
		/// Either the normal or the PVP variant of the block counts.
		/// </summary>
		public bool IsAbilityBlocked()
		{
			return HasEffectState(DataKeys.EffectStateType.AbilityBlocked) ||
				   HasEffectState(DataKeys.EffectStateType.PVPAbilityBlocked);
		}

		/// <summary>
		/// Config immunity covers any effect. Antidote additionally blocks Stunned, and IceImmunity
		/// additionally blocks Frozen.
		/// </summary>
		public bool IsImmuneToStatusEffect(DataKeys.EffectStateType statusEffect) {
			if (GetPieceConfig().IsImmuneTo(statusEffect)) { return true; }
			if (statusEffect == DataKeys.EffectStateType.Stunned && HasEffectState(DataKeys.EffectStateType.Antidote)) { return true; }
			if (statusEffect == DataKeys.EffectStateType.Frozen && HasEffectState(DataKeys.EffectStateType.IceImmunity)) { return true; }
			return false;
		}

		public bool IsImmuneToDamage() {
			return HasAnyEffectState(StatusEffectsConfig.effectsImmuneToDamage);
		}

		/// <summary>
		/// Only an Interactable that explicitly allows standing on it returns true. A missing
		/// component returns false.
		/// </summary>
		public bool PlayerCanStandOnTopOfMe() 
		{ 
			var interactable = GetInteractable();
			if (interactable != null && interactable.pieceCanStandOnTopOfMe) return true;
				return false;
		}

		public bool IsConfused()
		{
			return HasAnyEffectState(StatusEffectsConfig.effectsConfused);
		}

		/// <summary>
		/// Two creatures exert control only when their effective teams differ; the magic-wall test
		/// is then skipped. Otherwise control exists when either side is a MagicWall. For example,
		/// a creature beside a non-creature magic wall returns true whatever their teams, and a
		/// null other always returns false.
		/// </summary>
		public bool ExerciseZoneControl(Piece other)
		{
			if (other == null) return false;

			if (IsCreature() && other.IsCreature()) {
				return this.Team != other.Team;
			} else {
				return HasPieceType(DataKeys.PieceType.MagicWall) || other.HasPieceType(DataKeys.PieceType.MagicWall);
			}

		}

		public bool IsBot()
		{
			return GetPieceConfig().HasPieceType(DataKeys.PieceType.Bot);
		}

		public bool IsNPC() { return MyNPC != null; }

		/// <summary>
		/// Scans the config's piece types once and caches the result. NPC and TooHeavyToGrapple are
		/// skipped, and types outside the switch are ignored. Exactly one of the five role types
		/// must appear. For example, [NPC, Beggar, Villager] counts 2 and throws. A throw leaves
		/// didCheckForCachedNPCType false, so each later call scans and throws again. Non-NPC
		/// configs cache None.
		/// </summary>
		public NPCType GetNPCType() {
            if(!didCheckForCachedNPCType) {
				PieceConfigData myPieceConfig = GetPieceConfig();
				if (myPieceConfig.HasPieceType(DataKeys.PieceType.NPC)) {
					DataKeys.PieceType[] npcTypes = myPieceConfig.PieceType;
					int numValidNPCTypesFound = 0;
					NPCType foundNPCType = NPCType.None;
					foreach (DataKeys.PieceType pieceType in npcTypes) {
						switch (pieceType) 
						{
							case DataKeys.PieceType.NPC: break;
							case DataKeys.PieceType.TooHeavyToGrapple: break;
							case DataKeys.PieceType.LevelMerchant:
								numValidNPCTypesFound++;
								foundNPCType = NPCType.LevelMerchant;
								break;

							case DataKeys.PieceType.Sellsword:
								numValidNPCTypesFound++;
								foundNPCType = NPCType.Sellsword;
								break;
							case DataKeys.PieceType.Beggar:
								numValidNPCTypesFound++;
								foundNPCType = NPCType.Beggar;
								break;
							case DataKeys.PieceType.Villager:
								numValidNPCTypesFound++;
								foundNPCType = NPCType.Villager;
								break;
							case DataKeys.PieceType.LoreDispenser:
								numValidNPCTypesFound++;
								foundNPCType = NPCType.LoreDispenser;
								break;
						}
					}

					if (numValidNPCTypesFound != 1) {
						throw new Exception($"Piece {this} with board piece id {boardPieceId} that is flagged as an NPC has an unexpected number of valid NPC type. 1 type is expected, but {numValidNPCTypesFound} number of types was returned.");
					}

					if (foundNPCType == NPCType.None) {
						throw new Exception($"Piece {this} with board piece id {boardPieceId} that is flagged as an NPC returned to have have NPC type None, which is not valid.");
					}

					cachedNPCType = foundNPCType;
				} else {
					cachedNPCType = NPCType.None;
				}

				didCheckForCachedNPCType = true;
            }

			return cachedNPCType;
		}

		public bool IsMerchant() => GetPieceConfig().HasPieceType(DataKeys.PieceType.LevelMerchant);
		public bool IsSellsword() => GetPieceConfig().HasPieceType(DataKeys.PieceType.Sellsword);
		public bool IsBeggar() => GetPieceConfig().HasPieceType(DataKeys.PieceType.Beggar);
		public bool IsVillager() => GetPieceConfig().HasPieceType(DataKeys.PieceType.Villager);
		public bool IsLoreDispenser() => GetPieceConfig().HasPieceType(DataKeys.PieceType.LoreDispenser);

		// NPCs need to have an Interactable component for the interaction to work.
		public bool IsInteractable() {
			// Throws when the config promises an Interactable component but the GameObject has
			// none. DisablePieceInteractions can switch interaction off without removing the flag.
			if (GetPieceConfig().HasPieceType(DataKeys.PieceType.Interactable)) {
				var interactable = GetInteractable();
				if (interactable == null) {
					throw new Exception("I don't have an interactable component even though I should have " + this);
				} 
				return !interactable.DisablePieceInteractions;
			}
			return false;
		}
		public bool Untargetable => HasEffectState(DataKeys.EffectStateType.Untargetable);
		/// <summary>
		/// Any one of these four types makes the piece targetable unless the Untargetable effect is
		/// active.
		/// </summary>
		public bool CanBeTargeted() {
			DataKeys.PieceType[] pieceTypesCanBeTargeted = { DataKeys.PieceType.Creature, DataKeys.PieceType.Prop, DataKeys.PieceType.Interactable, DataKeys.PieceType.NPC };
			return HasAnyOf(pieceTypesCanBeTargeted) && !Untargetable;
		}

		public bool IsProp() => GetPieceConfig().HasPieceType(DataKeys.PieceType.Prop);
		public bool IsNonAttackable() => GetPieceConfig().HasPieceType(DataKeys.PieceType.NonAttackable);
		public bool IsPickup() => GetPieceConfig().HasPieceType(DataKeys.PieceType.Pickup);
		public bool HasPieceType(DataKeys.PieceType pieceType) => GetPieceConfig().HasPieceType(pieceType);
		public bool HasAnyOf(IReadOnlyList<DataKeys.PieceType> pieceTypes) => GetPieceConfig().HasAnyOf(pieceTypes);

		/// <summary>
		/// False when there is no GameObject or no grabbable miniature component.
		/// </summary>
		public bool IsGrabbable()
		{
			var go = GameObject;
			if (go != null)
			{
				go.TryGetComponent<BoardPiece.BaseGrabbableMiniature>(out var grabbable);
				if (grabbable != null)
				{
					return grabbable.IsGrabbable;
				}
			}
			return false;
		}

		/// <summary>
		/// Only Left and Right are checked; any other hand type returns false.
		/// </summary>
		public bool IsTouching(HandType handType)
		{
			var go = GameObject;
			if (go != null)
			{
				go.TryGetComponent<BoardPiece.BaseGrabbableMiniature>(out var grabbable);
				if (grabbable != null)
				{
					if (handType == HandType.Left)
					{
						return grabbable.IsTouchingLeft;
					}
					if (handType == HandType.Right)
					{
						return grabbable.IsTouchingRight;
					}
				}
			}
			return false;
		}

        /// <summary>
        /// The inventory reports whether anything changed, and the event fires only then. The same
        /// pattern holds for the next three methods.
        /// </summary>
        public void ChangeAbilitiesOnStatusEffect()
        {
            if (inventory.ChangeAbilitiesOnStatusEffect(effectSink))
            {
                OnInventoryChanged?.Invoke(networkID);
            }
        }

        public void UpdateAnimationsFromStatusEffects()
        {
            var pieceInternalAssets = GetPieceInternalAssets();
            if (pieceInternalAssets != null && pieceInternalAssets.HasAnimationParameter("IsDowned"))
            {
                     pieceInternalAssets.AnimateIsDowned(IsDowned());
            }
        }
		
        public void UpdateAbilityDisabledOnStatusEffect()
        {
            if (inventory.UpdateAbilityDisabledOnStatusEffect(effectSink))
            {
                OnInventoryChanged?.Invoke(networkID);
            }
        } 
		
        public void RemoveDisableCooldownFlags() {
            if (inventory.RemoveDisableCooldownFlags()) {
                OnInventoryChanged?.Invoke(networkID);
            }
        }

		/// <summary>
		/// Tries to restore a replenishable ability that was used during the player's turn.  
		/// </summary>
		/// <param name="abilityKey"></param>
		/// <returns>Whether the replenishable ability was restored.</returns>
		public bool RestoreReplenishableAbility(DataKeys.AbilityKey abilityKey) {
			// Passes this piece to the inventory so the restore can consult piece state. The event
			// fires only on success.
			bool abilityRestored = inventory.RestoreReplenishable(this, abilityKey);
			if (abilityRestored) {
				OnInventoryChanged?.Invoke(networkID);
			}
			return abilityRestored;
		}
		
		/// <summary>
		/// Restores replenishable abilities that was used during the player's turn.  
		/// </summary>
		public void RestoreReplenishableAbilities()
		{
			if (inventory.RestoreReplenishables(this)) {
				OnInventoryChanged?.Invoke(networkID);
			}
		}

		/// <summary>
		/// Raises the event unconditionally, since the inventory call reports no result.
		/// </summary>
		public void CancelUseReplenishableAbility(int cardIndex) {
			inventory.CancelUseReplenishableAbility(cardIndex);
			OnInventoryChanged?.Invoke(networkID);
		}

		public int GetCooldownForAbility(DataKeys.AbilityKey ability) 			
		{
			return effectSink.GetCooldownForAbility(ability);
		}

		public bool TryConsumeAbility(DataKeys.AbilityKey ability)
		{
			// The event fires even when nothing was consumed.
			bool consumedAbility = inventory.TryConsumeAbility(ability);
			OnInventoryChanged?.Invoke(networkID);
			
			return consumedAbility;
		}

		/// <summary>
		/// Try to add an ability to inventory. Shows a notification for a gained or burned card.
		/// </summary>
		/// <param name="ability"></param>
		/// <param name="showTooltip"></param>
		/// <param name="isReplenishable"></param>
		/// <returns>Whether the ability was added.</returns>
		public bool TryAddAbilityToInventory(DataKeys.AbilityKey ability, bool showTooltip = false,
			bool isReplenishable = false, MotherTracker.Context cardSource = MotherTracker.Context.None)
		{
			// On success the event always fires. The gained-card notification also requires
			// showTooltip, a VR platform, a source other than CancelUseAbility and, in PVP, that
			// the local player's team equals this piece's effective Team. On failure a burn-card
			// notification shows on VR platforms regardless of showTooltip. The single & operators
			// evaluate all three bools but give the same result as &&.
			bool abilityAdded = inventory.TryAddAbilityToInventory(effectSink, ability, isReplenishable);
			if (abilityAdded)
			{
				OnInventoryChanged?.Invoke(networkID);
				var invokedOnClientAndShouldShowUI = true;
				if (GameHub.GetGameMode == GameHub.GameMode.PVP)
				{
					invokedOnClientAndShouldShowUI = PlayerHub.GetPlayerTeam(PlayerHub.MyPlayerID) == Team;
				}
				
				if (showTooltip & !MotherbrainGlobalVars.IsRunningOnNonVRPlatform & invokedOnClientAndShouldShowUI && cardSource != MotherTracker.Context.CancelUseAbility)
				{					
					Notification.ShowGetCard(this, GetPieceInternalAssets().midTransform, ability);	
					return abilityAdded;
				}
			}
			else
			{
				if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
				{
					Notification.ShowBurnCard(this, GetPieceInternalAssets().midTransform, ability);
				}
			}

			return abilityAdded;
		}

		public void ClearInventory()
		{
			inventory.ClearInventory();
			OnInventoryChanged?.Invoke(networkID);
		}

		/// <summary>
		/// Only entry point for fresh pieces besides Deserialize. It throws on a null config. The
		/// spawnRotation and staticPieceId arguments are stored as given.
		/// </summary>
		public static Piece CreatePiece(PieceConfigData config, DataKeys.BoardPieceId pieceType, int photonViewId, IntPoint2D gridPos, int spawnRotation,
			int staticPieceId = 0, Team team = Team.None, IHapticModule hapticModule = null)
		{
			if (config == null)
			{
				throw new ArgumentNullException(nameof(config));
			}

            var healthValue = config.StartHealth;
            var armorValue = config.StartArmor;
            var damageValue = config.AttackDamage;
            var moveRange = config.MoveRange;
            var aliveForRounds = config.AliveForRounds;
			var barkArmor = config.BarkArmor;

			Piece piece = new Piece();
			piece.boardPieceId = pieceType;
			piece.pieceConfig = config;
			piece.StaticPieceHash = staticPieceId;
			piece.team = team;
			piece.networkID = photonViewId;
			piece.ActionPointsPerTurn = config.ActionPoint;
            piece.gridPos = new TileRect(gridPos, config.TileSize);
			piece.spawnRotation = spawnRotation;

            // Health, Armor and BarkArmor pass their config value as both the first and last
            // number, so they start at their ceiling. Defence is the only stat given a negative
            // second number, -3.
            piece.effectSink.AddStat(Stats.Type.Health, healthValue, 0, healthValue);
			// The DownedTimer ceiling comes from the PVP configuration in PVP and is 3 otherwise.
			// SetIsDowned reads this ceiling to size the downed period.
			piece.effectSink.AddStat(Stats.Type.DownedTimer, 3, 0, GameHub.GetGameMode == GameHub.GameMode.PVP ? PVPGameConfiguration.Instance.DownedTimerCount : 3);
			piece.effectSink.AddStat(Stats.Type.DownedCounter, 0, 0, 99);
            
            piece.effectSink.AddStat(Stats.Type.Armor, armorValue, 0, armorValue);
			piece.effectSink.AddStat(Stats.Type.TemporaryArmor, 3, 0, 6);
            piece.effectSink.AddStat(Stats.Type.AttackDamage, damageValue, 0, 999);
            piece.effectSink.AddStat(Stats.Type.CritChance, config.CriticalHitChance, 0, 1);
            piece.effectSink.AddStat(Stats.Type.CritDamage, config.CriticalHitDamage, 0, 999);
            piece.effectSink.AddStat(Stats.Type.ActionPoints, config.ActionPoint, 0, 999);
			piece.effectSink.AddStat(Stats.Type.VisionRange, config.VisionRange, 0, 999);
            piece.effectSink.AddStat(Stats.Type.MoveRange, moveRange, 0, 999);
            piece.effectSink.AddStat(Stats.Type.CardPowder, 0, 0, 999);
            piece.effectSink.AddStat(Stats.Type.Strength, 0, 0, 3);
            piece.effectSink.AddStat(Stats.Type.Speed, 0, 0, 3);
            piece.effectSink.AddStat(Stats.Type.Defence, 0, -3, 999);
            piece.effectSink.AddStat(Stats.Type.MagicArmor, 0, 0, 10);
			piece.effectSink.AddStat(Stats.Type.BarkArmor, barkArmor, 0, barkArmor);
			piece.effectSink.AddStat(Stats.Type.AbilityDamageModifierPercent, 100, 0, 999);
			piece.effectSink.AddStat(Stats.Type.DamageResist, 0, 0, 1);
			piece.effectSink.AddStat(Stats.Type.MagicBonus, 0, 0, 3);
            piece.effectSink.AddStat(Stats.Type.Overkilled, 0, 0, 1);
            piece.effectSink.AddStat(Stats.Type.InnateCounterDamage, config.InnateCounterDamage, 0, 999);
			piece.effectSink.AddStat(Stats.Type.InnateCounterDirections, (byte)config.InnateCounterDirections, 0, 255);
			piece.effectSink.AddStat(Stats.Type.OverrideOverkillAnimation, config.OverrideOverkillAnimation ? 1 : 0, 0, 1);
        	piece.effectSink.AddStat(Stats.Type.InnateCounterDamageExtraDamage, config.InnateCounterDamageExtraDamage, 0, 999);
			piece.effectSink.AddStat(Stats.Type.BonusCorruptionDamage, 0, 0, 999);
            piece.effectSink.AddStat(Stats.Type.MinionLevel, 1, 1, 4);
			piece.effectSink.AddStat(Stats.Type.CorruptionAP, 0, 0, 1);
			piece.effectSink.AddStat(Stats.Type.TileEffectsAppliedCounter, 0, 0, 999);
			piece.effectSink.AddStat(Stats.Type.MinionExperiencePoints, 0, 0, 999);

			// Must run after pieceConfig is assigned, because it reads the NPC flags and may throw
			// for a malformed NPC config.
			piece.InstantiateNPCClassIfNeeded();

			if (config.MaxHealthPotions > 0) {
				// The seed is the product of the tile coordinates, so a given tile always rolls
				// the same potion count. For example, (3,4) seeds 12, while (0,5) and (7,0) both
				// seed 0 and share a roll.
				int seed = gridPos.x * gridPos.y;
				var randomGen = Rnd.Factory(seed);
				int amount = randomGen.Range(config.MinHealthPotions, config.MaxHealthPotions);
				piece.effectSink.AddStat(Stats.Type.HealthPotion, amount, 0, amount);
			}
			// Duration is added only for pieces with a limited lifetime; others lack the stat
			// entirely.
			if (aliveForRounds > 0) {
				piece.effectSink.AddStat(Stats.Type.Duration, aliveForRounds, 0, aliveForRounds);
            }

			pieceHapticModule = hapticModule; // Takes the haptic module that is passed along in the create piece functions, this could potentially be null depending on when the piece is created in Awake or Start and when the hapticmodule is injected

			// Untracked pieces (photonViewId -1) return here and never receive the PVP starting
			// gold.
			var isTrackablePiece = photonViewId != -1;
			if (!isTrackablePiece)
			{
				return piece;
			}
			
			if (piece.IsPlayer() && GameHub.GetGameMode == GameHub.GameMode.PVP)
			{
				piece.AddGold(PVPGameConfiguration.Instance.GoldAmount);	
			}

			return piece;
		}

		/// <summary>
		/// Rebuilds every presentation layer from model state. Interactables position themselves;
		/// other pieces are snapped to the local position of gridPos.min. Fog of war, NPC, visual
		/// handler, status-effect icons and the downed animation follow in turn. GameObject must be
		/// set, because the non-interactable branch uses it directly.
		/// </summary>
		public void ForceSyncState(GameContext gameContext)
		{
			ReregisterPieceVisualStateHandlers();
			var go = GameObject;
			var interactable = GetInteractable();
			if (interactable != null)
			{
				RG.Log("door", $"ForceSync id: {networkID}, interactableState: {pieceVisualState.data}");
				interactable.ForceSyncState(this);
			}
            else 
            {
	            go.transform.position = gameContext.boardModel.GetLocalPosForTile(gridPos.min);
			}

			GetPieceFogOfWar()?.ForceStateUpdate(gameContext.boardModel, this);
			MyNPC?.ForceSyncState(this, gameContext);
			visibleStateHandler?.Sync(pieceVisualState);

			effectSink.SyncStatusEffectsToController();

			UpdateAnimationsFromStatusEffects();
		}

		/// <summary>
		/// Uses the uncharmed team, so confusion never switches balancing on or off. PVP and brain
		/// tests are excluded.
		/// </summary>
		public bool ShouldUseAutoBalance() {
			if(GameHub.GetGameMode == GameHub.GameMode.PVP || MotherbrainGlobalVars.isRunningBrainTests) return false;
			return UncharmedBaseTeam == Team.Two;
		}

		/// <summary>
		/// Installs per-player-count multipliers in the effect sink. Health arrays are cloned so
		/// the DTO is untouched. AutoBalanceDownOnly caps each entry at 1, for example [0.8, 1.0,
		/// 1.3] becoming [0.8, 1.0, 1.0]. Damage mode None replaces every entry with 1. Any other
		/// mode throws. Only health receives maxHealthMultipliers. The ability-damage and
		/// bark-armor arrays are passed uncloned.
		/// </summary>
		public void SetAutoBalanceData(AutoBalancingData dto, int numPlayers, float maxHealthMultipliers) {
			if (ShouldUseAutoBalance() == false) { return; }
			RG.Log("AutoBalance", "SetAutoBalanceData on piece " + this.ToString() + ", numPlayers: " + numPlayers.ToString());

			float[] enemyHealthMultipliers;
			switch(GetPieceConfig().healthAutoBalanceMode){
				case PieceConfigData.HealthAutoBalanceMode.AutoBalanceUpAndDown:
					enemyHealthMultipliers = (float[])dto.EnemyHPModifiers.Clone();
					break;
				case PieceConfigData.HealthAutoBalanceMode.AutoBalanceDownOnly:
					enemyHealthMultipliers = (float[])dto.EnemyHPModifiers.Clone();
					for (int i = 0; i < enemyHealthMultipliers.Length; i++) {
						enemyHealthMultipliers[i] = Mathf.Min(enemyHealthMultipliers[i], 1f);
                    }
					break;
				default:
					throw new Exception($"Unhandled case for Auto Balancing health for mode {GetPieceConfig().healthAutoBalanceMode}");
            }

			effectSink.SetAutoBalanceModifiers(Stats.Type.Health, enemyHealthMultipliers, numPlayers, maxHealthMultipliers);
			
			float[] enemyDamageMultipliers;
			var attackDamageAutoBalanceMode = GetPieceConfig().attackDamageAutoBalanceMode;
			switch (attackDamageAutoBalanceMode)
			{
				case PieceConfigData.DamageAutoBalanceMode.AutoBalanceUpAndDown:
					enemyDamageMultipliers = (float[])dto.EnemyDamageModifiers.Clone();
					break;
				case PieceConfigData.DamageAutoBalanceMode.None:
					// Disable up-scaling attack damage
					enemyDamageMultipliers = (float[])dto.EnemyDamageModifiers.Clone();
					for (int i = 0; i < enemyDamageMultipliers.Length; i++) {
						enemyDamageMultipliers[i] = 1f;
					}
					break;
				default:
					throw new Exception($"Unhandled case for Auto Balancing attack damage for mode {GetPieceConfig().attackDamageAutoBalanceMode}");
			}
			
			effectSink.SetAutoBalanceModifiers(Stats.Type.AttackDamage, enemyDamageMultipliers, numPlayers);
			effectSink.SetAutoBalanceModifiers(Stats.Type.AbilityDamageModifierPercent, dto.EnemyAbilityDamageModifiers, numPlayers);
			effectSink.SetAutoBalanceModifiers(Stats.Type.BarkArmor, dto.BarkArmor, numPlayers);
		}

		/// <summary>
		/// The before and after reads exist only for the log line. Their default of -1 makes a
		/// missing stat visible there.
		/// </summary>
		public void ModifyAutoBalancing(int numPlayers) {
			if (ShouldUseAutoBalance() == false) { return; }

			int beforeHealth = GetHealth();
			int beforeMaxHealth = GetStatMax(Stats.Type.Health, -1);
			int beforeAttackDamage = GetStat(Stats.Type.AttackDamage, -1);

			RG.Log("AutoBalance", "-------ModifyAutoBalance on " + this.ToString());

			effectSink.UpdateAutoBalance(Stats.Type.Health, numPlayers);
			effectSink.UpdateAutoBalance(Stats.Type.AttackDamage, numPlayers);
			effectSink.UpdateAutoBalance(Stats.Type.BarkArmor, numPlayers);
			effectSink.UpdateAutoBalance(Stats.Type.AbilityDamageModifierPercent, numPlayers);

			int afterHealth = GetHealth();
			int afterMaxHealth = GetStatMax(Stats.Type.Health, -1);
			int afterAttackDamage = GetStat(Stats.Type.AttackDamage, -1);

			RG.Log("AutoBalance", $"Updated stats on {this}, numPlayers: {numPlayers}, health before: {beforeHealth}/{beforeMaxHealth}, healthAfte: {afterHealth}/{afterMaxHealth}, damage {beforeAttackDamage} --> {afterAttackDamage}");
		}

		public void DebugStats() {
			RG.Log("AutoBalance", $"DEBUG STATS ON {this}\n{effectSink.DebugHealthStat()}");
		}


		public Stats.Stat[] GetStatsInNeedOfSync()
		{
			return effectSink.GetStatsInNeedOfSync();
		}

		public void DestroyGameObject()
		{
			PieceSpawner.Destroy(GameObject);
		}

		/// <summary>
		/// Once a component is found, the AI reveal callback is hooked only if this piece has an
		/// AI. A null result is not cached, so later calls search again.
		/// </summary>
		public BoardPiece.PieceFogOfWar GetPieceFogOfWar() {
			if (pieceFogOfWar != null) {
				return pieceFogOfWar;
			} 
			var go = this.GameObject;
			
			// Initial try to get PieceFogOfWar, this is a competition condition that Piece.GetPieceFogOfWar will be called before or after PieceFogOfWar has Awake()-ed. Can't call initialize here, so the next try should work if it wasn't successful here.
			if (go != null) {
				pieceFogOfWar = go.GetComponent<BoardPiece.PieceFogOfWar>();
				
				if(pieceFogOfWar != null && pieceAI != null)
					pieceFogOfWar.PieceRevealedTriggerAICallback = OnRevealedCallback;
			}

			return pieceFogOfWar;
		}

		private void OnRevealedCallback(bool trueUponPlayerVisibleFromTile) {
			// Runs on every reveal until the bloodhound state is on.
			pieceAI.memory.WakeUp(); // If anyone reveal me, I need to be awake ASAP (after the player moves)
			
			if (trueUponPlayerVisibleFromTile) {
				pieceAI.memory.EnableBloodhound(); // If the player steps on the tile, from which the creature gets revealed then the creature will smell if ASAP (after the player moves)
			}

			// Clearing the hook means later reveals no longer reach the AI.
			if (pieceAI.memory.hasBloodhoundEnabled)
			{
				pieceFogOfWar.PieceRevealedTriggerAICallback = null; // After creature knows player position from bloodhound then there is no need to update at the end of the player end
			}
		}

		/// <summary>
		/// Compares the fog object's active state with tile visibility and calls a transition only
		/// when they differ. With checkGameObjectPosition, the tile is taken from the object's
		/// transform position instead of gridPos. A piece without a fog component is skipped.
		/// </summary>
		public void CheckFogOfWarState(BoardModel boardModel, bool checkGameObjectPosition = false)
		{
			var pieceFow = GetPieceFogOfWar();
			if(pieceFow == null)
				return;
			
			var go = pieceFow.gameObject;
			bool wasEnabled = go.activeSelf;
			bool shouldBeVisible = false;
			if (checkGameObjectPosition) {
				var tilePos = boardModel.GetTileCoordinatesAtLocalPos(go.transform.position);
				shouldBeVisible = boardModel.IsVisibleInFogOfWar(tilePos);
			}
			else {
				shouldBeVisible = boardModel.IsVisibleInFogOfWar(gridPos);
			}

			if (wasEnabled != shouldBeVisible)
			{
				if (wasEnabled)
				{
					pieceFow.OnRevealed(); // Logic will disable the renderer, but allow the AI logic to run 
				}
				else
				{
					pieceFow.OnHidden(); // Logic will enable the renderer and run all animation etc.
				}
			}
		}

		/// <summary>
		/// The (object) cast compares the raw reference. When == reports null while the reference
		/// is set, the type's overloaded equality (as on Unity objects) treats it as destroyed, and
		/// the message says so.
		/// </summary>
		public PieceConfigData GetPieceConfig()
        {
			if (pieceConfig == null) {
				throw new Exception("An unset PieceConfig is no longer supported on Piece" + ((object)pieceConfig == null ? "" : " (config was destroyed)"));
            }
			return pieceConfig;
		}

		/// <summary>
		/// Caches only a found component, so a missing one is searched for again on each call.
		/// </summary>
		public PieceInternalAssets GetPieceInternalAssets()
		{
			if (cachedPieceInternalAssets != null) {return cachedPieceInternalAssets;} 
			var piece = GameObject;
			if (piece != null)
            {
				cachedPieceInternalAssets = Find.ComponentOrNull<PieceInternalAssets>(piece);
            }

			return cachedPieceInternalAssets;
		}

		public Ui.StatusEffectsController GetStatusEffectsController()
        {
			if (cachedStatusEffectsController != null) { return cachedStatusEffectsController; }
			var piece = GameObject;
			if (piece != null)
            {
				cachedStatusEffectsController = Find.ComponentOrNull<Ui.StatusEffectsController>(piece);
            }

			return cachedStatusEffectsController;
        }

		/// <summary>
		/// The miss is cached too once a GameObject exists, so a component added afterwards is not
		/// seen.
		/// </summary>
		public Interactable GetInteractable() {
			if (didCheckForCachedInteractable) { return cachedInteractable; }
			var go = GameObject;
			if (go != null)
			{
				cachedInteractable = Find.ComponentOrNull<Interactable>(go);
				didCheckForCachedInteractable = true;
			}

			return cachedInteractable;
		}

		/// <summary>
		/// Each getter checks the config flag first. The cast then throws if MyNPC is null or of
		/// another class. The same holds for the four getters below.
		/// </summary>
		public LevelMerchant GetLevelMerchant() {
			if (IsMerchant() == false)
				throw new Exception($"Tried to get level merchant class from piece of type {boardPieceId} which is not flagged as a merchant!");
			return (LevelMerchant)MyNPC;
		}

		public Sellsword GetSellsword() {
			if (IsSellsword() == false)
				throw new Exception($"Tried to get sellsword class from piece of type {boardPieceId} which is not flagged as a sellsword!");
			return (Sellsword)MyNPC;
		}

		public Beggar GetBeggar() {
			if (IsBeggar() == false)
				throw new Exception($"Tried to get beggar class from piece of type {boardPieceId} which is not flagged as a beggar!");
			return (Beggar)MyNPC;
		}

		public Villager GetVillager() {
			if (IsVillager() == false)
				throw new Exception($"Tried to get villager class from piece of type {boardPieceId} which is not flagged as a villager!");
			return (Villager)MyNPC;
		}

		public LoreDispenser GetLoreDispenser() {
			if (IsLoreDispenser() == false)
				throw new Exception($"Tried to get lore dispenser class from piece of type {boardPieceId} which is not flagged as a lore dispenser!");
			return (LoreDispenser)MyNPC;
		}

		public bool IsDowned() {
			return HasEffectState(DataKeys.EffectStateType.Downed);
		}

		/// <summary>
		/// Outside PVP, effective Team.Two pieces use TangledEnemy; all others use Tangled. Returns
		/// whether the state changed: enabling returns EnableEffectState's result (false when
		/// immune), and disabling returns true only if the effect was present.
		/// </summary>
		public bool SetIsTangled(bool tangled) {
			var origin = (GameHub.GetGameMode != GameHub.GameMode.PVP && Team == Team.Two) ? DataKeys.EffectStateType.TangledEnemy : DataKeys.EffectStateType.Tangled;
			if (tangled) {
				return this.EnableEffectState(origin);
			} 
			else {
				if (this.HasEffectState(origin)) {
					DisableEffectState(origin);
					return true;
				}
				return false;
			}
		}

		public bool IsTangled() {
			return HasAnyEffectState(StatusEffectsConfig.effectsTangled);
		}

		/// <summary>
		/// Zero health means dead, except for downed players or bots, which die only when the
		/// downed timer reaches 0. For example, a downed hero at 0 health with timer 2 is still
		/// alive.
		/// </summary>
		public bool IsDead()
		{
			var dead = GetHealth() == 0;
			if (dead && (IsPlayer() || IsBot()) &&
			    IsDowned())
			{
				return GetDownTimer() == 0;
			}
			return dead;
		}
		
		public int GetHealth()
		{
			effectSink.TryGetStat(Stats.Type.Health, out var health);
			return health;
		}

		public int GetDownTimer()
		{
			// Reads the DownedTimer stat despite the local name.
			effectSink.TryGetStat(Stats.Type.DownedTimer, out var health);
			return health;
		}

		public int GetArmor()
		{
			effectSink.TryGetStat(Stats.Type.Armor, out var block);
			return block;
		}

		public int GetMagicArmor()
		{
			effectSink.TryGetStat(Stats.Type.MagicArmor, out var magicArm);
			return magicArm;
		}
		
		public int GetBarkArmor()
		{
			effectSink.TryGetStat(Stats.Type.BarkArmor, out var barkArmor);
			return barkArmor;
		}

		/// <summary>
		/// TorchPlayer takes precedence over Torch. Each adds its remaining turns, for example base
		/// 3 plus 2 turns is 5. Blinded then overrides everything with 1.
		/// </summary>
		public int GetVisionRange()
		{
			effectSink.TryGetStat(Stats.Type.VisionRange, out var visionRange);
			if (HasEffectState(DataKeys.EffectStateType.TorchPlayer)) {
				visionRange += effectSink.GetEffectStateDurationTurnsLeft(DataKeys.EffectStateType.TorchPlayer);
			}
			else if (HasEffectState(DataKeys.EffectStateType.Torch)) {
				visionRange += effectSink.GetEffectStateDurationTurnsLeft(DataKeys.EffectStateType.Torch);
			}
			if (HasEffectState(DataKeys.EffectStateType.Blinded)) {
				visionRange = 1;
			}
			return visionRange;
		}

		public int GetActionPoints()
		{
			effectSink.TryGetStat(Stats.Type.ActionPoints, out var value);
			return value;
		}
		
		public int GetCorruptionAP() {
			effectSink.TryGetStat(Stats.Type.CorruptionAP, out var value);
			return value;
		}

		/// <summary>
		/// Applies modifiers in fixed order. For example: base 3, Berserk gives 6, Speed 1 gives 7,
		/// Rally gives 8, GrappledByTotem halves it with integer division to 4, and Weaken gives 3.
		/// Tangled then forces 1 and Netted forces 0. Stunned returns 0 before any of this.
		/// </summary>
		public int GetMoveRange()
		{
			// Stunned characters can not move move
			if (HasEffectState(DataKeys.EffectStateType.Stunned)) {
				return 0;
			}

			effectSink.TryGetStat(Stats.Type.MoveRange, out var range);

			if (HasEffectState(DataKeys.EffectStateType.Berserk)) {
				range *= 2;
			}
			range += GetStat(Stats.Type.Speed);

			if (HasEffectState(DataKeys.EffectStateType.Rally)) {
                range += 1;
			} 
			if (HasEffectState(DataKeys.EffectStateType.GrappledByTotem)) {
				range = Mathf.Max(1, range / 2);
			}
			if (HasAnyEffectState(StatusEffectsConfig.effectsWeaken)) {
				range = Mathf.Max(1, range - 1);
			}
			if (IsTangled()) {
				range = 1;
			}
			if (HasEffectState(DataKeys.EffectStateType.Netted)) {
				range = 0;
			}
			return range;
		}
		
		/// <summary>
		/// Sets the base value directly, so it persists until SetVisionRangeToDefault restores the
		/// config value.
		/// </summary>
		public void SetVisionOverrideValue(int range) {
			SetStatBaseValue(Stats.Type.VisionRange, range);
		}

		public void SetVisionRangeToDefault() {
			SetStatBaseValue(Stats.Type.VisionRange, pieceConfig.VisionRange);
		}

		/// <summary>
		/// Returns the sink's success and logs a warning instead of throwing on failure. The two
		/// setters below follow the same pattern.
		/// </summary>
		public bool SetStatBaseValue(Stats.Type stat, float baseValue)
		{
			if(effectSink.TrySetStatBaseValue(stat, baseValue))
			{
				return true;
            }
			Debug.LogWarning("Failed to set stat " + stat.ToString() + " to unscaled baseValue " + baseValue.ToString());
			return false;
		}

		public bool SetStatMaxValue(Stats.Type stat, int newMax) {
            if (effectSink.TrySetStatMaxValue(stat, newMax))
            {
                return true;
            }
            Debug.LogWarning("Failed to set stat " + stat.ToString() + " max to new max value to " + newMax.ToString());
            return false;
        }

		/// <summary>
		/// Takes raw scaled value and updates the stat. E.g. a healthpotion will be 2000
		/// </summary>
		/// <param name="stat"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool SetStatAbsoluteValue(Stats.Type stat, int value)
		{ 
			if (effectSink.TrySetStatScaled(stat, value))
			{
				return true;
            }
			Debug.LogWarning("Failed to set stat " + stat.ToString() + " to " + value.ToString());
			return false;
		}

		/// <summary>
		/// Replaces the inventory with a synced one and notifies listeners if it changed
		/// </summary>
		/// <param name="newInventory"></param>
		public void SetInventory(Inventory newInventory)
		{
			// A null current inventory counts as changed only when the new one is non-null.
			// Otherwise Inventory.Equals decides. The log line runs before the assignment, so it
			// prints old and new side by side.
			bool dataChanged = false;
			if (inventory != null)
            {
				dataChanged = !inventory.Equals(newInventory);
			}
            else if (newInventory != null)
            {
				dataChanged = true;
            }

			RG.Log("inv", $"Piece {characterClass} got synced inventory! Changed: {dataChanged}\n   new: {newInventory}\n    old: {inventory}");
			inventory = newInventory;
			if (dataChanged)
			{
				OnInventoryChanged?.Invoke(networkID);
			}
		}

		/// <summary>
		/// Card powder is notified only when the subtraction succeeded.
		/// </summary>
		public bool TryUseActionPoints(int amount, PieceAndTurnController pieceAndTurnController) {
			var isSubtracted = effectSink.TrySubtractActionPoints(amount);
			if (isSubtracted)
			{
				pieceAndTurnController.CardPowder.OnPlayerUsedActionPoint();	
			}

			return isSubtracted;
		}
		
		public void TickEffects(StatusEffectsConfig.TickWhen tickWhen) {
			effectSink.Tick(tickWhen);
		}
		
        /// <summary>
        /// Restores the action points of the piece when its turn begins.
        /// </summary>
        public void RestoreActionPoints()
		{
			// Worked example: 2 per turn, plus ExtraAction gives 3. CorruptedRage on a non-PVP
			// Team.Two piece gives 4. One point spent out of turn by the AI gives 3. In PVP or on
			// Team.One, rage subtracts 1 instead. The out-of-turn count is reset to 0 so it is
			// charged only once.
			int apRestoreValue = ActionPointsPerTurn;
			attacksThisTurn = 0;
			
			if (HasEffectState(DataKeys.EffectStateType.ExtraAction) ) 
			{
				apRestoreValue++;
			}

			bool isInCorruptedRage = HasEffectState(DataKeys.EffectStateType.CorruptedRage);
			if (isInCorruptedRage) {
				if (GameHub.GetGameMode == GameHub.GameMode.PVP || Team == Team.One) {
					apRestoreValue -= 1;
                }
                else if (Team == Team.Two) {
					apRestoreValue += 1;
                }
			}

			int lessAPThanNormalForNextTurn = pieceAI?.memory.ActionPointsConsumedOutOfTurn ?? 0;
			apRestoreValue -= lessAPThanNormalForNextTurn;
			pieceAI?.memory.SetActionPointsConsumedOutOfTurn(0);
			effectSink.TrySetStatBaseValue(Stats.Type.ActionPoints, apRestoreValue);

			// Only players and bots get the rage bonus point tracked separately in CorruptionAP.
			if (IsPlayer() || IsBot()) {
				effectSink.TrySetStatBaseValue(Stats.Type.CorruptionAP, isInCorruptedRage ? 1 : 0);
			}
		}

		public void ClearDamageDuringRound() {
			pieceAI?.memory.ClearDamageReceivedDuringRound();
		}

		public void TryAddTileEffectsAppliedCounter(int amount) {
			effectSink.TryAddTileEffectsAppliedCounter(amount);
		}

		/// <summary>
		/// Damage immunity silently rejects the listed effects. Effect immunity rejects with a
		/// golden text unless this is a prop or either config skips the notice. In PVP, stealth
		/// effects are added without showing when this piece is not on the local player's team.
		/// Returns true once the effect is handed to the sink.
		/// </summary>
		public bool EnableEffectState(DataKeys.EffectStateType effectState, int overrideDuration = -1)
		{
			if (IsImmuneToDamage()) {
				foreach (var effect in StatusEffectsConfig.effectsBlockedByInvincibility)
				{
					if (effectState == effect)
					{
						return false;
					}
				}
			}
			if (IsImmuneToStatusEffect(effectState)) {
				var toString = StatusEffectsConfig.GetLocalizedImmuneToString(effectState);
				var configSkipNotification = pieceConfig.skipsImmuneToStatusEffectNotification ||
				                             CommonRegistry.Instance.effectConfigs.GetEffectConfig(effectState).skipNotificationOnResist;
				if(!IsProp() && !configSkipNotification)
					Notification.ShowGoldenText(this, GameObject, toString);
				return false;
			}

			var showOnSelfHandled = true;
			if (GameHub.GetISPVP)
			{
				var isInvokedOnClientTeam = Team == PlayerHub.GetPlayerTeam(PlayerHub.MyPlayerID);
				// For PVP handle stealthed notification (and others?) to not be seen on the enemy team
				showOnSelfHandled = isInvokedOnClientTeam || (effectState != DataKeys.EffectStateType.Stealthed && effectState != DataKeys.EffectStateType.PVPStealthed);
			}

			effectSink.AddStatusEffect(effectState, overrideDuration, shouldShowEffect: showOnSelfHandled);
			return true;
		}
		
		public void EnableEffectStates(IEnumerable<DataKeys.EffectStateType> effects)
		{
			foreach (var effectState in effects)
			{
				EnableEffectState(effectState);
			}
		}

		public void DisableEffectState(DataKeys.EffectStateType effectState)
		{
			effectSink.RemoveStatusEffect(effectState);
		}
		
		public void DisableEffectStates(IEnumerable<DataKeys.EffectStateType> effects)
		{
			foreach (var effectState in effects)
			{
				DisableEffectState(effectState);
			}
		}
		
		public void SetIsDowned(bool isDowned, PieceAndTurnController pieceAndTurnController, Piece sourcePiece = null, DataKeys.AbilityKey sourceAbility = DataKeys.AbilityKey.Invalid)
		{
			// The animation runs before the no-change check, so it is applied even when the state
			// is unchanged or the downing is refused below.
			GetPieceInternalAssets()?.AnimateIsDowned(isDowned);
			
			var wasDowned = IsDowned();
			if (isDowned == wasDowned) {
				return;
			}

			if (isDowned)
			{
				effectSink.TryGetStat(Stats.Type.DownedCounter, out var downedCounter);
				effectSink.TryGetStatMax(Stats.Type.DownedTimer, out var maxDownTimeCounter, 3);
				// Remaining rounds are the timer ceiling minus earlier downings. With ceiling 3
				// and counter 1 this gives 2. Once the counter reaches 3 the result is 0, and the
				// piece is not downed.
				var downedTimerValue = (maxDownTimeCounter - downedCounter);
				if (downedTimerValue <= 0)
                {
					return;
				}
				effectSink.AddStatusEffect(DataKeys.EffectStateType.Downed, downedTimerValue, shouldShowEffect: true);
				effectSink.TrySetStatBaseValue(Stats.Type.DownedTimer, downedTimerValue); // Sets the amount of rounds needed to until "dead"
				if (GameHub.GetGameMode != GameHub.GameMode.PVP)
				{
					effectSink.TrySetStatBaseValue(Stats.Type.DownedCounter, downedCounter + 1); // Increment the how many rounds "down" the creature is -  So the more times the player knocks it out in middle of a round the less time in rounds the creature has to be eliminated
				}
				
				if (GameHub.GetGameMode == GameHub.GameMode.PVP && IsPlayer()) {
					if (pieceAndTurnController.PieceBelongsToMe(networkID))
					{
						MotherbrainAudio.PVPPlayYourHeroIsDowned(networkID);
					}
					else
					{
						MotherbrainAudio.PVPPlayAHeroIsDowned(networkID);
					}
				}
				
				TileHighlightController.NPCInteractRangeHighLight.Clear();
				
				// Send additional haptics for PlayStation 5 triggers when we get knocked down
				if (MotherbrainGlobalVars.IsRunningOnPlayStation5 && pieceAndTurnController.PieceBelongsToMe(networkID)) { 
					// The non-VR PlayStation 5 build uses a knob haptic, while other PlayStation 5
					// setups use a trigger pulse. Nothing plays if the shared module is null.
					HapticId hapticId = MotherbrainGlobalVars.SelectedPlatform == MotherbrainPlatform.NonVrPlayStation5 ? 
						HapticId.KnobStep2 : HapticId.TriggerPulse2;
					pieceHapticModule?.Play(HapticHand.Unspecified, hapticId, false);
				}
			}
			else 
			{
				// Reviving removes Downed but leaves DownedCounter, so the next downing is
				// shorter.
				DisableEffectState(DataKeys.EffectStateType.Downed);
				TileHighlightController.Instance.UpdateNPCInteractOutline();
				
				MotherTracker.TrackRevive(this, sourcePiece, sourceAbility);
			}
			
            // Call after effect, as this might change actionpoints
            if (pieceAndTurnController.IsCurrentPiece(networkID)) {
                TileHighlightController.Instance.UpdatePlayerMoveOutline(this);
            }
		}

		public bool HasAnimationParameter(string trigger)
		{
			return GetPieceInternalAssets()?.HasAnimationParameter(trigger) ?? false;
		}
		
		public void TriggerPieceAnimation(string trigger)
		{
			GetPieceInternalAssets()?.TriggerPieceAnimation(trigger);
		}

		public void SetAnimationIsActive(bool isActive)
		{
			GetPieceInternalAssets()?.SetAnimationIsActive(isActive);
		}
		
		public void SetAnimationBool(string name, bool value)
		{
			GetPieceInternalAssets()?.SetAnimationBool(name, value);
		}

		public void SetAnimationInt(string name, int value)
		{
			GetPieceInternalAssets()?.SetAnimationInt(name, value);
		}
		
		public void SetAnimationFloat(string name, float value)
		{
			GetPieceInternalAssets()?.SetAnimationFloat(name, value);
		}
		
		public void AnimateWobble() {
			// Wobbles only when the piece was not overkilled or the config forces the animation.
			// The -1 defaults are irrelevant because a missing stat throws.
			if (effectSink.TryGetStat(Stats.Type.Overkilled, out var overkilled, -1)) {
				if (effectSink.TryGetStat(Stats.Type.OverrideOverkillAnimation, out var override_Overkilled, -1)) {
					if (overkilled == 0 || override_Overkilled == 1) {
						GetPieceInternalAssets()?.AnimateWobble();
                    }
				}
				else {
					throw new Exception("Failed to get OverrideOverkillAnimation stat on piece when attempting to determine if to wobble piece or not!");
				}
			}
			else {
				throw new Exception("Failed to get Overkilled stat on piece when attempting to determine if to wobble piece or not!");
			}
		}
		
		public bool HasAnyEffectState(params DataKeys.EffectStateType[] effects)
		{
			return effectSink.HasAnyEffectState(effects);
		}

		public bool HasEffectState(DataKeys.EffectStateType effectState)
		{
			return effectSink.HasEffectState(effectState);
		}

		/// <summary>
		/// Increases amount of gold by the input amount
		/// </summary>
		/// <param name="amount"></param>
		public void AddGold(int amount)
		{
			inventory.AddGold(amount);
			OnInventoryChanged?.Invoke(networkID);
		}

		public int GetGoldAmount() {
			return inventory.GoldAmount;
		}

		/// <summary>
		/// Removes cards from inventory
		/// </summary>
		/// <param name="abilityKey"></param>
		public void TryRemoveFromInventory(DataKeys.AbilityKey abilityKey) {
			inventory.RemoveFromInventory(abilityKey);
			OnInventoryChanged?.Invoke(networkID);
		}

		/// <summary>
		/// Field order here must match Deserialize exactly. The AI memory and NPC blocks are
		/// conditional on config flags, so the reader must resolve the same config for
		/// boardPieceId. The raw team is written, not the confused one. As a side effect,
		/// spawnRotation is refreshed from the GameObject's current yaw, or 0 without one.
		/// </summary>
		public void SerializeTo(GameStateBinaryWriter binaryWriter)
        {
			binaryWriter.Write(networkID);
			binaryWriter.Write((int)boardPieceId);
			binaryWriter.Write(StaticPieceHash);

			binaryWriter.Write(PlayerSpawnedIndex);
			binaryWriter.Write(ActionPointsPerTurn);
			binaryWriter.Write((int)pieceVisualState.data);
			binaryWriter.Write((int)team);
			
			
			binaryWriter.Serialize(gridPos);
			
			// Constant reference, so we can just keep using the existing variable when reading.
			binaryWriter.Serialize(inventory);
							
			binaryWriter.Serialize(effectSink);
			
			if (pieceAI != null) {
				binaryWriter.Serialize(pieceAI.memory);
			}

			// Remember spawn direction to retain rotation within each floor 
			var go = this.GameObject;
			spawnRotation = go == null ? 0 : Mathf.RoundToInt(go.transform.rotation.eulerAngles.y);
			binaryWriter.Write(spawnRotation);
			binaryWriter.Write(LastAttackerPhotonID);
			binaryWriter.Write(KillerPhotonID);
			binaryWriter.Write(AttackCount);

			if (IsNPC()) {
				binaryWriter.Serialize(MyNPCState);
			}

			// Store bought cards by index so the hero can't buy the same card multiple times
			SerializerHelpers.DictionarySerializer<int, List<int>> purchasedSerializer = new SerializerHelpers.DictionarySerializer<int, List<int>>(SerializerHelpers.IntSerializer.Instance, new SerializerHelpers.ListSerializer<int>(SerializerHelpers.IntSerializer.Instance));
			purchasedSerializer.Serialize(binaryWriter, purchasedCardIndicesPerFloorIndex);
		}

		public static Piece Deserialize(BinaryReader binaryReader, IPieceConfigProvider pieceConfigProvider)
        {
			// Starts from an empty piece; the CreatePiece stats are never built, because
			// effectSink is replaced from the stream.
			var piece = new Piece();
			piece.networkID = binaryReader.ReadInt32();
            
			piece.boardPieceId = (DataKeys.BoardPieceId)binaryReader.ReadInt32();
			// The config must be bound before pieceAI is read below, since that property queries
			// the config flags.
			piece.pieceConfig = pieceConfigProvider.GetPieceConfig(piece.boardPieceId, MotherbrainGlobalVars.CurrentConfig);

			piece.StaticPieceHash = binaryReader.ReadInt32();

			piece.PlayerSpawnedIndex = binaryReader.ReadUInt32();
			
			piece.ActionPointsPerTurn = binaryReader.ReadInt32();
			// No handler is registered yet, so this only stores the state.
			piece.SetPieceVisualState(new BoardPiece.PieceVisualState((BoardPiece.PieceVisualStateFlag)binaryReader.ReadInt32()));
			
			piece.team = (Team)binaryReader.ReadInt32();
			
			piece.gridPos = TileRect.Deserialize(binaryReader);
			piece.inventory = Inventory.Deserialize(binaryReader);
			piece.effectSink = EffectSink.Deserialize(binaryReader);
	
			if (piece.pieceAI != null) {
				piece.pieceAI.memory.ReadFrom(binaryReader);
			}

			piece.spawnRotation = binaryReader.ReadInt32();
			piece.LastAttackerPhotonID = binaryReader.ReadInt32();
			piece.KillerPhotonID = binaryReader.ReadInt32();
			piece.AttackCount = binaryReader.ReadInt32();

			// The NPC object has to exist before its state can be read, and GetNPCType may throw
			// here for a malformed config.
			piece.InstantiateNPCClassIfNeeded();
			if (piece.IsNPC()) {
				piece.MyNPCState.DeserializeFrom(binaryReader);
            }

			SerializerHelpers.DictionarySerializer<int, List<int>> purchasedSerializer = new SerializerHelpers.DictionarySerializer<int, List<int>>(SerializerHelpers.IntSerializer.Instance, new SerializerHelpers.ListSerializer<int>(SerializerHelpers.IntSerializer.Instance));
			piece.purchasedCardIndicesPerFloorIndex = purchasedSerializer.Deserialize(binaryReader);
			
			return piece;
		}

		/// <summary>
		/// Mutates prevPiece first. It clears DownedCounter and new-level effects, raises health
		/// below 5 to 5 (2 becomes 5, 8 stays), drops the Key effect and sets AP to 2. It then
		/// round-trips inventory and effect sink through a memory stream, so this piece gets
		/// independent copies. The inventory is replaced, while the effect sink is rebuilt in
		/// place.
		/// </summary>
		public void TransferDataFromPiece(Piece prevPiece)
		{
			// Serialize the inventory and stats of the prevPiece into a memory buffer
			MemoryStream stream = new MemoryStream();
			BinaryWriter binaryWriter = new BinaryWriter(stream);			

			prevPiece.effectSink.TrySetStatBaseValue(Stats.Type.DownedCounter, 0);
			prevPiece.effectSink.ClearStatusEffectsOnNewLevel();
			if (prevPiece.GetHealth() < 5)
			{
				prevPiece.effectSink.TrySetStatBaseValue(Stats.Type.Health, 5);
			}
			if (prevPiece.HasEffectState(DataKeys.EffectStateType.Key))
			{
				prevPiece.DisableEffectState(DataKeys.EffectStateType.Key);
			}

			prevPiece.effectSink.TrySetStatBaseValue(Stats.Type.ActionPoints, 2);
			GameStateBinaryWriter writer = GameStateBinaryWriter.GetDecoratedWriter(binaryWriter);			
			writer.Serialize(prevPiece.inventory);
			writer.Serialize(prevPiece.effectSink);

			// Read from the memory buffer & store in this piece
			stream.Seek(0, SeekOrigin.Begin);
			BinaryReader binaryReader = new BinaryReader(stream);
			
			inventory = Inventory.Deserialize(binaryReader);
			effectSink.ReconstructFrom(binaryReader);
	
			PlayerSpawnedIndex = prevPiece.PlayerSpawnedIndex;
			team = prevPiece.team;

			effectSink.SyncStatusEffectsToController();

			// The visual-only confusion is re-enabled through EnableEffectState after the stream
			// copy.
			if (prevPiece.HasEffectState(DataKeys.EffectStateType.ConfusedPermanentVisualOnly)) {
				EnableEffectState(DataKeys.EffectStateType.ConfusedPermanentVisualOnly, -1);
			}

			// AI memory carries over only when both pieces have an AI.
			if (prevPiece.pieceAI != null && this.pieceAI != null) {
				pieceAI.memory.TransferDataFromPiece(prevPiece.pieceAI.memory);
			}

            // Cleanup
            try
            {
				binaryWriter.Dispose();
            }
            catch (Exception)
            {
				
            }
		}
        
		/// <summary>
		/// The default is returned when the sink has no such stat. Only the value is kept, not
		/// whether the stat existed.
		/// </summary>
		public int GetStat(Stats.Type stat, int defaultValue = 0) {
			effectSink.TryGetStat(stat, out var value, defaultValue);
			return value;
		}

		public int GetStatMax(Stats.Type stat, int defaultValue = 0) {
			effectSink.TryGetStatMax(stat, out var value, defaultValue);
			return value;
		}

		public int GetMaxArmor(int defaultValue = 0)
		{
			return GetStatMax(Stats.Type.Armor, defaultValue);
		}

		public int GetMaxMagicArmor(int defaultValue = 0)
		{
			return GetStatMax(Stats.Type.MagicArmor, defaultValue);
		}
		
		public int GetMaxBarkArmor(int defaultValue = 0)
		{
			return GetStatMax(Stats.Type.BarkArmor, defaultValue);
		}

		public int GetMaxHealth(int defaultValue = 0)
		{
			return GetStatMax(Stats.Type.Health, defaultValue);
		}

		public void UpdateReconnectedPieceWithNewPhotonId(int newPhotonId)
		{
			// DebugString keeps the old id if ToString already ran.
			this.networkID = newPhotonId;
		}

		public override string ToString()
		{
			// Single-tile pieces print only their corner; larger ones print the whole rect.
			var pos = gridPos.IsOneByOne ? gridPos.min.ToString() : gridPos.ToString();
			
			DebugString ??= $"Piece ({networkID}) {boardPieceId}, pos: ";
			
			return $"{DebugString} {pos} , spawnCounter: {PlayerSpawnedIndex}";
		}
		
		/// <summary>
		/// Lets outside code raise the event for a piece. A null piece is ignored.
		/// </summary>
		public static void InvokeOnInventoryChanged(Piece piece)
		{
			if (piece == null)
			{
				return;
			}
			
			OnInventoryChanged?.Invoke(piece.networkID);
		}

		public void OnPieceRemovedFromGame() {
			MyNPC?.OnBoardPieceRemovedFromGame();
		}

		void InstantiateNPCClassIfNeeded() {
			// Chooses the role class from GetNPCType. That call throws first for malformed
			// configs, so the default branch is reached only if an NPC type lacks a case here.
			if (pieceConfig.HasPieceType(DataKeys.PieceType.NPC)) {
				NPCType npcType = GetNPCType();
				switch (npcType) {
					case NPCType.LevelMerchant: MyNPC = new LevelMerchant(); break;
					case NPCType.Sellsword: MyNPC = new Sellsword(); break;
					case NPCType.Beggar: MyNPC = new Beggar(); break;
					case NPCType.Villager: MyNPC = new Villager(); break;
					case NPCType.LoreDispenser: MyNPC = new LoreDispenser(); break;
					default: throw new Exception($"Trying to assign an NPC class to piece of type {boardPieceId} which has the invalid NPC type {npcType}! Either makes sure the type is tied to a proper NPC class or fix the npc type of the piece!");
				}
			}
		}

		public List<int> GetPurchasedCardIndices(int currentFloorIndex) {
			// The first request for a floor stores an empty list. The returned list is the stored
			// one, so adding to it records a purchase.
			if (!purchasedCardIndicesPerFloorIndex.ContainsKey(currentFloorIndex)) {
				purchasedCardIndicesPerFloorIndex[currentFloorIndex] = new List<int>();
			}
			return purchasedCardIndicesPerFloorIndex[currentFloorIndex];
		}

		public void AddPurchasedCardIndex(int currentFloorIndex, int cardIndex) {
			GetPurchasedCardIndices(currentFloorIndex).Add(cardIndex);
		}
	}
}
