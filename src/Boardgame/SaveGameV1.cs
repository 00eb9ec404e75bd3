/*
 * Captures a running board game into plain serializable fields and later rebuilds it from them.
 * PrepareSaveData reads the level sequence, every player hero piece, allied creatures, card
 * powder, GameHub counters and achievement state into arrays and nested records. Load lets the
 * base class fill these fields, then derives the non-serialized controlType from duplicated
 * nicknames. Restoring spawns saved heroes and allies around the level entry tile and applies
 * stats, inventory and status effects, using each hero's index into players. The LevelSequence
 * property regenerates the sequence from the saved seed and replays it forward to the saved level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boardgame.Achievements;
using Boardgame.BoardEntities;
using Boardgame.Cards;
using Boardgame.Data;
using Boardgame.LevelLoading;
using Boardgame.Networking;
using Fidelity.UnityMisc;
using UnityEngine;
using DataKeys;
using static GameHub;
using static Boardgame.LevelSequence;
using Object = UnityEngine.Object;

namespace Boardgame
{
    [Serializable]
    public class SaveGameV1 : BaseSaveGame
    {
        /// <summary>
        /// Copied from the live level sequence; together with levelSequenceRandomSeed and
        /// controlType it regenerates the sequence in the LevelSequence getter.
        /// </summary>
        public GameType gameType;
        
        /// <summary>
        /// Holds its default until Load runs, so reading LevelSequence before Load builds the
        /// sequence with the default control type.
        /// </summary>
        [NonSerialized] // This field is overridden by GetControlTypeFromSaveFile().
        public ControlType controlType;
        
        public GameConfigType gameConfig;
        
        /// <summary>
        /// Number of MoveNext steps the LevelSequence getter replays after rebuilding the sequence.
        /// </summary>
        public int currentLevelIndex;
        /// <summary>
        /// The seed the live sequence was created with, so regenerating with it reproduces the same
        /// sequence.
        /// </summary>
        public int levelSequenceRandomSeed;
        
        /// <summary>
        /// One entry per hero piece, sorted by playerId when saved, so a player controlling two
        /// heroes appears twice with the same playerId. Indices into this array are the indexInSave
        /// values used during restore.
        /// </summary>
        public PlayerState[] players;
        /// <summary>
        /// Non-hero creatures that were saved, excluding warlock minions.
        /// </summary>
        public AllyMonster[] allyMonsters;
        
        public GameHubDataV1 gameHubDataV1;
        
        /// <summary>
        /// Player id of the machine that wrote the save; entries with this playerId are spawned as
        /// local heroes, all others as client heroes.
        /// </summary>
        public int mySavePlayerId;

        /// <summary>
        /// Stored as the powder bar value times ten.
        /// </summary>
        public float cardPowder;
        
        /// <summary>
        /// May be null; RestoreGameState only applies it when present.
        /// </summary>
        public BackwardsCompatibleDemeoAchievements achievementState;

        [Serializable]
        public class PlayerState
        {
            public string accountId;
            public int playerId;
            public string nickname;
            public BoardPieceId pieceId;
            /// <summary>
            /// Only stats for which both an unscaled value and an unscaled max were available at
            /// save time; may be null, which RestoreStatsForPlayerHero tolerates.
            /// </summary>
            public SerializedStat[] stats;
            public int health;
            public int armour;
            public int magicArmor;
            public int speed;
            public int strength;
            public int gold;
            public CardState[] cards;
            public StatusEffect[] statusEffects;
            /// <summary>
            /// uint.MaxValue marks a spawn order that was not recorded; the spawn methods only copy
            /// it to the piece when it differs from that.
            /// </summary>
            public uint spawnOrder = uint.MaxValue;
        }

        [Serializable]
        public class SerializedStat
        {
            /// <summary>
            /// The Stats.Type enum name; restore parses it back with Enum.TryParse and skips names
            /// that no longer parse.
            /// </summary>
            public string stat;
            public float value;
            public int maxValue;
        }

        [Serializable]
        public class CardState
        {
            /// <summary>
            /// The AbilityKey enum name as text; VerifyContents reports names that fail to parse
            /// and inventory restore skips them.
            /// </summary>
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
            public EffectStateType effectType;
            /// <summary>
            /// Turns left when saved; warlock minion level markers carry 0 because only their
            /// effectType is set.
            /// </summary>
            public int duration;
        }

        [Serializable]
        public class AllyMonster
        {
            public BoardPieceId pieceId;
            public int health;
            public int armour;
            public int magicArmor;
            public bool isBot;
            public StatusEffect[] statusEffects;
        }

        /// <summary>
        /// Mirrors the GameHub counters; filled in PrepareSaveData and written back by
        /// RestoreGameHub.
        /// </summary>
        [Serializable]
        public class GameHubDataV1
        {
            public int totalGameDuration;
            public int totalPlayersJoined;
            public int totalPlayersDisconnected;
            public long gameID;
            public int previousTotalTurnNumber;
            public GameMode gameMode;
        }

        public override int Version
        {
            get { return 0; }
        }

        public override BaseSaveGame CreateNewInstance()
        {
            return new SaveGameV1();
        }

        public override int MyPieceCount
        {
            get
            {
                // Counts entries owned by the saving player; playerIds [1, 1, 2] with
                // mySavePlayerId 1 give 2.
                int nrOfMyPieces = 0;
                for (int i = 0, l = players.Length; i < l; i++)
                {
                    if (players[i].playerId == mySavePlayerId)
                    {
                        nrOfMyPieces++;
                    }
                }
                
                return nrOfMyPieces;
            }
        }

        public override LevelSequence LevelSequence
        {
            get
            {
                // Each access builds a new sequence, so changes made to a returned instance are
                // not kept. In skirmish mode the next call receives players.Length - 1, so three
                // saved heroes give 2; other modes pass -1.
                LevelSequence levelSequence = SaveGameManager.instance.GetLevelSequenceConfiguration().GetNewLevelSequence(levelSequenceRandomSeed, gameType, controlType);
                // A skirmish save continues in single player; its extra heroes are the player's own pieces.
                levelSequence.SetIsSinglePlayerExperience(gameHubDataV1.gameMode == GameMode.Skirmish ? players.Length - 1 : -1);
                // Replays the sequence to the saved level; currentLevelIndex 2 calls MoveNext
                // twice, and 0 leaves it at its start.
                for (int i = 0, limit = currentLevelIndex; i < limit; i++)
                {
                    levelSequence.MoveNext();
                }

                return levelSequence;
            }
        }

        public override int CurrentLevelIndex => currentLevelIndex;

        public override float CardPowder => cardPowder;

        public override long GameID => gameHubDataV1.gameID;

        public override void PrepareSaveData(PieceAndTurnController pieceAndTurnController, LevelManager levelManager, DemeoAchievements demeoAchievements)
        {
            LevelSequence levelSequence = levelManager.GetLevelSequence();
            
            gameType = levelSequence.gameType;
            gameConfig = levelSequence.gameConfig;
            
            currentLevelIndex = levelSequence.CurrentLevelIndex;
            levelSequenceRandomSeed = levelSequence.CreatedWithSeed;
            
            List<Piece> playerPieces = pieceAndTurnController.GetPlayerPieces();
            int nrOfPlayerPieces = playerPieces.Count;
            
            // The local player id at save time, later used to tell local heroes from client
            // heroes.
            mySavePlayerId = PlayerHub.MyPlayerID.Value;
            
            players = new PlayerState[nrOfPlayerPieces];
            for (int i = 0, l = playerPieces.Count; i < l; i++)
            {
                Piece playerPiece = playerPieces[i];
                // The bool result is ignored, so playerId is used whether or not the lookup
                // succeeded.
                pieceAndTurnController.TryGetPlayerIdFromPieceId(playerPiece.networkID, out var playerId);
                string accountId = PlayerHub.GetAccountIDForPlayer(playerId);
                string nickname = PlayerHub.GetFilteredPlayerNickName(playerId);

                var inventoryItems = playerPiece.inventory.Items;
                int nrOfCards = inventoryItems.Count;

                PlayerState player = new PlayerState();
                player.accountId = accountId;
                player.nickname = nickname;
                player.playerId = playerId.Value;
                player.pieceId = playerPiece.boardPieceId;
                player.spawnOrder = playerPiece.PlayerSpawnedIndex;

                List<SerializedStat> serializedStats = new List<SerializedStat>();
                // Walks every Stats.Type value and keeps only those for which the effect sink
                // reports both an unscaled value and an unscaled max.
                foreach (Stats.Type statType in Enum.GetValues(typeof(Stats.Type)))
                {
                    if (playerPiece.effectSink.TryGetStatUnscaled(statType, out float value) &&
                        playerPiece.effectSink.TryGetStatMaxUnscaled(statType, out int maxValue))
                    {
                        serializedStats.Add(new SerializedStat()
                        {
                            stat = statType.ToString(),
                            value = value,
                            maxValue = maxValue
                        });
                    }
                }
                player.stats = serializedStats.ToArray();
                
                // These flat values are restored first and the stats array afterwards, so for the
                // same stat type the array's values are applied last.
                player.health = playerPiece.GetHealth();
                player.armour = playerPiece.GetArmor();
                player.magicArmor = playerPiece.GetMagicArmor();
                player.speed = playerPiece.GetStat(Stats.Type.Speed);
                player.strength = playerPiece.GetStat(Stats.Type.Strength);

                player.gold = playerPiece.inventory.GoldAmount;

                player.cards = new CardState[nrOfCards];
                for (int j = 0; j < nrOfCards; j++)
                {
                    // Cards keep their inventory order and are stored by enum name together with
                    // their replenish flag.
                    player.cards[j] = new CardState(inventoryItems[j].abilityKey.ToString(), inventoryItems[j].IsReplenishable);
                }

                player.statusEffects = GetStatusEffects(playerPiece);

                players[i] = player;
            }

            // OrderBy is a stable sort, so two heroes of the same player keep their relative order
            // from GetPlayerPieces.
            players = players.OrderBy(x => x.playerId).ToArray(); // order by playerId to prevent weird permutating order

            // Allies are non-player creatures; warlock minions are left out of the save.
            var friendlyCreatures = pieceAndTurnController.GetPieces(x => x.IsCreature() && !x.IsPlayer() && x.boardPieceId != BoardPieceId.WarlockMinion);
            int numberOfAlliedCreatures = friendlyCreatures.Length;
            allyMonsters = new AllyMonster[numberOfAlliedCreatures];

            for (int i = 0; i < numberOfAlliedCreatures; i++)
            {
                Piece ally = friendlyCreatures[i];
                
                AllyMonster monster = new AllyMonster();
                monster.pieceId = ally.boardPieceId;
                monster.health = ally.GetHealth();
                monster.armour = ally.GetArmor();
                monster.magicArmor = ally.GetMagicArmor();
                monster.isBot = ally.IsBot();
                monster.statusEffects = GetStatusEffects(ally);

                allyMonsters[i] = monster;
            }

            // A bar value of 0.35 is stored as 3.5.
            cardPowder = pieceAndTurnController.CardPowder.GetPowderBarValue() * 10;

            gameHubDataV1 = new GameHubDataV1();
            // Copies each GameHub counter field by field into the serializable record.
            var gameHubData = GetGameHubData();
            gameHubDataV1.totalGameDuration = gameHubData.totalGameDuration;
            gameHubDataV1.totalPlayersJoined = gameHubData.totalPlayersJoined;
            gameHubDataV1.totalPlayersDisconnected = gameHubData.totalPlayersDisconnected;
            gameHubDataV1.gameID = gameHubData.gameID;
            gameHubDataV1.previousTotalTurnNumber = gameHubData.previousTotalTurnNumber;
            gameHubDataV1.gameMode = gameHubData.gameMode;

            achievementState = demeoAchievements.GetBackwardsCompatibleState();
        }

        /// <summary>
        /// Lists every active effect with its remaining turns. For a HeroWarlock with a MinionLevel
        /// stat, levels 1 to 4 are encoded as marker effect types; any other level maps to
        /// Diseased, which serves only as a sentinel and is dropped. A minionLevel of 2 adds a
        /// MinionLevel2 entry with duration 0, which RestoreStatusEffects turns back into the stat.
        /// </summary>
        public virtual StatusEffect[] GetStatusEffects(Piece piece)
        {
            List<StatusEffect> allStatusEffects = new List<StatusEffect>();

            EffectStateType[] activeStatusEffectsTypes = piece.effectSink.GetActiveStatusEffects();
            foreach (EffectStateType activeStatusEffect in activeStatusEffectsTypes)
            {
                allStatusEffects.Add(new StatusEffect()
                {
                    effectType = activeStatusEffect, 
                    duration = piece.effectSink.GetEffectStateDurationTurnsLeft(activeStatusEffect)
                });
            }
        
            if (piece.boardPieceId == BoardPieceId.HeroWarlock && piece.effectSink.TryGetStat(Stats.Type.MinionLevel, out int minionLevel))
            {
                EffectStateType effectType = minionLevel switch
                {
                    1 => EffectStateType.MinionLevel1,
                    2 => EffectStateType.MinionLevel2,
                    3 => EffectStateType.MinionLevel3,
                    4 => EffectStateType.MinionLevelBoost,
                    _ => EffectStateType.Diseased
                };
                if (effectType != EffectStateType.Diseased)
                {
                    allStatusEffects.Add(new StatusEffect()
                    {
                        effectType = effectType
                    });
                }
            }

            return allStatusEffects.ToArray();
        }

        public override void Load(string json)
        {
            // The base call fills players from the json, which GetControlTypeFromSaveFile needs,
            // so it must run first.
            base.Load(json);

            controlType = GetControlTypeFromSaveFile(players);
        }

        /// <summary>
        /// Reverses GetStatusEffects: for a HeroWarlock, marker entries set the MinionLevel stat
        /// instead of adding an effect, so MinionLevelBoost sets 4. All other entries, and every
        /// entry on other pieces, are added as effects with their saved duration. effectsToRestore
        /// must not be null.
        /// </summary>
        public virtual void RestoreStatusEffects(Piece piece, StatusEffect[] effectsToRestore)
        {
            EffectSink hero = piece.effectSink;

            foreach (var statusEffect in effectsToRestore)
            {
                if (piece.boardPieceId == BoardPieceId.HeroWarlock)
                {
                    int restoreMinionLevelValue = statusEffect.effectType switch
                    {
                        EffectStateType.MinionLevel1 => 1,
                        EffectStateType.MinionLevel2 => 2,
                        EffectStateType.MinionLevel3 => 3,
                        EffectStateType.MinionLevelBoost => 4,
                        _ => -1
                    };

                    if (restoreMinionLevelValue != -1)
                    {
                        piece.SetStatAbsoluteValue(Stats.Type.MinionLevel, restoreMinionLevelValue);
                        continue; // Warlock minion levels are not status effects, but applied through stats.
                    }
                }
                
                hero.AddStatusEffect(statusEffect.effectType, statusEffect.duration, shouldShowEffect: true);
            }
        }

        /// <summary>
        /// Convert the controlType of the save file to either OneHero or TwoHeroes.
        /// </summary>
        public ControlType GetControlTypeFromSaveFile(PlayerState[] players)
        {
            // Stays OneHero unless some nickname occurs exactly twice; ["A", "A", "B"] gives
            // TwoHeroes, ["A", "B", "C"] gives OneHero, and a name occurring three times does not
            // by itself give TwoHeroes.
            ControlType controlTypeFromSaveFile = LevelSequence.ControlType.OneHero;

            // When two players have the same name, they are playing with the TwoHeroes controlType.
            // Check for duplicate player names
            Dictionary<string, List<PlayerState>> duplicateNicknames = new Dictionary<string, List<PlayerState>>();

            foreach (PlayerState player in players)
            {
                // TryAdd inserts a one-item list for a name's first occurrence and fails on a
                // repeat, which then appends to the existing list.
                if (!duplicateNicknames.TryAdd(player.nickname, new List<PlayerState>(1){player}))
                {
                    duplicateNicknames[player.nickname].Add(player);
                }
            }

            foreach (string nickname in duplicateNicknames.Keys)
            {
                // Stops at the first name with exactly two entries, since one match decides the
                // result.
                if (duplicateNicknames[nickname].Count == 2)
                {
                    controlTypeFromSaveFile = LevelSequence.ControlType.TwoHeroes;
                    break;
                }
            }
            
            return controlTypeFromSaveFile;
        }

        public override bool VerifyContents()
        {
            // Every card of every player is checked and each broken name is logged, so one bad
            // card does not hide the rest; no players or no cards give true. Numeric strings also
            // parse as enum values.
            bool verificationResult = true;

            foreach (PlayerState player in players)
            {
                foreach (CardState playerCard in player.cards)
                {
                    if (!Enum.TryParse(playerCard.card, out AbilityKey cardKeyFromString))
                    {
                        Debug.LogError($"CardState in save data contains a broken AbilityKey name: {playerCard.card}");
                        verificationResult = false;
                    }
                }
            }

            return verificationResult;
        }

        public override void SpawnMyHeroPiece(LevelManager levelManager, BoardModel boardModel, PieceSpawner pieceSpawner, PieceAndTurnController pieceAndTurnController, GameStateMachine gsm)
        {
            // The current local id, which may differ from mySavePlayerId, takes ownership of the
            // saved local heroes.
            PlayerId myPlayerId = PlayerHub.MyPlayerID;

            int nrOfMyHeroes = 0;
            for (int i = 0; i < players.Length; i++)
            {
                PlayerState player = players[i];
                if (player.playerId == mySavePlayerId)
                {
                    BoardPieceId pieceId = player.pieceId;
                    PlayerHub.AddPlayerBoardPiece(myPlayerId, pieceId);

                    // Each hero searches for a free tile around the level entry; earlier spawns
                    // occupy tiles, so later heroes land on other free tiles.
                    int center_tile_x = levelManager.currentLevelSceneReferences.levelEntry.Tile.x;
                    int center_tile_y = levelManager.currentLevelSceneReferences.levelEntry.Tile.y;
                    float heroYawOnSpawn = levelManager.currentLevelSceneReferences.levelEntry.RotationY;

                    TileRect spawnTile = boardModel.TryFindFreeSpawnPoint(new TileRect(center_tile_x, center_tile_y), Int32.MaxValue);

                    // Local heroes get network id 0, the current local player id and the entry's
                    // rotation.
                    PieceSpawnSettings settings = new PieceSpawnSettings(pieceId, Team.One)
                        .SetNetworkId(0)
                        .SetPlayerId(PlayerHub.MyPlayerID)
                        .SetSpawnTile(spawnTile.min)
                        .SetFixedRotation(heroYawOnSpawn);

                    Piece heroPiece = pieceSpawner.SpawnNewPiece(settings);
                    if (player.spawnOrder != uint.MaxValue) heroPiece.PlayerSpawnedIndex = player.spawnOrder;

                    // Passes i, the hero's index into players, so the state from the same entry is
                    // restored.
                    RestoreHeroStates(heroPiece, i);

                    nrOfMyHeroes++;
                }
            }
            
            // With two or more local heroes, a LocalMultiplayerCardHandler is found or created on
            // the /GameLogic object and initialized.
            if (nrOfMyHeroes > 1)
            {
                Find.ComponentOrCreate<LocalMultiplayerCardHandler>(GameObject.Find("/GameLogic")).Init(pieceAndTurnController);
            }
        }
        
        /// <summary>
        /// Spawns every entry not owned by mySavePlayerId with player id 0 and rotation 0, restores
        /// its state, then groups the pieces by accountId so each account's heroes are passed
        /// together to RegisterAndRemoveDisconnectedPlayerPieces.
        /// </summary>
        protected override void SpawnClientHeroPieces(LevelManager levelManager, BoardModel boardModel, PieceSpawner pieceSpawner, ReconnectController reconnectController, PieceAndTurnController pieceAndTurnController)
        {
            LevelSceneReferences levelSceneReferences = levelManager.currentLevelSceneReferences;

            int center_tile_x = levelSceneReferences.levelEntry.Tile.x;
            int center_tile_y = levelSceneReferences.levelEntry.Tile.y;

            Dictionary<string, List<Piece>> playerIdsByNickname = new Dictionary<string, List<Piece>>();

            for (int i = 0; i < players.Length; i++)
            {
                PlayerState player = players[i];
                if (player.playerId != mySavePlayerId)
                {
                    TileRect spawnTile = boardModel.TryFindFreeSpawnPoint(new TileRect(center_tile_x, center_tile_y), Int32.MaxValue);

                    PieceSpawnSettings settings = new PieceSpawnSettings(player.pieceId, Team.One)
                        .SetPlayerId(new PlayerId(0))
                        .SetSpawnTile(spawnTile.min)
                        .SetFixedRotation(0);

                    Piece heroPiece = pieceSpawner.SpawnNewPiece(settings);
                    if (player.spawnOrder != uint.MaxValue) heroPiece.PlayerSpawnedIndex = player.spawnOrder;

                    RestoreHeroStates(heroPiece, i);

                   // Although the dictionary is named by nickname, it is keyed by accountId; a
                   // second hero from the same account is appended to that account's list.
                   if (!playerIdsByNickname.TryAdd(player.accountId, new List<Piece>() { heroPiece }))
                   {
                       playerIdsByNickname[player.accountId].Add(heroPiece);
                   }
                }
            }

            foreach (string nickname in playerIdsByNickname.Keys)
            {
                // Each call reads LevelSequence, which rebuilds the sequence from the seed, to get
                // the current level scene name.
                RegisterAndRemoveDisconnectedPlayerPieces(reconnectController, pieceAndTurnController, nickname, playerIdsByNickname[nickname], LevelSequence.GetCurrentLevelSceneName());
            }
        }

        protected override void RestoreStatsForPlayerHero(Piece heroBoardPiece, int indexInSave)
        {
            PlayerState player = players[indexInSave];

            // Flat values are set first; the stats loop below then applies saved max and base
            // values per type.
            heroBoardPiece.SetStatAbsoluteValue(Stats.Type.Health, player.health);
            heroBoardPiece.SetStatAbsoluteValue(Stats.Type.Armor, player.armour);
            heroBoardPiece.SetStatAbsoluteValue(Stats.Type.MagicArmor, player.magicArmor);
            heroBoardPiece.SetStatAbsoluteValue(Stats.Type.Speed, player.speed);
            heroBoardPiece.SetStatAbsoluteValue(Stats.Type.Strength, player.strength);

            // 1-Part Stat Reset
            if(player.stats != null)
            {
                foreach (var stat in player.stats)
                {
                    // Stat names that no longer parse are skipped. Max is set before base for each
                    // parsed stat.
                    if(Enum.TryParse(stat.stat, out Stats.Type type))
                    {
                        heroBoardPiece.SetStatMaxValue(type, stat.maxValue);
                        heroBoardPiece.SetStatBaseValue(type, stat.value);
                    }
                }
            }

            // player.statusEffects must not be null here.
            RestoreStatusEffects(heroBoardPiece, player.statusEffects);
        }

        protected override void RestoreInventoryForPlayerHero(Piece heroBoardPiece, int indexInSave)
        {
            PlayerState player = players[indexInSave];

            // Builds a fresh inventory and replaces the piece's inventory with it instead of
            // adding to whatever the piece spawned with.
            Inventory inventory = new Inventory();
            inventory.AddGold(player.gold);

            int nrOfCards = player.cards.Length;
            for (int i = 0, limit = nrOfCards; i < limit; i++)
            {
                AbilityKey key = AbilityKey.PlayerMelee;
                // Cards whose names fail to parse are skipped, so the restored inventory can be
                // smaller than the saved one.
                if (Enum.TryParse(player.cards[i].card, out key))
                {
                    inventory.TryAddAbilityToInventory(heroBoardPiece.effectSink, key, player.cards[i].isReplenishable);
                }
            }

            heroBoardPiece.SetInventory(inventory);
        }

        protected override void RestoreAllyCreatures(LevelManager levelManager, BoardModel boardModel, PieceSpawner pieceSpawner, PieceAndTurnController pieceAndTurnController)
        {
            // Allies spawn in saved order around the level entry, each on a free tile found after
            // the previous spawn.
            int nrOfMonsters = allyMonsters.Length;

            LevelSceneReferences levelSceneReferences = levelManager.currentLevelSceneReferences;

            int center_tile_x = levelSceneReferences.levelEntry.Tile.x;
            int center_tile_y = levelSceneReferences.levelEntry.Tile.y;

            for (int i = 0; i < nrOfMonsters; i++)
            {
                AllyMonster monster = allyMonsters[i];

                TileRect spawnTile = boardModel.TryFindFreeSpawnPoint(new TileRect(center_tile_x, center_tile_y), Int32.MaxValue);

                // Health goes in through the spawn settings; armor and magic armor are set right
                // after spawning.
                PieceSpawnSettings settings = new PieceSpawnSettings(monster.pieceId, Team.One)
                    .SetSpawnTile(spawnTile.min)
                    .SetOverrideHealth(monster.health);

                Piece monsterPiece = pieceSpawner.SpawnNewPiece(settings);
                monsterPiece.SetStatAbsoluteValue(Stats.Type.Armor, monster.armour);
                monsterPiece.SetStatAbsoluteValue(Stats.Type.MagicArmor, monster.magicArmor);

                if (monster.isBot)
                {
                    // This is needed to stop the Bot from actually taking a turn immediately
                    pieceAndTurnController.SetCurrentTurnAfterPieceSpawned(monsterPiece.networkID);
                }

                // Effects are restored last, after the piece exists and its stats are set.
                RestoreStatusEffects(monsterPiece, monster.statusEffects);
            }
        }

        public override void RestoreGameHub()
        {
            // Passes the saved counters back in the same field order they were captured in.
            SetGameHubData(
                gameHubDataV1.totalGameDuration,
                gameHubDataV1.totalPlayersJoined,
                gameHubDataV1.totalPlayersDisconnected,
                gameHubDataV1.gameID,
                gameHubDataV1.previousTotalTurnNumber,
                gameHubDataV1.gameMode
            );
        }

        public override SaveFileMetaDataCollector GetMetaDataFromSaveFile()
        {
            // Builds a summary from the saved fields alone, spawning nothing; controlType is
            // computed from the nicknames, so it works before Load has set the field.
            SaveFileMetaDataCollector metaData = new SaveFileMetaDataCollector();
            metaData.playerMetaData = new SaveFileMetaDataCollector.PlayerMetaData[players.Length];
            for (int i = 0; i < players.Length; i++)
            {
                metaData.playerMetaData[i].nickname = players[i].nickname;
                metaData.playerMetaData[i].gold = players[i].gold;
                metaData.playerMetaData[i].pieceId = players[i].pieceId;
            }
            metaData.totalGameDuration = gameHubDataV1.totalGameDuration;
            metaData.currentLevelIndex = CurrentLevelIndex;
            metaData.gameConfig = gameConfig;
            metaData.gameMode = gameHubDataV1.gameMode;
            metaData.controlType = GetControlTypeFromSaveFile(players);

            return metaData;
        }

        public override void RestoreGameState(LevelManager levelManager, BoardModel boardModel, PieceSpawner pieceSpawner, ReconnectController reconnectController, PieceAndTurnController pieceAndTurnController, GameStateMachine gameStateMachine, DemeoAchievements demeoAchievements)
        {
            // The base restore runs first; achievements are applied afterwards, and only when the
            // save holds achievement state.
            base.RestoreGameState(levelManager, boardModel, pieceSpawner, reconnectController, pieceAndTurnController, gameStateMachine, demeoAchievements);

            if (achievementState != null)
            {
                demeoAchievements.ApplyBackwardsCompatibleState(achievementState);
            }
        }
    }
}
