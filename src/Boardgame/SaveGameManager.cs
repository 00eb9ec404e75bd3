/*
 * Manages per-account save slots: an index recording each slot's save Version and the hash of its
 * save JSON, plus one save per slot. Everything is stored as XOR-transformed JSON, either as files
 * under the persistent data path or, when the platform flag is set, as gzip-compressed Base64
 * strings in PlayerPrefs. The constructor registers the known versions and loads or creates the
 * index. SaveToSlot writes the active save and then rewrites the index and its PlayerPrefs hash;
 * LoadFromSlot and GetSaveAtSlot check the hash, load with the slot's version and upgrade through
 * later ones. Slots 0-2 are multiplayer and 3-5 skirmish.
 */
using System;
using System.Collections.Generic;
using Boardgame.Achievements;
using Boardgame.BoardEntities;
using Boardgame.LevelLoading;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Photon.Realtime;
using Prototyping;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Boardgame
{
	public sealed class SaveGameManager
	{
		[Serializable]
		public class SaveSlotInfo
		{
			/// <summary>
			/// Per slot, the Version of the stored save, or -1 when empty; positions line up with
			/// saveSlotHexKeys.
			/// </summary>
			public List<int> saveSlots = new List<int>();
			/// <summary>
			/// SHA-256 hex of each slot's unencrypted save JSON, compared on every load.
			/// </summary>
			public List<string> saveSlotHexKeys = new List<string>();
		}

		public static SaveGameManager instance;
		
		/// <summary>
		/// Ordered so position equals Version, since loading indexes this list by the stored
		/// Version; the last entry creates new saves.
		/// </summary>
		private List<BaseSaveGame> saveVersions;

		/// <summary>
		/// Once set, SaveToSlot reuses it, so repeated saves write the same prepared data unless
		/// SetActiveSave runs again.
		/// </summary>
		public BaseSaveGame activeSave;

		public int currentSlot = -1;

		public SaveSlotInfo saveSlots; //available save slots

		public static string GetPlayerPrefsHashValue(string accountId)
		{
			return "PLAYERPREFSHASHVALUE" + accountId;
		}
		/// <summary>
		/// The account id is fetched on every access, so keys follow the current account.
		/// </summary>
		public string PlayerPrefsHashValue => GetPlayerPrefsHashValue(accountIdFetcher());
		public static string GetSavesInfoPathForAccount(string accountId)
		{
			return "savesInfo" + accountId + ".dmo";
		}
		private string SavesInfoPath => GetSavesInfoPathForAccount(accountIdFetcher());
		
		public static string GetSaveSlotPathForAccount(int slotIndex, string accountId)
		{
			// No separator is added: account "abc" and slot 4 give "saveabc4.dmo".
			return "save" + accountId + slotIndex + ".dmo";
		}
		private string GetSaveSlotPath(int slotIndex)
		{
			return GetSaveSlotPathForAccount(slotIndex, accountIdFetcher());
		}

		public const int MAX_MULTIPLAYER_SAVE_SLOTS = 3;
		public const int MAX_SKIRMISH_SAVE_SLOTS = 3;
		/// <summary>
		/// Applied by EncryptDecrypt to every character of stored JSON.
		/// </summary>
		public const int SECRET_KEY = 1338;
		private PieceAndTurnController pieceAndTurnController;
		private Func<string> accountIdFetcher;
		private LevelManager levelManager;
		private LevelSequenceConfiguration levelSequenceConfiguration;

		public SaveGameManager(PieceAndTurnController pieceAndTurnController, Func<string> accountIdFetcher, LevelSequenceConfiguration levelSequenceConfiguration, LevelManager levelManager, bool verifyHash)
		{
			RG.Log("SaveGameManager", "Account id: " + accountIdFetcher());
			RG.Log("SaveGameManager", "Application.persistentDataPath: " + Application.persistentDataPath);
			foreach (var f in Directory.GetFiles(Application.persistentDataPath))
			{
				RG.Log("SaveGameManager", "File: " + f);
			}

			this.pieceAndTurnController = pieceAndTurnController;
			this.accountIdFetcher = accountIdFetcher;
			this.levelSequenceConfiguration = levelSequenceConfiguration;
			this.levelManager = levelManager;

			saveVersions = new List<BaseSaveGame>();
			saveVersions.Add(new SaveGameV1());
			// Newest version last.
			saveVersions.Add(new SaveGameV2());

			for (int i = 0, c = saveVersions.Count; i < c; i++)
			{
				int version = saveVersions[i].Version;
			}

			// Find our save file slots
			string path = SavesInfoPath;
			// The stored index is used when hash checking is off or the PlayerPrefs hash matches
			// its decrypted JSON; otherwise it is replaced by an empty index, so all six slots
			// then read as empty.
			if (ExistsInStorage(path))
			{
				string saveSlotsJson = LoadFromStorage(path);
				saveSlotsJson = EncryptDecrypt(saveSlotsJson, SECRET_KEY);

				if (!verifyHash || PlayerPrefs.GetString(PlayerPrefsHashValue) == GenerateHashFromString(saveSlotsJson))
				{
					saveSlots = JsonUtility.FromJson<SaveSlotInfo>(saveSlotsJson);
					return;
				}
			}

			// Otherwise.. create a new one
			saveSlots = new SaveSlotInfo();
			// Six slots: three multiplayer followed by three skirmish, each empty with a blank
			// hash.
			for (int i = 0; i < 6; i++)
			{
				saveSlots.saveSlots.Add(-1);
				saveSlots.saveSlotHexKeys.Add("");
			}

			// Save it
			var unencryptedJson = JsonUtility.ToJson(saveSlots);
			// The index hash lives in PlayerPrefs rather than beside the file; PlayerPrefs.Save
			// flushes it to disk.
			PlayerPrefs.SetString(PlayerPrefsHashValue, GenerateHashFromString(unencryptedJson));
			SaveToStorage(path, EncryptDecrypt(JsonUtility.ToJson(saveSlots), SECRET_KEY));
			PlayerPrefs.Save();
		}

		private static bool SaveInPlayerPrefs => MotherbrainGlobalVars.IsRunningOnPlayStation5;
		
		public static string Compress(string jsonString)
		{
			byte[] bytesToBeEncoded = Encoding.UTF8.GetBytes(jsonString);
			using (var retStream = new MemoryStream())
			{
				// The gzip stream is disposed before ToArray so its final block is written; Base64
				// lets the bytes fit in a PlayerPrefs string.
				using (var gzipStream = new GZipStream(retStream, CompressionLevel.Fastest))
				{
					gzipStream.Write(bytesToBeEncoded, 0, bytesToBeEncoded.Length);
				}

				return Convert.ToBase64String(retStream.ToArray());
			}
		}

		public static string Decompress(string encodedString)
		{
			using (var srcStream = new MemoryStream(Convert.FromBase64String(encodedString)))
			{
				using (var retStream = new MemoryStream())
				{
					using (var gzipStream = new GZipStream(srcStream, CompressionMode.Decompress))
					{
						gzipStream.CopyTo(retStream);
						return Encoding.UTF8.GetString(retStream.ToArray());
					}
				}
			}
		}

		public static void SaveToStorage(string key, string value)
		{
			RG.Log("SaveGameManager", "Saving to storage key: " + key);
			if (SaveInPlayerPrefs)
			{
				// Compression happens only on the PlayerPrefs path; callers pass text that is
				// already XORed.
				PlayerPrefs.SetString(key, Compress(value));
			}
			else
			{
				File.WriteAllText(Application.persistentDataPath + "/" + key, value);
			}
		}

		private static string LoadFromStorage(string key)
		{
			RG.Log("SaveGameManager", "Loading from storage key: " + key);

			return SaveInPlayerPrefs
				? Decompress(PlayerPrefs.GetString(key))
				: File.ReadAllText(Application.persistentDataPath + "/" + key);
		}

		private static bool ExistsInStorage(string key)
		{
			RG.Log("SaveGameManager", "Checking if storage key exists: " + key);
			return SaveInPlayerPrefs
				? PlayerPrefs.HasKey(key)
				: File.Exists(Application.persistentDataPath + "/" + key);
		}

		private static void DeleteFromStorage(string key)
		{
			RG.Log("SaveGameManager", "Deleting storage key: " + key);
			if(SaveInPlayerPrefs)
				PlayerPrefs.DeleteKey(key);
			else
				File.Delete(Application.persistentDataPath + "/" + key);
		}

		public void SetActiveSave(DemeoAchievements demeoAchievements)
		{
			// A fresh instance of the newest version, filled from the current game state.
			activeSave = saveVersions[saveVersions.Count - 1].CreateNewInstance();
			activeSave.PrepareSaveData(pieceAndTurnController, levelManager, demeoAchievements);
		}

		public void SaveToSlot(DemeoAchievements demeoAchievements, int slotIndex)
		{
			currentSlot = slotIndex;

			string path = GetSaveSlotPath(slotIndex);
			if (activeSave == null)
			{
				SetActiveSave(demeoAchievements);
			}

			// Stores the hash of the plain JSON for this slot.
			saveSlots.saveSlotHexKeys[slotIndex] = activeSave.Save(path);

			// Save to list of save slots
			path = SavesInfoPath;
			// Records the version so loading picks the same save type.
			saveSlots.saveSlots[slotIndex] = activeSave.Version;

			var json = JsonUtility.ToJson(saveSlots);
			PlayerPrefs.SetString(PlayerPrefsHashValue, GenerateHashFromString(json));

			SaveToStorage(path, EncryptDecrypt(json, SECRET_KEY));
			PlayerPrefs.Save();
			
			// Reports an end-of-game event with dead and total player piece counts on every save.
			MotherTracker.TrackEndOfGame(pieceAndTurnController.GetDeadPlayerPieces().Count, pieceAndTurnController.GetPlayerPieces().Count,
				MotherTracker.EndOfGameContext.SaveGame, DisconnectCause.None);

		}

		public void LoadFromSlot(int slotIndex)
		{
			// Cleared first so every early return leaves no active save.
			activeSave = null;

			if (slotIndex < 0 || slotIndex >= saveSlots.saveSlots.Count)
				return;

			var path = GetSaveSlotPath(slotIndex);
			int versionIndex = saveSlots.saveSlots[slotIndex];

			// Rejects empty slots (-1), versions newer than the last registered one, and missing
			// storage.
			if (versionIndex < 0 ||
			    versionIndex > saveVersions[saveVersions.Count - 1].Version ||
			    !ExistsInStorage(path))
				return;

			// Set before the hash check, so a mismatch still leaves currentSlot pointing at this
			// slot.
			currentSlot = slotIndex;

			string json = LoadFromStorage(path);
			json = EncryptDecrypt(json, SECRET_KEY);

			if (GenerateHashFromString(json) != saveSlots.saveSlotHexKeys[slotIndex])
			{
				RG.Log($"Save file has been changed for slot: {slotIndex}");
				activeSave = null;
				return;
			}

			// A fresh instance of the version is loaded, so later loads do not replace this data.
			var save = saveVersions[versionIndex].CreateNewInstance();
			save.Load(json);

			// Each later version whose UpgradeSave accepts the current save replaces it. With the
			// base rule, a Version 0 save in a three-entry list goes to entry 1 (0 equals 1-1),
			// then entry 2 (1 equals 2-1).
			for (int i = versionIndex + 1, c = saveVersions.Count; i < c; i++)
			{
				var upgraded = saveVersions[i].CreateNewInstance();
				if (upgraded.UpgradeSave(save))
				{
					save = upgraded;
				}
			}

			activeSave = save;
		}

		/// <summary>
		/// Sets the active save directly, with no slot, storage or hash involved.
		/// </summary>
		public void DebugLoadSameGameV1(BaseSaveGame debugSaveGameV1)
		{
			activeSave = debugSaveGameV1;
		}

		public LevelSequenceConfiguration GetLevelSequenceConfiguration()
		{
			return levelSequenceConfiguration;
		}

		public int GetFirstOccupiedSaveSlot(bool isSkirmish)
		{
			// Skirmish searches slots 3-5, multiplayer 0-2; -1 means none is occupied.
			int beginIndex = isSkirmish ? MAX_MULTIPLAYER_SAVE_SLOTS : 0;
			int endIndex = isSkirmish ? MAX_SKIRMISH_SAVE_SLOTS + MAX_MULTIPLAYER_SAVE_SLOTS : MAX_MULTIPLAYER_SAVE_SLOTS;
			for (int i = beginIndex; i < endIndex; i++)
			{
				if (IsSaveSlotOccupied(i))
				{
					return i;
				}
			}

			return -1;
		}

		private bool IsSaveSlotOccupied(int slotIndex)
		{
			return saveSlots.saveSlots[slotIndex] != -1;
		}

		/// <summary>
		/// Same checks and upgrade path as LoadFromSlot, but leaves activeSave and currentSlot
		/// untouched.
		/// </summary>
		public BaseSaveGame GetSaveAtSlot(int slotIndex)
		{
			if (slotIndex < 0 || slotIndex >= saveSlots.saveSlots.Count)
				return null;

			var path = GetSaveSlotPath(slotIndex);
			int versionIndex = saveSlots.saveSlots[slotIndex];

			if (versionIndex < 0 ||
			    versionIndex > saveVersions[saveVersions.Count - 1].Version ||
			    !ExistsInStorage(path))
				return null;

			string json = LoadFromStorage(path);
			json = EncryptDecrypt(json, SECRET_KEY);

			if (GenerateHashFromString(json) != saveSlots.saveSlotHexKeys[slotIndex])
			{
				RG.Log($"Save file has been changed for slot: {slotIndex}");
				return null;
			}

			var save = saveVersions[versionIndex].CreateNewInstance();
			save.Load(json);

			for (int i = versionIndex + 1, c = saveVersions.Count; i < c; i++)
			{
				var upgraded = saveVersions[i].CreateNewInstance();
				if (upgraded.UpgradeSave(save))
				{
					save = upgraded;
				}
			}

			return save;
		}

		public void DeleteActiveSave()
		{
			if (currentSlot == -1)
			{
				return;
			}

			// The slot's hash entry is kept; marking the slot -1 is what makes it read as empty.
			DeleteFromStorage(GetSaveSlotPath(currentSlot));

			// Update the index of available save slots
			var path = SavesInfoPath;
			saveSlots.saveSlots[currentSlot] = -1;

			var json = JsonUtility.ToJson(saveSlots);
			PlayerPrefs.SetString(PlayerPrefsHashValue, GenerateHashFromString(json));

			SaveToStorage(path, EncryptDecrypt(json, SECRET_KEY));
			PlayerPrefs.Save();

			currentSlot = -1;
		}


		/// <summary>
		/// SHA-256 over the UTF-8 bytes, written as two lowercase hex digits per byte, 64
		/// characters in all; byte 10 becomes "0a".
		/// </summary>
		public static string GenerateHashFromString(string json)
		{
			// Create a SHA256   
			var sha256Hash = new SHA256Managed();
			// ComputeHash - returns byte array  
			byte[] bytes = Encoding.UTF8.GetBytes(json);
			byte[] hash = sha256Hash.ComputeHash(bytes);

			// Convert byte array to a string   
			string res = string.Empty;
			foreach (var t in hash)
			{
				res += t.ToString("x2");
			}

			return res;
		}

		/// <summary>
		/// XORs each UTF-16 character with the key, so applying it twice restores the input and one
		/// method both encrypts and decrypts; with key 5, 'A' (65) becomes 'D' (68) and back.
		/// </summary>
		public static string EncryptDecrypt(string inputString, int hexKey)
		{
			var inputSb = new StringBuilder(inputString);
			var couldBeAnyLength = new StringBuilder(inputString.Length);
			
			// XOR with secret key

			char ch;
			for (int i = 0; i < inputString.Length; i++)
			{
				ch = (char)(inputSb[i] ^ hexKey);
				couldBeAnyLength.Append(ch);
			}

			return couldBeAnyLength.ToString();
		}

		public static int GetSaveSlotCount(bool isSkirmish)
		{
			// Both constants are 3, so either branch returns 3.
			return isSkirmish ? MAX_MULTIPLAYER_SAVE_SLOTS : MAX_SKIRMISH_SAVE_SLOTS;
		}

		public static int GetDefaultSaveSlot(bool isSkirmish)
		{
			return isSkirmish ? MAX_MULTIPLAYER_SAVE_SLOTS : 0;
		}

		/// <summary>
		/// Skirmish wraps below slot 3 to 5; multiplayer wraps 0 to 2.
		/// </summary>
		public static int GetPreviousSaveSlot(int saveSlot, bool isSkirmish)
		{
			saveSlot--;

			if (isSkirmish)
			{
				// Wrap to the last skirmish slot if below the first one
				if (saveSlot < MAX_MULTIPLAYER_SAVE_SLOTS)
				{
					saveSlot = MAX_MULTIPLAYER_SAVE_SLOTS + MAX_MULTIPLAYER_SAVE_SLOTS - 1;
				}
			}
			else
			{
				// Set saveSlot to last save if lower than 0
				if (saveSlot < 0)
				{
					saveSlot = MAX_MULTIPLAYER_SAVE_SLOTS - 1;
				}
			}

			return saveSlot;
		}

		/// <summary>
		/// Skirmish wraps 5 to 3; multiplayer wraps 2 to 0.
		/// </summary>
		public static int GetNextSaveSlot(int saveSlot, bool isSkirmish)
		{
			saveSlot++;
			if (isSkirmish)
			{

				// Wrap to the first skirmish slot if over the last one
				if (saveSlot >= MAX_MULTIPLAYER_SAVE_SLOTS + MAX_MULTIPLAYER_SAVE_SLOTS)
				{
					saveSlot = MAX_MULTIPLAYER_SAVE_SLOTS;
				}
			}
			else
			{
				// Set saveSlot to 0 if over the last one
				if (saveSlot >= MAX_MULTIPLAYER_SAVE_SLOTS)
				{
					saveSlot = 0;
				}
			}

			return saveSlot;
		}

		/// <summary>
		/// Maps both ranges to 1-3: slot 1 shows as 2, and slot 4 also shows as 2.
		/// </summary>
		public static int GetUserFacingSaveSlot(int saveSlot)
		{
			if (saveSlot < 3)
			{
				return saveSlot + 1;
			}
			else
			{
				return saveSlot - 3 + 1;
			}
		}
	}
}
