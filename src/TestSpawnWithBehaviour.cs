/*
 * Registers BrainTest cases in Awake for spawned pieces that carry state or behaviour from how
 * they were made. A goblin spawned with bloodhound walks toward the player, a charmed rat nest
 * spawns confused rats, and a charmed giant spider lays a confused egg that hatches two confused
 * spiders. Each case builds state with abilities or a direct SpawnPiece call, then ends turns so
 * the spawned or charmed piece acts. CustomFunc checks then find or count the matching pieces.
 * SetRndAlwaysReturnValue(0) pins the random roll the two charm cases rely on.
 */
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.Testing;
using Boardgame.Testing.Impl;
using System.Linq;
using UnityEngine;
using Utils;
using DataKeys;
using static Boardgame.Testing.BrainTest;
using static TestTag.Tag;

public class TestSpawnWithBehaviour : MonoBehaviour
{
    void Awake()
    {
        BrainTest.NewTestCase("TestSpawnWithBloodhound")
            .SetCharacterClass(DataKeys.CharacterClass.Sorcerer);
        BrainTest.GetPiece(Player1).Init().SetHealth(4);
        BrainTest.CustomFunc((context) =>
        {
            var playerId = BrainTest.gameContext.pieceAndTurnController.GetActivePieceForPlayer(PlayerHub.MyPlayerID).networkID;
            // The goblin is spawned at (6,5) with BloodHoundStatus.EnableAndWakeUp, which the
            // later check depends on: after one EndTurn the goblin must have left (6,5).
            var spawnSettings = new PieceSpawnSettings(DataKeys.BoardPieceId.GoblinFighter, Team.Two).SetSpawnTile(new IntPoint2D(6, 5)).SetNetworkId(BrainTest.gameContext.networkController.AllocateNetworkID());
            spawnSettings.SetHasBloodhound(PieceSpawnSettings.BloodHoundStatus.EnableAndWakeUp);
            BrainTest.gameContext.pieceAndTurnController.SpawnPiece(spawnSettings);
        }); // Spawn Goblin in corner
        BrainTest.AddPause(1);
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CustomFunc((context) =>
        {
            var p = BrainTest.gameContext.pieceAndTurnController.FindFirstPiece(piece => piece.boardPieceId == DataKeys.BoardPieceId.GoblinFighter, PieceAndTurnController.SearchPiece.All); // The goblin
            context.AssertNotNull(p, "Goblin does exist");
            context.AssertNE(p.gridPos.ToString(), new IntPoint2D(6, 5).ToString(), "Goblin should move towards us!");
            // Beyond having moved, the goblin must occupy exactly the one-tile rect at (9,3),
            // which ties the test to the board layout and the goblin's path.
            context.AssertEQ(p.gridPos, new TileRect(9, 3, 1), "the goblin is coming towards you!");
        });

        BrainTest.AddPause(1);

        BrainTest.NewTestCase("TestCharmedRatsnestSpawnsCharmedRats")
            .SetCharacterClass(DataKeys.CharacterClass.Hunter) // ranged - easy shot through the door
            .CreatePiece(BoardPieceId.RatNest, Enemy1)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0); // Enable Confusion
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.ScrollOfCharm, N * 4); // charm ratnest
        BrainTest.CurrentPiece().EndTurn();
        // After EndTurn, the current piece must be Confused, which the later rat check depends on.
        BrainTest.CurrentPiece().Check().AssertHasEffectState(EffectStateType.Confused);
        // The nest uses SpawnRat at (0,0) and gets one second to finish spawning before the rats
        // are counted.
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.SpawnRat, new IntPoint2D(0, 0));
        BrainTest.AddPause(1f);
        BrainTest.CustomFunc((context) =>
        {
            // Every rat on the board must be Confused and there must be exactly three. A rat
            // spawned without the nest's state fails, and so does a wrong spawn count.
            var nRats = 0;
            foreach (var rat in BrainTest.gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All))
            {
                if (rat.boardPieceId == BoardPieceId.Rat)
                {
                    ++nRats;
                    context.AssertTrue(rat.HasEffectState(EffectStateType.Confused));
                }
            }
            context.AssertEQ(nRats, 3);
        }); // n rats all confused -> attack ginnys

        BrainTest.NewTestCase("TestGiantSpiderSpawnsCharmedEggs_thatSpawnsCharmedSpiders")
            .SetCharacterClass(DataKeys.CharacterClass.Hunter) // ranged - easy shot through the door
            .CreatePiece(BoardPieceId.GiantSpider, Enemy1)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0); // Enable Confusion
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.ScrollOfCharm, N * 4); // charm spider
        BrainTest.CurrentPiece().EndTurn(); // enable confusion
        BrainTest.CurrentPiece().Check().AssertHasEffectState(EffectStateType.Confused);
        // The egg is laid at offset S from the spider. The check expects its min corner at (10,8)
        // and expects it to be Confused like its parent.
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.LaySpiderEgg, S); // spawn a spider egg
        BrainTest.CustomFunc((context) =>
        {
            var found = false;
            foreach (var piece in BrainTest.gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All))
            {
                if (piece.boardPieceId == BoardPieceId.SpiderEgg)
                {
                    context.AssertTrue(piece.HasEffectState(EffectStateType.Confused));
                    context.AssertEQ(piece.gridPos.min, new IntPoint2D(10, 8));
                    found = true;
                }
            }
            context.AssertTrue(found);
        });

        // Now have egg spawn two spiders
        BrainTest.EndTurnsUntil(Player1);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Arrow, N * 3); // The arrow!
        BrainTest.AddPause(1); // Let it do the spawn
        BrainTest.CustomFunc((context) =>
        {
            // Exactly two Spider pieces must exist after the pause, and each must be Confused,
            // showing the hatched spiders kept the charm state.
            var nSpiders = 0;
            foreach (var spider in BrainTest.gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All))
            {
                if (spider.boardPieceId == BoardPieceId.Spider)
                {
                    context.AssertTrue(spider.HasEffectState(EffectStateType.Confused));
                    nSpiders++;
                }
            }
            context.AssertEQ(nSpiders, 2);
        });
    }
}
