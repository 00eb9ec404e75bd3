/*
 * Defines the abstract, versioned save game that SaveGameManager writes to a slot, plus a plain
 * holder for save summary data. The constructor stamps the subclass's Version into the serialized
 * fileVersion. Save turns the object into JSON, hashes that plain text, XORs it with the shared
 * key and stores it, returning the hash for the slot index. RestoreGameState runs in a fixed
 * order: local hero, other clients' heroes, allies, card powder, game hub, then turn order, with
 * most steps left as empty hooks for subclasses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boardgame.Achievements;
using Boardgame.BoardEntities;
using Boardgame.LevelLoading;
using Boardgame.Networking;
using DataKeys;
using Photon.Pun;
using Photon.Realtime;
using Prototyping;
using UnityEngine;

namespace Boardgame
{
	[Serializable]
	public abstract class BaseSaveGame
	{
		/// <summary>
		/// Serialized copy of Version taken at construction; Load replaces it with whatever the
		/// JSON holds.
		/// </summary>
		public int fileVersion;
		public abstract long GameID { get; }

		public abstract BaseSaveGame CreateNewInstance();

		public abstract bool VerifyContents();

		/// <summary>
		/// The manager indexes its version list with this value, so each subclass's Version must
		/// equal its position in that list; the base -1 is rejected by the loader.
		/// </summary>
		public virtual int Version { get { return -1; } }

		public BaseSaveGame()
		{
			// Virtual call from the base constructor: the override runs before any derived
			// constructor body, so it must not depend on derived instance state.
			fileVersion = Version;
		}

		public virtual int MyPieceCount { get { return 1; } }
		public virtual LevelSequence LevelSequence { get { return null; } }
		public virtual int CurrentLevelIndex { get { return 0; } }
		public virtual float CardPowder { get { return 0; } }

		public virtual void PrepareSaveData(PieceAndTurnController pieceAndTurnController, LevelManager levelManager, DemeoAchievements demeoAchievements)
		{

		}

		public string Save(string path)
		{
			// The hash covers the unencrypted JSON; the loader decrypts first and compares against
			// this same plain-text hash.
			var json = JsonUtility.ToJson(this, true);
			var jsonHash = SaveGameManager.GenerateHashFromString(json);

			SaveGameManager.SaveToStorage(path, SaveGameManager.EncryptDecrypt(json, SaveGameManager.SECRET_KEY));
			return jsonHash;
		}

		public virtual void Load(string json)
		{
			// Expects JSON already run back through EncryptDecrypt; fields absent from the JSON
			// keep their current values.
			JsonUtility.FromJsonOverwrite(json, this);
		}

		public virtual bool UpgradeSave(BaseSaveGame saveToUpgrade)
		{
			// Compares the types' Version, not the loaded fileVersion: a Version 3 instance
			// accepts a Version 2 or Version 0 save. The base copies no data, so overrides must
			// carry fields across.
			return saveToUpgrade.Version == Version - 1 || saveToUpgrade.Version == 0;
		}

		public virtual void RestoreGameState(LevelManager levelManager, BoardModel boardModel, PieceSpawner pieceSpawner, ReconnectController reconnectController, PieceAndTurnController pieceAndTurnController, GameStateMachine gameStateMachine, DemeoAchievements demeoAchievements)
		{
			if (PlayerHub.MyPlayerID == PlayerId.Invalid)
			{
				return;
			}

			SpawnMyHeroPiece(levelManager, boardModel, pieceSpawner, pieceAndTurnController, gameStateMachine);
			SpawnClientHeroPieces(levelManager, boardModel, pieceSpawner, reconnectController, pieceAndTurnController);
			RestoreAllyCreatures(levelManager, boardModel, pieceSpawner, pieceAndTurnController);

			pieceAndTurnController.CardPowder.Reset(false);
			pieceAndTurnController.CardPowder.SetSyncedValue(CardPowder);

			RestoreGameHub();
			// Runs last so the turn order covers every creature spawned by the steps above.
			ResetTurns(pieceAndTurnController);
		}

		public virtual void SpawnMyHeroPiece(LevelManager levelManager, BoardModel boardModel, PieceSpawner pieceSpawner, PieceAndTurnController pieceAndTurnController, GameStateMachine gsm)
		{
			
		}

		protected virtual void SpawnClientHeroPieces(LevelManager levelManager, BoardModel boardModel, PieceSpawner pieceSpawner, ReconnectController reconnectController, PieceAndTurnController pieceAndTurnController)
		{
			
		}

		protected virtual void RestoreHeroStates(Piece heroBoardPiece, int indexInSave)
		{
			RestoreStatsForPlayerHero(heroBoardPiece, indexInSave);
			RestoreInventoryForPlayerHero(heroBoardPiece, indexInSave);
		}
		
		protected virtual void RestoreAllyCreatures(LevelManager levelManager, BoardModel boardModel, PieceSpawner pieceSpawner,
			PieceAndTurnController pieceAndTurnController)
		{

		}

		protected virtual void RegisterAndRemoveDisconnectedPlayerPieces(ReconnectController reconnectController, PieceAndTurnController pieceAndTurnController, string playerAccountId, List<Piece> spawnedPieces, string levelWhenDisconnected)
		{
			// The pieces are recorded against the account and level, then each is dropped from the
			// turn controller by network id.
			reconnectController.AddDisconnectedPlayer(playerAccountId, spawnedPieces, levelWhenDisconnected);

			foreach (Piece p in spawnedPieces)
			{
				pieceAndTurnController.OnPieceRemoved(p.networkID);
			}
		}
		
		protected virtual void RestoreStatsForPlayerHero(Piece heroBoardPiece, int indexInSave)
		{

		}

		protected virtual void RestoreInventoryForPlayerHero(Piece heroBoardPiece, int indexInSave)
		{
			
		}

		public virtual void RestoreGameHub()
		{

		}

		public virtual SaveFileMetaDataCollector GetMetaDataFromSaveFile()
		{
			return null;
		}

		public virtual void ResetTurns(PieceAndTurnController pieceAndTurnController)
		{
			// Ordering by a bool puts false first, so non-players precede players and, within each
			// group, non-bots precede bots; LINQ ordering is stable, so ties keep the controller's
			// order.
			Piece[] creaturesSortedByIdAndNetworkId = pieceAndTurnController.GetPieces(x => x.IsCreature())
				.OrderBy(p => p.IsPlayer()).ThenBy(b => b.IsBot()).ToArray();
			int count = creaturesSortedByIdAndNetworkId.Length;

			if (count == 0)
				return;

			List<int> playerNetworkIds = new List<int>();
			for (int i = 0; i < count; i++)
			{
				if (creaturesSortedByIdAndNetworkId[i].IsPlayer())
				{
					playerNetworkIds.Add(creaturesSortedByIdAndNetworkId[i].networkID);
				}
			}

			// Player ids are passed in sorted order; the second argument is the first sorted
			// creature, a non-player whenever one exists.
			pieceAndTurnController.RearrangePlayerPieceTurnOrder(playerNetworkIds.ToArray(), creaturesSortedByIdAndNetworkId[0].networkID);
		}
	}

	public class SaveFileMetaDataCollector
	{
		public static readonly SaveFileMetaDataCollector Empty = new SaveFileMetaDataCollector();
		
		public struct PlayerMetaData
		{
			public string nickname;
			public BoardPieceId pieceId;
			public int gold;
		}

		public PlayerMetaData[] playerMetaData;
		public int totalGameDuration;
		public int currentLevelIndex;
		public GameConfigType gameConfig;
		public LevelSequence.ControlType controlType;
		public GameHub.GameMode gameMode;
	}
}
