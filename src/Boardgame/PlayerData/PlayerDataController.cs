/*
 * Holds the player's saved profile and answers game queries built on it: experience and rank,
 * playtime, cosmetics, PVP tutorial progress, card pools from the current card config, and dread
 * mode unlock state. Loading and saving go through injected providers. Both first make sure an
 * account ID is known, fetching it once when PlayerData.accountID is empty. Saves work on a
 * validated clone that gets this session's playtime added, and the clone becomes PlayerData only
 * when the provider reports success. Dread state lives in a lazily built per-config cache, and
 * dread changes reach storage only after UpdatePlayerData has copied them back into PlayerData.
 */
using UnityEngine;
using Data.GameData;
using Data;
using Prototyping;
using DataKeys;
using System.Collections.Generic;
using Boardgame.Networking;
using System;
using Boardgame.CloudData;

namespace Boardgame.PlayerData
{
    public class PlayerDataController
    {
        /// <summary>
        /// Per-session counters read by the playtime getters and by SavePlayerDataToStorage.
        /// ResetPlayerProgressCollector replaces the whole struct, zeroing every field before
        /// setting startTime and experienceAtNewGame.
        /// </summary>
        public struct PlaySessionData
        {
            /// <summary>
            /// Seconds from Time.time, truncated to int, taken when the session was reset.
            /// </summary>
            public int startTime;
            /// <summary>
            /// Compared with startTime in GetMinutesFromPlayerProgressCollector; while it is below
            /// startTime the session counts as zero minutes.
            /// </summary>
            public int endTime;
            /// <summary>
            /// One-shot flag: the next save zeroes playtimeMinutesSinceLastLevel instead of adding
            /// to it, then clears the flag.
            /// </summary>
            public bool resetPlaytimeMinutesSinceLastLevel;
            /// <summary>
            /// Same one-shot behaviour for playtimeMinutesSinceLastDreadUnlock.
            /// </summary>
            public bool resetPlaytimeMinutesSinceLastDreadUnlock;
            public int goldEarned;
            public int monstersKilled;
            public int numberOfLevelsCompleted;
            /// <summary>
            /// Saved experience at the moment of the session reset; GetAccumulatedExperience and
            /// GetRankFromNewGame measure from this baseline.
            /// </summary>
            public int experienceAtNewGame;
        }

        /// <summary>
        /// Controls potions in GetAllNeutralCards: IncludePotions keeps potions and non-potions
        /// alike, while the other two drop one group by the Potion tag.
        /// </summary>
        public enum NeutralCardFilter { IncludePotions, ExcludePotions, ExcludeNonPotions }
        /// <summary>
        /// ExcludeReplenishable drops cards tagged Replenishing in GetClassCards, and it is that
        /// method's default.
        /// </summary>
        public enum ClassCardFilter { IncludeReplenishable, ExcludeReplenishable }
        /// <summary>
        /// Picks which rarity field of a card must be non-zero for GetAllNeutralCards to keep it.
        /// In PVP it also decides whether PVP-shop-only cards may appear, which happens only with
        /// Shop.
        /// </summary>
        public enum RarityFilter
        {
            Class, Chest, Shop, PotionStand
        }

        /// <summary>
        /// Replaced wholesale by a load or by a successful save, so a reference taken earlier
        /// points at the old object afterwards.
        /// </summary>
        public PlayerData PlayerData { get; private set; }
        public PlaySessionData playSessionData;

        /// <summary>
        /// Lazily built dread state keyed by config type. It is built once from PlayerData on first
        /// use and never rebuilt, so a later LoadFromStorage does not refresh it.
        /// </summary>
        private Dictionary<GameConfigType, MergedDreadData[]> mergedDreadDataCollection = null;

        /// <summary>
        /// Cap enforced by SaveExperience; the debug writers of PlayerData.experience do not apply
        /// it.
        /// </summary>
        public const int MAX_EXPERIENCE = 135000;
        /// <summary>
        /// Assigned from outside and optional; when it is null, saves skip the cloud upload.
        /// </summary>
        public CloudDataController cloudDataController;
        private IPlayerDataProvider dataProvider = null;
        private ICardConfigProvider cardConfigProvider = null;
        private IRankProvider ranksProvider = null;
        private IDreadLevelsProvider dreadLevelsProvider = null;
        private readonly IAccountIDProvider accountIDProvider = null;
        private readonly IAccountNameProvider accountNameProvider = null;
        private const string LOG_CAT = "PlayerDataController";

        /// <summary>
        /// Set only through DebugSetProgressionDataController, and DebugUpdateCosmetics
        /// dereferences it.
        /// </summary>
        private ProgressionDataController progressionDataController;

        /// <summary>
        /// Starts with an empty accountID so the first load or save fetches it from the account ID
        /// provider. The current platform is already recorded.
        /// </summary>
        public PlayerDataController(IPlayerDataProvider dataProvider, ICardConfigProvider cardConfigProvider, IRankProvider ranksProvider, IDreadLevelsProvider dreadLevelsProvider, IAccountIDProvider accountIDProvider, IAccountNameProvider accountNameProvider)
        {
            this.dataProvider = dataProvider;
            this.cardConfigProvider = cardConfigProvider;
            this.ranksProvider = ranksProvider;
            this.dreadLevelsProvider = dreadLevelsProvider;
            this.accountIDProvider = accountIDProvider;
            this.accountNameProvider = accountNameProvider;
            PlayerData = new PlayerData
            {
                accountID = string.Empty,
                playerPlatform = FetchPlayerPlatform()
            };
            playSessionData = new PlaySessionData();
        }

        /// <summary>
        /// Resolves the account ID, then asks the data provider for that account's data. On
        /// success, or on NoPreviousDataExists, it fetches the account name before calling
        /// onLoadSuccess; any other provider error calls onLoadFail. With no previous data, the
        /// constructor's default PlayerData, now holding the fetched ID, is kept.
        /// </summary>
        public void LoadFromStorage(Action onLoadSuccess, Action onLoadFail)
        {
            FetchAccountIDFromProvider(() =>
            {
                dataProvider.GetPlayerData(PlayerData.accountID,
                playerData =>
                {
                    Prototyping.RG.Log(LOG_CAT, "Player data loaded successfully.");

                    // Make sure to not have any null values inside player data in case of older version and data was updated.
                    playerData.Validate();

                    // Swapping in the loaded object means PlayerData.accountID is from now on
                    // whatever the stored data holds.
                    PlayerData = playerData;

                    // The name callback also overwrites playerNickName with the account name, so a
                    // stored nickname does not survive a load. If the name provider calls back
                    // synchronously, onLoadSuccess runs before the platform override on the next
                    // line.
                    FetchAccountNameFromProvider(onLoadSuccess);
                    PlayerData.playerPlatform = FetchPlayerPlatform(); // Override last saved platform
                },
                errorCode =>
                {
                    if (errorCode == GetDataError.NoPreviousDataExists)
                    {
                        Prototyping.RG.Log(LOG_CAT, "No previous player data found.");

                        FetchAccountNameFromProvider(onLoadSuccess);
                    }
                    else
                    {
                        Prototyping.RG.Log(LOG_CAT, "Failed to load player data.");
                        onLoadFail?.Invoke();
                    }
                });
            });
        }

        /// <summary>
        /// Copies the cosmetic fields into a new PlayerCosmetics, so reassigning fields of the
        /// result does not change PlayerData until it is passed to UpdatePlayerCosmetics.
        /// </summary>
        public PlayerCosmetics GetPlayerCosmetics()
        {
            return new PlayerCosmetics()
            {
                guardianCosmetic = PlayerData.guardianCosmetic,
                hunterCosmetic = PlayerData.hunterCosmetic,
                assasinCosmetic = PlayerData.assasinCosmetic,
                sorcererCosmetic = PlayerData.sorcererCosmetic,
                drawLineCosmetic = PlayerData.drawLineCosmetic,
                gloveCosmetic = PlayerData.gloveCosmetic,
                baseplateCosmetic = PlayerData.baseplateCosmetic,
                maskCosmetic = PlayerData.maskCosmetic,
                dice12Cosmetic = PlayerData.dice12Cosmetic,
                bardCosmetic = PlayerData.bardCosmetic
            };
        }

        /// <summary>
        /// Writes every cosmetic slot, then starts a full save, which also folds the session
        /// playtime into the stored totals.
        /// </summary>
        public void UpdatePlayerCosmetics(PlayerCosmetics playerCosmetics)
        {
            PlayerData.guardianCosmetic = playerCosmetics.guardianCosmetic;
            PlayerData.hunterCosmetic = playerCosmetics.hunterCosmetic;
            PlayerData.assasinCosmetic = playerCosmetics.assasinCosmetic;
            PlayerData.sorcererCosmetic = playerCosmetics.sorcererCosmetic;
            PlayerData.drawLineCosmetic = playerCosmetics.drawLineCosmetic;
            PlayerData.gloveCosmetic = playerCosmetics.gloveCosmetic;
            PlayerData.baseplateCosmetic = playerCosmetics.baseplateCosmetic;
            PlayerData.maskCosmetic = playerCosmetics.maskCosmetic;
            PlayerData.dice12Cosmetic = playerCosmetics.dice12Cosmetic;
            PlayerData.bardCosmetic = playerCosmetics.bardCosmetic;

            SavePlayerDataToStorage(
                () => { Prototyping.RG.Log("Saved new player cosmetics"); },
                () => { Prototyping.RG.Log("Player data save failed."); });
        }

        /// <summary>
        /// Stored chapters are plain ints, and each is cast back to the enum without a range check.
        /// </summary>
        public List<PVPTutorialChapter> GetCompletedPVPTutorialChapters()
        {
            var tutorialChapterList = new List<PVPTutorialChapter>();

            foreach (int chapterValue in PlayerData.completedPVPTutorialChapters)
            {
                tutorialChapterList.Add((PVPTutorialChapter)chapterValue);
            }

            return tutorialChapterList;
        }

        /// <summary>
        /// Adds the chapter at most once and always triggers a save, even when the chapter was
        /// already recorded.
        /// </summary>
        public void AddCompletedPVPTutorialChapter(PVPTutorialChapter tutorialChapter)
        {
            int tutorialChapterValue = (int)tutorialChapter;

            var newTutorialChapterList = new List<int>(PlayerData.completedPVPTutorialChapters);

            if (!newTutorialChapterList.Contains(tutorialChapterValue))
            {
                newTutorialChapterList.Add(tutorialChapterValue);
            }

            // A new array is assigned rather than editing the old one in place.
            PlayerData.completedPVPTutorialChapters = newTutorialChapterList.ToArray();

            SavePlayerDataToStorage(
                () => { Prototyping.RG.Log("Saved completed tutorial chapters"); },
                () => { Prototyping.RG.Log("Player data save failed for compelted tutorial chapters."); });
        }

        /// <summary>
        /// Calls onFinishedFetching right away when an ID is already set; otherwise it asks the
        /// provider and stores the ID before continuing. On a provider error it throws from inside
        /// the error callback and onFinishedFetching is never called, so the waiting load or save
        /// does not finish.
        /// </summary>
        private void FetchAccountIDFromProvider(Action onFinishedFetching)
        {
            if (string.IsNullOrEmpty(PlayerData.accountID))
            {
                Prototyping.RG.Log(LOG_CAT, "AccountID not set, will fetch from provider.");

                accountIDProvider.GetAccountID(
                   id =>
                   {
                       Prototyping.RG.Log(LOG_CAT, "AccountID fetched from provider successfully.");
                       PlayerData.accountID = id;
                       onFinishedFetching?.Invoke();
                   },
                   error =>
                   {
                       throw new Exception("Unable to fetch account ID for player.");
                   });
            }
            else
            {
                Prototyping.RG.Log(LOG_CAT, "AccountID already set, no need to fetch it from provider.");
                onFinishedFetching?.Invoke();
            }
        }

        /// <summary>
        /// Runs on every load, and the callback sets both accountName and playerNickName before
        /// continuing. A provider error throws inside the callback, and onFinishedFetching is not
        /// called.
        /// </summary>
        private void FetchAccountNameFromProvider(Action onFinishedFetching)
        {
            accountNameProvider.GetAccountName(
                name =>
                {
                    Prototyping.RG.Log(LOG_CAT, "AccountName fetched from provider successfully.");
                    PlayerData.accountName = name;
                    PlayerData.playerNickName = name; // Default nick name is account name
                    onFinishedFetching?.Invoke();
                },
                error =>
                {
                    throw new Exception("Unable to fetch account name for player.");
                });
        }

        /// <summary>
        /// Reads the global platform selection; it is used at construction and after each
        /// successful load, replacing the value stored in the save data.
        /// </summary>
        private MotherbrainPlatform FetchPlayerPlatform()
        {
            return MotherbrainGlobalVars.SelectedPlatform;
        }

        /// <summary>
        /// Grants the level's completion experience through SaveExperience, so the cap and a save
        /// both apply.
        /// </summary>
        public void GiveExperienceAfterLevel(LevelSequenceConfiguration.Level level)
        {
            SaveExperience(level.sequenceDefinition.expForCompletion);
        }

        /// <summary>
        /// Adds experience without passing MAX_EXPERIENCE, then saves, and negative input is
        /// clamped to 0. Example: saved 134900 and exp 500 give a remainder of 100, so 100 is added
        /// and the total lands on 135000. At or above the cap the total is set to exactly 135000.
        /// </summary>
        public void SaveExperience(int exp)
        {
            int remainedExp = MAX_EXPERIENCE - GetSavedExperience();

            if (remainedExp > 0)
            {
                PlayerData.experience += Mathf.Clamp(exp, 0, remainedExp);
            }
            else
            {
                PlayerData.experience = MAX_EXPERIENCE;
            }

            SavePlayerDataToStorage(
                () => { Prototyping.RG.Log("Player data saved successfully with exp: " + exp + ". Total XP: " + PlayerData.experience); },
                () => { Prototyping.RG.Log("Player data save failed."); });
        }

        /// <summary>
        /// Waits for the account ID, validates, then saves a clone rather than PlayerData itself,
        /// so the added playtime lives on a copy. PlayerData becomes the clone only in the
        /// provider's success callback; on failure PlayerData keeps its old playtime values. The
        /// cloud upload is started with the same clone whatever the local outcome.
        /// </summary>
        public void SavePlayerDataToStorage(Action onSaveSuccess, Action onSaveFail)
        {
            FetchAccountIDFromProvider(() =>
            {
                PlayerData.Validate();

                var updatedPlayerData = PlayerData.Clone();

                // Whole minutes of the current session, worked out in
                // GetMinutesFromPlayerProgressCollector.
                int minutesSinceLastCheck = GetMinutesFromPlayerProgressCollector();

                updatedPlayerData.totalPlaytimeMinutes = updatedPlayerData.totalPlaytimeMinutes + minutesSinceLastCheck;

                // When set, the counter restarts from 0 and the flag is cleared at once, before
                // the provider has reported success or failure. Otherwise the session minutes are
                // added.
                if (playSessionData.resetPlaytimeMinutesSinceLastLevel)
                {
                    updatedPlayerData.playtimeMinutesSinceLastLevel = 0;
                    playSessionData.resetPlaytimeMinutesSinceLastLevel = false;
                }
                else
                {
                    updatedPlayerData.playtimeMinutesSinceLastLevel += minutesSinceLastCheck;
                }

                // Same rule for the dread-unlock counter.
                if (playSessionData.resetPlaytimeMinutesSinceLastDreadUnlock)
                {
                    updatedPlayerData.playtimeMinutesSinceLastDreadUnlock = 0;
                    playSessionData.resetPlaytimeMinutesSinceLastDreadUnlock = false;
                }
                else
                {
                    updatedPlayerData.playtimeMinutesSinceLastDreadUnlock += minutesSinceLastCheck;
                }

                // Replaces PlayerData with the saved clone, so any change made to PlayerData
                // between taking the clone and this callback is dropped.
                var onSaveSuccessCallback = new Action(() =>
                {
                    PlayerData = updatedPlayerData;
                    onSaveSuccess?.Invoke();
                });

                // The provider's error code is discarded, and callers only learn that the save
                // failed.
                var onSaveFailCallback = new Action<SaveDataError>((errorCode) =>
                {
                    onSaveFail?.Invoke();
                });

                dataProvider.SavePlayerData(updatedPlayerData, onSaveSuccessCallback, onSaveFailCallback);

                // Runs right after the local save call, without waiting for its callback.
                if (cloudDataController != null)
                {
                    cloudDataController.SaveLocalDataToCloud(updatedPlayerData);
                }
                else
                {
                    // A missing cloud controller is only logged outside brain tests.
                    if (!MotherbrainGlobalVars.isRunningBrainTests)
                    {
                        RG.Log("Cloud Data provider not ready yet");
                    }
                }
            });
        }

        /// <summary>
        /// Stored counter plus the current session's whole minutes, so the value includes time not
        /// yet saved.
        /// </summary>
        public int GetPlaytimeMinutesSinceLastLevel()
        {
            return PlayerData.playtimeMinutesSinceLastLevel + GetMinutesFromPlayerProgressCollector();
        }

        /// <summary>
        /// Same sum for the dread-unlock counter.
        /// </summary>
        public int GetPlaytimeMinutesSinceLastDreadUnlock()
        {
            return PlayerData.playtimeMinutesSinceLastDreadUnlock + GetMinutesFromPlayerProgressCollector();
        }

        /// <summary>
        /// Same sum for total playtime.
        /// </summary>
        public int GetTotalPlaytimeMinutes()
        {
            return PlayerData.totalPlaytimeMinutes + GetMinutesFromPlayerProgressCollector();
        }

        public string GetAccountID()
        {
            return PlayerData.accountID;
        }

        public string GetAccountName()
        {
            return PlayerData.accountName;
        }

        /// <summary>
        /// Changes only the in-memory nickname; nothing is stored until the next save.
        /// </summary>
        public void ResetPlayerNickNameToAccountName()
        {
            SetPlayerNickName(PlayerData.accountName);
        }

        public void SetPlayerNickName(string nickName)
        {
            PlayerData.playerNickName = nickName;
        }

        /// <summary>
        /// In-memory only, like the nickname setter.
        /// </summary>
        public void SetPlayerBackendId(string backendId)
        {
            PlayerData.playerBackendId = backendId;
        }

        public string GetPlayerNickName()
        {
            return PlayerData.playerNickName;
        }

        public string GetPlayerBackendId()
        {
            return PlayerData.playerBackendId;
        }

        public MotherbrainPlatform GetPlayerPlatform()
        {
            return PlayerData.playerPlatform;
        }

        /// <summary>
        /// Starts a new session: every field is zeroed, including endTime and both reset flags,
        /// then the start time and the experience baseline are recorded.
        /// </summary>
        public void ResetPlayerProgressCollector()
        {
            playSessionData = new PlaySessionData();

            playSessionData.startTime = (int)Time.time;

            playSessionData.experienceAtNewGame = GetSavedExperience();
        }

        /// <summary>
        /// Returns whole minutes between startTime and endTime, truncated. Example: start 30 and
        /// end 170 give 140 seconds, or 2.33 minutes, so 2. When startTime exceeds endTime, as
        /// right after a reset with endTime at 0 and a positive start, the result is 0.
        /// </summary>
        private int GetMinutesFromPlayerProgressCollector()
        {
            if (playSessionData.startTime > playSessionData.endTime) {  return 0; }

            return (int)(((playSessionData.endTime - playSessionData.startTime) / 60f));
        }

        public int GetSavedExperience()
        {
            return PlayerData.experience;
        }

        /// <summary>
        /// Experience gained since the last session reset, never below 0. Example: baseline 800 and
        /// saved 1250 give 450.
        /// </summary>
        public int GetAccumulatedExperience()
        {
            return Math.Max(GetSavedExperience() - playSessionData.experienceAtNewGame, 0);
        }

        /// <summary>
        /// Returns the RangeMax of the given rank, the same value GetHeroRankByExperience treats as
        /// reaching that rank. It throws when the provider has no such rank.
        /// </summary>
        public int GetXPNeededForNextRank(int rank)
        {
            foreach(RankData rankData in ranksProvider.Rank)
            {
                if (rankData.Rank == rank)
                {
                    return rankData.RangeMax;
                }
            }

            throw new Exception($"Cannot find a Rank {rank}");
        }

        public int GetSavedRank()
        {
            return GetHeroRankByExperience(GetSavedExperience());
        }

        public int GetRangeMinForExperience(int experience)
        {
            return GetRanksDTOForExperience(experience).RangeMin;
        }

        public int GetRangeMaxForExperience(int experience)
        {
            return GetRanksDTOForExperience(experience).RangeMax;
        }

        /// <summary>
        /// Rank 1 maps to index 0, and a rank of 0 gives -1.
        /// </summary>
        public int GetHighestUnlockedItemIndex()
        {
            return GetSavedRank() - 1;
        }

        /// <summary>
        /// Saved minus accumulated experience equals the session baseline whenever saved is at
        /// least the baseline; otherwise it is the saved value itself. Example: baseline 800, saved
        /// 1250: 1250 - 450 = 800, the rank at session start.
        /// </summary>
        public int GetRankFromNewGame()
        {
            return GetHeroRankByExperience(GetSavedExperience() - GetAccumulatedExperience());
        }

        /// <summary>
        /// Falls back to the HealingPotion config, logging a warning, when the current config has
        /// none for the key.
        /// </summary>
        public CardConfigData GetCardConfigByAbilityKey(DataKeys.AbilityKey key)
        {
            if (!cardConfigProvider.FindCardConfig(MotherbrainGlobalVars.CurrentConfig, key, out CardConfigData dto))
            {
                Prototyping.RG.LogWarn("warning: Ability " + key.ToString() + " has no card config, defaults to AbilityKey.Heal");
                return GetCardConfigByAbilityKey(AbilityKey.HealingPotion);
            }
            
            return dto;
        }

        /// <summary>
        /// Scans every card in the current config and keeps those restricted to heroClass and
        /// available in the current game mode. Replenishing-tagged cards are dropped unless
        /// IncludeReplenishable is passed.
        /// </summary>
        public List<CardConfigData> GetClassCards(BoardPieceId heroClass, ClassCardFilter cardFilter = ClassCardFilter.ExcludeReplenishable)
        {
            List<CardConfigData> classCards = new List<CardConfigData>();

            foreach (CardConfigData dto in cardConfigProvider.CardConfig[MotherbrainGlobalVars.CurrentConfig].Values)
            {
                if (dto.ClassRestriction == heroClass && IsAvailableInGameMode(dto))
                {
                    if (cardFilter == ClassCardFilter.ExcludeReplenishable &&  dto.HasTag(CardTag.Replenishing))
                    {
                        continue;
                    }

                    classCards.Add(dto);
                }
            }

            return classCards;
        }

        /// <summary>
        /// Builds the neutral card pool for one floor by running every card of the current config
        /// through Filter, keeping the order of the config's values.
        /// </summary>
        public List<CardConfigData> GetAllNeutralCards(NeutralCardFilter cardFilter, RarityFilter rarityFilter, int floorIndex, LevelDefinition.LevelType floorType)
        {
            // Returns false at the first failed rule: a class restriction, the wrong game mode, a
            // PVP-shop-only card outside the Shop pool in PVP, RevealPath on late floors, the
            // potion filter, then a zero rarity for the chosen pool.
            bool Filter(CardConfigData dto)
            {
                if (dto.ClassRestriction != BoardPieceId.None)
                {
                    return false;
                }

                if (!IsAvailableInGameMode(dto))
                {
                    return false;
                }

                if (GameHub.GetGameMode == GameHub.GameMode.PVP && rarityFilter != RarityFilter.Shop && dto.AvailableInPVPShopOnly)
                {
                    return false;
                }

                // RevealPath is dropped from shop floors from index 2 and from regular floors from
                // index 3. Example: floorIndex 2 excludes it on a Shop floor but keeps it on a
                // Regular floor.
                if (floorType == LevelDefinition.LevelType.Shop && floorIndex >= 2)
                {
                    if (dto.Card == AbilityKey.RevealPath)
                    {
                        return false;
                    }
                }
                if (floorType == LevelDefinition.LevelType.Regular && floorIndex >= 3)
                {
                    if (dto.Card == AbilityKey.RevealPath)
                    {
                        return false;
                    }
                }

                bool isPotion = dto.HasTag(CardTag.Potion);
                if (isPotion && cardFilter == NeutralCardFilter.ExcludePotions)
                {
                    return false;
                }
                if (!isPotion && cardFilter == NeutralCardFilter.ExcludeNonPotions)
                {
                    return false;
                }

                // A rarity of 0 keeps the card out of that pool, and any non-zero value lets it
                // through.
                switch (rarityFilter)
                {
                    case RarityFilter.Class:
                        if (dto.ClassRarity == 0)
                        {
                            return false;
                        }
                        break;
                    case RarityFilter.Chest:
                        if (dto.ChestRarity == 0)
                        {
                            return false;
                        }
                        break;
                    case RarityFilter.Shop:
                        if (dto.ShopRarity == 0)
                        {
                            return false;
                        }
                        break;
                    case RarityFilter.PotionStand:
                        if (dto.PotionStandRarity == 0)
                        {
                            return false;
                        }
                        break;
                }

                return true;
            }

            List<CardConfigData> cards = new List<CardConfigData>();

            foreach (CardConfigData dto in cardConfigProvider.CardConfig[MotherbrainGlobalVars.CurrentConfig].Values)
            {
                if (Filter(dto))
                {
                    cards.Add(dto);
                }
            }

            return cards;
        }

        /// <summary>
        /// In PVP only AvailableInPVP counts; in any other mode only AvailableInPVE counts.
        /// </summary>
        private bool IsAvailableInGameMode(CardConfigData dto)
        {
            bool isPVP = (GameHub.GetGameMode == GameHub.GameMode.PVP);
            return (isPVP && dto.AvailableInPVP) || (!isPVP && dto.AvailableInPVE);
        }

        /// <summary>
        /// Like GetClassCards with replenishing cards excluded, but it also requires a positive
        /// ClassRarity and returns an array.
        /// </summary>
        public CardConfigData[] GetPowderClassCards(BoardPieceId heroClass)
        {
            List<CardConfigData> cards = new List<CardConfigData>();
            foreach (CardConfigData dto in cardConfigProvider.CardConfig[MotherbrainGlobalVars.CurrentConfig].Values)
            {
                if (dto.ClassRestriction == heroClass && !dto.HasTag(CardTag.Replenishing) && dto.ClassRarity > 0 && IsAvailableInGameMode(dto))
                {
                    cards.Add(dto);
                }
            }

            return cards.ToArray();
        }

        /// <summary>
        /// Keeps every card in the current config with a positive MerchantRequestRarity, with no
        /// class check, filtered by game mode.
        /// </summary>
        public CardConfigData[] GetAllMerchantRequestCards()
        {
            List<CardConfigData> cards = new List<CardConfigData>();
            foreach (CardConfigData dto in cardConfigProvider.CardConfig[MotherbrainGlobalVars.CurrentConfig].Values)
            {
                if (dto.MerchantRequestRarity > 0 && IsAvailableInGameMode(dto))
                {
                    cards.Add(dto);
                }
            }

            return cards.ToArray();
        }

        /// <summary>
        /// Same selection as the request pool, using MerchantOfferRarity.
        /// </summary>
        public CardConfigData[] GetAllMerchantOfferCards()
        {
            List<CardConfigData> cards = new List<CardConfigData>();
            foreach (CardConfigData dto in cardConfigProvider.CardConfig[MotherbrainGlobalVars.CurrentConfig].Values)
            {
                if (dto.MerchantOfferRarity > 0 && IsAvailableInGameMode(dto))
                {
                    cards.Add(dto);
                }
            }

            return cards.ToArray();
        }

        /// <summary>
        /// Reaching a rank's RangeMax means holding that rank, and anything below means the
        /// previous one. Example: a rank 3 entry spanning 1000 to 2000 gives rank 2 for 1500 and
        /// rank 3 for 2000. Experience beyond every range gets the highest entry's rank; below
        /// every range it gets the lowest entry's rank minus one.
        /// </summary>
        public int GetHeroRankByExperience(int experience)
        {
            var dto = GetRanksDTOForExperience(experience);
            return experience >= dto.RangeMax ? dto.Rank : dto.Rank - 1;
        }

        /// <summary>
        /// Returns the first rank, in provider order, whose inclusive RangeMin to RangeMax holds
        /// the experience, so a value shared by two adjoining ranges matches the earlier one.
        /// Otherwise it clamps to the entry with the lowest RangeMin or the highest RangeMax, and
        /// throws only when the value falls in a gap between ranges. An empty rank list yields null
        /// for any experience below int.MaxValue.
        /// </summary>
        private RankData GetRanksDTOForExperience(int experience)
        {
            int minRankValue = int.MaxValue;
            RankData minRankDto = null;
            int maxRankValue = int.MinValue;
            RankData maxRankDto = null;
            foreach (RankData dto in ranksProvider.Rank)
            {
                if (experience >= dto.RangeMin && experience <= dto.RangeMax) return dto;
                if (minRankValue > dto.RangeMin)
                {
                    minRankValue = dto.RangeMin;
                    minRankDto = dto;
                }
                if (maxRankValue < dto.RangeMax)
                {
                    maxRankValue = dto.RangeMax;
                    maxRankDto = dto;
                }
            }

            if (experience < minRankValue)
            {
                return minRankDto;
            }

            if (experience > maxRankValue)
            {
                return maxRankDto;
            }

            throw new System.Exception($"Cannot find a Rank that matches experience amount {experience}");
        }

        #region Debug
        /// <summary>
        /// Sets experience to the chosen rank's RangeMax, which GetHeroRankByExperience maps back
        /// to that rank. PlayerData goes straight to the provider, bypassing validation, playtime
        /// accounting and the cloud upload. A player with 0 experience is set to rank 1, and ranks
        /// outside 1 to the highest known rank are ignored.
        /// </summary>
        public void DebugSetRank(int rank)
        {
            if(PlayerData.experience == 0)
            {
                rank = 1;
            }

            int maxRank = 1;
            foreach(RankData rankData in ranksProvider.Rank)
            {
                if(rankData.Rank > maxRank)
                {
                    maxRank = rankData.Rank;
                }
            }
            if(rank > maxRank || rank < 1)
            {
                return;
            }

            RankData data = null;
            foreach (RankData rankData in ranksProvider.Rank)
            {
                if (rankData.Rank == rank)
                {
                    data = rankData;
                    break;
                }
            }

            if (data == null)
            {
                return;
            }

            int xpForNextRank = GetXPNeededForNextRank(rank);

            PlayerData.experience = xpForNextRank;

            dataProvider.SavePlayerData(PlayerData, () => {  }, err => {  });
        }

        /// <summary>
        /// Also written directly to the provider, without playtime accounting or cloud upload.
        /// </summary>
        public void DebugResetRank()
        {
            PlayerData.experience = 0;
            dataProvider.SavePlayerData(PlayerData, () => { }, err => { });
        }

        public void DebugUpdateCosmetics(bool showAll)
        {
            progressionDataController.DebugShowAllItems(showAll);
        }

        public void DebugSetProgressionDataController(ProgressionDataController progressionDataController)
        {
            this.progressionDataController = progressionDataController;
        }
        #endregion
        #region DreadModes
        /// <summary>
        /// One dread level joined with the player's unlock and completion flags. It is a struct
        /// stored in arrays, so only writes through the array element, as in SetDreadIsUnlocked,
        /// change the cache; copies returned by GetDreadModeById do not.
        /// </summary>
        public struct MergedDreadData
        {
            public DreadLevelsData dto;
            public bool isUnlocked;
            public bool isCompleted;
        }

        private void AssembleDreadModesIfNull()
        {
            // Here we create all the Dread Modes for each GameConfigType if it hasn't been done already
            if (mergedDreadDataCollection == null)
            {
                // One entry per config type except None, each built from the current
                // PlayerData.
                mergedDreadDataCollection = new Dictionary<GameConfigType, MergedDreadData[]>();
                foreach (var gameConfigType in System.Enum.GetValues(typeof(GameConfigType)))
                {
                    if (((GameConfigType)gameConfigType) != GameConfigType.None)
                    {
                        mergedDreadDataCollection[(GameConfigType)gameConfigType] = AssembleDreadModes((GameConfigType)gameConfigType);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one config's entries in the order the provider reports them. A level with
        /// UnlocksAtLevel 0 starts unlocked and completed; the others take their flags from the
        /// DreadLevel ids stored in PlayerData.
        /// </summary>
        private MergedDreadData[] AssembleDreadModes(GameConfigType configType)
        {
            // Reserves the key with null, and the caller's indexer assignment then replaces it
            // with the returned array. Add throws if the key already exists.
            mergedDreadDataCollection.Add(configType, null);
            List<MergedDreadData> mergedDreadModes = new List<MergedDreadData>();

            dreadLevelsProvider.FindDreadLevels(configType, (dto) =>
            {
                MergedDreadData mergedDread;
                mergedDread.dto = dto;
                mergedDread.isUnlocked = false;
                mergedDread.isCompleted = false;

                if (mergedDread.dto.UnlocksAtLevel == 0)
                {
                    mergedDread.isUnlocked = true;
                    mergedDread.isCompleted = true;
                }

                for (int u = 0; u < PlayerData.unlockedDreadLevels.Length; u++)
                {
                    // Stored unlocked values are DreadLevel ids, as written by UpdatePlayerData.
                    if (PlayerData.unlockedDreadLevels[u] == dto.DreadLevel)
                    {
                        mergedDread.isUnlocked = true;
                        break;
                    }
                }

                for (int c = 0; c < PlayerData.completedDreadIds.Length; c++)
                {
                    if (PlayerData.completedDreadIds[c] == dto.DreadLevel)
                    {
                        mergedDread.isCompleted = true;
                        break;
                    }
                }

                mergedDreadModes.Add(mergedDread);

                return true;
            });

            return mergedDreadModes.ToArray();
        }

        /// <summary>
        /// Searches the current config's entries by DreadLevel. When none matches, it returns an
        /// entry with a null dto and both flags false, so callers reading dto get null.
        /// </summary>
        private MergedDreadData GetDreadModeById(int id)
        {
            MergedDreadData[] dreadData = GetMergedDreadData();
            for (int i = 0; i < dreadData.Length; i++)
            {
                if (dreadData[i].dto.DreadLevel == id)
                {
                    return dreadData[i];
                }
            }

            MergedDreadData dreadItem;
            dreadItem.dto = null;
            dreadItem.isUnlocked = false;
            dreadItem.isCompleted = false;

            return dreadItem;
        }

        public DreadLevelsData GetDreadById(int id)
        {
            return GetDreadModeById(id).dto;
        }

        /// <summary>
        /// Appends to the caller's list every entry of the current config whose UnlocksAtLevel
        /// equals unlockLevel, whether locked or not.
        /// </summary>
        private void GetDreadsByLevel(int unlockLevel, ref List<DreadLevelsData> dreads)
        {
            MergedDreadData[] dreadData = GetMergedDreadData();
            for (int i = 0; i < dreadData.Length; i++)
            {
                if (dreadData[i].dto.UnlocksAtLevel == unlockLevel)
                {
                    dreads.Add(dreadData[i].dto);
                }
            }
        }

        public bool DreadIsCompleted(int dreadId)
        {
            return GetDreadModeById(dreadId).isCompleted;
        }

        /// <summary>
        /// Writes into the cached array element itself, so later lookups see the change; PlayerData
        /// is untouched until UpdatePlayerData runs.
        /// </summary>
        private void SetDreadIsCompleted(int dreadId, bool isCompleted)
        {
            MergedDreadData[] dreadData = GetMergedDreadData();
            for (int i = 0; i < dreadData.Length; i++)
            {
                if (dreadData[i].dto.DreadLevel == dreadId)
                {
                    dreadData[i].isCompleted = isCompleted;
                    break;
                }
            }
        }

        public bool DreadIsUnlocked(int dreadId)
        {
            return GetDreadModeById(dreadId).isUnlocked;
        }

        /// <summary>
        /// Same in-place write for the unlocked flag.
        /// </summary>
        private void SetDreadIsUnlocked(int dreadId, bool isUnlocked)
        {
            MergedDreadData[] dreadData = GetMergedDreadData();
            for (int i = 0; i < dreadData.Length; i++)
            {
                if (dreadData[i].dto.DreadLevel == dreadId)
                {
                    dreadData[i].isUnlocked = isUnlocked;
                    break;
                }
            }
        }

        /// <summary>
        /// Entries with UnlocksAtLevel 0 are unlocked from the start, so only levels above 0 count.
        /// </summary>
        public bool HasUnlockedAnyDread()
        {
            MergedDreadData[] dreadData = GetMergedDreadData();
            for (int i = 0; i < dreadData.Length; i++)
            {
                if (dreadData[i].dto.UnlocksAtLevel > 0 &&
                    dreadData[i].isUnlocked == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Picks the next unlock level and unlocks every dread at it. It marks the completed dread
        /// and may unlock that one too, then copies the flags into PlayerData without saving. It
        /// returns the dread data it listed, or an empty array when there is no level to unlock.
        /// </summary>
        public DreadLevelsData[] LevelUpDreadModes(int completedDread = -1)
        {
            List<DreadLevelsData> dreadModes = new List<DreadLevelsData>();

            int unlockLevel = -1;
            // If this completed dread mode has already been completed don't get a new unlock level
            if (!(completedDread > -1 && GetDreadModeById(completedDread).isCompleted))
            {
                // Here we get the level to unlock
                DreadLevelsData completedDreadData = GetDreadModeById(completedDread).dto;
                // With no completedDread, or an unknown id, the level is 0, and a level of 1 is
                // turned into -1. The loop then takes the first locked entry whose level differs
                // from this value. Example: after a level-2 dread, locked level-2 entries are
                // passed over and the first locked entry at any other level sets unlockLevel.
                int unlockAtLevel = completedDreadData == null ? 0 : completedDreadData.UnlocksAtLevel;
                if (unlockAtLevel == 1)
                {
                    unlockAtLevel = -1;
                }

                MergedDreadData[] mergedDreadData = GetMergedDreadData();
                for (int m = 0; m < mergedDreadData.Length; m++)
                {
                    if (!mergedDreadData[m].isUnlocked &&
                         mergedDreadData[m].dto.UnlocksAtLevel != unlockAtLevel)
                    {
                        unlockLevel = mergedDreadData[m].dto.UnlocksAtLevel;
                        break;
                    }
                }
            }

            // If we don't have a level to unlock return empty list
            if (unlockLevel == -1)
            {
                // Returning here also skips marking completedDread as completed below.
                return new DreadLevelsData[0];
            }
            else
            {
                // Get all mode cards at this level.
                GetDreadsByLevel(unlockLevel, ref dreadModes);
            }

            // The completed dread is added only if it was still locked and sits at a different
            // level, since a dread at unlockLevel is already in the list.
            if (completedDread > -1)
            {
                // Set the current completed dread mode as completed
                SetDreadIsCompleted(completedDread, true);

                // Use the current completed dread mode to unlock a free mode based on ID
                MergedDreadData mergedDreadMode = GetDreadModeById(completedDread);
                if (!mergedDreadMode.isUnlocked && mergedDreadMode.dto.UnlocksAtLevel != unlockLevel)
                {
                    SetDreadIsUnlocked(completedDread, true);
                    dreadModes.Add(mergedDreadMode.dto);
                }
            }

            // Unlock all the the mode cards.
            for (int i = 0; i < dreadModes.Count; i++)
            {
                SetDreadIsUnlocked(dreadModes[i].DreadLevel, true);
            }

            // Update player data save
            UpdatePlayerData();

            return dreadModes.ToArray();
        }

        /// <summary>
        /// Rebuilds both id arrays in PlayerData from the current config's cache alone, replacing
        /// whatever they held. Unlocked ids are de-duplicated and completed ids are not. Nothing is
        /// written to storage.
        /// </summary>
        private void UpdatePlayerData()
        {
            List<int> unlockedIds = new List<int>();
            List<int> completedIds = new List<int>();
            MergedDreadData[] mergedDreadData = GetMergedDreadData();
            for (int i = 0; i < mergedDreadData.Length; i++)
            {
                if (mergedDreadData[i].isUnlocked && !unlockedIds.Contains(mergedDreadData[i].dto.DreadLevel))
                {
                    unlockedIds.Add(mergedDreadData[i].dto.DreadLevel);
                }
                if (mergedDreadData[i].isCompleted)
                {
                    completedIds.Add(mergedDreadData[i].dto.DreadLevel);
                }
            }

            PlayerData.unlockedDreadLevels = unlockedIds.ToArray();
            PlayerData.completedDreadIds = completedIds.ToArray();
        }

        /// <summary>
        /// Saves PlayerData directly, without the clone, validation and playtime accounting of
        /// SavePlayerDataToStorage, and without the cloud upload.
        /// </summary>
        public void SaveDreadLevelStatus(System.Action onSaveSuccess, System.Action<SaveDataError> onSaveFail)
        {
            UpdatePlayerData();
            dataProvider.SavePlayerData(PlayerData, onSaveSuccess, onSaveFail);
        }

        /// <summary>
        /// Changes only the cache: level-0 dreads stay unlocked and every entry loses completion.
        /// PlayerData changes only when UpdatePlayerData next runs.
        /// </summary>
        public void DebugClearSavedDreadModes()
        {
            MergedDreadData[] mergedDreadData = GetMergedDreadData();
            for (int i = 0; i < mergedDreadData.Length; i++)
            {
                mergedDreadData[i].isCompleted = false;
                if (mergedDreadData[i].dto.UnlocksAtLevel > 0)
                {
                    mergedDreadData[i].isUnlocked = false;
                }
            }
        }

        /// <summary>
        /// Keeps cache order. With includeLocked, each locked dread is replaced by a fresh
        /// placeholder named Locked with DreadLevel -1 instead of being left out.
        /// </summary>
        public DreadLevelsData[] GetUnlockedDreadItems(bool includeLocked)
        {
            List<DreadLevelsData> dreadItems = new List<DreadLevelsData>();
            MergedDreadData[] mergedDreadData = GetMergedDreadData();
            for (int i = 0; i < mergedDreadData.Length; i++)
            {
                if (mergedDreadData[i].isUnlocked)
                {
                    dreadItems.Add(mergedDreadData[i].dto);
                }
                else if (includeLocked)
                {
                    DreadLevelsData dto = new DreadLevelsData();
                    dto.Name = "Locked";
                    dto.Description = "???";
                    dto.DreadLevel = -1;
                    dreadItems.Add(dto);
                }
            }

            return dreadItems.ToArray();
        }
        #endregion

        /// <summary>
        /// Returns the live cached array for the current config, building the cache on first use.
        /// With no config selected it sets the global config to Elven in brain tests or outside
        /// play mode, and throws otherwise.
        /// </summary>
        private MergedDreadData[] GetMergedDreadData()
        {
            if (MotherbrainGlobalVars.CurrentConfig == GameConfigType.None)
            {
                if (MotherbrainGlobalVars.isRunningBrainTests || !Application.isPlaying)
                {
                    MotherbrainGlobalVars.CurrentConfig = GameConfigType.Elven;
                }
                else
                {
                    throw new Exception("Game confing type isn't set");
                }
            }
            AssembleDreadModesIfNull();
            return mergedDreadDataCollection[MotherbrainGlobalVars.CurrentConfig];
        }
    }
}
