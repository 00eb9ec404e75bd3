    /*
     * Saves a running board game (level position and seed, every hero and non-player creature,
     * card powder, hub statistics, achievements) into serializable fields and rebuilds the board
     * from them later. PrepareSaveData reads live pieces into flat PlayerState and AllyMonster
     * arrays whose stats are stored as enum-name strings with a value and a max. Load refills the
     * fields from JSON and recomputes controlType, which is not serialized. RestoreGameState
     * spawns the local heroes, then the other players' heroes, then creatures, records each saved
     * network ID against its new one in networkIdsOldToNew, and finally uses that map to rewrite
     * AI associated-piece references. UpgradeSave instead fills the fields from a SaveGameV2 whose
     * players and creatures still use SaveGameV1 types.
     */
    using Boardgame.BoardEntities;
    using Boardgame.Cards;
    using Boardgame.Data;
    using Boardgame.LevelLoading;
    using Boardgame.Networking;
    using Fidelity.UnityMisc;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using ControlType = Boardgame.LevelSequence.ControlType;
    using GameType = Boardgame.LevelSequence.GameType;

    namespace Boardgame
    {
        /// <summary>
        /// Serializable save layout; field values are what JsonUtility writes and Load reads back,
        /// except fields marked NonSerialized.
        /// </summary>
        [Serializable]
        public class SaveGameV3 : BaseSaveGame
        {
            /// <summary>
            /// UpgradeSave compares the older save against Version - 1, so with this value it
            /// reports success for saves whose Version is 1 or 0.
            /// </summary>
            public override int Version => 2;

            /// <summary>
            /// The new instance keeps only its field initializers (empty hub data object unset, no
            /// players) until Load, UpgradeSave or PrepareSaveData fills it.
            /// </summary>
            public override BaseSaveGame CreateNewInstance()
            {
                return new SaveGameV3();
            }

            /// <summary>
            /// One hero as saved; a single player id may own several entries, and the array index
            /// of an entry is what the restore methods receive as indexInSave.
            /// </summary>
            [Serializable]
            public class PlayerState
            {
                public string accountId;
                public int playerId;
                public string nickname;
                public DataKeys.BoardPieceId pieceId;
                /// <summary>
                /// Each entry names a Stats.Type by its string; restore parses the name back and
                /// skips names that no longer parse.
                /// </summary>
                public SerializedStat[] stats;           

                public int gold;
                public CardState[] cards;
                public StatusEffect[] statusEffects;
                /// <summary>
                /// Network ID of the piece when saved, or -1 for converted saves; -1 means restore
                /// records no old-to-new mapping for this hero.
                /// </summary>
                public int networkID;
                /// <summary>
                /// uint.MaxValue is a sentinel: spawning leaves the new piece's PlayerSpawnedIndex
                /// as the spawner set it when this value is still stored.
                /// </summary>
                public uint spawnOrder = uint.MaxValue;
            }

            /// <summary>
            /// Any creature that is not a player piece, saved with its stats, effects and AI links.
            /// </summary>
            [Serializable]
            public class AllyMonster
            {
                public DataKeys.BoardPieceId pieceId;
                public SerializedStat[] stats;

                public bool isBot;
                public StatusEffect[] statusEffects;
                /// <summary>
                /// Network IDs taken from the AI memory when saved; null when the AI had none, and
                /// RestoreAllyCreatures only respawns entries where this is null.
                /// </summary>
                public int[] associatedPieces;
                public int networkID;
            }

            [Serializable]
            public class SerializedStat
            {
                public string stat;
                public float value;
                /// <summary>
                /// A max of -1 tells the restore code to set only the base value and leave the
                /// piece's max untouched.
                /// </summary>
                public int maxValue;

                public SerializedStat(string stat, float value, int maxValue)
                {
                    this.stat = stat;
                    this.value = value;
                    this.maxValue = maxValue;
                }
            }

            [Serializable]
            public class CardState
            {
                public string card;
                public bool isReplenishable;

                public CardState(string card, bool isReplenishable)
                {
                    this.card = card;
                    this.isReplenishable = isReplenishable;
                }
            }

            [Serializable]
            public class StatusEffect
            {
                public DataKeys.EffectStateType effectType;
                /// <summary>
                /// Turns left for the effect as reported by the effect sink, passed back unchanged
                /// to AddStatusEffect on restore.
                /// </summary>
                public int duration;

                public StatusEffect(DataKeys.EffectStateType effectType, int duration)
                {
                    this.effectType = effectType;
                    this.duration = duration;
                }
            }
            
            [Serializable]
            public class GameHubData
            {
                public int totalGameDuration;
                public int totalPlayersJoined;
                public int totalPlayersDisconnected;
                public long gameID;
                public int previousTotalTurnNumber;
                public GameHub.GameMode gameMode;

                /// <summary>
                /// Used by PrepareSaveData, which then assigns each field from the live GameHub
                /// data.
                /// </summary>
                public GameHubData()
                {}
                
                public GameHubData(int totalGameDuration, int totalPlayersJoined, int totalPlayersDisconnected, long gameID, int previousTotalTurnNumber, GameHub.GameMode gameMode)
                {
                    this.totalGameDuration = totalGameDuration;
                    this.totalPlayersJoined = totalPlayersJoined;
                    this.totalPlayersDisconnected = totalPlayersDisconnected;
                    this.gameID = gameID;
                    this.previousTotalTurnNumber = previousTotalTurnNumber;
                    this.gameMode = gameMode;
                }
            }

            // From version 2 to 3 we updeted the player state and ally monster state to be more flexible
            private class UpgradeSaveGameV2ToV3
            {
                /// <summary>
                /// Builds a new PlayerState from an old one: identity, gold and cards are copied,
                /// every old stat entry is kept, and any of health, armor, magic armor, speed and
                /// strength missing from those entries is appended from the old dedicated fields
                /// with max -1. Minion-level status effects are removed and folded into a
                /// MinionLevel stat, and all other effects are copied.
                /// </summary>
                public static PlayerState ConvertPlayersToNewFormat(SaveGameV1.PlayerState old)
                {
                    PlayerState converted = new PlayerState();
                    converted.accountId = old.accountId;
                    converted.playerId = old.playerId;
                    converted.nickname = old.nickname;
                    converted.pieceId = old.pieceId;
                    converted.spawnOrder = old.spawnOrder;
                    converted.gold = old.gold;

                    // old.cards is read without a null check, so the old record must carry a card
                    // array.
                    int cardsLength = old.cards.Length;
                    converted.cards = new CardState[cardsLength];
                    for (int i = 0; i < cardsLength; i++)
                    {
                        SaveGameV1.CardState oldCard = old.cards[i];
                        converted.cards[i] = new CardState(oldCard.card, oldCard.isReplenishable);
                    }

                    // No network ID is carried over, so restore records no mapping for converted
                    // heroes.
                    converted.networkID = unassignedNetworkId;

                    List<SerializedStat> statsList = new List<SerializedStat>();
                    bool hasSavedHealth = false;
                    bool hasSavedArmor = false;
                    bool hasSavedMagicArmor = false;
                    bool hasSavedSpeed = false;
                    bool hasSavedStrength = false;
                    int foundMinionLevel = -1;
                    // With null stats nothing is copied here and all five dedicated stats are
                    // appended below.
                    if (old.stats != null)
                        for (int i = 0; i < old.stats.Length; i++)
                        {
                            SaveGameV1.SerializedStat sss = old.stats[i];
                            SerializedStat ss = new SerializedStat(sss.stat, sss.value, sss.maxValue);
                            // Names are compared exactly with the Stats.Type enum names; an entry
                            // matching none is still copied as is.
                            if (string.Equals(ss.stat, statStringHealth))
                                hasSavedHealth = true;
                            else if (string.Equals(ss.stat, statStringArmor))
                                hasSavedArmor = true;
                            else if (string.Equals(ss.stat, statStringMagicArmor))
                                hasSavedMagicArmor = true;
                            else if (string.Equals(ss.stat, statStringSpeed))
                                hasSavedSpeed = true;
                            else if (string.Equals(ss.stat, statStringStrength))
                                hasSavedStrength = true;
                            else if (string.Equals(ss.stat, statStringMinionLevel))
                                foundMinionLevel = i;
                            statsList.Add(ss);
                        }

                    // Example: old stats holding only Health 7 leave hasSavedHealth true, so
                    // old.health is ignored and armor, magic armor, speed and strength are
                    // appended from their fields.
                    if (!hasSavedHealth)
                    {
                        SerializedStat healthStat = new SerializedStat(Stats.Type.Health.ToString(), old.health, unassignedNetworkId);
                        statsList.Add(healthStat);
                    }

                    if (!hasSavedArmor)
                    {
                        SerializedStat armorStat = new SerializedStat(Stats.Type.Armor.ToString(), old.armour, unassignedNetworkId);
                        statsList.Add(armorStat);
                    }

                    if (!hasSavedMagicArmor)
                    {
                        SerializedStat armorStat = new SerializedStat(Stats.Type.MagicArmor.ToString(), old.magicArmor, unassignedNetworkId);
                        statsList.Add(armorStat);
                    }

                    if (!hasSavedSpeed)
                    {
                        SerializedStat speedStat = new SerializedStat(Stats.Type.Speed.ToString(), old.speed, unassignedNetworkId);
                        statsList.Add(speedStat);
                    }

                    if (!hasSavedStrength)
                    {
                        SerializedStat strengthStat = new SerializedStat(Stats.Type.Strength.ToString(), old.strength, unassignedNetworkId);
                        statsList.Add(strengthStat);
                    }

                    // old.statusEffects is iterated without a null check. Minion-level effects set
                    // minionLevel and continue past the add, so they never reach the new effect
                    // list; a later one overrides an earlier one, e.g. MinionLevel2 then
                    // MinionLevelBoost gives 4, and none leaves the default 1.
                    List<StatusEffect> statusEffectListConversion = new List<StatusEffect>();
                    int minionLevel = 1;
                    foreach (var oldEffect in old.statusEffects)
                    {
                        switch (oldEffect.effectType)
                        {
                            case DataKeys.EffectStateType.MinionLevel1:
                                minionLevel = 1;
                                continue;
                            case DataKeys.EffectStateType.MinionLevel2:
                                minionLevel = 2;
                                continue;
                            case DataKeys.EffectStateType.MinionLevel3:
                                minionLevel = 3;
                                continue;
                            case DataKeys.EffectStateType.MinionLevelBoost:
                                minionLevel = 4;
                                continue;
                            default:
                                statusEffectListConversion.Add(new StatusEffect(oldEffect.effectType, oldEffect.duration));
                                break;
                        }
                    }

                    // An existing MinionLevel stat is overwritten with the level from the effects,
                    // even the default 1; without one, only a HeroWarlock gets a new MinionLevel
                    // stat, e.g. a warlock with a MinionLevel3 effect gains MinionLevel 3 with max
                    // -1.
                    if (foundMinionLevel >= 0)
                    {
                        statsList[foundMinionLevel].value = minionLevel;
                    }
                    else if (converted.pieceId == DataKeys.BoardPieceId.HeroWarlock)
                    {
                        SerializedStat minionLevelStat = new SerializedStat(statStringMinionLevel, minionLevel, unassignedNetworkId);
                        statsList.Add(minionLevelStat);
                    }

                    // The list entries are copied into new SerializedStat objects rather than
                    // placed in the array directly.
                    int statsCount = statsList.Count;
                    converted.stats = new SerializedStat[statsCount];
                    for (int i = 0; i < statsCount; i++)
                    {
                        converted.stats[i] = new SerializedStat(statsList[i].stat, statsList[i].value, statsList[i].maxValue);
                    }

                    int statusEffectCount = statusEffectListConversion.Count;
                    converted.statusEffects = new StatusEffect[statusEffectCount];
                    for (int i = 0; i < statusEffectCount; i++)
                    {
                        converted.statusEffects[i] = new StatusEffect(statusEffectListConversion[i].effectType, statusEffectListConversion[i].duration);
                    }
                    return converted;
                }

                /// <summary>
                /// Builds a new AllyMonster with exactly three stats (health, armor, magic armor,
                /// each with max -1), copied status effects, network ID -1 and no associated
                /// pieces, so RestoreAllyCreatures will respawn every converted creature.
                /// </summary>
                public static AllyMonster ConvertAllyMonsterToNewFormat(SaveGameV1.AllyMonster old)
                {
                    AllyMonster converted = new AllyMonster();
                    converted.pieceId = old.pieceId;
                    converted.isBot = old.isBot;

                    // old.statusEffects must be non-null here as its Length is read directly.
                    converted.statusEffects = new StatusEffect[old.statusEffects.Length];
                    for (int j = 0; j < old.statusEffects.Length; j++)
                    {
                        converted.statusEffects[j] = new StatusEffect(old.statusEffects[j].effectType, old.statusEffects[j].duration);
                    }
                    converted.networkID = unassignedNetworkId;
                    converted.associatedPieces = null;

                    converted.stats = new SerializedStat[3];
                    SerializedStat healthStat = new SerializedStat(Stats.Type.Health.ToString(), old.health, unassignedNetworkId);
                    SerializedStat armorStat = new SerializedStat(Stats.Type.Armor.ToString(), old.armour, unassignedNetworkId);
                    SerializedStat magicArmorStat = new SerializedStat(Stats.Type.MagicArmor.ToString(), old.magicArmor, unassignedNetworkId);
                    converted.stats[0] = healthStat;
                    converted.stats[1] = armorStat;
                    converted.stats[2] = magicArmorStat;
                    return converted;
                }
            }

            /// <summary>
            /// Besides marking an unknown network ID, -1 is also written as SerializedStat.maxValue
            /// to mean no max should be restored.
            /// </summary>
            private const int unassignedNetworkId = -1;
            /// <summary>
            /// Filled during the spawn steps of RestoreGameState, keyed by the saved network ID
            /// with the new piece's ID as value; Dictionary.Add throws if a saved ID repeats.
            /// </summary>
            private Dictionary<int, int> networkIdsOldToNew = new Dictionary<int, int>();

            /// <summary>
            /// Cached enum names that the upgrade compares old stat strings against.
            /// </summary>
            private static readonly string statStringHealth = Stats.Type.Health.ToString();
            private static readonly string statStringArmor = Stats.Type.Armor.ToString();
            private static readonly string statStringMagicArmor = Stats.Type.MagicArmor.ToString();
            private static readonly string statStringSpeed = Stats.Type.Speed.ToString();
            private static readonly string statStringStrength = Stats.Type.Strength.ToString();
            private static readonly string statStringMinionLevel = Stats.Type.MinionLevel.ToString();

            //Game State
            public GameType gameType = default;
            /// <summary>
            /// Not written to JSON; Load and GetMetaDataFromSaveFile derive it from the players
            /// array instead.
            /// </summary>
            [NonSerialized]
            public ControlType controlType = default;
            public GameConfigType gameConfig = default;
            /// <summary>
            /// Number of MoveNext calls the LevelSequence property replays from the seed.
            /// </summary>
            public int currentLevelIndex = default;
            public int levelSequenceRandomSeed = default;

            //Player and monster state
            public PlayerState[] players; // One entry per player
            public AllyMonster[] allyMonsters; // Tentacle, chickens etc


            public GameHubData gameHubData = default;

            /// <summary>
            /// Entries whose playerId equals this spawn as the local machine's heroes; all others
            /// spawn as other players' heroes.
            /// </summary>
            public int mySavePlayerId = default; //In case the player gets dc

            //Cards
            public float cardPowder = default;

            //Achievements
            public Achievements.BackwardsCompatibleDemeoAchievements achievementState = null;


            /// <summary>
            /// Counts saved heroes owned by mySavePlayerId, e.g. player ids [0, 0, 1] with
            /// mySavePlayerId 0 give 2; players must be non-null.
            /// </summary>
            public override int MyPieceCount
            {
                get
                {
                    int count = 0;

                    int playerCount = players.Length;
                    for (int i = 0; i < playerCount; i++)
                    {
                        if (players[i].playerId == mySavePlayerId)
                            count++;
                    }

                    return count;
                }
            }
            private const int useDefaultMaxValue = -1;
            
            /// <summary>
            /// Each read builds a new sequence from the saved seed, game type and control type and
            /// advances it currentLevelIndex times, e.g. index 2 calls MoveNext twice; nothing is
            /// cached between reads.
            /// </summary>
            public override LevelSequence LevelSequence
            {
                get
                {
                    var levelSequence = SaveGameManager.instance.GetLevelSequenceConfiguration().GetNewLevelSequence(levelSequenceRandomSeed,gameType,controlType);
                    for (int i = 0; i < currentLevelIndex; i++)
                    {
                        levelSequence.MoveNext();
                    }

                    return levelSequence;
                }
            }

            public override int CurrentLevelIndex => currentLevelIndex;
            public override float CardPowder => cardPowder;
            public override long GameID => gameHubData.gameID;

            /// <summary>
            /// The cast throws InvalidCastException for anything but a SaveGameV2. Scalars are
            /// copied, hub data is rebuilt field for field, and players and creatures are converted
            /// one by one. The result is true only when the old save's Version is Version - 1 or 0,
            /// after all fields have already been overwritten either way.
            /// </summary>
            public override bool UpgradeSave(BaseSaveGame saveToUpgrade)
            {
                SaveGameV2 oldSave = (SaveGameV2)saveToUpgrade;

                //Game State
                gameType = oldSave.gameType;
                controlType = oldSave.controlType;

                gameConfig = oldSave.gameConfig;
                currentLevelIndex = oldSave.currentLevelIndex;
                levelSequenceRandomSeed = oldSave.levelSequenceRandomSeed;
                mySavePlayerId = oldSave.mySavePlayerId;

                //Cards
                cardPowder = oldSave.cardPowder;

                //Achievements
                achievementState = oldSave.achievementState;

                //Game hub data
                SaveGameV1.GameHubDataV1 ghData = oldSave.gameHubDataV1;
                // Moves the V1 hub record into the current GameHubData type with the same six
                // values.
                gameHubData = new GameHubData(ghData.totalGameDuration, ghData.totalPlayersJoined, ghData.totalPlayersDisconnected, ghData.gameID, ghData.previousTotalTurnNumber, ghData.gameMode);
                
                //Player and monster state
                int playerCount = oldSave.players.Length;
                players = new PlayerState[playerCount];
                for (int i = 0; i < playerCount; i++)
                {
                    players[i] = UpgradeSaveGameV2ToV3.ConvertPlayersToNewFormat(oldSave.players[i]);
                }

                int allyCount = oldSave.allyMonsters.Length;
                allyMonsters = new AllyMonster[allyCount];
                for (int i = 0; i < allyCount; i++)
                {
                    allyMonsters[i] = UpgradeSaveGameV2ToV3.ConvertAllyMonsterToNewFormat(oldSave.allyMonsters[i]);
                }

                //done
                return saveToUpgrade.Version == Version - 1 || saveToUpgrade.Version == 0;
            }

            /// <summary>
            /// Captures level sequence position and seed, then one PlayerState per player piece and
            /// one AllyMonster per non-player creature, then card powder, hub data and
            /// achievements. Card powder is stored as the powder bar value times 10, and
            /// RestoreGameState later passes the stored number to SetSyncedValue unchanged.
            /// </summary>
            public override void PrepareSaveData(PieceAndTurnController pieceAndTurnController, LevelManager levelManager, Achievements.DemeoAchievements demeoAchievements)
            {
                LevelSequence levelSequence = levelManager.GetLevelSequence(); //  This is okey because by the time we span the players, we can be sure we are past the first level

                gameType = levelSequence.gameType;

                gameConfig = levelSequence.gameConfig;
                currentLevelIndex = levelSequence.CurrentLevelIndex;
                levelSequenceRandomSeed = levelSequence.CreatedWithSeed;

                List<Piece> players = pieceAndTurnController.GetPlayerPieces();
                int count = players.Count;

                // Records which player id this machine had, so restore can tell local heroes from
                // those of other players.
                mySavePlayerId = PlayerHub.MyPlayerID.Value;

                this.players = new PlayerState[count];
                for (int i = 0; i < players.Count; i++)
                {
                    Piece player = players[i];

                    // The piece's network ID is mapped to its owning player id, which then selects
                    // account, nickname and playerId.
                    pieceAndTurnController.TryGetPlayerIdFromPieceId(player.networkID, out PlayerId playerId);

                    PlayerState state = new PlayerState();
                    state.accountId = PlayerHub.GetAccountIDForPlayer(playerId);
                    state.nickname = PlayerHub.GetFilteredPlayerNickName(playerId);
                    state.playerId = playerId.Value;
                    state.pieceId = player.boardPieceId;
                    state.spawnOrder = player.PlayerSpawnedIndex;
                    state.gold = player.inventory.GoldAmount;
                    state.networkID = player.networkID;

                    List<SerializedStat> statsList = new List<SerializedStat>();
                    // list stat types to add new stats
                    Stats.Type[] statsValues = Enum.GetValues(typeof(Stats.Type)) as Stats.Type[];
                    // Every Stats.Type is probed, and a stat is saved only when both the base and
                    // the max lookups succeed, so stats a piece lacks are left out instead of
                    // written as zero.
                    foreach (Stats.Type stat in statsValues)
                    {
                        if (player.effectSink.TryGetStatUnscaled(stat, out float value) &&
                            player.effectSink.TryGetStatMaxUnscaled(stat, out int maxValue))
                        {
                            statsList.Add(new SerializedStat(stat.ToString(), value, maxValue));
                        }
                    }
                    state.stats = statsList.ToArray();
                    List<Inventory.Item> items = player.inventory.Items;
                    int itemCount = items.Count;
                    state.cards = new CardState[itemCount]; // == player.inventory.CardSlotsAmount when your inventory is full
                    for (int j = 0; j < itemCount; j++)
                        state.cards[j] = new CardState(items[j].abilityKey.ToString(), items[j].IsReplenishable);

                    // Effects are read through the virtual GetStatusEffects, so a subclass
                    // override changes what is saved.
                    state.statusEffects = GetStatusEffects(player);
                    this.players[i] = state;
                }
                // Sorting by playerId fixes the array order used as indexInSave on restore;
                // OrderBy is stable, so heroes sharing an id keep their relative order.
                this.players = this.players.OrderBy(x => x.playerId).ToArray();

                // Selects every creature that is not a player piece, without checking its team.
                Piece[] monsters = pieceAndTurnController.GetPieces(x => x.IsCreature() && !x.IsPlayer());

                int monsterCount = monsters.Length;
                allyMonsters = new AllyMonster[monsterCount];
                for (int i = 0; i < monsters.Length; i++)
                {
                    Piece monster = monsters[i];
                    AllyMonster state = new AllyMonster();

                    List<SerializedStat> statsList = new List<SerializedStat>();
                    // list stat types to add new stats
                    Stats.Type[] statsValues = Enum.GetValues(typeof(Stats.Type)) as Stats.Type[];
                    foreach (Stats.Type stat in statsValues)
                    {
                        if (monster.effectSink.TryGetStatUnscaled(stat, out float value) &&
                            monster.effectSink.TryGetStatMaxUnscaled(stat, out int maxValue))
                        {
                            statsList.Add(new SerializedStat(stat.ToString(), value, maxValue));
                        }
                    }

                    state.pieceId = monster.boardPieceId;
                    state.stats = statsList.ToArray();
                    state.isBot = monster.IsBot();
                    state.statusEffects = GetStatusEffects(monster);
                    state.networkID = monster.networkID;

                    // associatedPieces stays null when the piece has no AI or no associated
                    // pieces.
                    if (monster.pieceAI != null && monster.pieceAI.memory.HasAssociatedPieces)
                    {
                        int associatedPieceCount = monster.pieceAI.memory.AssociatedPieces.Length;
                        state.associatedPieces = new int[associatedPieceCount];
                        for (int j = 0; j < associatedPieceCount; j++)
                        {
                            state.associatedPieces[j] = monster.pieceAI.memory.AssociatedPieces[j];
                        }
                    }

                    allyMonsters[i] = state;
                }


                // Get card powder
                cardPowder = pieceAndTurnController.CardPowder.GetPowderBarValue() * 10f;

                // Get gameHubData
                gameHubData = new GameHubData();
                // Copies the six hub values from the live GameHub record into the save's own
                // object.
                var gameHub = GameHub.GetGameHubData();
                gameHubData.totalGameDuration = gameHub.totalGameDuration;
                gameHubData.totalPlayersJoined = gameHub.totalPlayersJoined;
                gameHubData.totalPlayersDisconnected = gameHub.totalPlayersDisconnected;
                gameHubData.gameID = gameHub.gameID;
                gameHubData.previousTotalTurnNumber = gameHub.previousTotalTurnNumber;
                gameHubData.gameMode = gameHub.gameMode;

                // Achievement state saved here is applied back at the end of RestoreGameState when
                // non-null.
                achievementState = demeoAchievements.GetBackwardsCompatibleState();
            }

            /// <summary>
            /// Returns one entry per active effect with its turns left, in the order the effect
            /// sink yields them; an empty array when none are active.
            /// </summary>
            public virtual StatusEffect[] GetStatusEffects(Piece piece)
            {
                List<StatusEffect> statusEffectList = new List<StatusEffect>();
                foreach (DataKeys.EffectStateType effectStateType in piece.effectSink.GetActiveStatusEffects())
                {
                    statusEffectList.Add(new StatusEffect(effectStateType, piece.effectSink.GetEffectStateDurationTurnsLeft(effectStateType)));
                }
                return statusEffectList.ToArray();
            }

            /// <summary>
            /// FromJsonOverwrite writes into this instance, so fields absent from the JSON keep
            /// their current values; controlType is then recomputed because it is not serialized,
            /// which needs players to be non-null.
            /// </summary>
            public override void Load(string json)
            {
                JsonUtility.FromJsonOverwrite(json, this);
                controlType = GetControlTypeFromSaveFile(players);
            }

            /// <summary>
            /// Re-adds each saved effect with its stored duration, passing true as the third
            /// argument; a null array would throw in the foreach.
            /// </summary>
            public virtual void RestoreStatusEffects(Piece piece, StatusEffect[] effectsToRestore)
            {
                EffectSink es = piece.effectSink;
                foreach (StatusEffect se in effectsToRestore)
                {
                    es.AddStatusEffect(se.effectType, se.duration, true);
                }
            }

            /// <summary>
            /// For each saved hero owned by mySavePlayerId, registers the board piece under the
            /// current local PlayerId (which may differ from the saved id), spawns it on a free
            /// tile near the level entry with the entry's rotation and network ID 0, then restores
            /// its state from the same save index. More than one local hero adds a
            /// LocalMultiplayerCardHandler to the root GameLogic object.
            /// </summary>
            public override void SpawnMyHeroPiece(LevelManager levelManager, BoardModel boardModel, PieceSpawner pieceSpawner, PieceAndTurnController pieceAndTurnController, GameStateMachine gsm)
            {
                int myPlayerCount = 0;
                PlayerId myPlayerID = PlayerHub.MyPlayerID;
                
                for (int i = 0; i < players.Length; i++)
                {
                    PlayerState playerState = players[i];
                    if (playerState.playerId == mySavePlayerId)
                    {
                        DataKeys.BoardPieceId boardPieceId = playerState.pieceId;
                        PlayerHub.AddPlayerBoardPiece(myPlayerID, boardPieceId);
                        
                        int x = levelManager.currentLevelSceneReferences.levelEntry.Tile.x;
                        int y = levelManager.currentLevelSceneReferences.levelEntry.Tile.y;
                        float rotationY = levelManager.currentLevelSceneReferences.levelEntry.RotationY;
                        // The search starts at the level entry tile with an unlimited range of
                        // int.MaxValue.
                        TileRect spawnPoint = boardModel.TryFindFreeSpawnPoint(new TileRect(x, y), int.MaxValue);
                        
                        PieceSpawnSettings settings = new PieceSpawnSettings(boardPieceId, Team.One)
                            .SetPlayerId(PlayerHub.MyPlayerID)
                            .SetSpawnTile(spawnPoint.min)
                            .SetFixedRotation(rotationY)
                            .SetNetworkId(0);
                        
                        // GAME 2.0: Player spawned index has to be set here 
                        // otherwise it might collide with right-after spawnned AI unit
                        var spawned = pieceSpawner.SpawnNewPiece(settings);
                        // The saved spawn order is applied right after spawning, and only when it
                        // is not the uint.MaxValue sentinel.
                        if (playerState.spawnOrder != uint.MaxValue)
                        {
                            spawned.PlayerSpawnedIndex = playerState.spawnOrder;
                        }

                        // i is the index into players, so the stat and inventory restore steps
                        // read this same entry.
                        RestoreHeroStates(spawned, i);

                        if (playerState.networkID != unassignedNetworkId)
                        {
                            // Recorded so RestoreGameState can rewrite AI references that pointed
                            // at this hero's old network ID.
                            networkIdsOldToNew.Add(playerState.networkID, spawned.networkID);
                        }

                        myPlayerCount++;
                    }
                }

                // Add playercontroller
                if (myPlayerCount > 1)
                {
                    // A leading slash makes GameObject.Find match only a root-level object with
                    // that name.
                    GameObject gameLogic = GameObject.Find("/GameLogic");
                    var cardHandler = Find.ComponentOrCreate<LocalMultiplayerCardHandler>(gameLogic);
                    cardHandler.Init(pieceAndTurnController);
                }
            }

            /// <summary>
            /// Spawns every saved hero not owned by mySavePlayerId near the level entry with
            /// PlayerId 0 and rotation 0, restores its state from its save index, and groups the
            /// spawned pieces by accountId in save order. Each account's group is then passed to
            /// RegisterAndRemoveDisconnectedPlayerPieces with the current level scene name.
            /// </summary>
            protected override void SpawnClientHeroPieces(LevelManager levelManager, BoardModel boardModel, PieceSpawner pieceSpawner, ReconnectController reconnectController, PieceAndTurnController pieceAndTurnController)
            {
                // Spawn the clients pieces
                LevelSceneReferences currentLevelSceneReferences = levelManager.currentLevelSceneReferences;
                int x = currentLevelSceneReferences.levelEntry.Tile.x;
                int y = currentLevelSceneReferences.levelEntry.Tile.y;
                var clientHeroes = new Dictionary<string, List<Piece>>();
                for (int i = 0; i < players.Length; i++)
                {
                    PlayerState playerState = players[i];
                    if (playerState.playerId != mySavePlayerId)
                    {
                        TileRect spawnTile = boardModel.TryFindFreeSpawnPoint(new TileRect(x, y), int.MaxValue);

                        PieceSpawnSettings pieceSpawnSettings = new PieceSpawnSettings(playerState.pieceId, Team.One)
                            .SetPlayerId(new PlayerId(0))
                            .SetSpawnTile(spawnTile.min)
                            .SetFixedRotation(0);

                        var pieceSpawned = pieceSpawner.SpawnNewPiece(pieceSpawnSettings);
                        if (playerState.spawnOrder != uint.MaxValue)
                        {
                            pieceSpawned.PlayerSpawnedIndex = playerState.spawnOrder;
                        }
                        RestoreHeroStates(pieceSpawned, i);
                        // For handling duplicate accounts and preserving order - is not stored in save data currently
                        if (!clientHeroes.TryAdd(playerState.accountId, new List<Piece>{pieceSpawned}))
                        {
                            // A second or later hero of the same account is appended to that
                            // account's list, keeping save order.
                            clientHeroes[playerState.accountId].Add(pieceSpawned);
                        }

                        // Same mapping as for local heroes; a repeated saved ID throws from
                        // Dictionary.Add.
                        if (playerState.networkID != unassignedNetworkId)
                        {
                            networkIdsOldToNew.Add(playerState.networkID, pieceSpawned.networkID);
                        }
                        
                    }
                }

                // LevelSequence is a computed property, so each account here rebuilds and replays
                // the sequence to read the scene name.
                foreach (string accId in clientHeroes.Keys)
                {
                    RegisterAndRemoveDisconnectedPlayerPieces(reconnectController, pieceAndTurnController, accId, clientHeroes[accId], LevelSequence.GetCurrentLevelSceneName());
                }
            }

            /// <summary>
            /// Applies each parseable saved stat to the hero, setting the max first (unless it is
            /// -1) and then the base value, then re-adds the saved status effects; unparseable
            /// names are skipped and null stats skip straight to the effects.
            /// </summary>
            protected override void RestoreStatsForPlayerHero(Piece heroBoardPiece, int indexInSave)
            {
                PlayerState playerState = players[indexInSave];
                if (playerState.stats != null)
                {
                    foreach (SerializedStat ss in playerState.stats)
                    {
                        if (Enum.TryParse<Stats.Type>(ss.stat, out Stats.Type type))
                        {
                            if (ss.maxValue != unassignedNetworkId)
                            {
                                heroBoardPiece.SetStatMaxValue(type, ss.maxValue);
                            }
                            heroBoardPiece.SetStatBaseValue(type, ss.value);
                        }
                    }
                }

                RestoreStatusEffects(heroBoardPiece, playerState.statusEffects);
            }

            /// <summary>
            /// Builds a fresh Inventory with the saved gold and each card whose name parses as an
            /// AbilityKey, then replaces the hero's inventory with it; unknown card names are
            /// dropped without an error, and cards must be non-null.
            /// </summary>
            protected override void RestoreInventoryForPlayerHero(Piece heroBoardPiece, int indexInSave)
            {
                PlayerState playerState = players[indexInSave];

                Inventory inventory = new Inventory();
                inventory.AddGold(playerState.gold);
                for (int a = 0, c = playerState.cards.Length; a < c; a++)
                {
                    if (Enum.TryParse<DataKeys.AbilityKey>(playerState.cards[a].card, out DataKeys.AbilityKey abilityKey))
                    {
                        inventory.TryAddAbilityToInventory(heroBoardPiece.effectSink, abilityKey, playerState.cards[a].isReplenishable);
                    }
                }
                heroBoardPiece.SetInventory(inventory);
            }

            /// <summary>
            /// Spawns only entries with null associatedPieces, each on a free tile near the level
            /// entry on Team.One, then applies stats, effects and the network ID mapping the same
            /// way as for heroes.
            /// </summary>
            protected override void RestoreAllyCreatures(LevelManager levelManager, BoardModel boardModel, PieceSpawner pieceSpawner, PieceAndTurnController pieceAndTurnController)
            {
                int allyCreaturesCount = allyMonsters.Length;
                LevelSceneReferences currentLevelSceneReferences = levelManager.currentLevelSceneReferences;
                int castleX = currentLevelSceneReferences.levelEntry.Tile.x;
                int castleY = currentLevelSceneReferences.levelEntry.Tile.y;
                for (int i = 0; i < allyCreaturesCount; i++)
                {
                    AllyMonster allyMonster = allyMonsters[i];
                    if (allyMonster.associatedPieces == null)
                    {
                        TileRect spawnTile = boardModel.TryFindFreeSpawnPoint(new TileRect(castleX, castleY), int.MaxValue);
                        PieceSpawnSettings setting = new PieceSpawnSettings(allyMonster.pieceId, Team.One).SetSpawnTile(spawnTile.min);
                        Piece spawn = pieceSpawner.SpawnNewPiece(setting);

                        if (allyMonster.isBot)
                        {
                            // For bot creatures the turn controller is told to set the current
                            // turn after this piece, using its new network ID.
                            pieceAndTurnController.SetCurrentTurnAfterPieceSpawned(spawn.networkID);
                        }

                        if (allyMonster.stats != null)
                        {
                            foreach (SerializedStat ss in allyMonster.stats)
                            {
                                if (Enum.TryParse(ss.stat, out Stats.Type type))
                                {
                                    if (ss.maxValue != unassignedNetworkId)
                                    {
                                        spawn.SetStatMaxValue(type, ss.maxValue);
                                    }
                                    spawn.SetStatBaseValue(type, ss.value);
                                }
                            }
                        }
                        RestoreStatusEffects(spawn, allyMonster.statusEffects);

                        // Creatures from converted saves carry -1 and get no mapping entry.
                        if (allyMonster.networkID != unassignedNetworkId)
                        {
                            networkIdsOldToNew.Add(allyMonster.networkID, spawn.networkID);
                        }
                    }
                }
            }

            /// <summary>
            /// Writes the six saved hub values back into GameHub in one call.
            /// </summary>
            public override void RestoreGameHub()
            {
                GameHub.SetGameHubData(
                    gameHubData.totalGameDuration, 
                    gameHubData.totalPlayersJoined, 
                    gameHubData.totalPlayersDisconnected, 
                    gameHubData.gameID, 
                    gameHubData.previousTotalTurnNumber, 
                    gameHubData.gameMode
                );
            }

            /// <summary>
            /// Builds a summary for listing the save: nickname, gold and piece per hero in players
            /// order, plus duration, level index, config, game mode and a control type derived from
            /// the players.
            /// </summary>
            public override SaveFileMetaDataCollector GetMetaDataFromSaveFile()
            {
                SaveFileMetaDataCollector metaData = new SaveFileMetaDataCollector();

                metaData.playerMetaData = new SaveFileMetaDataCollector.PlayerMetaData[players.Length];
                for (int i = 0; i < players.Length; i++)
                {
                    metaData.playerMetaData[i].nickname = players[i].nickname;
                    metaData.playerMetaData[i].gold = players[i].gold;
                    metaData.playerMetaData[i].pieceId = players[i].pieceId;
                }

                metaData.totalGameDuration = gameHubData.totalGameDuration;
                metaData.currentLevelIndex = CurrentLevelIndex;
                metaData.gameConfig = gameConfig;
                metaData.gameMode = gameHubData.gameMode;
                metaData.controlType = GetControlTypeFromSaveFile(players);

                return metaData;
            }

            /// <summary>
            /// Groups saved heroes by nickname and returns TwoHeroes if any nickname has exactly
            /// two entries, else OneHero; e.g. names [A, A, B] give TwoHeroes, while [A, A, A]
            /// stays OneHero because the count is 3, not 2.
            /// </summary>
            public ControlType GetControlTypeFromSaveFile(PlayerState[] players)
            {
                ControlType controlType = ControlType.OneHero;

                Dictionary<string, List<PlayerState>> heroes = new Dictionary<string, List<PlayerState>>();
                foreach (var player in players)
                {
                    if (!heroes.TryAdd(player.nickname, new List<PlayerState>{player}))
                    {
                        heroes[player.nickname].Add(player);
                    }
                }

                foreach (string key in heroes.Keys)
                {
                    if (heroes[key].Count == 2)
                    {
                        controlType = ControlType.TwoHeroes;
                        break;
                    }
                }

                return controlType;
            }

            /// <summary>
            /// Checks only card names: every name that does not parse as an AbilityKey is logged
            /// and makes the result false, and checking continues past the first failure so all bad
            /// names are reported.
            /// </summary>
            public override bool VerifyContents()
            {
                bool isValid = true;

                foreach (PlayerState player in players)
                {
                    foreach (CardState card in player.cards)
                    {
                        if (!Enum.TryParse(card.card, out DataKeys.AbilityKey abilityKey))
                        {
                            Debug.LogError("CardState in save data contains a broken AbilityKey name: " + card.card);
                            isValid = false;
                        }
                    }
                }

                return isValid;
            }

            /// <summary>
            /// Returns at once when the local player id is Invalid. Otherwise it spawns local
            /// heroes, then other players' heroes, then creatures, and this order matters because
            /// each step adds to networkIdsOldToNew, which the next loop reads. It then rewrites AI
            /// associated pieces, restores card powder and the hub, resets turns, and applies
            /// achievements when present.
            /// </summary>
            public override void RestoreGameState(LevelManager levelManager, BoardModel boardModel, PieceSpawner pieceSpawner, ReconnectController reconnectController, PieceAndTurnController pieceAndTurnController, GameStateMachine gameStateMachine, Achievements.DemeoAchievements demeoAchievements)
            {
                //This make sure the dev scenes doesn't spawn any pieces
                if (PlayerHub.MyPlayerID == PlayerId.Invalid)
                {
                    return;
                }

                // A fresh map per call keeps IDs recorded by an earlier restore from colliding
                // with this one in Dictionary.Add.
                networkIdsOldToNew = new Dictionary<int, int>();
                SpawnMyHeroPiece(levelManager, boardModel, pieceSpawner, pieceAndTurnController, gameStateMachine);
                SpawnClientHeroPieces(levelManager, boardModel, pieceSpawner, reconnectController, pieceAndTurnController);
                RestoreAllyCreatures(levelManager, boardModel, pieceSpawner, pieceAndTurnController);

                // Every piece on the board is checked, and associated-piece IDs are rewritten in
                // place inside each AI memory.
                foreach (Piece piece in pieceAndTurnController.GetPieces(Piece => true))
                {
                    if (piece.pieceAI != null && piece.pieceAI.memory.HasAssociatedPieces)
                    {
                        for (int i = 0; i < piece.pieceAI.memory.AssociatedPieces.Length; i++)
                        {
                            int associatedPieceNetworkId = piece.pieceAI.memory.AssociatedPieces[i];
                            // The indexer throws KeyNotFoundException for any associated ID not
                            // recorded during spawning. Example: saved ID 12 mapped to new ID 40
                            // turns that entry into 40.
                            piece.pieceAI.memory.AssociatedPieces[i] = networkIdsOldToNew[associatedPieceNetworkId];
                        }
                    }
                }

                // The powder bar is reset first so the synced value set next is the one it ends
                // with.
                pieceAndTurnController.CardPowder.Reset(false);
                pieceAndTurnController.CardPowder.SetSyncedValue(CardPowder);

                RestoreGameHub();
                ResetTurns(pieceAndTurnController);

                if (achievementState != null)
                    demeoAchievements.ApplyBackwardsCompatibleState(achievementState);
            }
        }
    }
