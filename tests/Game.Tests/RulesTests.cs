using System.Collections.Generic;
using Boardgame;
using Boardgame.Achievements;
using Boardgame.BoardEntities;
using Boardgame.Board;
using Boardgame.Data;
using Boardgame.Networking;
using Boardgame.Sequence;
using Boardgame.Testing;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // These tests reset the engine and set the game's static wiring, so they run alone, after the others.
    [CollectionDefinition("RulesEngine", DisableParallelization = true)]
    public class RulesEngineCollection { }

    [Collection("RulesEngine")]
    public class RulesTests : System.IDisposable
    {
        // The ability store is static and Init keeps what it holds, so the tests' bare abilities leave with each test
        // and the game booted next builds its own.
        public void Dispose() => Boardgame.BoardEntities.Abilities.AbilityFactory.ClearAbilities();

        private class Idle : GameState
        {
            public override bool AllowedTransitionTo(GameState toState) => false;
        }

        // Wires the rules core the way GameStartup and RoomSession do: a LevelGrid asset's tile set in a
        // BoardModel with fog of war, next to the PieceAndTurnController, all in one GameContext.
        private static GameContext NewBoard(int size, System.Action<Tile> shape = null)
        {
            EngineLoop.Reset();
            var tiles = new Tile[size, size];
            for (int x = 0; x < size; x++)
                for (int y = 0; y < size; y++)
                {
                    tiles[x, y] = new Tile(x, y) { flags = TileFlags.Walkable };
                    shape?.Invoke(tiles[x, y]);
                }
            var grid = ScriptableObject.CreateInstance<LevelGrid>();
            grid.Set2DArray(tiles);

            var context = new GameContext();
            context.networkController = new GameObject("net").AddComponent<PhotonNetworkController>();
            Prototyping.RG.Initialize_Ticker_CoroutineRunner();   // as boot does: fog of war updates run as coroutines
            context.pieceAndTurnController = new PieceAndTurnController(context);
            context.gameStateMachine = new GameStateMachine(new Idle());
            var achievements = new AchievementController(null, null, context, new List<Achievement>());
            context.gameStateMachine.SetNewRoomSession(RoomSession.CreateForDemeo(
                achievements, context.pieceAndTurnController, null, context.gameStateMachine, null));
            var session = context.gameStateMachine.RoomSession;   // then InitializeForGame's tile effects model
            var view = new TileEffectsHandler(new GameObject("fx").AddComponent<TileEffectsRegistry>(), session.BoardModel);
            session.BoardModel.SetTileEffectsModel(new TileEffectsModel(context.pieceAndTurnController, session.BoardModel, view, session.FogOfWar));
            StatusEffect.pieceAndTurnController = context.pieceAndTurnController;
            StatusEffect.boardModel = session.BoardModel;
            context.boardModel.SetData(grid.CreateTileSet());
            return context;
        }

        private static Piece AddHero(GameContext context, int id, IntPoint2D at)
        {
            var config = BrainTest.ConfigurePieceConfigDTO().SetupPlayer().SetMoveRange(2).Build().pieceConfigDTO;
            var hero = Piece.CreatePiece(config, DataKeys.BoardPieceId.HeroGuardian, id, at, 0, team: Team.One);
            context.pieceAndTurnController.AddPiece(new PlayerId(1), hero);
            return hero;
        }

        private static void Run(ISequenceNode sequence)
        {
            sequence.Start();
            for (int i = 0; i < 100 && !sequence.IsDone(); i++)
                sequence.Tick();
            Assert.True(sequence.IsDone());
        }

        [Fact]
        public void HeroMovesToATileInItsMoveSet()
        {
            var context = NewBoard(6);
            var hero = AddHero(context, 7, new IntPoint2D(1, 1));
            var target = new IntPoint2D(3, 1);

            // The move set the game highlights for the hero (ActionSelect), then the confirmed move's
            // position step (BoardgameActionPlayerPieceMove).
            Assert.True(context.boardModel.GetMovesInRange(hero).IsMove(target));
            Run(new UpdatePiecePositionSequence(hero.networkID, target, 0, context));

            Assert.Equal(target, hero.gridPos.min);
            Assert.Same(hero, context.pieceAndTurnController.FindPieceWithPosition(target));
            Assert.Null(context.pieceAndTurnController.FindPieceWithPosition(new IntPoint2D(1, 1)));
        }

        [Fact]
        public void WallBetweenTilesRefusesTheMoveAcrossIt()
        {
            // A wall along the east side of column 1, flagged on both sides as GridBuilder does.
            var context = NewBoard(6, t =>
            {
                if (t.gridPos.x == 1) t.flags |= TileFlags.E;
                if (t.gridPos.x == 2) t.flags |= TileFlags.W;
            });
            var hero = AddHero(context, 7, new IntPoint2D(1, 1));

            var moves = context.boardModel.GetMovesInRange(hero);

            Assert.True(moves.IsMove(new IntPoint2D(1, 3)));    // same side, two steps: allowed
            Assert.False(moves.IsMove(new IntPoint2D(2, 1)));   // straight through the wall
            Assert.False(moves.IsMove(new IntPoint2D(2, 2)));   // diagonally past it
        }

        [Fact]
        public void MoveMapReachesEveryTileWithinItsSteps()
        {
            // The map the AI reads a piece's reach from (LevelHeatMaps.GetPieceMoveMap). Five straight
            // steps east cost less than four diagonals, yet the tile beyond those diagonals is 5 steps.
            var context = NewBoard(8);
            var hero = AddHero(context, 7, new IntPoint2D(0, 0));

            var map = context.boardModel.levelHeatMaps.GetPieceMoveMap(hero, 5);

            Assert.Equal(5, map.GetSteps(5, 0));
            Assert.Equal(5, map.GetSteps(5, 5));
        }

        [Fact]
        public void FleeingPieceSearchesAgainAfterFindingNoTile()
        {
            // A wounded monster's flee search before any hero is on the board finds no tile; once a hero
            // has come, the next turn's search finds one.
            var context = NewBoard(8);
            var config = BrainTest.ConfigurePieceConfigDTO().SetupEnemy().Build().pieceConfigDTO;
            var rat = Piece.CreatePiece(config, DataKeys.BoardPieceId.Rat, 8, new IntPoint2D(1, 1), 0, team: Team.Two);
            context.pieceAndTurnController.AddPiece(new PlayerId(0), rat);
            var flee = new Boardgame.BoardEntities.AI.FleeAndHealBehaviour();
            BoardQuery Query() => new BoardQuery(context.boardModel.tileSet, rat.networkID, context.boardModel.levelHeatMaps,
                context.pieceAndTurnController, context.boardModel, Utils.Rnd.Factory(1));

            Assert.False(flee.FindFleeToFOWTile(rat.gridPos, rat.GetMoveRange(), out _, Query(), context.pieceAndTurnController, context.boardModel));
            AddHero(context, 7, new IntPoint2D(0, 0));

            Assert.True(flee.FindFleeToFOWTile(rat.gridPos, rat.GetMoveRange(), out IntPoint2D target, Query(), context.pieceAndTurnController, context.boardModel));
            Assert.NotEqual(IntPoint2D.Invalid, target);
        }

        [Fact]
        public void ArmorAbsorbsDamageBeforeHealth()
        {
            var context = NewBoard(6);
            var config = BrainTest.ConfigurePieceConfigDTO().SetupEnemy().Build().pieceConfigDTO;
            config.StartArmor = 2;
            var rat = Piece.CreatePiece(config, DataKeys.BoardPieceId.Rat, 8, new IntPoint2D(2, 1), 0, team: Team.Two);
            context.pieceAndTurnController.AddPiece(new PlayerId(0), rat);

            // The last step of every attack's Damage.DealDamage (which then shows the hit on the piece's
            // model, absent here): the target's effect sink takes the hit, armor first.
            float dealt = rat.effectSink.SubtractHealth(5);

            Assert.Equal(3f, dealt);
            Assert.Equal(0, rat.GetArmor());
            Assert.Equal(10 - 3, rat.GetHealth());
        }

        // A client that sees every tile, and a tile effects view with no art (the layers' prefabs are absent here).
        private class EveryTileSeen : ITileVisibilityChecker, ITileEffectsView
        {
            public bool IsVisibleInFogOfWar(int x, int y, bool ignoreDarkness = false) => true;
            public bool IsVisibleInFogOfWar(TileRect tileRect, bool ignoreDarkness = false) => true;
            public void AddLayer(IntPoint2D tile, TileEffect type) { }
            public void Clear() { }
            public void HideTile(IntPoint2D tile, TileEffect type) { }
            public void RemoveLayer(IntPoint2D tile, TileEffect type) { }
            public void ShowTile(IntPoint2D tile, TileEffect type) { }
        }

        [Fact]
        public void SyncedRevealUnderFogTileInSightIsRevealed()
        {
            // The master's tile effects (TileEffectsModel.SerializeTo): one tile, (2, 3), holding only the
            // reveal-under-fog layer, reaching a client that does not track that tile yet and sees it.
            var context = NewBoard(6);
            var client = new EveryTileSeen();
            var model = new TileEffectsModel(context.pieceAndTurnController, context.boardModel, client, client);
            var stream = new System.IO.MemoryStream();
            var writer = new System.IO.BinaryWriter(stream);
            writer.Write(1); writer.Write(2); writer.Write(3);
            for (int i = 0; i < 12; i++)
                writer.Write((byte)(i == (int)TileEffect.WizardBossRevealFOW ? 1 : 0));

            model.DeserializeFrom(new System.IO.BinaryReader(new System.IO.MemoryStream(stream.ToArray())));

            var state = model.GetTileEffectState(new IntPoint2D(2, 3));
            Assert.True(state.IsActive(TileEffect.WizardBossReveal));
            Assert.False(state.IsActive(TileEffect.WizardBossRevealFOW));
        }

        [Fact]
        public void WaterDiveTileComesFromThePlansSeededRandom()
        {
            // A wounded, awake monster two tiles from the hero, its Tsunami ready (no cooldown), and
            // 36 water tiles at least 9 tiles from the hero: the dive may take any of them.
            var context = NewBoard(12);
            var client = new EveryTileSeen();
            var tileEffects = new TileEffectsModel(context.pieceAndTurnController, context.boardModel, client, client);
            context.boardModel.SetTileEffectsModel(tileEffects);
            var tsunami = new GameObject("Tsunami");
            var ability = tsunami.AddComponent<Boardgame.BoardEntities.Abilities.Ability>();
            ability.abilityKey = DataKeys.AbilityKey.Tsunami;
            ability.abilityAttributes = new Boardgame.BoardEntities.Abilities.Ability.AbilityAttribute[0];
            var abilities = ScriptableObject.CreateInstance<AbilityList>();
            abilities.abilities = new List<GameObject> { tsunami };
            new AbilityRegistry(abilities);
            Boardgame.BoardEntities.Abilities.AbilityFactory.Init(null);
            AddHero(context, 7, new IntPoint2D(0, 0));
            var config = BrainTest.ConfigurePieceConfigDTO().SetupEnemy().Build().pieceConfigDTO;
            var monster = Piece.CreatePiece(config, DataKeys.BoardPieceId.Rat, 8, new IntPoint2D(2, 0), 0, team: Team.Two);
            context.pieceAndTurnController.AddPiece(new PlayerId(0), monster);
            monster.effectSink.SubtractHealth(6);
            monster.pieceAI.memory.WakeUp();
            for (int x = 9; x < 12; x++)
                for (int y = 0; y < 12; y++)
                    tileEffects.AddTileAttrib(TileEffect.Water, new IntPoint2D(x, y), 1);
            context.gameStateMachine.RoomSession.FogOfWar.UpdateVisibility(context.boardModel.tileSet, context.pieceAndTurnController, context.boardModel);
            Boardgame.SerializableEvents.SerializableEvent.SetGameContext(context);   // as GameStartup does

            // The same turn planned again (as the AI telegraph and the turn itself do) with the same seed.
            var tiles = new HashSet<IntPoint2D>();
            for (int i = 0; i < 8; i++)
            {
                var dive = new Boardgame.BoardEntities.AI.WaterDiveRetreatBehavior();
                dive.PlanNextAction(new BoardQuery(context.boardModel.tileSet, monster.networkID, context.boardModel.levelHeatMaps,
                    context.pieceAndTurnController, context.boardModel, Utils.Rnd.Factory(1)), context.pieceAndTurnController, context.boardModel);
                tiles.Add(((Boardgame.SerializableEvents.SerializableEventUseAbility)dive.CreatePlan(context.pieceAndTurnController)[0]).targetTile);
            }

            Assert.Single(tiles);
        }

        [Fact]
        public void SpawnThatCopiesThePerformersInventoryLeavesThePerformersOwnAsItWas()
        {
            // A spawn ability that copies the performer's inventory, as SpawnTombstone does, with one
            // card more for the spawned piece, on the one tile of its area.
            var context = NewBoard(6);
            var hero = AddHero(context, 7, new IntPoint2D(1, 1));
            var prefab = new GameObject("Spawn");
            var ability = prefab.AddComponent<Boardgame.BoardEntities.Abilities.Ability>();
            ability.usePieceToSpawn = Boardgame.BoardEntities.Abilities.Ability.SpawnMode.UsePieceToSpawn;
            ability.pieceToSpawn = DataKeys.BoardPieceId.Tombstone;
            ability.copyInventoryFromPerformer = true;
            ability.inventoryItems = new List<DataKeys.AbilityKey> { DataKeys.AbilityKey.HealingPotion };
            ability.spawnFillAOE = true;
            ability.effectStatesTypeToApplyToSpawnedPiece = new DataKeys.EffectStateType[0];
            var spawner = prefab.AddComponent<Boardgame.GameplayEffects.SpellSequence>();
            var card = new GameObject("HealingPotion");
            card.AddComponent<Boardgame.BoardEntities.Abilities.Ability>().abilityKey = DataKeys.AbilityKey.HealingPotion;
            var abilities = ScriptableObject.CreateInstance<AbilityList>();
            abilities.abilities = new List<GameObject> { card };
            new AbilityRegistry(abilities);
            Boardgame.BoardEntities.Abilities.AbilityFactory.Init(null);
            NetworkIDController.pieceAndTurnController = context.pieceAndTurnController;   // as GameStartup does
            var area = new MoveSet(new TileRect(hero.gridPos.min));
            area.AddMove(new IntPoint2D(2, 1), 1);
            var abilityContext = new Boardgame.GameplayEffects.AbilityContext(new Boardgame.BoardEntities.Abilities.Damage(0),
                new Boardgame.GameplayEffects.Target(hero), new Boardgame.GameplayEffects.Target[0], new Boardgame.BoardgameActions.AbilityBounce[0],
                new IntPoint2D(2, 1), area, 0, 1, context.pieceAndTurnController, context.boardModel, null);

            var spawns = (List<PieceSpawnSettings>)typeof(Boardgame.GameplayEffects.GameplaySequence)
                .GetMethod("GetAbilityPieceSpawnSettings", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(spawner, new object[] { abilityContext, context.pieceAndTurnController, null });

            Assert.True(spawns[0].Inventory.HasAbility(DataKeys.AbilityKey.HealingPotion));
            Assert.False(hero.inventory.HasAbility(DataKeys.AbilityKey.HealingPotion));
        }

        [Fact]
        public void RalmasRevengeFiresOnceAtAPieceOfTwoOfItsTargetTypes()
        {
            var context = NewBoard(6);
            var hero = AddHero(context, 7, new IntPoint2D(0, 0));
            var config = BrainTest.ConfigurePieceConfigDTO().SetupEnemy().AddPieceType(DataKeys.PieceType.Boss).Build().pieceConfigDTO;
            var boss = Piece.CreatePiece(config, DataKeys.BoardPieceId.Rat, 8, new IntPoint2D(3, 3), 0, team: Team.Two);
            context.pieceAndTurnController.AddPiece(new PlayerId(0), boss);
            foreach (var piece in new[] { hero, boss })
            {
                piece.GameObject = new GameObject(piece.boardPieceId.ToString());
                piece.GameObject.AddComponent<PieceInternalAssets>().midTransform = piece.GameObject.transform;
            }
            new GameObject("LevelAssets");
            // The ability hits opponents that are creatures or bosses; the boss is both.
            var prefab = new GameObject("RalmasRevenge");
            var ability = prefab.AddComponent<Boardgame.BoardEntities.Abilities.Ability>();
            ability.abilityKey = DataKeys.AbilityKey.RalmasRevenge;
            ability.abilityAttributes = new Boardgame.BoardEntities.Abilities.Ability.AbilityAttribute[0];
            ability.damageTags = new DataKeys.DamageTag[0];
            ability.validEffectTargets = new List<DataKeys.PieceType> { DataKeys.PieceType.Creature, DataKeys.PieceType.Boss };
            ability.invalidEffectTargets = new List<DataKeys.PieceType>();
            ability.validEffectTeams = new List<Boardgame.BoardEntities.Abilities.Ability.TeamMode> { Boardgame.BoardEntities.Abilities.Ability.TeamMode.OpponentTeam };
            prefab.AddComponent<Boardgame.GameplayEffects.RalmasRevenge>();
            var abilities = ScriptableObject.CreateInstance<AbilityList>();
            abilities.abilities = new List<GameObject> { prefab };
            new AbilityRegistry(abilities);
            Boardgame.BoardEntities.Abilities.AbilityFactory.Init(null);
            var revenge = Boardgame.BoardEntities.Abilities.AbilityFactory.GetAbility(DataKeys.AbilityKey.RalmasRevenge);
            var abilityContext = new Boardgame.GameplayEffects.AbilityContext(new Boardgame.BoardEntities.Abilities.Damage(revenge),
                new Boardgame.GameplayEffects.Target(hero), new Boardgame.GameplayEffects.Target[0], new Boardgame.BoardgameActions.AbilityBounce[0],
                boss.gridPos.min, null, 0, 1, context.pieceAndTurnController, context.boardModel, null);

            var sequence = revenge.GetComponent<Boardgame.GameplayEffects.RalmasRevenge>().BuildSequence(abilityContext, context);

            // One shot (a sequential sequence: wait, projectile, flight, hit, damage) per target.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(sequence.DebugSequence(), "SequentialSequence"));
        }

        [Fact]
        public void BoltDroppedInFlightLeavesItsObjectToTheEffectThatTakesItNext()
        {
            // A bolt as Electricity fires it (FireProjectileSequence), one second of flight, its effect
            // handed back to the pool after 0.1 s (ParticleSetting.AquireAndPlay). The bolt's sequence is
            // dropped in flight, and another effect then takes the same object from the pool.
            EngineLoop.Reset();
            var pool = new GameObject("pool").AddComponent<Boardgame.PrefabRegistries.GameObjectPool>();
            pool.InternalSetup();
            var mappings = ScriptableObject.CreateInstance<VFXMappings>();
            var bolt = new GameObject("Bolt");
            mappings.vfxList = new List<VFXMappings.Mapping> { new VFXMappings.Mapping { vfxId = DataKeys.VFXId.RalmasRevenge, prefab = bolt } };
            new VFXRegistry(mappings);
            var holder = new GameObject("holder").transform;
            var flying = FireBoltAndDropIt(holder);
            for (int i = 0; i < 60 && flying.activeSelf; i++)
                EngineLoop.Step();
            var next = pool.AquireGameObject(bolt, holder);
            Assert.Same(flying, next.gameObject);

            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

            Assert.True(next.gameObject.activeSelf);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static GameObject FireBoltAndDropIt(Transform holder)
        {
            var particles = new Boardgame.GameplayEffects.GameplaySequence.ParticleSetting { vfxId = DataKeys.VFXId.RalmasRevenge, recycleEffectAfterSeconds = 0.1f };
            var sequence = new Boardgame.GameplayEffects.FireProjectileSequence(particles, holder, Vector3.zero, Vector3.right, 1f, false, default);
            sequence.Start();
            sequence.Tick();
            return holder.GetChild(0).gameObject;
        }

        [Fact]
        public void PanickedPieceFleesToItsOwnTileWhenAnEarlierOneIsDead()
        {
            var context = NewBoard(6);
            var hero = AddHero(context, 7, new IntPoint2D(0, 0));
            hero.GameObject = new GameObject("HeroGuardian");
            var config = BrainTest.ConfigurePieceConfigDTO().SetupEnemy().Build().pieceConfigDTO;
            var deadRat = Piece.CreatePiece(config, DataKeys.BoardPieceId.Rat, 8, new IntPoint2D(2, 1), 0, team: Team.Two);
            var rat = Piece.CreatePiece(config, DataKeys.BoardPieceId.Rat, 9, new IntPoint2D(2, 3), 0, team: Team.Two);
            context.pieceAndTurnController.AddPiece(new PlayerId(0), deadRat);
            context.pieceAndTurnController.AddPiece(new PlayerId(0), rat);
            rat.GameObject = new GameObject("Rat");
            deadRat.effectSink.SubtractHealth(10);

            // The panic event's lists pair each piece id with its flee tile (PanicHelper).
            var action = new Boardgame.BoardgameActions.BoardgameActionStartPanicOnPieces(context, hero.networkID,
                new List<int> { deadRat.networkID, rat.networkID },
                new List<IntPoint2D> { new IntPoint2D(4, 1), new IntPoint2D(5, 3) }, 0);
            action.Start();
            for (int i = 0; i < 600 && !action.IsDone(); i++)
            {
                EngineLoop.Step();
                action.Tick();
            }

            Assert.True(action.IsDone());
            Assert.Equal(new IntPoint2D(5, 3), rat.gridPos.min);
        }

        [Fact]
        public void LockedAchievementStopsListeningAndIsQueuedOnceForItsScope()
        {
            // A handler locks its achievement until the floor ends (as FearOfTheDark does on a Torch) but keeps listening.
            int runs = 0;
            var achievement = new Achievement(AchievementDefinition.CreateBasic(new AchievementId(1), "Locks", 1),
                AchievementScope.Scope.Adventure, AchievementScope.Scope.Floor,
                new List<Boardgame.SerializableEvents.SerializableEvent.Type> { Boardgame.SerializableEvents.SerializableEvent.Type.EndTurn },
                new Dictionary<Boardgame.SerializableEvents.SerializableEvent.Type, Achievement.SerializableEventHandler>
                {
                    { Boardgame.SerializableEvents.SerializableEvent.Type.EndTurn, p =>
                        { runs++; p.achievementState.SetObtainable(p.achievement, false); return HandlerAction.Continue; } }
                });
            var achievements = new DemeoAchievements(new AchievementController(null, null, new GameContext(), new List<Achievement> { achievement }), null, null, null, null);

            achievements.OnEventHandled(new Boardgame.SerializableEvents.SerializableEventEndTurn());
            achievements.OnEventHandled(new Boardgame.SerializableEvents.SerializableEventEndTurn());   // locked: not run
            achievements.OnEventHandled(new Boardgame.SerializableEvents.SerializableEventEndLevel());  // unlocks it
            achievements.OnEventHandled(new Boardgame.SerializableEvents.SerializableEventEndTurn());   // runs and locks again

            Assert.Equal(2, runs);
            Assert.Single(Assert.Single(achievements.GetBackwardsCompatibleState().obtainabilityScopeMap).achievements);
        }

        [Fact]
        public void BanListOfAPlayerWhoLeftNoLongerRefusesAJoin()
        {
            PlayerHub.Init(4);
            PlayerHub.AssignSlotToPlayer(new PlayerId(1), "host");
            var reconnect = new ReconnectController();
            reconnect.SetBannedPlayers("host", new HashSet<string> { "banned-by-host" });
            reconnect.SetBannedPlayers("left", new HashSet<string> { "banned-by-left" });   // its owner is not in the room

            Assert.True(reconnect.PlayerIsBanned("banned-by-host", out var bannedBy));
            Assert.Equal("host", bannedBy);
            Assert.False(reconnect.PlayerIsBanned("banned-by-left", out _));
            PlayerHub.Init(4);
        }
    }
}
