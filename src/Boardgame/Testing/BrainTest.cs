/*
 * Provides a static, fluent API for scripted board-game tests. NewTestCase builds a TestCase and a
 * TestBuilder and keeps both in static fields. Later static calls such as CurrentPiece, GetPiece,
 * CustomFunc, EndTurnsUntil, TileLayer and AddPause all act on that latest builder, so NewTestCase
 * must come first. The builder is handed back as the various configurer and asserter interfaces
 * declared here. When the game has not finished booting, the first NewTestCase call also sets up a
 * single-scene test configuration and schedules a reload through the Startup scene.
 */
using System;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Board;
using Boardgame.CharacterClasses;
using Boardgame.Data;
using Boardgame.Testing.Impl;
using DataKeys;
using Prototyping;
using UnityEngine.SceneManagement;
using Utils;

namespace Boardgame.Testing
{
    public static class BrainTest
    {
        /// <summary>
        /// Shared by every test case. NewTestCase uses it to pick a random hero, and each new
        /// TestBuilder receives it.
        /// </summary>
        static readonly ICharacterClassMapper characterClassMapper = new CharacterClassMapper();
        private static bool skipPauses = false;
        public static GameContext gameContext;

        /// <summary>
        /// Both this field and builder are replaced on every NewTestCase call, so all later static
        /// calls target only the most recently declared test.
        /// </summary>
        static TestCase currentTestCase;

        static TestBuilder builder;

        /// <summary>
        /// Makes NewTestCase run AutoStartThisTest at most once while the boot sequence is
        /// incomplete.
        /// </summary>
        static bool autoStartTriggered = false;
        /// <summary>
        /// Separate guard inside AutoStartThisTest, so the scene reload is scheduled no more than
        /// once.
        /// </summary>
        static bool autoStartInitiated;

        public static bool SkipPauses
        {
            get { return skipPauses; }

            set
            {
                skipPauses = value;
                // Scales Unity's game clock: true runs eight times faster, shortening timed waits
                // and tweens; false restores normal speed.
                UnityEngine.Time.timeScale = value ? 8 : 1;
            }
        }

        public static Piece GetPieceFromTag(TestTag.Tag tag)
        {
            return TestTagMapping.GetPieceFromTag(tag);
        }

        public static IntPoint2D GetPieceTileCoordinates(TestTag.Tag tag)
        {
            // Returns the min corner of the piece's grid area, so a piece covering several tiles
            // still reports a single tile.
            return GetPieceFromTag(tag).gridPos.min;
        }

        public static int GetPieceIdFromTag(TestTag.Tag tag)
        {
            return TestTagMapping.GetPieceIdFromTag(tag);
        }

        /* PIECE CONFIGURATOR */
        public static IntPoint2D N = new IntPoint2D(0, 1);
        /// <summary>
        /// Unit offsets for relative moves and ability directions, with N as +1 on the second axis.
        /// Diagonals are sums, for example NE = (0,1) + (1,0) = (1,1). SELF is the zero offset.
        /// </summary>
        public static IntPoint2D S = new IntPoint2D(0, -1);
        public static IntPoint2D E = new IntPoint2D(1, 0);
        public static IntPoint2D W = new IntPoint2D(-1, 0);
        public static IntPoint2D NW = N + W;
        public static IntPoint2D NE = N + E;
        public static IntPoint2D SW = S + W;
        public static IntPoint2D SE = S + E;
        public static IntPoint2D SELF = new IntPoint2D(0, 0);

        public static PieceConfigDTOConfigurer ConfigurePieceConfigDTO()
        {
            // Starts from BoardPieceId.None; the caller fills in the fields through chained
            // setters and finishes with Build.
            return new PieceConfigDTOBuilder(DataKeys.BoardPieceId.None);
        }

        public static PieceConfigDTOConfigurer ConfigurePieceConfigDTO(PieceConfigDTOConfigurer other)
        {
            return new PieceConfigDTOBuilder(other);
        }

        public static PieceConfigDTOConfigurer ConfigurePieceConfigDTO(PieceConfigData dto)
        {
            return new PieceConfigDTOBuilder(dto);
        }

        /// <summary>
        /// Every setter returns the configurer so calls can be chained; Build turns the accumulated
        /// settings into a TestCase.PieceConfigConfig.
        /// </summary>
        public interface PieceConfigDTOConfigurer
        {
            PieceConfigDTOConfigurer SetStartHealth(int startHealt);
            PieceConfigDTOConfigurer SetPowerIndex(int powerIndex);
            PieceConfigDTOConfigurer SetAcidTrailChance(float chance);
            PieceConfigDTOConfigurer SetChanceOfDeathPanic(float chance);
            PieceConfigDTOConfigurer SetChanceOfFirePanic(float chance);
            PieceConfigDTOConfigurer SetAbilities(AbilityKey[] abilities);
            PieceConfigDTOConfigurer AddAbility(AbilityKey ability);
            PieceConfigDTOConfigurer SetBehaviours(params Behaviour[] behaviours);
            PieceConfigDTOConfigurer AddBehaviour(Behaviour behaviour);
            PieceConfigDTOConfigurer AddUseWhenCreated(AbilityKey abilityKey);
            PieceConfigDTOConfigurer AddUseAbilityWhenKilled(AbilityKey abilityKey);
            PieceConfigDTOConfigurer AddPieceType(PieceType pieceType);
            PieceConfigDTOConfigurer SetVisionRange(int visionRange);
            PieceConfigDTOConfigurer SetMoveRange(int moveRange);
            PieceConfigDTOConfigurer SetAttackDamage(int dmg);
            PieceConfigDTOConfigurer SetCanOpenDoors(bool canOpenDoors);
            PieceConfigDTOConfigurer SetTileSize(int x, int z);
            PieceConfigDTOConfigurer SetFogOfWarEnabled(bool enabled);
            PieceConfigDTOConfigurer SetTeam(Team? team);
            PieceConfigDTOConfigurer SetupEnemy();
            PieceConfigDTOConfigurer SetupPlayer();
            Boardgame.Testing.Impl.TestCase.PieceConfigConfig Build();
        }

        /// <summary>
        /// Returned for the piece selected by CurrentPiece. Init, Check and the two Action calls
        /// switch to the other interfaces, which in turn return here.
        /// </summary>
        public interface PieceConfigurer
        {
            PieceInitConfigurer Init();
            PieceAsserter Check();
            ActionConfigurer Action1();
            ActionConfigurer Action2();
            void EndTurn();
            void CustomFunc(PieceTestCommand customFunc);
            PieceConfigurer AssertIsPiece(TestTag.Tag tag);
            PieceConfigurer UseAbility(AbilityKey key, IntPoint2D dir, Dice.Outcome diceVal = Dice.Outcome.None);
            PieceConfigurer CurrentPiece();
        }

        public interface ActionConfigurer
        {
            PieceConfigurer MoveRel(int x, int z);
            PieceConfigurer MoveRel(IntPoint2D delta);
            /// <summary>
            /// Attack defaults to a Hit dice outcome, whereas UseAbility defaults to None.
            /// </summary>
            PieceConfigurer Attack(IntPoint2D dir, Dice.Outcome diceVal = Dice.Outcome.Hit);

            PieceConfigurer UseAbility(
                AbilityKey key,
                IntPoint2D dir,
                Dice.Outcome diceVal = Dice.Outcome.None
            );
        }

        public interface PieceInitConfigurer
        {
            PieceInitConfigurer SetPosition(int x, int y);
            PieceInitConfigurer SetPosition(IntPoint2D p);
            PieceInitConfigurer SetStat(Stats.Type stat, int value);
            PieceInitConfigurer SetHealth(int health);
            PieceInitConfigurer SetArmor(int armor);
            PieceInitConfigurer SetAbility(AbilityKey key);
            PieceInitConfigurer SetStatusEffect(EffectStateType statusEffect, int duration = -1);
            PieceInitConfigurer RemoveStatusEffect(EffectStateType statusEffect);
            PieceInitConfigurer EnableBloodhound(bool forceAwake = true, bool enableBloodhound = true);
            PieceInitConfigurer WakeUp();
        }

        /* TEST CONFIG */

        public static TestConfigurer NewTestCase(string nameOfTest, int numPlayersRequired = 1)
        {
            // Auto-start happens only if booting has not completed and no earlier call has already
            // triggered it.
            if (!MotherbrainGlobalVars.BootSequenceCompleted && !autoStartTriggered)
            {
                autoStartTriggered = true;
                AutoStartThisTest(numPlayersRequired);
            }

            // Uses the last loaded scene (index sceneCount - 1) as the test's scene name.
            var sceneName = SceneManager.GetSceneAt(SceneManager.sceneCount - 1).name;

            // Picks a random hero class with the non-networked random source and fails the test
            // setup outright if the mapper cannot supply one.
            if (!characterClassMapper.TryGetRandomPieceIdForAnyCharacterClass(
                    Rnd.NetworkUnsafeRandom(),
                    out var characterClass
                ))
            {
                throw new Exception("Failed to get random hero piece");
            }

            currentTestCase = new TestCase(sceneName, nameOfTest, characterClass, numPlayersRequired);

            builder = new TestBuilder(currentTestCase, characterClassMapper);

            // Only the master tester registers the case with the suite; other clients still build
            // it locally.
            if (TestSuite.IsMasterTester())
            {
                TestSuite.TryAddTestCase(currentTestCase);
            }

            return builder;
        }

        public interface TestConfigurer
        {
            TestConfigurer Ignore(string reason);

            TestConfigurer DisableEnemyAI();

            TestConfigurer SetCharacterClass(CharacterClass characterClass);
            TestConfigurer SetCharacterClasses(CharacterClass[] classes);
            TestConfigurer OnSetup(Action func);

            TestConfigurer OnTeardown(Action func);

            TestConfigurer CreatePiece(PieceConfigDTOConfigurer dto, TestTag.Tag position);

            TestConfigurer CreatePiece(BoardPieceId boardPieceId, TestTag.Tag position);

            TestConfigurer SetRndAlwaysReturnValue(float alwaysReturn);
            TestConfigurer SetMockedRng(IRnd rngInstance);
        }

        /* PIECE HANDLER */

        private static TestBuilder GetTestBuilder()
        {
            // Thrown when any piece, tile or command call comes before NewTestCase.
            if (builder == null) throw new Exception("No testSetup setup!");
            return builder;
        }

        public static PieceConfigurer CurrentPiece()
        {
            // The builder is pointed at the current-piece tag first, so the chained calls that
            // follow apply to whichever piece has the turn.
            builder.SetupForTag(TestTag.Tag.CurrentPiece);
            return GetTestBuilder();
        }

        public static PieceAsserter GetPiece(TestTag.Tag tag)
        {
            builder.SetupForTag(tag);
            return GetTestBuilder();
        }

        public static void CustomFunc(PieceTestCommand cmd)
        {
            GetTestBuilder().AddCommand(cmd);
        }

        public static void EndTurnsUntil(TestTag.Tag tag)
        {
            // Targets the current piece, then queues end-of-turn steps until the tagged piece gets
            // its turn.
            builder.SetupForTag(TestTag.Tag.CurrentPiece);
            GetTestBuilder().CreateEndOfTurnUntilPiece(tag);
        }

        public static void ExhaustEventQueue()
        {
            GetTestBuilder().CreateAwaitExhaustedEventQueue();
        }

        public interface PieceAsserter
        {
            PieceInitConfigurer Init();
            PieceAsserter AssertIsPlayer();
            PieceAsserter AssertIsEnemy();
            PieceAsserter AssertIsCurrentPiece();
            PieceAsserter AssertIsDead();
            PieceAsserter AssertIsAlive();
            PieceAsserter AssertHasAbility();
            PieceAsserter AssertHasHealth(int health);
            PieceAsserter AssertPosition(int x, int y);
            PieceAsserter AssertNotAtPosition(int x, int y);
            PieceAsserter GetPosition(TestingComponent.PiecePositionCallback callback);
            PieceAsserter AssertHasEffectState(EffectStateType state, int turnsLeft = -1);
            PieceAsserter AssertHasTeam(Team team);
            PieceAsserter AssertDontHaveEffectState(EffectStateType state);
            PieceAsserter AssertStat(Stats.Type stat, float value);
        }

        /* TILE LAYER HANDLER */

        public static TileLayerHandler TileLayer()
        {
            // The single builder also serves as the tile-layer handler.
            return GetTestBuilder();
        }

        public static void AddPause(float seconds)
        {
            var tb = GetTestBuilder();
            // The pause is created by the builder and then queued like any other command.
            tb.AddCommand(tb.CreatePause(seconds));
        }

        public interface TileLayerHandler
        {
            TileLayerHandler AddTileEffect(TileEffect effect, TileRect tiles);
            TileLayerHandler RemoveTileEffect(TileEffect effect, IntPoint2D tile);
            TileLayerHandler HasTileEffect(TileEffect effect, IntPoint2D tile);
            TileLayerHandler DontHaveTileEffect(TileEffect effect, IntPoint2D tile);
        }

        private static void AutoStartThisTest(int numClients)
        {
            if (TestSuite.testConfiguration == null)
            {
                // Then we must have started from a scene / asset. This should mean it's an actual brainTest we're running.
                TestSuite.testConfiguration = new TestConfig().RunSingleScene(SceneManager.GetActiveScene().name, numClients);
            }

            // If this test needs more clients than the existing configuration provides, the
            // configuration is rerun for the active scene with the larger count.
            if (numClients > TestSuite.testConfiguration.numClients)
            {
                TestSuite.testConfiguration.RunSingleScene(SceneManager.GetActiveScene().name, numClients);
            }

            if (!autoStartInitiated)
            {
                autoStartInitiated = true;
                // The brain-test flag is set before the delayed reload runs.
                MotherbrainGlobalVars.isRunningBrainTests = true;
                // After a 0.2 s tween delay, the active scene is unloaded and Startup is loaded.
                LeanTween.delayedCall(0.2f, () =>
                {
                    SceneManager.UnloadSceneAsync(SceneManager.GetActiveScene());
                    SceneManager.LoadScene("Startup");
                });
            }
        }
    }
}
