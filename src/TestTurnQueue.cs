/*
 * Registers a series of turn-order tests through the static BrainTest helpers when the component
 * wakes. Each test opens with NewTestCase, which places pieces built from three shared
 * configurations, and the steps registered after it either build a standalone TurnQueue inside a
 * CustomFunc lambda and assert on it, or drive the live game turn by turn through CurrentPiece
 * scripts. Taken together, the assertions expect the queue to run players in insertion order, then
 * bots, then team-Two enemies, and then wrap around. Downed players are expected at the end of the
 * player group until revived, and a warlock minion directly after its owner.
 */
using System.Collections.Generic;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Testing.Impl;
using static Boardgame.Testing.BrainTest;
using Boardgame.TurnOrder;
using UnityEngine;

/// <summary>
/// Has no fields; its single method registers every test, and the tests run in the order they are
/// registered.
/// </summary>
public class TestTurnQueue : MonoBehaviour
{
    /// <summary>
    /// Unity calls Awake when the component is initialised, so all cases are queued before anything
    /// else on this object runs.
    /// </summary>
    private void Awake()
    {
        // These three configurations are built once and reused by every NewTestCase below, so
        // changing one changes the setup of all the tests.
        var p_player = ConfigurePieceConfigDTO().SetupPlayer();
        var p_enemy = ConfigurePieceConfigDTO().SetupEnemy();
        // Bots are assigned Team.One rather than the enemy team. The counting test therefore
        // expects them in GetBotsCount but never in GetTeamPieces(Team.Two).
        var p_bot = ConfigurePieceConfigDTO()
            .AddPieceType(DataKeys.PieceType.Bot)
            .SetTeam(Team.One);

        NewTestCase("TestBasicAddRemoveFromTurnQueue")
            .CreatePiece(p_player, TestTag.Tag.Player2)
            .CreatePiece(p_player, TestTag.Tag.Player3)
            .CreatePiece(p_enemy, TestTag.Tag.Enemy1)
            .CreatePiece(p_enemy, TestTag.Tag.Enemy2)
            .CreatePiece(p_bot, TestTag.Tag.Enemy3)
            .CreatePiece(p_bot, TestTag.Tag.Enemy4);

        // Builds its own TurnQueue instead of using the game's, so the counts depend only on the
        // Add and Remove calls made here.
        CustomFunc((context) =>
        {
            TurnQueue turnQueue = new TurnQueue();

            // Every getter is expected to return zero on a fresh queue. Calling
            // GetTeamPieces(...).Count here also means the method must return an empty collection
            // rather than null.
            context.AssertEQ(turnQueue.GetTotalCount(), 0, "empty turnQueue GetTotalCount==0");
            context.AssertEQ(turnQueue.GetPlayerCount(), 0, "empty turnQueue GetPlayerCount==0");
            context.AssertEQ(turnQueue.GetTeamPieces(Team.Two).Count, 0, "empty turnQueue.GetEnemyPieces == 0");
            context.AssertEQ(turnQueue.GetBotsCount(), 0, "empty turnQueue.GetBotsCount == 0");

            // Player1 is looked up by tag here even though the case above does not create it with
            // CreatePiece.
            turnQueue.AddPlayer(new PlayerId(1), GetPieceFromTag(TestTag.Tag.Player1));
            turnQueue.AddPlayer(new PlayerId(2), GetPieceFromTag(TestTag.Tag.Player2));
            turnQueue.AddPlayer(new PlayerId(3), GetPieceFromTag(TestTag.Tag.Player3));

            context.AssertEQ(turnQueue.GetTotalCount(), 3, "3 players.TotalCount == 3");
            context.AssertEQ(turnQueue.GetPlayerCount(), 3, "3 players.TotalPlayerCount == 3");
            context.AssertEQ(turnQueue.GetTeamPieces(Team.Two).Count, 0, "3 players.TotalEnemiesCount == 0");
            context.AssertEQ(turnQueue.GetBotsCount(), 0, "empty turnQueue.GetBotsCount == 0");

            turnQueue.AddCreature(GetPieceFromTag(TestTag.Tag.Enemy1));
            turnQueue.AddCreature(GetPieceFromTag(TestTag.Tag.Enemy2));

            context.AssertEQ(turnQueue.GetTotalCount(), 5, "3 players, 2 enemies.TotalCount == 5");
            context.AssertEQ(turnQueue.GetPlayerCount(), 3, "3 players, 2 enemies.TotalPlayerCount == 3");
            context.AssertEQ(turnQueue.GetTeamPieces(Team.Two).Count, 2, "3 players, 2 enemies.TotalEnemiesCount == 2");
            context.AssertEQ(turnQueue.GetBotsCount(), 0, "3 players, 2 enemies.GetBotsCount == 0");


            // Enemy3 and Enemy4 were created from p_bot. They raise the total and the bot count,
            // but the Team.Two count stays at 2.
            turnQueue.AddCreature(GetPieceFromTag(TestTag.Tag.Enemy3));
            turnQueue.AddCreature(GetPieceFromTag(TestTag.Tag.Enemy4));

            context.AssertEQ(turnQueue.GetTotalCount(), 7, "3 players, 2 enemies, 2 bots.TotalCount == 7");
            context.AssertEQ(turnQueue.GetPlayerCount(), 3, "3 players, 2 enemies, 2 bots.TotalPlayerCount == 3");
            context.AssertEQ(turnQueue.GetTeamPieces(Team.Two).Count, 2, "3 players, 2 enemies 2 bots.TotalEnemiesCount == 2");
            context.AssertEQ(turnQueue.GetBotsCount(), 2, "3 players, 2 enemies 2 bots.GetBotsCount == 2");


            // Removes the pieces by both routes, by networkID and by PlayerId. Player3 goes
            // through RemoveByPlayerId, and Enemy4 is a bot.
            turnQueue.Remove(GetPieceFromTag(TestTag.Tag.Player2).networkID);
            turnQueue.RemoveByPlayerId(new PlayerId(3));
            turnQueue.Remove(GetPieceFromTag(TestTag.Tag.Enemy1).networkID);
            turnQueue.Remove(GetPieceFromTag(TestTag.Tag.Enemy4).networkID);
            // What remains is Player1, Enemy2 (an enemy) and Enemy3 (a bot), which gives the
            // counts 3, 1, 1 and 1.
            context.AssertEQ(turnQueue.GetTotalCount(), 3, "1 players, 1 enemies, 1 bots.TotalCount == 3");
            context.AssertEQ(turnQueue.GetPlayerCount(), 1, "1 players, 1 enemies, 1 bots.TotalPlayerCount == 1");
            context.AssertEQ(turnQueue.GetTeamPieces(Team.Two).Count, 1, "1 players, 1 enemies 1 bots.TotalEnemiesCount == 1");
            context.AssertEQ(turnQueue.GetBotsCount(), 1, "1 players, 1 enemies 1 bots.GetBotsCount == 1");


            // Clear is expected to reset every count, the player and bot bookkeeping included.
            turnQueue.Clear();
            context.AssertEQ(turnQueue.GetTotalCount(), 0, "cleared.TotalCount == 0");
            context.AssertEQ(turnQueue.GetPlayerCount(), 0, "cleared.TotalPlayerCount == 0");
            context.AssertEQ(turnQueue.GetTeamPieces(Team.Two).Count, 0, "cleared.TotalEnemiesCount == 0");
            context.AssertEQ(turnQueue.GetBotsCount(), 0, "cleared.GetBotsCount == 0");

        });
        
        NewTestCase("TestTurnQueueTurnOrder")
            .CreatePiece(p_player, TestTag.Tag.Player2)
            .CreatePiece(p_player, TestTag.Tag.Player3)
            .CreatePiece(p_enemy, TestTag.Tag.Enemy1)
            .CreatePiece(p_enemy, TestTag.Tag.Enemy2)
            .CreatePiece(p_bot, TestTag.Tag.Enemy3)
            .CreatePiece(p_bot, TestTag.Tag.Enemy4);

        // The pieces are added with the enemies before the bots, yet the expected order puts the
        // bots first.
        CustomFunc((context) =>
        {
            TurnQueue turnQueue = new TurnQueue();
            turnQueue.AddPlayer(new PlayerId(1), GetPieceFromTag(TestTag.Tag.Player1));
            turnQueue.AddPlayer(new PlayerId(2), GetPieceFromTag(TestTag.Tag.Player2));
            turnQueue.AddPlayer(new PlayerId(3), GetPieceFromTag(TestTag.Tag.Player3));
            turnQueue.AddCreature(GetPieceFromTag(TestTag.Tag.Enemy1));
            turnQueue.AddCreature(GetPieceFromTag(TestTag.Tag.Enemy2));
            turnQueue.AddCreature(GetPieceFromTag(TestTag.Tag.Enemy3));
            turnQueue.AddCreature(GetPieceFromTag(TestTag.Tag.Enemy4));

            // Eight entries for seven pieces: the last Player1 checks that the queue wraps back to
            // the start after the final enemy.
            TestTag.Tag[] expected_order = {TestTag.Tag.Player1, TestTag.Tag.Player2, TestTag.Tag.Player3, TestTag.Tag.Enemy3, TestTag.Tag.Enemy4, TestTag.Tag.Enemy1, TestTag.Tag.Enemy2, TestTag.Tag.Player1};
            for (int i = 0; i < expected_order.Length; i++)
            {
                // GetNextPiece is called before each check, so on a fresh queue the first call
                // must land on Player1 rather than skip it.
                turnQueue.GetNextPiece();

                int pieceId = GetPieceFromTag(expected_order[i]).networkID;
                context.AssertEQ(turnQueue.GetCurrentPiece().networkID, pieceId, $"Expected {expected_order[i].ToString()} at position {i}");
            }
        });
        
        NewTestCase("TestTurnQueueCheckTurnQueueConditions")
            .CreatePiece(p_player, TestTag.Tag.Player2)
            .CreatePiece(p_enemy, TestTag.Tag.Enemy1)
            .CreatePiece(p_bot, TestTag.Tag.Enemy2);

        // With Enemy2 being a bot, the expected order is Player1, Player2, Enemy2, Enemy1.
        CustomFunc((context) =>
        {
            TurnQueue turnQueue = new TurnQueue();
            turnQueue.AddPlayer(new PlayerId(1), GetPieceFromTag(TestTag.Tag.Player1));
            turnQueue.AddPlayer(new PlayerId(2), GetPieceFromTag(TestTag.Tag.Player2));
            turnQueue.AddCreature(GetPieceFromTag(TestTag.Tag.Enemy1));
            turnQueue.AddCreature(GetPieceFromTag(TestTag.Tag.Enemy2));


            turnQueue.GetNextPiece();
            context.AssertTrue(turnQueue.CurrentPieceIsFirstInTurnOrder(), "1. currentPieceIsFirstInTurnOrder");
            context.AssertFalse(turnQueue.CurrentPieceIsLastInTurnOrder(), "1. currentPieceIsLastInTurnOrder");
            context.AssertFalse(turnQueue.CurrentPieceIsLastPlayerInTurnOrder(), "1. currentPieceIsLastPlayerInTurnOrder");
            // The flags are checked one step at a time. Each step's four asserts fix which flags
            // are set for the piece that is current at that point.
            context.AssertFalse(turnQueue.CurrentPieceIsFirstEnemy(), "1. currentPieceIsFirstEnemy");

            turnQueue.GetNextPiece();
            context.AssertFalse(turnQueue.CurrentPieceIsFirstInTurnOrder(), "2. currentPieceIsFirstInTurnOrder");
            context.AssertFalse(turnQueue.CurrentPieceIsLastInTurnOrder(), "2. currentPieceIsLastInTurnOrder");
            context.AssertTrue(turnQueue.CurrentPieceIsLastPlayerInTurnOrder(), "2. currentPieceIsLastPlayerInTurnOrder");
            context.AssertFalse(turnQueue.CurrentPieceIsFirstEnemy(), "2. currentPieceIsFirstEnemy");

            // Third step: the bot Enemy2 is current. It is neither last nor the first enemy, which
            // shows bots do not count as enemies for CurrentPieceIsFirstEnemy.
            turnQueue.GetNextPiece();
            context.AssertFalse(turnQueue.CurrentPieceIsFirstInTurnOrder(), "3. currentPieceIsFirstInTurnOrder");
            context.AssertFalse(turnQueue.CurrentPieceIsLastInTurnOrder(), "3. currentPieceIsLastInTurnOrder");
            context.AssertFalse(turnQueue.CurrentPieceIsLastPlayerInTurnOrder(), "3. currentPieceIsLastPlayerInTurnOrder");
            context.AssertFalse(turnQueue.CurrentPieceIsFirstEnemy(), "3. currentPieceIsFirstEnemy");

            // Fourth step: Enemy1 is both the last piece and the first enemy, because it is the
            // only team-Two piece.
            turnQueue.GetNextPiece();
            context.AssertFalse(turnQueue.CurrentPieceIsFirstInTurnOrder(), "4. currentPieceIsFirstInTurnOrder");
            context.AssertTrue(turnQueue.CurrentPieceIsLastInTurnOrder(), "4. currentPieceIsLastInTurnOrder");
            context.AssertFalse(turnQueue.CurrentPieceIsLastPlayerInTurnOrder(), "4. currentPieceIsLastPlayerInTurnOrder");
            context.AssertTrue(turnQueue.CurrentPieceIsFirstEnemy(), "4. currentPieceIsFirstEnemy");
        });
        
        NewTestCase("TestRemovePieceAndKeepTurnOrder")
            .CreatePiece(p_player, TestTag.Tag.Player2)
            .CreatePiece(p_enemy, TestTag.Tag.Enemy1)
            .CreatePiece(p_enemy, TestTag.Tag.Enemy2)
            .CreatePiece(p_enemy, TestTag.Tag.Enemy3);
        
        CustomFunc((context) =>
        {
            TurnQueue turnQueue = new TurnQueue();
            turnQueue.AddPlayer(new PlayerId(1), GetPieceFromTag(TestTag.Tag.Player1));
            turnQueue.AddPlayer(new PlayerId(2), GetPieceFromTag(TestTag.Tag.Player2));
            turnQueue.AddCreature(GetPieceFromTag(TestTag.Tag.Enemy1));
            turnQueue.AddCreature(GetPieceFromTag(TestTag.Tag.Enemy2));
            turnQueue.AddCreature(GetPieceFromTag(TestTag.Tag.Enemy3));

            // Makes Player1 current, then removes it. The next GetNextPiece must return Player2,
            // so removing the current piece must not make the queue skip its successor.
            turnQueue.GetNextPiece();
            turnQueue.Remove(GetPieceFromTag(TestTag.Tag.Player1).networkID);
            context.AssertEQ(turnQueue.GetNextPiece(), GetPieceFromTag(TestTag.Tag.Player2), "First player removed, second player is current!");

            // Sets Enemy2 as current and removes the earlier Enemy1. The current index has to
            // shift so that Enemy2 stays current and Enemy3 still follows.
            turnQueue.SetCurrentPiece(GetPieceFromTag(TestTag.Tag.Enemy2).networkID);
            turnQueue.Remove(GetPieceFromTag(TestTag.Tag.Enemy1).networkID);
            context.AssertEQ(turnQueue.GetCurrentPiece(), GetPieceFromTag(TestTag.Tag.Enemy2), "Remove earlier piece should keep same piece as current");
            context.AssertEQ(turnQueue.GetNextPiece(), GetPieceFromTag(TestTag.Tag.Enemy3), "Remove earlier piece and move next should keep turn order");

            context.AssertTrue(turnQueue.CurrentPieceIsLastInTurnOrder(), "Current piece is last in turn order before being removed");
            // Removes the last piece while it is current. The queue is still expected to report
            // last-in-order, and the next advance to wrap to the first remaining piece, Player2.
            turnQueue.Remove(GetPieceFromTag(TestTag.Tag.Enemy3).networkID);
            context.AssertTrue(turnQueue.CurrentPieceIsLastInTurnOrder(), "");
            turnQueue.GetNextPiece();
            context.AssertTrue(turnQueue.CurrentPieceIsFirstInTurnOrder(), "Removing last piece in turnQueue and moving forward gets us to first piece");
        });


        // Three character classes give three player pieces tagged Player1 to Player3.
        // DisableEnemyAI is applied to the case.
        NewTestCase("TestDownedPlayersMoveLastInTurnQueueOnNewRound")
            .SetCharacterClasses(new[] {
                DataKeys.CharacterClass.Guardian,
                DataKeys.CharacterClass.Sorcerer,
                DataKeys.CharacterClass.Assassin
            })
            .CreatePiece(p_enemy, TestTag.Tag.Enemy1)
            .DisableEnemyAI();
        
        CustomFunc((context) =>
        {
            TurnQueue turnQueue = new TurnQueue();
            Piece p1 = GetPieceFromTag(TestTag.Tag.Player1);
            Piece p2 = GetPieceFromTag(TestTag.Tag.Player2);
            Piece p3 = GetPieceFromTag(TestTag.Tag.Player3);
            Piece e1 = GetPieceFromTag(TestTag.Tag.Enemy1);
            // Spawn indices are taken from the game's controller in p1, p2, p3 order before the
            // pieces are queued.
            p1.PlayerSpawnedIndex = gameContext.pieceAndTurnController.GetPlayerSpawnIndex();
            p2.PlayerSpawnedIndex = gameContext.pieceAndTurnController.GetPlayerSpawnIndex();
            p3.PlayerSpawnedIndex = gameContext.pieceAndTurnController.GetPlayerSpawnIndex();
            turnQueue.AddPlayer(new PlayerId(1), p1);
            turnQueue.AddPlayer(new PlayerId(2), p2);
            turnQueue.AddPlayer(new PlayerId(3), p3);
            turnQueue.AddCreature(e1);
            context.AssertEQ(turnQueue.GetPieceByIndex(0), p1, "before downed: p1 at queue 0");
            context.AssertEQ(turnQueue.GetPieceByIndex(1), p2, "before downed: p2 at queue 1");
            context.AssertEQ(turnQueue.GetPieceByIndex(2), p3, "before downed: p3 at queue 2");
            context.AssertEQ(turnQueue.GetPieceByIndex(3), e1, "before downed: e1 at queue 3");

            // Downing p1 and applying the RearrangePlayerTurnOrder result moves p1 behind p3. The
            // enemy stays at index 3, so only the player block is reordered.
            p1.SetIsDowned(true, gameContext.pieceAndTurnController);
            var re1 = new RearrangePlayerTurnOrder(turnQueue);
            turnQueue.RearrangePlayerPieces(re1.newTurnOrder);
            context.AssertEQ(turnQueue.GetPieceByIndex(0), p2, "after downed, p2 should be first");
            context.AssertEQ(turnQueue.GetPieceByIndex(1), p3, "after downed: p3 at queue 1");
            context.AssertEQ(turnQueue.GetPieceByIndex(2), p1, "after downed, p1 should be at end of player queue");
            context.AssertEQ(turnQueue.GetPieceByIndex(3), e1, "after downed: e1 at queue 3");
            
            // Example: the order is p2, p3, p1. Moving only the newly downed p2 to the end would
            // give p3, p1, p2. The test expects p1 at 0 and p2 at 2, so the standing players'
            // order is rebuilt rather than rotated.
            p1.SetIsDowned(false, gameContext.pieceAndTurnController);
            p2.SetIsDowned(true, gameContext.pieceAndTurnController);
            var re2 = new RearrangePlayerTurnOrder(turnQueue);
            turnQueue.RearrangePlayerPieces(re2.newTurnOrder);
            context.AssertEQ(turnQueue.GetPieceByIndex(0), p1, "p1 is revived and should be back to spot 0");
            context.AssertEQ(turnQueue.GetPieceByIndex(2), p2, "p2 is downed now, and should be last, on spot 2");
        });

        // Runs against the live game instead of a private queue: each EndTurn advances the game's
        // own turn order.
        NewTestCase("TestDownedOnOwnTurnDontBreak")
            .SetCharacterClasses(new[] {
                DataKeys.CharacterClass.Guardian,
                DataKeys.CharacterClass.Sorcerer 
            })
            .CreatePiece(p_enemy, TestTag.Tag.Enemy1)
            .DisableEnemyAI();

        CurrentPiece().AssertIsPiece(TestTag.Tag.Player1);
        CurrentPiece().Action1().MoveRel(N);
        // Downs Player1 in the middle of its own turn through a status effect. The following
        // assert checks that the turn does not pass until EndTurn.
        CurrentPiece().Init().SetStatusEffect(DataKeys.EffectStateType.Downed, -1);
        CurrentPiece().AssertIsPiece(TestTag.Tag.Player1);
        CurrentPiece().EndTurn();

        CurrentPiece().AssertIsPiece(TestTag.Tag.Player2);
        CurrentPiece().EndTurn();

        CurrentPiece().AssertIsPiece(TestTag.Tag.Enemy1);
        CurrentPiece().EndTurn();

        // In the next round Player2 acts before the downed Player1, and Player1 still gets a turn
        // after it.
        CurrentPiece().AssertIsPiece(TestTag.Tag.Player2);
        CurrentPiece().EndTurn();

        CurrentPiece().AssertIsPiece(TestTag.Tag.Player1);

        // Unlike the earlier queue tests, GetNextPiece is never called before rearranging, so no
        // piece is current yet.
        NewTestCase("TestUpdateTurnQueueWorksAtStartOfNewLevel")
            .SetCharacterClasses(new[] {
                DataKeys.CharacterClass.Guardian,
                DataKeys.CharacterClass.Sorcerer
            })
            .CreatePiece(p_enemy, TestTag.Tag.Enemy1)
            .DisableEnemyAI();

        CustomFunc((context) =>
        {
            Piece p1 = GetPieceFromTag(TestTag.Tag.Player1);
            Piece p2 = GetPieceFromTag(TestTag.Tag.Player2);
            Piece e1 = GetPieceFromTag(TestTag.Tag.Enemy1);
            TurnQueue turnQueue = new TurnQueue();
            turnQueue.AddPlayer(new PlayerId(1), p1);
            turnQueue.AddPlayer(new PlayerId(2), p2);
            turnQueue.AddCreature(e1);
            
            p1.SetIsDowned(true, gameContext.pieceAndTurnController);
            var re1 = new RearrangePlayerTurnOrder(turnQueue);
            // Downing the first player must report updateNeeded, and the first advance afterwards
            // must yield p2, not p1.
            context.AssertTrue(re1.updateNeeded, "");
            turnQueue.RearrangePlayerPieces(re1.newTurnOrder);
            context.AssertEQ(turnQueue.GetNextPiece(), p2, "");
        });

        NewTestCase("TestWarlockMinionIsAfterOwner")
            .SetCharacterClasses(new[] {
                DataKeys.CharacterClass.Warlock,
                DataKeys.CharacterClass.Sorcerer
            })
            .CreatePiece(p_enemy, TestTag.Tag.Enemy1)
            .DisableEnemyAI();

        // Only assigns spawn indices. The ordering checks come from the CurrentPiece steps that
        // follow.
        CustomFunc((context) =>
        {
            Piece p1 = GetPieceFromTag(TestTag.Tag.Player1);
            Piece p2 = GetPieceFromTag(TestTag.Tag.Player2);
            p1.PlayerSpawnedIndex = gameContext.pieceAndTurnController.GetPlayerSpawnIndex();
            p2.PlayerSpawnedIndex = gameContext.pieceAndTurnController.GetPlayerSpawnIndex();
        });

        // A local helper that registers a step, rather than asserting at once. It checks that the
        // game's current piece is a WarlockMinion whose AI memory names the given piece as its
        // associated piece.
        void AssertIsMinion(TestTag.Tag tag)
        {
            CustomFunc(context =>
            {
                Piece p = gameContext.pieceAndTurnController.GetPiece(gameContext.pieceAndTurnController.CurrentPieceId);
                context.AssertEQ(p.boardPieceId, DataKeys.BoardPieceId.WarlockMinion, "");
                context.AssertEQ(p.pieceAI.memory.AssociatedPiece, GetPieceFromTag(tag).networkID, "");
            });
        }

        CurrentPiece().AssertIsPiece(TestTag.Tag.Player1);
        // Player1, the Warlock, summons a minion to the west. The minion is expected to take the
        // next turn, before Player2.
        CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.SummonMinion, W, Dice.Outcome.None);
        CurrentPiece().EndTurn();
        
        AssertIsMinion(TestTag.Tag.Player1);
        CurrentPiece().EndTurn();

        CurrentPiece().AssertIsPiece(TestTag.Tag.Player2);
        CurrentPiece().EndTurn();

        CurrentPiece().AssertIsPiece(TestTag.Tag.Enemy1);
        // Player1 is downed during Enemy1's turn, so the change applies when the next round
        // begins.
        CustomFunc((context) =>
        {
            GetPieceFromTag(TestTag.Tag.Player1).SetIsDowned(true, gameContext.pieceAndTurnController);
        });
        CurrentPiece().EndTurn();
        
        CurrentPiece().AssertIsPiece(TestTag.Tag.Player2);
        CurrentPiece().EndTurn();

        // In that round the order becomes Player2, Player1, minion: the minion moves with its
        // downed owner to the end of the player group.
        CurrentPiece().AssertIsPiece(TestTag.Tag.Player1);
        CurrentPiece().EndTurn();
        
        AssertIsMinion(TestTag.Tag.Player1);
        CurrentPiece().EndTurn();

        CurrentPiece().AssertIsPiece(TestTag.Tag.Enemy1);
        // Reviving Player1 before the round ends is expected to restore Player1 and then the
        // minion ahead of Player2.
        CustomFunc((context) =>
        {
            GetPieceFromTag(TestTag.Tag.Player1).SetIsDowned(false, gameContext.pieceAndTurnController);
        });
        CurrentPiece().EndTurn();

        CurrentPiece().AssertIsPiece(TestTag.Tag.Player1);
        CurrentPiece().EndTurn();
        
        AssertIsMinion(TestTag.Tag.Player1);
        CurrentPiece().EndTurn();

        // Final check that Player2 follows the revived owner and its minion.
        CurrentPiece().AssertIsPiece(TestTag.Tag.Player2);
    }
}
