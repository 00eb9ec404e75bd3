/*
 * Fluent builder that turns test-script calls into a TestCase. Test-level settings such as ignore,
 * AI, randomizer, setup and teardown callbacks and starting pieces are written straight to
 * testCase. Piece steps are wrapped in PieceTestCommand closures and appended to the current
 * PieceQueue, which is created and registered on the test case whenever the target tag changes or
 * after EndTurn clears it. When they run, the closures resolve the tag to a view id, act on
 * BrainTest.gameContext or send serialized events through TestingComponent, and report problems
 * through context.CriticalError or a thrown BrainTestException. Commands that must wait call
 * KeepTest on their context.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.SerializableEvents;
using static TestTag;
using Utils;
using static Dice;
using System;
using static Boardgame.Testing.TestingComponent;
using Boardgame.Board;
using UnityEngine;
using Boardgame.CharacterClasses;
using DataKeys;

namespace Boardgame.Testing.Impl
{
    /// <summary>
    /// Implements every configurer interface itself, so each fluent method returns this typed as
    /// the interface that limits what the caller can chain next.
    /// </summary>
    public class TestBuilder : BrainTest.TestConfigurer,
                           BrainTest.PieceConfigurer,
                           BrainTest.ActionConfigurer,
                           BrainTest.PieceInitConfigurer,
                           BrainTest.PieceAsserter,
                           BrainTest.TileLayerHandler
    {
        /// <summary>
        /// Receives the piece queues and the test-level settings from every builder call.
        /// </summary>
        private readonly TestCase testCase;
        /// <summary>
        /// Queue that new commands are appended to; it is null before the first command and after
        /// EndTurn, and in both cases AddCommand opens a CurrentPiece queue.
        /// </summary>
        PieceQueue pieceQueue;
        /// <summary>
        /// Used only by ChClassToBpId to turn character classes into board piece ids.
        /// </summary>
        private readonly ICharacterClassMapper characterClassMapper;

        public TestBuilder(TestCase testCase, ICharacterClassMapper characterClassMapper)
        {
            this.testCase = testCase;
            this.characterClassMapper = characterClassMapper;
        }

        public BrainTest.TestConfigurer Ignore(string reason)
        {
            testCase.SetIgnoreTestCase(reason);
            return this;
        }

        public BrainTest.TestConfigurer DisableEnemyAI()
        {
            testCase.disableAI = true;
            return this;
        }

        /// <summary>
        /// Returns the first board piece id mapped to the class and throws when no mapping exists,
        /// so an unmapped class fails while the test is being built rather than while it runs.
        /// </summary>
        DataKeys.BoardPieceId ChClassToBpId(DataKeys.CharacterClass chClass)
        {
            if (characterClassMapper.TryGetFirstPieceIdByCharClass(chClass, out var bpId)) return bpId;

            throw new Exception("No mapping for character class " + chClass);
        }

        public BrainTest.TestConfigurer SetCharacterClass(DataKeys.CharacterClass chClass)
        {
            testCase.AddRuntimePieceSetup(ChClassToBpId(chClass), TestTag.Tag.Player1);
            return this;
        }

        public BrainTest.TestConfigurer SetCharacterClasses(DataKeys.CharacterClass[] classes)
        {
            // Class i is placed at tag Player(i+1); an array of more than four classes runs past
            // this tag array and throws IndexOutOfRangeException.
            TestTag.Tag[] tags = new TestTag.Tag[] { TestTag.Tag.Player1, TestTag.Tag.Player2, TestTag.Tag.Player3, TestTag.Tag.Player4 };
            for (int i = 0; i < classes.Length; ++i)
            {
                DataKeys.CharacterClass chClass = classes[i];
                testCase.AddRuntimePieceSetup(ChClassToBpId(chClass), tags[i]);
            }

            return this;
        }

        public BrainTest.TestConfigurer OnSetup(Action func)
        {
            testCase.SetOnSetupCallback(func);
            return this;
        }

        public BrainTest.TestConfigurer OnTeardown(Action func)
        {
            testCase.SetOnTeardownCallback(func);
            return this;
        }

        public BrainTest.TestConfigurer CreatePiece(BrainTest.PieceConfigDTOConfigurer dto, TestTag.Tag position)
        {
            // The DTO is built right away, so later changes to the configurer do not reach this
            // setup.
            testCase.AddRuntimePieceSetup(dto.Build(), position);
            return this;
        }

        public BrainTest.TestConfigurer CreatePiece(DataKeys.BoardPieceId boardPieceId, TestTag.Tag position)
        {
            testCase.AddRuntimePieceSetup(boardPieceId, position);
            return this;
        }

        public BrainTest.TestConfigurer SetRndAlwaysReturnValue(float alwaysReturn)
        {
            testCase.SetMockedRandomizerThatAlwaysReturn(alwaysReturn);
            return this;
        }

        public BrainTest.TestConfigurer SetMockedRng(IRnd rngInstance)
        {
            testCase.SetMockedRng(rngInstance);
            return this;
        }

        /// <summary>
        /// Returns this unchanged; only the interface type changes, exposing the init methods.
        /// Check, Action1 and Action2 work the same way.
        /// </summary>
        public BrainTest.PieceInitConfigurer Init()
        {
            return this;
        }

        public BrainTest.PieceAsserter Check()
        {
            return this;
        }

        public BrainTest.PieceConfigurer CurrentPiece()
        {
            // Repeated CurrentPiece calls keep adding to one queue, because SetupForTag replaces
            // the queue only when the tag differs or after EndTurn.
            SetupForTag(Tag.CurrentPiece);
            return this;
        }

        public BrainTest.ActionConfigurer Action1()
        {
            return this;
        }

        public BrainTest.ActionConfigurer Action2()
        {
            return this;
        }

        /// <summary>
        /// The offset is relative; it is added to the piece's grid position when the command runs,
        /// not when it is built.
        /// </summary>
        public BrainTest.PieceConfigurer MoveRel(int x, int z)
        {
            AddCommand(CreateMove(new Data.IntPoint2D(x, z)));
            return this;
        }

        public BrainTest.PieceConfigurer MoveRel(Data.IntPoint2D delta)
        {
            AddCommand(CreateMove(delta));
            return this;
        }

        public BrainTest.PieceConfigurer MoveTowards(Tag tag)
        {
            return this;
        }

        /// <summary>
        /// Uses the PlayerMelee ability; the outcome defaults to Hit so the dice resolve as a hit
        /// unless another value is given.
        /// </summary>
        public BrainTest.PieceConfigurer Attack(Data.IntPoint2D dir, Outcome diceVal = Dice.Outcome.Hit)
        {
            AddCommand(CreateAttack(dir, diceVal));
            return this;
        }

        /// <summary>
        /// With Outcome.None, abilities that need a dice throw are resolved as Hit by
        /// CreateUseAbility.
        /// </summary>
        public BrainTest.PieceConfigurer UseAbility(DataKeys.AbilityKey key, Data.IntPoint2D dir, Dice.Outcome diceVal = Dice.Outcome.None)
        {
            AddCommand(CreateUseAbility(key, dir, diceVal));
            return this;
        }

        /// <summary>
        /// After queuing the end-turn command, the queue is dropped, so the next command opens a
        /// new queue even if it targets the same tag.
        /// </summary>
        void BrainTest.PieceConfigurer.EndTurn()
        {
            AddCommand(CreateEndTurn());
            pieceQueue = null;
        }

        /// <summary>
        /// Lets a test add any command; it lands in the current queue like the built-in ones.
        /// </summary>
        public void CustomFunc(PieceTestCommand customFunc)
        {
            AddCommand(customFunc);
        }

        public BrainTest.PieceConfigurer AssertIsPiece(Tag tag)
        {
            AddCommand(CreateAssertIsPiece(tag));
            return this;
        }

        public BrainTest.PieceInitConfigurer SetPosition(Data.IntPoint2D p)
        {
            // The point's y is passed as the second board coordinate.
            return SetPosition(p.x, p.y);
        }

        public BrainTest.PieceInitConfigurer SetPosition(int x, int y)
        {
            AddCommand(CreateSetPosition(x, y));
            return this;
        }

        public BrainTest.PieceInitConfigurer SetStat(Stats.Type stat, int value)
        {
            AddCommand(CreateSetStat(stat, value));
            return this;
        }

        public BrainTest.PieceInitConfigurer SetHealth(int health)
        {
            // The int health becomes the float value expected by CreateSetStat; armor below goes
            // through the same path.
            SetStat(Stats.Type.Health, health);
            return this;
        }

        public BrainTest.PieceInitConfigurer SetArmor(int armor)
        {
            SetStat(Stats.Type.Armor, armor);
            return this;
        }

        public BrainTest.PieceInitConfigurer SetAbility(DataKeys.AbilityKey key)
        {
            throw new NotImplementedException();
        }

        public BrainTest.PieceInitConfigurer SetStatusEffect(DataKeys.EffectStateType statusEffect, int duration = -1)
        {
            // The duration is forwarded unchanged, including the default of -1.
            AddCommand(CreateSetStatusEffect(statusEffect, duration));
            return this;
        }

        public BrainTest.PieceInitConfigurer RemoveStatusEffect(DataKeys.EffectStateType statusEffect)
        {
            AddCommand(CreateRemoveStatusEffect(statusEffect));
            return this;
        }

        public BrainTest.PieceInitConfigurer EnableBloodhound(bool forceAwake = true, bool enableBloodhound = true)
        {
            // The arguments are passed in the order CreateEnableBloodhound declares (enable first,
            // then force-awake).
            AddCommand(CreateEnableBloodhound(enableBloodhound, forceAwake));
            return this;
        }

        public BrainTest.PieceInitConfigurer WakeUp()
        {
            // Forces the piece awake without enabling bloodhound.
            AddCommand(CreateEnableBloodhound(false, true));
            return this;
        }

        public BrainTest.PieceAsserter AssertIsPlayer()
        {
            throw new NotImplementedException();
        }

        public BrainTest.PieceAsserter AssertIsEnemy()
        {
            throw new NotImplementedException();
        }

        public BrainTest.PieceAsserter AssertIsCurrentPiece()
        {
            throw new NotImplementedException();
        }

        public BrainTest.PieceAsserter AssertIsDead()
        {
            AddCommand(CreateAssertIsDead());
            return this;
        }

        public BrainTest.PieceAsserter AssertIsAlive()
        {
            AddCommand(CreateAssertIsAlive());
            return this;
        }

        public BrainTest.PieceAsserter AssertHasAbility()
        {
            throw new NotImplementedException();
        }

        public BrainTest.PieceAsserter AssertHasHealth(int health)
        {
            AddCommand(CreateAssertHealth(health));
            return this;
        }

        /// <summary>
        /// Reads the position and throws BrainTestException instead of calling CriticalError.
        /// Example: expecting (2,3) when the piece is at (2,4) fails with both points in the
        /// message. A failed position lookup also throws.
        /// </summary>
        public BrainTest.PieceAsserter AssertPosition(int x, int y)
        {
            AddCommand(CreateAssertPos((Data.IntPoint2D pos, bool success) =>
            {
                if (!success)
                {
                    throw new BrainTestException("Assert position failed");
                }

                if (pos.x != x || pos.y != y)
                {
                    throw new BrainTestException("Assert position EQ failed", new Data.IntPoint2D(x, y).ToString(), pos.ToString());
                }
            }));
            return this;
        }

        /// <summary>
        /// Fails only when both coordinates match, so (2,4) passes when the check is against (2,3).
        /// </summary>
        public BrainTest.PieceAsserter AssertNotAtPosition(int x, int y)
        {
            AddCommand(CreateAssertPos((Data.IntPoint2D pos, bool success) =>
            {
                if (!success)
                {
                    throw new BrainTestException("Assert position failed");
                }

                if (pos.x == x && pos.y == y)
                {
                    throw new BrainTestException("Assert position NotEQ failed", new Data.IntPoint2D(x, y).ToString(), pos.ToString());
                }
            }));
            return this;
        }

        public BrainTest.PieceAsserter GetPosition(PiecePositionCallback callback)
        {
            // The caller's callback gets the raw position and success flag; nothing is asserted
            // here.
            AddCommand(CreateAssertPos(callback));
            return this;
        }

        public BrainTest.PieceAsserter AssertHasEffectState(EffectStateType state, int turnsLeft = -1)
        {
            AddCommand(CreateAssertHasEffectState(state, turnsLeft));
            return this;
        }

        public BrainTest.PieceAsserter AssertHasTeam(Team team)
        {
            AddCommand(CreateAssertHasTeam(team));
            return this;
        }

        public BrainTest.PieceAsserter AssertDontHaveEffectState(EffectStateType state)
        {
            AddCommand(CreateAssertDontHaveEffectState(state));
            return this;
        }

        public BrainTest.PieceAsserter AssertStat(Stats.Type stat, float value)
        {
            // The comparison truncates both values to int, as shown in CreateAssertStat.
            AddCommand(CreateAssertStat(stat, value));
            return this;
        }

        public BrainTest.TileLayerHandler AddTileEffect(Board.TileEffect effect, Data.TileRect tiles)
        {
            // Tile commands join the current piece queue like piece commands, so they run in the
            // order they were added.
            AddCommand(CreateAddTileEffect(effect, tiles));
            return this;
        }

        public BrainTest.TileLayerHandler RemoveTileEffect(Board.TileEffect effect, Data.IntPoint2D tile)
        {
            AddCommand(CreateRemoveTileEffect(effect, tile));
            return this;
        }

        public BrainTest.TileLayerHandler HasTileEffect(Board.TileEffect effect, Data.IntPoint2D tile)
        {
            AddCommand(CreateHasTileEffect(effect, tile, true));
            return this;
        }

        public BrainTest.TileLayerHandler DontHaveTileEffect(Board.TileEffect effect, Data.IntPoint2D tile)
        {
            AddCommand(CreateHasTileEffect(effect, tile, false));
            return this;
        }

        public void CreateEndOfTurnUntilPiece(Tag tag)
        {
            // Each run checks whose turn it is: if the tagged piece is not the current piece, it
            // ends the current piece's turn and calls KeepTest, and it returns without KeepTest
            // once the tagged piece is current. Example: with two pieces ahead of the tag, the
            // command runs three times and sends two end-turn events.
            var cmd = new PieceTestCommand((reRunTest) =>
            {
                var viewId = TestTagMapping.GetPieceIdFromTag(tag);
                var currentPiece = BrainTest.gameContext.pieceAndTurnController.CurrentPieceId;
                if (viewId == currentPiece)
                    return;

                TestingComponent.SendCommand(SerializableEvent.CreateEndTurn(currentPiece));
                reRunTest.KeepTest();
            });

            AddCommand(cmd);
        }

        /// <summary>
        /// A new queue is created and registered only when none exists or the tag differs; a
        /// repeated tag keeps appending to the same queue.
        /// </summary>
        public void SetupForTag(Tag tag)
        {
            if (pieceQueue == null || pieceQueue.piece != tag)
            {
                pieceQueue = new PieceQueue(tag);
                testCase.AddPieceQueueEntry(pieceQueue);
            }
        }


        /// <summary>
        /// Commands added with no open queue default to the CurrentPiece tag.
        /// </summary>
        public void AddCommand(PieceTestCommand cmd)
        {
            if (pieceQueue == null)
            {
                SetupForTag(TestTag.Tag.CurrentPiece);
            }

            pieceQueue.AddCommand(cmd);
        }

        /// <summary>
        /// The tag is resolved when the command runs; when the lookup gives a negative id, no
        /// end-turn event is sent.
        /// </summary>
        public PieceTestCommand CreateEndTurn()
        {
            return new PieceTestCommand((context) =>
            {
                var viewId = TestTagMapping.GetPieceIdFromTag(context.piece);
                context.SetTestDescription("CreateEndTurn piece->" + viewId);
                if (viewId > -1)
                    TestingComponent.SendCommand(SerializableEvent.CreateEndTurn(viewId));
            });
        }

        /// <summary>
        /// Compares the piece whose turn it is with the tag's piece. On a mismatch, the actual
        /// piece is shown with its tag when a reverse lookup finds one, otherwise by view id alone.
        /// </summary>
        public PieceTestCommand CreateAssertIsPiece(Tag tag)
        {
            return new PieceTestCommand((context) =>
            {
                context.SetTestDescription("AssertIsPiece->" + tag);
                var currentPieceId = BrainTest.gameContext.pieceAndTurnController.CurrentPieceId;

                var tagPieceId = TestTagMapping.GetPieceIdFromTag(tag);
                if (currentPieceId != tagPieceId)
                {
                    var actualPieceText = currentPieceId.ToString();
                    var mayGetCurrentPieceTag = TestTagMapping.GetTagFromPieceId(currentPieceId);
                    if (mayGetCurrentPieceTag.HasValue) {
                        actualPieceText = $"{mayGetCurrentPieceTag.Value}, with viewId: {actualPieceText}";
                    }
                    throw new BrainTestException("AssertIsPiece viewId mismatch!", tag.ToString() + ", with viewId: " + tagPieceId, actualPieceText);
                }
            });
        }

        /// <summary>
        /// Sends a move to the piece's grid min corner plus the offset. Example: a piece at (3,4)
        /// with offset (1,0) targets (4,4).
        /// </summary>
        public PieceTestCommand CreateMove(Data.IntPoint2D move)
        {
            return new PieceTestCommand((context) =>
            {
                context.SetTestDescription(context.piece + "_Move" + "->" + move);
                var relMove = move;
                var viewId = TestTagMapping.GetPieceIdFromTag(context.piece);
                var from = BrainTest.gameContext.pieceAndTurnController.GetPiece(viewId, PieceAndTurnController.SearchPiece.All).gridPos.min;
                var target = (from + relMove);

                // When the target is interactable, an interact event is sent first; the move is
                // sent either way.
                if (BrainTest.gameContext.boardModel.IsInteractable(target))
                {
                    TestingComponent.SendCommand(SerializableEvent.CreateInteract(viewId, target, target));
                }
                context.SetTestDescription(context.piece + $"(id{viewId})" + "_MoveTo" + "->" + target);
                TestingComponent.SendCommand(SerializableEvent.CreateMove(viewId, target, false));
            });
        }

        public PieceTestCommand CreateAttack(Data.IntPoint2D direction, Outcome diceOutcome)
        {
            // Attacks are the melee ability aimed one direction away from the piece.
            return CreateUseAbility(DataKeys.AbilityKey.PlayerMelee, direction, diceOutcome);
        }

        public PieceTestCommand CreateAssertIsDead()
        {
            return new PieceTestCommand((context) =>
            {
                context.SetTestDescription(context.piece + "->IsDead");
                int viewId = TestTagMapping.GetPieceIdFromTag(context.piece);
                // Dead means health approximately zero, so a negative health such as -1 fails this
                // check.
                TestingComponent.AssertStatDelegate deadPred = (float stat, int playerId, ref string msg) =>
                {
                    if (Mathf.Approximately(stat, 0))
                        return true; //success it IS dead
                    msg = string.Format("Piece {0} should be dead but has health: {1}", playerId, stat);
                    return false;
                };

                TestingComponent.AssertStat(viewId, Stats.Type.Health, deadPred, GetCallbackCritErrorOnFailedResult(context));
            });
        }

        public PieceTestCommand CreateAssertIsAlive()
        {
            return new PieceTestCommand((context) =>
            {
                context.SetTestDescription(context.piece + "->IsAlive");
                int viewId = TestTagMapping.GetPieceIdFromTag(context.piece);
                // Alive means strictly positive health; zero and negative values fail.
                TestingComponent.AssertStatDelegate alivePred = (float stat, int playerId, ref string msg) =>
                {
                    if (stat > 0)
                        return true; //success it IS alive
                    msg = string.Format("Piece {0} should be alive but has health: {1}", playerId, stat);
                    return false;
                };

                TestingComponent.AssertStat(viewId, Stats.Type.Health, alivePred, GetCallbackCritErrorOnFailedResult(context));
            });
        }

        public PieceTestCommand CreateAssertHealth(int health)
        {
            return new PieceTestCommand((context) =>
            {
                context.SetTestDescription(context.piece + "_Health" + "->" + health);
                int viewId = TestTagMapping.GetPieceIdFromTag(context.piece);
                TestingComponent.AssertStatDelegate healthCheckPred = (float stat, int playerId, ref string msg) =>
                {
                    // The expected int is compared to the reported float with an approximate float
                    // match.
                    if (Mathf.Approximately(health, stat))
                        return true; //success
                    msg = FormatStatMismatchText(playerId, stat, health.ToString(), "health");
                    return false;
                };
                TestingComponent.AssertStat(viewId, Stats.Type.Health, healthCheckPred, GetCallbackCritErrorOnFailedResult(context));
            });
        }

        /// <summary>
        /// Turns a failed stat assertion into a CriticalError carrying the message the predicate
        /// filled in; a success does nothing.
        /// </summary>
        public TestingComponent.AssertStatResultDelegate GetCallbackCritErrorOnFailedResult(TestContext context)
        {
            TestingComponent.AssertStatResultDelegate resultCallback = (success, msg) =>
            {
                if (!success)
                    context.CriticalError(msg);
            };
            return resultCallback;
        }

        private PieceTestCommand CreateAssertPos(PiecePositionCallback callback)
        {
            return new PieceTestCommand((context) =>
            {
                var viewId = TestTagMapping.GetPieceIdFromTag(context.piece);
                context.SetTestDescription(context.piece + "(id:" + viewId + ")_assertPos");
                TestingComponent.AssertPiecePosition(viewId, callback);
            });
        }

        private PieceTestCommand CreateAssertHasEffectState(EffectStateType state, int turnsLeft)
        {
            return new PieceTestCommand((context) =>
            {
                context.SetTestDescription(context.piece + "_HasEffectState" + "->" + state);
                var viewId = TestTagMapping.GetPieceIdFromTag(context.piece);
                TestingComponent.RequestHasEffect(viewId, state, (results) =>
                {
                    // Each entry in results is one player's report, and each is checked on its
                    // own; the three checks are independent ifs, not an else-chain.
                    for (int i = 0; i < results.results.Length; ++i)
                    {
                        var failed = results.results[i].failed;
                        // value1 above zero means the piece has the state, and value2 holds the
                        // turns left.
                        var hasState = results.results[i].value1 > 0;
                        var actualTurnsLeft = results.results[i].value2;
                        var turnsLeftMatches = (turnsLeft == -1 || (turnsLeft == actualTurnsLeft));

                        if (failed)
                            context.CriticalError("Failed to retrieve data from " + results.results[i].playerId);

                        if (!hasState)
                            context.CriticalError($"Piece: {context.piece} expected to have statusEffect [{state}], but did not (according to player with playerId {results.results[i].playerId})!");

                        if (!turnsLeftMatches)
                            context.CriticalError($"Piece {viewId} expected statusEffect [{state.ToString()}] turnsLeft: {turnsLeft}, but actualTurnsLeft {actualTurnsLeft}");
                    }
                });
            });
        }

        private PieceTestCommand CreateAssertHasTeam(Team team)
        {
            return new PieceTestCommand((context) =>
            {
                context.SetTestDescription(context.piece + "_HasTeam" + "->" + team);
                var viewId = TestTagMapping.GetPieceIdFromTag(context.piece);
                TestingComponent.RequestHasTeam(viewId, team, (results) =>
                {
                    for (int i = 0; i < results.results.Length; ++i)
                    {
                        var failed = results.results[i].failed;
                        // value1 above zero means the piece has the team.
                        var hasState = (results.results[i].value1 > 0);

                        if (failed)
                            context.CriticalError("Failed to retrieve data from " + results.results[i].playerId);

                        if (!hasState)
                            context.CriticalError($"Piece: {context.piece} expected to have team [{team}], but did not (according to player with playerId {results.results[i].playerId})!");
                    }
                });
            });
        }

        private PieceTestCommand CreateSetPosition(int x, int y)
        {
            return new PieceTestCommand((context) =>
            {
                context.SetTestDescription($"{context.piece}_setPosition_x{x}_y{y}");
                var viewId = TestTagMapping.GetPieceIdFromTag(context.piece);
                // The reply callback is empty, so the outcome of setting the position is not
                // checked.
                TestingComponent.RequestSetPosition(viewId, x, y, (results) =>
                {
                });
            });
        }

        /// <summary>
        /// The reply is not inspected; the request's effect is not checked by this command.
        /// </summary>
        private PieceTestCommand CreateEnableBloodhound(bool enableBloodhound, bool forceWakeup)
        {
            return new PieceTestCommand((context) =>
            {
                context.SetTestDescription($"{context.piece}_setBloodhound_{enableBloodhound}_forceAwake_{forceWakeup}");
                var viewId = TestTagMapping.GetPieceIdFromTag(context.piece);
                TestingComponent.RequestEnableBloodhound(viewId, enableBloodhound, forceWakeup, (results) =>
                {
                });
            });
        }

        private PieceTestCommand CreateSetStat(Stats.Type stat, float value)
        {
            return new PieceTestCommand((context) =>
            {
                context.SetTestDescription(context.piece + "_SetStat_" + stat.ToString() + "->" + value);
                var viewId = TestTagMapping.GetPieceIdFromTag(context.piece);
                var tuple = TestTagMapping.GetPieceFromTag(context.piece);
                TestingComponent.RequestSetStat(viewId, stat, value, (results) =>
                {
                    for (int i = 0; i < results.results.Length; ++i)
                    {
                        var failed = results.results[i].failed;
                        // A result with value 0 counts as a failure, just like a failed retrieval.
                        if (failed || results.results[i].value == 0)
                            context.CriticalError("Failed setting " + stat.ToString() + " on piece " + context.piece + " to " + value);
                    }
                });
            });
        }

        private PieceTestCommand CreateSetStatusEffect(EffectStateType statusEffect, int duration)
        {
            return new PieceTestCommand((context) =>
            {
                context.SetTestDescription(context.piece + "_SetStatusEffect_" + statusEffect.ToString() + "_duration_" + duration);
                TestingComponent.RequestSetStatusEffect(TestTagMapping.GetPieceIdFromTag(context.piece), statusEffect, duration, (results) =>
                {
                    // Any difference between the results is reported as a failure to set the
                    // effect.
                    if (!results.AllEqual())
                    {
                        context.CriticalError("Failed setting stausEffect " + statusEffect.ToString() + " on piece " + context.piece + " with duration " + duration);
                    }
                });
            });
        }

        private PieceTestCommand CreateRemoveStatusEffect(EffectStateType statusEffect)
        {
            return new PieceTestCommand((context) =>
            {
                context.SetTestDescription(context.piece + "_TryRemoveStatusEffect_" + statusEffect);
                // As with setting an effect, results that differ from each other are treated as a
                // failed removal.
                TestingComponent.RequestRemoveStatusEffect(TestTagMapping.GetPieceIdFromTag(context.piece), statusEffect, (results) =>
                {
                    if (!results.AllEqual())
                    {
                        context.CriticalError("Could not remove stausEffect " + statusEffect.ToString() + " on piece " + context.piece + ", does the piece even have that status?");
                    }
                });
            });
        }


        private PieceTestCommand CreateAssertDontHaveEffectState(EffectStateType state)
        {
            return new PieceTestCommand((context) =>
            {
                context.SetTestDescription(context.piece + "_DONTHaveEffectState" + "->" + state);
                var viewId = TestTagMapping.GetPieceIdFromTag(context.piece);
                TestingComponent.RequestHasEffect(viewId, state, (results) =>
                {
                    for (int i = 0; i < results.results.Length; ++i)
                    {
                        var failed = results.results[i].failed;
                        // Has the state when this entry's value, truncated to int, is above zero.
                        var hasState = ((int)results.results[i].value > 0);

                        if (failed)
                            context.CriticalError("Failed to retrieve data from " + results.results[i].playerId);

                        if (hasState)
                            context.CriticalError($"Piece: {viewId} expected NOT to have state {state}, but playerId {results.results[i].playerId} does!");
                    }
                });
            });
        }

        private PieceTestCommand CreateAssertStat(Stats.Type stat, float value)
        {
            return new PieceTestCommand((context) =>
            {
                context.SetTestDescription(context.piece + "_AssertStat" + "_" + stat.ToString() + "_HasValue_" + value);
                var viewId = TestTagMapping.GetPieceIdFromTag(context.piece);
                TestingComponent.AssertStat(viewId, stat, (float actualValue, int playerId, ref string errorMessage) =>
                {
                    // Both sides are truncated, so 2.9 expected against 2.1 actual passes.
                    // Messages are appended, so failures from several players build up in one
                    // text.
                    if ((int)actualValue != (int)value)
                    {
                        errorMessage += "Stat " + stat + " expected " + value + ", but was " + actualValue + " on player " + playerId + "\n";
                        return false;
                    }
                    return true;
                },
                    GetCallbackCritErrorOnFailedResult(context));
            });
        }

        public PieceTestCommand CreateUseAbility(AbilityKey key, Data.IntPoint2D direction, Outcome diceVal = Outcome.None)
        {
            return new PieceTestCommand((context) =>
            {
                context.SetTestDescription(context.piece + "_UseAbility:" + key + "->" + direction);
                var viewId = TestTagMapping.GetPieceIdFromTag(context.piece);
                // The piece is looked up across all pieces, and its grid min corner is both the
                // origin sent with the event and the base for the target.
                var pieceMaster = BrainTest.gameContext.pieceAndTurnController.GetPiece(viewId, PieceAndTurnController.SearchPiece.All);
                Debug.Log("HEJ " + pieceMaster.GameObject.name);
                var target = (pieceMaster.gridPos.min + direction);

                TestingComponent.SendCommand(SerializableEvent.CreateUseAbility(viewId, key, target, pieceMaster.gridPos.min));


                // The dice event is sent only for abilities that need a throw; it carries the
                // outcome this command chose.
                if (AbilityFactory.AbilityRequireDiceThrow(key))
                {
                    context.LogMessage("Ability " + key + " wants to throw dice");
                    if (diceVal == Outcome.None)
                        diceVal = Outcome.Hit;
                    TestingComponent.SendCommand(new SerializableEventResolveDice(viewId, diceVal, true /* fake it, let it think it was thrown like normal */));
                }

            });
        }

        /// <summary>
        /// countDown and the description flag live in the closure, so each command from this method
        /// keeps its own countdown across runs and does not reset.
        /// </summary>
        public PieceTestCommand CreatePause(float seconds)
        {
            float countDown = seconds;
            bool didSetDescritpion = false;
            return new PieceTestCommand((context) =>
            {
                if (!didSetDescritpion)
                {
                    context.SetTestDescription("Pause " + countDown + " seconds");
                    didSetDescritpion = true;
                }
                // Each run subtracts the frame time and returns without KeepTest once the
                // countdown reaches zero. Example: 0.5 seconds at 0.25 per frame finishes on the
                // second run.
                countDown -= Time.deltaTime;
                if (countDown <= 0)
                    return;

                // With SkipPauses set, the countdown is zeroed and KeepTest still runs, so the
                // pause ends on the next run.
                if (BrainTest.SkipPauses)
                    countDown = 0;

                context.KeepTest();
            });
        }

        private PieceTestCommand CreateAddTileEffect(Board.TileEffect effect, Data.TileRect tiles)
        {
            return new PieceTestCommand((context) =>
            {
                context.SetTestDescription(string.Format("Create tileEffect {0} on tileRect {1}", effect, tiles));
                // Changes the local board model and then sends a sync event so the tile layers are
                // shared.
                BrainTest.gameContext.boardModel.AddTileLayer(effect, tiles);
                TestingComponent.SendCommand(new SerializableEventSyncTileLayers());
            });
        }

        private PieceTestCommand CreateRemoveTileEffect(Board.TileEffect effect, Data.IntPoint2D tile)
        {
            return new PieceTestCommand((context) =>
            {
                context.SetTestDescription(string.Format("Create tileEffect {0} on tile {1}", effect, tile));
                BrainTest.gameContext.boardModel.RemoveTileLayer(effect, tile);
                TestingComponent.SendCommand(new SerializableEventSyncTileLayers());
            });
        }

        private PieceTestCommand CreateHasTileEffect(Board.TileEffect effect, Data.IntPoint2D tile, bool checkIfExist)
        {
            return new PieceTestCommand((context) =>
            {
                context.SetTestDescription(string.Format("Assret that tile {0} has tileEffect {1}", tile, effect));
                var currentTurn = BrainTest.gameContext.pieceAndTurnController.CurrentTurn;
                // Reads the tile state from the local board model; the check fails when the
                // effect's presence differs from checkIfExist.
                var tileEffState = BrainTest.gameContext.boardModel.GetTileEffectState(tile);
                var doesExist = tileEffState.IsActive(effect);

                if (doesExist != checkIfExist)
                {
                    // Example: expecting an effect on tile (1,2) that is missing gives "Expected
                    // tile <1, 2> to have tileEffect ..., but it does not exist!".
                    var shouldOrNotText = checkIfExist ? "Expected" : "Did not expect";
                    var doesOrNotText = doesExist ? "it exists!" : "it does not exist!";

                    context.CriticalError(string.Format("{0} tile <{1}, {2}> to have tileEffect {3}, but {4}", shouldOrNotText, tile.x, tile.y, effect, doesOrNotText));
                }
            });
        }

        string FormatStatMismatchText(int playerId, float value, string expected, string stat = "")
        {
            // The arguments are placed by index: {0} playerId, {1} expected, {2} actual value, {3}
            // stat name.
            return string.Format("Stat mismatch [{3}]: Expected {1} but was {2} (according to player with playerId: {0})", playerId, expected, value, stat);
        }

      

        public void CreateAwaitExhaustedEventQueue()
        {
           
        }
    }
}
