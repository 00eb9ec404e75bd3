/*
 * Turns spawn settings into Piece models, registers them with the piece-and-turn controller, and
 * builds or binds their GameObjects. New pieces get a network ID (only the master client may
 * allocate one), and a prefab is instantiated under the spawn root set by SetLevelSpawnRoot.
 * Static board pieces already in the level are bound to their model instead of instantiated. Every
 * object made or bound here gets a NetworkedObject marker, and Destroy refuses objects without it.
 */
using Fidelity.UnityMisc;
using Boardgame.BoardPiece;
using DataKeys;
using Data;
using Data.GameData;
using Photon.Pun;
using UnityEngine;
using System.Collections.Generic;
using Prototyping;
using System;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.AI;
using InspectorToolkit;
using static Boardgame.LevelSequence;

namespace Boardgame
{
    public class PieceSpawner : StartupBehaviour
    {
		private const string LOG_TAG = "PieceSpawner";
		/// <summary>
		/// Marker for objects created or bound by this spawner. For instantiated pieces
		/// prefabInstance holds the source prefab; for static board pieces it holds the level
		/// object itself.
		/// </summary>
		public class NetworkedObject : MonoBehaviour
		{
			[HideInInspector]
			public GameObject prefabInstance;
		}

        /// <summary>
        /// Parent for instantiated pieces, supplied through SetLevelSpawnRoot; if it was never set,
        /// Instantiate gets a null parent.
        /// </summary>
        private Transform parentToSpawnInto;

        public override void InternalSetup()
        {
        }

		public override void Init()
		{

        }

		/// <summary>
		/// Throws on any client that is not the master, so spawning without a preset network ID
		/// only works on the master client.
		/// </summary>
		public static int AllocateNetworkIdentifier()
		{
			if (PhotonNetwork.IsMasterClient == false)
			{
				throw new System.Exception("Cannot allocate network identifiers if not master client");
			}

			return NetworkIDController.GenerateNetworkID();
		}

		/// <summary>
		/// The model is created and added to the controller before its GameObject is instantiated,
		/// and the spawn effect then runs on that instantiated object.
		/// </summary>
		public Piece SpawnNewPiece(PieceSpawnSettings spawnSettings, Piece transferPiece = null)
        {
			// If no network id is given, allocate one
            if (!spawnSettings.NetworkID)
			{
				spawnSettings.SetNetworkId(AllocateNetworkIdentifier());
			}

            Piece piece = CreatePieceInternal(spawnSettings);

			// A transferred piece takes its data from the old piece and skips the player spawn
			// index, which only fresh player pieces receive.
			if (transferPiece != null)
			{
				piece.TransferDataFromPiece(transferPiece);
			}
			else if (piece.IsPlayer())
			{
				piece.PlayerSpawnedIndex = gameContext.pieceAndTurnController.GetPlayerSpawnIndex();
			}

			gameContext.pieceAndTurnController.AddPiece(spawnSettings.playerId, piece);

			GameObject go = DoInstantiate(piece, spawnSettings.rotation, spawnSettings.playerId);

			if (spawnSettings.spawnParticleEffect != PieceSpawnSettings.SpawnParticleEffect.None)
			{
				// The effect plays in non-PvP games, or in PvP only when fog of war leaves the
				// piece visible, so hidden PvP spawns appear without it.
				bool isNotPvPPiece 			= GameHub.GetISPVP == false;
				bool isContactOrVisible 	= piece.GetPieceFogOfWar().IsVisible;

				// Only play spawn effect if piece should be visible
				if(isNotPvPPiece || isContactOrVisible)
					PieceSpawnEffect.ApplySpawnEffect(spawnSettings.spawnParticleEffect, piece, go, gameContext);
			}

			// A Downed status set by the spawn settings in CreatePieceInternal is applied through
			// SetIsDowned once the GameObject exists.
			if (piece.HasEffectState(EffectStateType.Downed))
			{
				piece.SetIsDowned(true, gameContext.pieceAndTurnController);
			}

			IfWarlockMinionSetLevelVisuals(piece);

			// A free action on wake-up runs the AI's plan at once, sending each planned event to
			// the serializable event queue in plan order.
			if (piece.pieceAI != null && spawnSettings.FreeActionOnWakeUp)
			{
				var events = piece.pieceAI.CreatePlan(piece, gameContext.pieceAndTurnController, gameContext.boardModel, gameContext.levelManager);
				var evQueue = SerializableEventQueue.GetInstance();

				for(int i = 0; i < events.Length; i++)
				{
					evQueue.SendEventRequest(events[i]);
				}
			}

			gameContext.pieceAndTurnController.InvokeMyPieceSpawned(spawnSettings.playerId);
			MotherTracker.TrackUnitSpawned(piece);
			return piece;
		}

		/// <summary>
		/// Binds a GameObject already placed in the level to a new model. Its hash, built from the
		/// object and board piece id, is stored on the piece so CreateGameObjectFromPiece can find
		/// the same object again.
		/// </summary>
		public void ProcessStaticBoardPiece(PieceSpawnSettings spawnSettings, GameObject go)
		{
            if (!spawnSettings.NetworkID)
			{
				spawnSettings.SetNetworkId(AllocateNetworkIdentifier());
			}

			AssembleBoardPiece assemble 	= Find.ComponentOnGameObject<AssembleBoardPiece>(this, go);
			int hash 						= StaticBoardPiece.GetHash(go, spawnSettings.boardPieceId);

            Piece piece 					= CreatePieceInternal(spawnSettings, hash);
			gameContext.pieceAndTurnController.AddPiece(spawnSettings.playerId, piece);

			ProcessStaticBoardPieceInternal(assemble, piece);
			gameContext.pieceAndTurnController.InvokeMyPieceSpawned(spawnSettings.playerId);
		}

        public void CreateGameObjectFromPiece(Piece piece)
        {
			CreateGameObjectFromPiece(piece, PlayerId.Invalid);
        }

       /// <summary>
       /// Rebuilds visuals for an existing model. Static pieces are looked up by their stored hash.
       /// A player piece passed PlayerId.Invalid has its player id resolved from its network ID.
       /// </summary>
       public void CreateGameObjectFromPiece(Piece piece, PlayerId playerId)
        {
            if (piece.IsStaticBoardPiece)
            {
                gameContext.levelManager.GetStaticBoardpieceFromHash(piece.StaticPieceHash, out GameObject go, out BoardPieceId id, out AssembleBoardPiece assemble);
                ProcessStaticBoardPieceInternal(assemble, piece);
                return;
            }

			float rot = piece.SpawnRotation;
			if (piece.IsPlayer() && (playerId == PlayerId.Invalid))
			{
				gameContext.pieceAndTurnController.TryGetPlayerIdFromPieceId(piece.networkID, out playerId);
			}

            DoInstantiate(piece, rot, playerId);
        }

        /// <summary>
        /// Builds the model from the piece config of the current config set, then applies the
        /// spawn-setting overrides in order. staticPieceHash stays 0 for pieces that are not
        /// static.
        /// </summary>
        private Piece CreatePieceInternal(PieceSpawnSettings spawnSettings, int staticPieceHash = 0)
        {
			PieceConfigData config = gameContext.gameDataAPI.GetPieceConfig(spawnSettings.boardPieceId, MotherbrainGlobalVars.CurrentConfig);
			Piece piece = Piece.CreatePiece(config, spawnSettings.boardPieceId, spawnSettings.networkID, spawnSettings.pos, (int)spawnSettings.rotation, staticPieceHash, spawnSettings.Team, gameContext.hapticModule);

			// Only player pieces with a real network ID get their config abilities; in RatKing,
			// once CurrentFloorIndex is above 1, they also get a Torch.
			if (piece.networkID != -1 && piece.IsPlayer())
			{
				AddAbilitiesToPlayerPieceInventory(piece);
				if (GameHub.GameType == GameType.RatKing && GameHub.CurrentFloorIndex > 1)
				{
					piece.TryAddAbilityToInventory(AbilityKey.Torch, false);
				}
			}

			// Make use of levelsequence visionrange override
			if (piece.HasPieceType(PieceType.UpdateFogOfWar) && piece.HasPieceType(PieceType.UseLevelSequenceVisionRange))
			{
				// The level's vision override applies only when positive and only to pieces that
				// both update fog of war and use the level-sequence vision range.
				int overrideVal = gameContext.levelManager.GetVisionRangeOverride();
				if (overrideVal > 0)
				{
					piece.SetVisionOverrideValue(overrideVal);
				}
			}

			if (piece.ShouldUseAutoBalance() && !gameContext.levelManager.IsOnboarding)
			{
				// Balancing uses the number of player pieces registered at the moment this piece
				// is created.
				int nPlayers = gameContext.pieceAndTurnController.GetNumberOfPlayerPieces();
				AutoBalancingData balanceData = gameContext.commonRegistry.autoBalancingData;
				piece.SetAutoBalanceData(balanceData, nPlayers, spawnSettings.MaxHealthMultiplier);
			}

			// Explicit health and armor base values are set after auto-balancing has been applied.
			if (spawnSettings.SetHealth)
			{
				piece.SetStatBaseValue(Stats.Type.Health, spawnSettings.Health);
			}

			if (spawnSettings.SetArmor)
			{
				piece.SetStatBaseValue(Stats.Type.Armor, spawnSettings.Armor);
			}

			if (spawnSettings.HasInventory)
			{
				piece.SetInventory(spawnSettings.Inventory);
			}

			PieceAI pieceAI = piece.pieceAI;
			if (pieceAI != null && spawnSettings.BloodhoundEnabled)
			{
				pieceAI.memory.EnableBloodhound();
			}

			// AI is woken when the settings ask for it, and always in PVP mode.
			if (pieceAI != null && spawnSettings.WakeupOnSpawn)
			{
				pieceAI.memory.WakeUp();
			}

			if(pieceAI != null && GameHub.GetGameMode == GameHub.GameMode.PVP)
			{
				pieceAI.memory.WakeUp();
			}

			if (pieceAI != null && spawnSettings.AssociatedPieces != null)
			{
				pieceAI.memory.SetAssociatedPieces(spawnSettings.AssociatedPieces);
			}

			// A lifetime is added as a Duration stat only when aliveForRounds is positive.
			if (spawnSettings.aliveForRounds > 0)
			{
				piece.effectSink.AddStat(Stats.Type.Duration, spawnSettings.aliveForRounds, 0f, spawnSettings.aliveForRounds);
			}

			if (spawnSettings.HasStatusEffects)
			{
				foreach (EffectStateType status in spawnSettings.statusEffects)
				{
					piece.EnableEffectState(status);
				}
			}

			if (spawnSettings.visualState != PieceVisualState.Default)
			{
				piece.SetPieceVisualState(spawnSettings.visualState);
			}

			// An entry with data -1 removes that behaviour right away, and all other entries are
			// added in one call. For example, [(A, -1), (B, 0)] removes A and then adds B.
			if (piece.pieceAI != null && spawnSettings.HasAiBehaviours)
			{
				List<DataKeys.Behaviour> behavioursToAdd = new List<DataKeys.Behaviour>();
				for (int i = 0; i < spawnSettings.aiBehaviours.Count; i++)
				{
					DataKeys.Behaviour behaviour 		= spawnSettings.aiBehaviours[i].behaviour;

					if(spawnSettings.aiBehaviours[i].data == -1)
					{
						piece.pieceAI.RemoveBehaviour(behaviour);
					}
					else
					{
						behavioursToAdd.Add(behaviour);
					}
				}

				if(behavioursToAdd.Count > 0)
				{
					piece.pieceAI.AddBehaviour(config.Behaviours, behavioursToAdd);
				}
			}

			return piece;
        }

		/// <summary>
		/// Adds each ability in the piece config whose card config exists, passing whether the card
		/// is tagged Replenishing. Abilities with no card config are logged and skipped.
		/// </summary>
		public void AddAbilitiesToPlayerPieceInventory(Piece playerPiece)
		{
			foreach (AbilityKey abilityKey in playerPiece.GetPieceConfig().Abilities)
			{
				if (!gameContext.gameDataAPI.FindCardConfig(MotherbrainGlobalVars.CurrentConfig, abilityKey, out CardConfigData cardConfigData))
				{
					RG.LogWarn($"No CardConfig found for {abilityKey}.");
					continue;
				}

				playerPiece.TryAddAbilityToInventory(cardConfigData.Card, false, cardConfigData.HasTag(CardTag.Replenishing));
			}
		}

		/// <summary>
		/// Ignores null, and logs a warning instead of destroying any object that lacks the
		/// NetworkedObject marker.
		/// </summary>
		public static void Destroy(GameObject go)
		{
			if (go == null)
			{
				return;
			}

			if (Find.ComponentOrNull<NetworkedObject>(go) == null)
			{
				Debug.LogWarning("PieceSpawner asked to destroy a GameObject not created by itself, not destroying object: " + go, go);
				return;
			}

			UnityEngine.Object.Destroy(go);
		}

        public void SetLevelSpawnRoot(Transform parentToSpawnInto)
		{
			this.parentToSpawnInto = parentToSpawnInto;
		}

		/// <summary>
		/// Returns the stored prefab, the static object itself, or null for objects without the
		/// marker.
		/// </summary>
		public static GameObject GetPrefabTemplate(GameObject go)
		{
			NetworkedObject netObject = go.GetComponent<PieceSpawner.NetworkedObject>();
			if (netObject != null)
			{
				return netObject.prefabInstance;
			}

			return null;
		}

		/// <summary>
		/// A static piece whose model has network ID -1 has its level object destroyed and is not
		/// assembled. Otherwise the object is marked as its own template and assembled without a
		/// player.
		/// </summary>
		void ProcessStaticBoardPieceInternal(AssembleBoardPiece assemble, Piece piece)
		{
			GameObject go = assemble.gameObject;
			if (piece.networkID == -1)
			{
				UnityEngine.Object.Destroy(go);
				return;
			}

			NetworkedObject netObj 	= go.AddComponent<NetworkedObject>();
			netObj.prefabInstance 	= go;

			assemble.DoAssembleWithoutPlayer(piece, gameContext);
		}

		/// <summary>
		/// The position comes from the footprint's min tile. Pieces wider than one tile are shifted
		/// half a tile in x and z, so a min tile at local (3, 0, 5) gives (3.5, 0, 5.5). Only the x
		/// size is checked.
		/// </summary>
		GameObject DoInstantiate(Piece piece, float rotation, PlayerId playerId)
		{
			int photonId				= piece.networkID;
			BoardPieceId type			= piece.boardPieceId;
			Data.IntPoint2D tilePos		= piece.gridPos.min;

			GameObject prefab			= BoardPieceRegistry.Instance.GetPrefab(type);
			RG.Log(LOG_TAG, $"PieceSpawner.DoInstantiate {type}, photonId: {photonId}, using prefab: " + prefab.name);

			Vector3 localPos			= gameContext.boardModel.GetLocalPosForTile(tilePos);	
			RG.Log(LOG_TAG, $"Spawned piece {type} has tileSize {piece.gridPos.Size}");
			if (piece.gridPos.Size.x > 1)
			{
				string log				= $"Adjust 2x2 piece offset on {type}\nOld position {localPos}";
				localPos				+= new Vector3(0.5f, 0, 0.5f);
				log 					+= $", adjusted position {localPos}";
				RG.Log(LOG_TAG, log);
			}

			Vector3 localRot			= new Vector3(0, rotation, 0);
			GameObject go 				= Instantiate(prefab, localPos, Quaternion.Euler(localRot), parentToSpawnInto);
			// The object is named after the board piece type and network ID, for example "Type(nw
			// 42)".
			go.name						= type.ToString() + "(nw " + photonId.ToString() + ")";

			NetworkedObject netObj 		= go.AddComponent<NetworkedObject>();
			netObj.prefabInstance 		= prefab;

			AssembleBoardPiece assemble	= Find.ComponentOrNull<AssembleBoardPiece>(go);
			assemble.DoAssemble(piece, gameContext, playerId);

			// Level-entry setup and the board model update run only for prefabs that carry a
			// BoardPieceLevelEntry.
			BoardPieceLevelEntry levelEntry = Find.ComponentOrNull<BoardPieceLevelEntry>(go);
			if(levelEntry != null)
				levelEntry.SetupLevelEntriesAndUpdateBoardModel(gameContext.boardModel);

			// Cosmetics
			if (piece.IsPlayer() && PlayerHub.GetSlotForPlayer(playerId) != -1)
			{
				CosmeticHandler.ChangeCosmeticsForPiece(PlayerHub.GetPlayerCosmeticsForPlayer(playerId), piece.GameObject, piece);
			}

			IfWarlockMinionSetLevelVisuals(piece);

			return go;
		}

		/// <summary>
		/// A warlock minion throws if its AI memory has no associated piece, and takes its level
		/// from that piece's MinionLevel stat.
		/// </summary>
		void IfWarlockMinionSetLevelVisuals(Piece piece)
		{
			if (piece.boardPieceId == BoardPieceId.WarlockMinion)
			{
				if (!piece.pieceAI.memory.TryGetAssociatedPiece(gameContext.pieceAndTurnController, out Piece minionsAssociatedPiece))
				{
					throw new Exception("Warlock Minion has no associated piece");
				}

				minionsAssociatedPiece.effectSink.TryGetStat(Stats.Type.MinionLevel, out int currentMinionLevel);
				MinionHelper.SetMinionLevel(piece, gameContext.pieceAndTurnController, currentMinionLevel, true);
			}
		}
	}
}
