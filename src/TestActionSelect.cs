#if UNITY_EDITOR || DEVELOPMENT_BUILD
using Boardgame;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Board;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.Ui;
using System;
using System.Linq;
using Boardgame.Testing;
using Boardgame.Testing.Impl;
using DataKeys;
using UnityEngine;
using static Boardgame.Testing.BrainTest;

public class TestActionSelect : MonoBehaviour

{
    Boardgame.Data.IntPoint2D[] firstRowEnemies = new Boardgame.Data.IntPoint2D[] {
            new Boardgame.Data.IntPoint2D(6, 9),
            new Boardgame.Data.IntPoint2D(7, 9),
            new Boardgame.Data.IntPoint2D(8, 9)
        };
    
    private PieceConfigDTOConfigurer enemyDto;
    private ActionSelect actionSelect;
    
    void TearDown()
    {
        if (this.actionSelect != null)
        {
            this.actionSelect.ClearOutline(ActionSelect.OutlineType.All);
            TileHighlightController.PlayerPieceTurnHighlight.Clear();
        }
    }

    void SetupActionSelectForPieceMove(TestTag.Tag pieceTag)
    {
        Piece piece = BrainTest.GetPieceFromTag(pieceTag);
        actionSelect = new ActionSelect(piece, BrainTest.gameContext.pieceAndTurnController, BrainTest.gameContext.boardModel);
    }
    Ability SetupActionSelectForAbility(TestTag.Tag pieceTag, AbilityKey abilityKey)
    {
        Piece piece = BrainTest.GetPieceFromTag(pieceTag);
        Ability ability = AbilityFactory.GetAbility(abilityKey);
        actionSelect = new ActionSelect(piece, BrainTest.gameContext.pieceAndTurnController, BrainTest.gameContext.boardModel, ability);
        return ability;
    }
    BrainTest.TestConfigurer SetupBraintestWith9Enemies(String testCaseName) {
        return BrainTest.NewTestCase(testCaseName)
        .OnTeardown(TearDown)
        .CreatePiece(enemyDto, TestTag.Tag.Enemy1)
        .CreatePiece(enemyDto, TestTag.Tag.Enemy2)
        .CreatePiece(enemyDto, TestTag.Tag.Enemy3)
        .CreatePiece(enemyDto, TestTag.Tag.Enemy4)
        .CreatePiece(enemyDto, TestTag.Tag.Enemy5)
        .CreatePiece(enemyDto, TestTag.Tag.Enemy6)
        .CreatePiece(enemyDto, TestTag.Tag.Enemy7)
        .CreatePiece(enemyDto, TestTag.Tag.Enemy8)
        .CreatePiece(enemyDto, TestTag.Tag.Enemy9)
        .DisableEnemyAI();
    }

    void ForEachEnemyInFirstRow(Action<IntPoint2D> action)
    {
        for (int i = 0; i < firstRowEnemies.Length; i++)
        {
            action(firstRowEnemies[i]);
        }
    }
    
    void Awake()
    {
        IntPoint2D playerStartTile = new IntPoint2D(7, 5); // hero start tile
        IntPoint2D targetTile = new IntPoint2D(7, 9);
        IntPoint2D interactFrom = new IntPoint2D(7, 8);
        IntPoint2D invalidTile = new IntPoint2D(7, 10);
        IntPoint2D wallTile = new IntPoint2D(5, 7);
        IntPoint2D chestTile = new IntPoint2D(9, 6);
        IntPoint2D levelExit = new IntPoint2D(11, 11);

        this.enemyDto = BrainTest.ConfigurePieceConfigDTO().SetupEnemy();
        BrainTest
        .NewTestCase("TestZapCanTargetWaterTiles")
        .OnTeardown(TearDown);

        BrainTest.TileLayer().AddTileEffect(TileEffect.Water, new TileRect(7, 8, 1));
        BrainTest.TileLayer().AddTileEffect(TileEffect.Gas, new TileRect(8, 8, 1));
        BrainTest.TileLayer().AddTileEffect(TileEffect.Web, new TileRect(8, 8, 1));

        BrainTest.CustomFunc(delegate(TestContext context) {
            SetupActionSelectForAbility(TestTag.Tag.Player1, AbilityKey.Zap);
            actionSelect.DebugUpdateHoverTile(new IntPoint2D(8, 8));
            context.AssertEQ(actionSelect.GetTileMarkerTypeAt(new IntPoint2D(8, 8)), TileMarkers.MarkerType.Invalid, "cannot attack gas");
            context.AssertFalse(actionSelect.CurrentHoverTileIsValid, "");
            actionSelect.DebugUpdateHoverTile(new IntPoint2D(9, 8));
            context.AssertEQ(actionSelect.GetTileMarkerTypeAt(new IntPoint2D(9, 8)), TileMarkers.MarkerType.Invalid, "cannot attack web");
            context.AssertFalse(actionSelect.CurrentHoverTileIsValid, "");
            actionSelect.DebugUpdateHoverTile(new IntPoint2D(10, 8));
            context.AssertEQ(actionSelect.GetTileMarkerTypeAt(new IntPoint2D(10, 8)), TileMarkers.MarkerType.Invalid, "cannot attack empty tile");
            context.AssertFalse(actionSelect.CurrentHoverTileIsValid, "");
            actionSelect.DebugUpdateHoverTile(new IntPoint2D(7, 8));
            context.AssertEQ(actionSelect.GetTileMarkerTypeAt(new IntPoint2D(7, 8)), TileMarkers.MarkerType.Interact, "can attack waterTile");
            context.AssertTrue(actionSelect.CurrentHoverTileIsValid, "");
        });

        BrainTest.NewTestCase("ValidateAbilities");
        BrainTest.CustomFunc(
            delegate (TestContext context) {
                context.AssertEQ(AbilityFactory.GetAbility(AbilityKey.WhirlwindAttack).movesCaster, Ability.MovesCaster.MovementRange, "Whirlwind moves caster within movementrange");
                context.AssertEQ(AbilityFactory.GetAbility(AbilityKey.PiercingThrow).movesCaster, Ability.MovesCaster.No, "Piercing spear does not move caster");
                context.AssertEQ(AbilityFactory.GetAbility(AbilityKey.Blink).movesCaster, Ability.MovesCaster.VisibleTiles, "Blink moves caster within visible tiles");
            });
        //
        // Ability selection and move
        //

        SetupBraintestWith9Enemies("TestSimpleMove");

                            BrainTest.CustomFunc(delegate (TestContext context)
                {
                    SetupActionSelectForPieceMove(TestTag.Tag.Player1);
                    
                    IntPoint2D playerTile = BrainTest.GetPieceTileCoordinates(TestTag.Tag.Player1);
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(playerTile), TileMarkers.MarkerType.Move, "Stay on same tile");
                    context.AssertTrue(actionSelect.CurrentHoverTileIsValid, "isValidTile current");
                    actionSelect.DebugUpdateHoverTile(interactFrom);
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(interactFrom), TileMarkers.MarkerType.Move, "Move");
                    context.AssertTrue(actionSelect.CurrentHoverTileIsValid, "isValidTile move");
                    actionSelect.DebugUpdateHoverTile(targetTile);
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(interactFrom), TileMarkers.MarkerType.Move, "Move");
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(targetTile), TileMarkers.MarkerType.Attack, "Attack");
                    context.AssertTrue(actionSelect.CurrentHoverTileIsValid, "isValidTile attack");
                    actionSelect.DebugUpdateHoverTile(chestTile);
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(chestTile), TileMarkers.MarkerType.Interact, "Interact with chest");
                    IntPoint2D interactWithChestFrom = new IntPoint2D(8, 7);
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(interactWithChestFrom), TileMarkers.MarkerType.Move, "Move when interacting with chest 1");
                    context.AssertTrue(actionSelect.CurrentHoverTileIsValid, "isValidTile interact");
                    
                    actionSelect.DebugUpdateHoverTile(new IntPoint2D(9, 4));
                    actionSelect.DebugUpdateHoverTile(chestTile);
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(chestTile), TileMarkers.MarkerType.Interact, "Interact with chest");
                    IntPoint2D interactWithChestFrom_2 = new IntPoint2D(9, 5);
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(interactWithChestFrom_2), TileMarkers.MarkerType.Move, "Move when interacting with chest 2");
                    context.AssertTrue(actionSelect.CurrentHoverTileIsValid, "isValidTile interact2");
                    
                    actionSelect.DebugUpdateHoverTile(wallTile);
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(wallTile), TileMarkers.MarkerType.Invalid, "");
                    context.AssertFalse(actionSelect.CurrentHoverTileIsValid, "isValidTile wall");
                    IntPoint2D playerMoveRange = new IntPoint2D(20, 20);
                    actionSelect.DebugUpdateHoverTile(playerMoveRange);
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(playerMoveRange), TileMarkers.MarkerType.Invalid, "");
                    context.AssertFalse(actionSelect.CurrentHoverTileIsValid, "isValidTile outOfReach");
                });
        BrainTest.AddPause(1);

        //
        // Use ability
        //
        SetupBraintestWith9Enemies("TestUseAbility_simple");

        BrainTest.CustomFunc(
            delegate (TestContext context) {
                SetupActionSelectForAbility(TestTag.Tag.Player1, AbilityKey.Fireball);
                
                actionSelect.DebugUpdateHoverTile(new IntPoint2D(7, 8));
                context.AssertTrue(actionSelect.CurrentHoverTileIsValid, "");
                context.AssertEQ(actionSelect.GetTileMarkerTypeAt(new IntPoint2D(7, 8)), TileMarkers.MarkerType.Interact, "Fireball on tile 7,8, Interact");
                actionSelect.DebugUpdateHoverTile(new IntPoint2D(7, 9));
                context.AssertTrue(actionSelect.CurrentHoverTileIsValid, "");
                context.AssertEQ(actionSelect.GetTileMarkerTypeAt(new IntPoint2D(7, 9)), TileMarkers.MarkerType.Attack, "Fireball on tile 7,9, ATTACK");
                actionSelect.DebugUpdateHoverTile(playerStartTile);
                context.AssertFalse(actionSelect.CurrentHoverTileIsValid, "");
                context.AssertEQ(actionSelect.GetTileMarkerTypeAt(playerStartTile), TileMarkers.MarkerType.Invalid, "Fireball on my own pos, invalid for fireball!");
            });

        //
        // Piece Highlight
        //
        
        BrainTest
            .NewTestCase("TestPieceMoveHighlightsPiece")
            .OnTeardown(TearDown)
            .CreatePiece(enemyDto, TestTag.Tag.Enemy2);

        BrainTest.CustomFunc(
            delegate (TestContext context) {
                SetupActionSelectForPieceMove(TestTag.Tag.Player1);
                
                actionSelect.DebugUpdateHoverTile(new IntPoint2D(7, 8));
                context.AssertEQ(actionSelect.NumHighlightedPieces, 0, "no highlighted before");
                actionSelect.DebugUpdateHoverTile(new IntPoint2D(7, 9));
                context.AssertEQ(actionSelect.NumHighlightedPieces, 1, "highlight on enemy");
                actionSelect.DebugUpdateHoverTile(new IntPoint2D(7, 8));
                context.AssertEQ(actionSelect.NumHighlightedPieces, 0, "no highlighted after");
                actionSelect.DebugUpdateHoverTile(chestTile);
                context.AssertEQ(actionSelect.NumHighlightedPieces, 1, "highlight on chest");
                actionSelect.DebugUpdateHoverTile(new IntPoint2D(7, 5));
                context.AssertTrue(actionSelect.CurrentHoverTileIsValid, "targeting the tile you stand on is a valid dropoff point");
                context.AssertEQ(actionSelect.NumHighlightedPieces, 0, "no highlight when hovering your own position");
                
            });
        //
        // AbilitySelect highlight
        //

        BrainTest
            .NewTestCase("TestAbilityHighlightsPiece")
            .OnTeardown(TearDown)
            .CreatePiece(enemyDto, TestTag.Tag.Enemy2)
            .CreatePiece(enemyDto, TestTag.Tag.Enemy5);

        BrainTest.CustomFunc(delegate(TestContext context)
        {
            SetupActionSelectForAbility(TestTag.Tag.Player1, AbilityKey.Fireball);
            
            actionSelect.DebugUpdateHoverTile(new IntPoint2D(7, 7));
            context.AssertEQ(actionSelect.NumHighlightedPieces, 0, "no highlighted before");
            actionSelect.DebugUpdateHoverTile(new IntPoint2D(7, 8));
            context.AssertEQ(actionSelect.NumHighlightedPieces, 1, "hover 7,8 (1 enemy in range)");
            actionSelect.DebugUpdateHoverTile(new IntPoint2D(7, 9));
            context.AssertEQ(actionSelect.NumHighlightedPieces, 2, "hover 7,9 (2 enemies in range)");
            actionSelect.DebugUpdateHoverTile(new IntPoint2D(7, 7));
            context.AssertEQ(actionSelect.NumHighlightedPieces, 0, "no highlighted after");
        });

        //
        // Attack other player
        //
        BrainTest
            .NewTestCase("Test_canNOTwalkOnOtherPlayer")
            .OnTeardown(TearDown)
            .CreatePiece(DataKeys.BoardPieceId.HeroSorcerer, TestTag.Tag.Player2); // 8 ,5

        BrainTest.CustomFunc(
            delegate (TestContext context) {
                IntPoint2D player2Pos = new IntPoint2D(8, 5);
                SetupActionSelectForPieceMove(TestTag.Tag.Player1);
                actionSelect.DebugUpdateHoverTile(playerStartTile);
                actionSelect.DebugUpdateHoverTile(player2Pos);
                context.AssertFalse(actionSelect.CurrentHoverTileIsValid, "");
                context.AssertEQ(actionSelect.GetTileMarkerTypeAt(player2Pos), TileMarkers.MarkerType.Invalid, "Cannot interact with other player");

            });
        //
        // Piece move range
        //
        SetupBraintestWith9Enemies("TestMoveAttackOutsideOfMoveRange");

                            BrainTest.CustomFunc(delegate (TestContext context)
                {
                    context.AssertEQ(BrainTest.GetPieceFromTag(TestTag.Tag.Player1).GetMoveRange(), 4, "Test assumes moverange of 4");
                });
                BrainTest.CustomFunc(delegate (TestContext context)
                {
                    SetupActionSelectForPieceMove(TestTag.Tag.Player1);
                    
                    actionSelect.DebugUpdateHoverTile(new IntPoint2D(6, 10));
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(new IntPoint2D(6, 10)), TileMarkers.MarkerType.Attack, "Attack 6,10");
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(new IntPoint2D(5, 9)), TileMarkers.MarkerType.Move, "Move 5,9");
                    context.AssertTrue(actionSelect.CurrentHoverTileIsValid, "isValidTile");
                });
        BrainTest.AddPause(1);
        //
        // Attack charmed enemy
        //
        BrainTest.NewTestCase("TestAttackCharmedEnemy")
            .CreatePiece(enemyDto, TestTag.Tag.Enemy2);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(7, 8);
        BrainTest.CurrentPiece()
        .Action1()
        .UseAbility(AbilityKey.ScrollOfCharm, BrainTest.N, Dice.Outcome.None);

                            BrainTest.CustomFunc(delegate (TestContext context)
                {
                    SetupActionSelectForPieceMove(TestTag.Tag.Player1);
                    actionSelect.DebugUpdateHoverTile(new IntPoint2D(7, 9));
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(new IntPoint2D(7, 9)), TileMarkers.MarkerType.Attack, "Attack 7,9");
                    context.AssertTrue(actionSelect.CurrentHoverTileIsValid, "isValidTile");
                });
        BrainTest.AddPause(1);

        BrainTest.NewTestCase("TestAttackPermaCharmedEnemy")
            .CreatePiece(DataKeys.BoardPieceId.ElvenHound, TestTag.Tag.Enemy2);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(7, 8);
        BrainTest.CurrentPiece().Action1()
        .UseAbility(AbilityKey.Bone, BrainTest.N, Dice.Outcome.None);

                            BrainTest.CustomFunc(delegate (TestContext context)
                {
                    SetupActionSelectForPieceMove(TestTag.Tag.Player1);
                    actionSelect.DebugUpdateHoverTile(new IntPoint2D(7, 9));
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(new IntPoint2D(7, 9)), TileMarkers.MarkerType.Invalid, "Cannot attack friendly hound at 7,9");
                    context.AssertTrue(!actionSelect.CurrentHoverTileIsValid, "is invalid tile");
                });
        BrainTest.AddPause(1);

        //
        // AttackFriendlyTurret
        //
        BrainTest.NewTestCase("TestAttackTurret");
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(7, 8);
        BrainTest.CurrentPiece().Action1()
        .UseAbility(AbilityKey.RepeatingBallista, BrainTest.N, Dice.Outcome.None);

        BrainTest.AddPause(1f);

                            BrainTest.CustomFunc(delegate (TestContext context)
                {
                    SetupActionSelectForPieceMove(TestTag.Tag.Player1);
                    actionSelect.DebugUpdateHoverTile(new IntPoint2D(7, 9));
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(new IntPoint2D(7, 9)), TileMarkers.MarkerType.Invalid, "Cannot attack friendly turret at 7,9");
                    context.AssertTrue(!actionSelect.CurrentHoverTileIsValid, "is invalid tile");
                });
        BrainTest.AddPause(1);

        //
        // Attack player
        //
        BrainTest.NewTestCase("TestCannotAttackPlayer")
            .CreatePiece(DataKeys.BoardPieceId.HeroHunter, TestTag.Tag.Player2);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(7, 8);

                            BrainTest.CustomFunc(
                delegate (TestContext context) {
                    SetupActionSelectForPieceMove(TestTag.Tag.Player1);
                    actionSelect.DebugUpdateHoverTile(new IntPoint2D(8, 5));
                    context.AssertFalse(actionSelect.CurrentHoverTileIsValid, "isValidTile");
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(new IntPoint2D(8, 5)), TileMarkers.MarkerType.Invalid, "Invalid 8,5");
                });
        BrainTest.AddPause(1);
        //
        // Can not target empty tile without AltInteraction
        //

        SetupBraintestWith9Enemies("TestCan_NOT_TargetEmptyTile");

                            BrainTest.CustomFunc(
                delegate (TestContext context) {

                    context.AssertFalse(AbilityFactory.GetAbility(AbilityKey.Zap).mayTargetEmptyTiles, "validate zap mayTargetEmptyTiles");
                    SetupActionSelectForAbility(TestTag.Tag.Player1, AbilityKey.Zap);

                    actionSelect.DebugUpdateHoverTile(interactFrom); // empty target Tile
                    context.AssertEQ(TileHighlightController.TileHighLight.GetTileMarkerTypeAtTile(interactFrom), TileMarkers.MarkerType.Invalid, "");
                    context.AssertFalse(actionSelect.CurrentHoverTileIsValid, "Highlighted tile is valid");
                });

        SetupBraintestWith9Enemies("Test_CAN_TargetEmptyTile");

                            BrainTest.CustomFunc(
                delegate (TestContext context) {

                    context.AssertTrue(AbilityFactory.GetAbility(AbilityKey.Fireball).mayTargetEmptyTiles, "validate fireball mayTargetEmptyTiles");
                    SetupActionSelectForAbility(TestTag.Tag.Player1, AbilityKey.Fireball);
                    actionSelect.DebugUpdateHoverTile(interactFrom); // empty target Tile
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(interactFrom), TileMarkers.MarkerType.Interact, "");
                    context.AssertTrue(actionSelect.CurrentHoverTileIsValid, "Highlighted tile is valid");
                });


        //
        // Teleports and such
        //
        BrainTest.NewTestCase("TestTeleport")
            .CreatePiece(enemyDto, TestTag.Tag.Enemy10)
            .OnTeardown(TearDown);
                            BrainTest.CustomFunc(
                delegate (TestContext context) {
                    context.AssertEQ(AbilityFactory.GetAbility(AbilityKey.Teleportation).targetingMode, Ability.TargetingMode.AnyTileOnTheBoard, "validate that teleport actually is setup to target any tile on the board");
                    
                    //
                    // Hack: We need to set the ActionSelect here because the other tests assume just one actionSelect exists
                    //
                    SetupActionSelectForAbility(TestTag.Tag.Player1, AbilityKey.Teleportation);
                    
                    IntPoint2D enemyTile = new IntPoint2D(3, 22);
                    IntPoint2D tileFarAwayFromWalls = new IntPoint2D(2, 22);
                    
                    actionSelect.DebugUpdateHoverTile(tileFarAwayFromWalls);
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(tileFarAwayFromWalls), TileMarkers.MarkerType.Interact, "tileFarAway should be interact");
                    actionSelect.DebugUpdateHoverTile(enemyTile);
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(enemyTile), TileMarkers.MarkerType.Interact, "enemyTile should be interact");
                });

        //
        // HeavensFury can target tile
        //
        SetupBraintestWith9Enemies("TestGodsFury")
        .OnTeardown(TearDown);
                            BrainTest.CustomFunc(
                delegate (TestContext context) {
                    context.AssertEQ(AbilityFactory.GetAbility(AbilityKey.HeavensFury).targetingMode, Ability.TargetingMode.AnyTileInRange, "validate that godsfury actually is setup to target any tile on the board");
                    SetupActionSelectForAbility(TestTag.Tag.Player1, AbilityKey.HeavensFury);
                    
                    IntPoint2D enemyPos = BrainTest.GetPieceTileCoordinates(TestTag.Tag.Enemy5);
                    actionSelect.DebugUpdateHoverTile(interactFrom); // tile inbetween both
                    actionSelect.DebugUpdateHoverTile(enemyPos);
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(enemyPos), TileMarkers.MarkerType.Interact, "tileFarAway should be interact");                });

        //
        // Piercing spear
        //
        SetupBraintestWith9Enemies("TestPiercingSpear");

                            BrainTest.CustomFunc(
                delegate (TestContext context) {
                    SetupActionSelectForAbility(TestTag.Tag.Player1, AbilityKey.PiercingThrow);
                    
                    // interact 7, 6, margin inbetween cannot target, cannot throw yourself
                    IntPoint2D interactTile = playerStartTile + new IntPoint2D(0, 1);
                    actionSelect.DebugUpdateHoverTile(interactTile);
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(interactTile), TileMarkers.MarkerType.Interact, "Interact 7,6");
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(targetTile), TileMarkers.MarkerType.Attack, "Attack 7,9");
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(targetTile + new IntPoint2D(0, 1)), TileMarkers.MarkerType.Attack, "Attack 7,10");
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(targetTile + new IntPoint2D(0, 2)), TileMarkers.MarkerType.Attack, "Attack 7,11");
                    // invalid, empty + your own tile
                    actionSelect.DebugUpdateHoverTile(playerStartTile);
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(playerStartTile), TileMarkers.MarkerType.Invalid, "Cannot target myself");
                    context.AssertFalse(actionSelect.CurrentHoverTileIsValid, "isValidTargetTile");
                });

        //
        // Blink
        //
        SetupBraintestWith9Enemies("TestBlink")
        .OnTeardown(TearDown);
                            BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.N * 2);

                            BrainTest.CustomFunc(
                delegate (TestContext context) {
                    SetupActionSelectForAbility(TestTag.Tag.Player1, AbilityKey.Blink);
                    
                    IntPoint2D playerMoveRange = interactFrom; // within range of 2
                    IntPoint2D playerMoveRangeTwo = targetTile; // out of range of 2
                    actionSelect.DebugUpdateHoverTile(playerMoveRange); // ideally: out of area of 2
                    actionSelect.DebugUpdateHoverTile(playerMoveRangeTwo);
                    actionSelect.DebugUpdateHoverTile(invalidTile); // outside tile
                    context.AssertNE(actionSelect.CurrentMoveTo, new IntPoint2D(0, 0), "Don't move our piece outside the board (0,0)!!");
                    context.AssertNE(actionSelect.CurrentMoveTo, IntPoint2D.Invalid, "Don't move our piece outside the board (-1,-1)!!");
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(invalidTile), TileMarkers.MarkerType.Invalid, "Mark invalid tile as invalid");
                    context.AssertFalse(actionSelect.CurrentHoverTileIsValid, "isValidTargetTile");
                });
        BrainTest.AddPause(1);

        BrainTest.NewTestCase("TestBlinkLandsOnSelectedTile")
            .OnTeardown(TearDown)
            .DisableEnemyAI()
            .CreatePiece(enemyDto, TestTag.Tag.Enemy2);

                            BrainTest.CustomFunc(
                delegate (TestContext context) {
                    SetupActionSelectForAbility(TestTag.Tag.Player1, AbilityKey.Blink);
                    actionSelect.DebugUpdateHoverTile(new IntPoint2D(7, 10));
                    actionSelect.DebugUpdateHoverTile(new IntPoint2D(7, 9)); // enemy tile
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(new IntPoint2D(7, 9)), TileMarkers.MarkerType.Attack, "");
                    context.AssertEQ(actionSelect.CurrentMoveTo, new IntPoint2D(7, 10), "");
                });

        BrainTest.NewTestCase("TestBlinkOnAdjacentTile")
            .OnTeardown(TearDown)
            .DisableEnemyAI()
            .CreatePiece(enemyDto, TestTag.Tag.Enemy2);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(7, 8);
                            BrainTest.CustomFunc(
                delegate (TestContext context) {
                    SetupActionSelectForAbility(TestTag.Tag.Player1, AbilityKey.Blink);
                    
                    IntPoint2D playerPos = new IntPoint2D(7, 8);
                    IntPoint2D enemyPos = new IntPoint2D(7, 9);
                    actionSelect.DebugUpdateHoverTile(playerPos);
                    actionSelect.DebugUpdateHoverTile(enemyPos);
                    context.AssertEQ(actionSelect.CurrentMoveTo, playerPos, "");
                });

        //
        // Heal tests
        //
        SetupBraintestWith9Enemies("TestHeal")
            .OnTeardown(TearDown);

        BrainTest.CustomFunc(
            delegate (TestContext context) {
                SetupActionSelectForAbility(TestTag.Tag.Player1, AbilityKey.HealingPotion);

                //Heal ability: can target allies
                {
                    IntPoint2D validTargetTile = playerStartTile + new IntPoint2D(1, 0);
                    actionSelect.DebugUpdateHoverTile(validTargetTile);
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(validTargetTile), TileMarkers.MarkerType.Invalid, "");
                }

                //self
                {
                    IntPoint2D validTargetTile = playerStartTile;
                    actionSelect.DebugUpdateHoverTile(validTargetTile);
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(validTargetTile), TileMarkers.MarkerType.Interact, "");
                    context.AssertFalse(actionSelect.HasTileMarkerTypeAt(validTargetTile, TileMarkers.MarkerType.Attack), "only interact, not attack");
                    context.AssertTrue(actionSelect.CurrentHoverTileIsValid, "isValidTargetTile");
                }
            });
        
        //
        // Whirlwind _ melee attack ability
        //

        //perform whirlwind move
        SetupBraintestWith9Enemies("TestWhirlwindSimpleCase")
        .OnTeardown(TearDown);
                            BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.N * 2);

                            BrainTest.CustomFunc(
                delegate (TestContext context) {
                    SetupActionSelectForAbility(TestTag.Tag.Player1, AbilityKey.WhirlwindAttack);
                    actionSelect.DebugUpdateHoverTile(interactFrom);
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(interactFrom), TileMarkers.MarkerType.Move, "");
                    context.AssertTrue(actionSelect.CurrentHoverTileIsValid, "isValidTile");

                    ForEachEnemyInFirstRow(
                        delegate (IntPoint2D tile) {
                            context.AssertEQ(actionSelect.GetTileMarkerTypeAt(tile), TileMarkers.MarkerType.Attack, tile.ToString());
                        });
                });

        SetupBraintestWith9Enemies("TestWhirlwind_AttackWall");
                            BrainTest.CustomFunc(
                delegate (TestContext context) {
                    SetupActionSelectForAbility(TestTag.Tag.Player1, AbilityKey.WhirlwindAttack);
                    actionSelect.DebugUpdateHoverTile(interactFrom);
                    actionSelect.DebugUpdateHoverTile(wallTile);
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(interactFrom), TileMarkers.MarkerType.NoMarker, "Interact from should have no marker");
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(wallTile), TileMarkers.MarkerType.Invalid, "Wall tile should show as X");
                    context.AssertEQ(actionSelect.CurrentMoveTo, interactFrom, "ActionSelect.CurrentMoveTo");
                    context.AssertFalse(actionSelect.CurrentHoverTileIsValid, "IsValidTargetTile");
                });
        BrainTest.AddPause(1);

        SetupBraintestWith9Enemies("TestWhirlwind_AttackTileWithNoValidMoveToTile");
                            BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.N * 2);

                            BrainTest.CustomFunc(
                delegate (TestContext context) {
                    SetupActionSelectForAbility(TestTag.Tag.Player1, AbilityKey.WhirlwindAttack);
                    actionSelect.DebugUpdateHoverTile(interactFrom);
                    actionSelect.DebugUpdateHoverTile(targetTile);
                    actionSelect.DebugUpdateHoverTile(invalidTile);
                    
                    //attacker has nowhere to stand to execute this
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(invalidTile), TileMarkers.MarkerType.Invalid, "Invalid tile, attacker has nowhere to stand to execute this");
                    context.AssertFalse(actionSelect.CurrentHoverTileIsValid, "isValidTile");
                });
        BrainTest.AddPause(1);

        //
        // If attack fails, Show X on target
        //
        SetupBraintestWith9Enemies("TestWhirlwind_AttackEnemyInTheMiddleShouldNotSucceed");
                            BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.N * 2);

                            BrainTest.CustomFunc(
                delegate (TestContext context) {
                    SetupActionSelectForAbility(TestTag.Tag.Player1, AbilityKey.WhirlwindAttack);
                    
                    actionSelect.DebugUpdateHoverTile(invalidTile);
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(invalidTile), TileMarkers.MarkerType.Invalid, "Invalid tile, attacker has nowhere to stand to execute this");
                    context.AssertFalse(actionSelect.CurrentHoverTileIsValid, "isValidTile");
                });
        BrainTest.AddPause(1);

        //
        // Move back and forth between tile that throws ArgumentOutOfRangeException and tile that results in NoPathAvePossibleError
        //
        SetupBraintestWith9Enemies("TestWhirlwind_MoveBackAndForthBetweenTargetAndInvalidTile");
                            BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.N * 2);

                            BrainTest.CustomFunc(
                delegate (TestContext context) {
                    SetupActionSelectForAbility(TestTag.Tag.Player1, AbilityKey.WhirlwindAttack);
                    actionSelect.DebugUpdateHoverTile(interactFrom); //valid
                    actionSelect.DebugUpdateHoverTile(targetTile); //Result in ArgumentOutOfRangeException
                    actionSelect.DebugUpdateHoverTile(invalidTile); // result in usePathAve
                    actionSelect.DebugUpdateHoverTile(targetTile); //Result in ArgumentOutOfRangeException
                    actionSelect.DebugUpdateHoverTile(invalidTile); // result in usePathAve
                    TileHighlight highlight = TileHighlightController.TileHighLight;
                    context.AssertEQ(highlight.GetTileMarkerTypeAtTile(invalidTile), TileMarkers.MarkerType.Invalid, "Invalid tile, attacker has nowhere to stand to execute this");
                });
        BrainTest.AddPause(1);

        //
        // Move onto invalid tile, onto valid, then back to invalid again.
        //
        SetupBraintestWith9Enemies("TestWhirlwind_MoveToInvalidThenBackToValid");
                            BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.N * 2);

                            BrainTest.CustomFunc(
                delegate (TestContext context) {
                    SetupActionSelectForAbility(TestTag.Tag.Player1, AbilityKey.WhirlwindAttack);
                    actionSelect.DebugUpdateHoverTile(interactFrom); //valid
                    actionSelect.DebugUpdateHoverTile(targetTile); //Result in ArgumentOutOfRangeException
                    actionSelect.DebugUpdateHoverTile(invalidTile); // result in usePathAve
                    actionSelect.DebugUpdateHoverTile(targetTile); //Result in ArgumentOutOfRangeException
                    actionSelect.DebugUpdateHoverTile(interactFrom); //Valid
                    
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(targetTile), TileMarkers.MarkerType.Attack, "");
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(interactFrom), TileMarkers.MarkerType.Move, "");
                    context.AssertTrue(actionSelect.CurrentHoverTileIsValid, "isValidTargetTile");
                });
        BrainTest.AddPause(1);

        //
        // Attack enemey when at the end of walk range
        //
        SetupBraintestWith9Enemies("TestWhirlwind_WhenAtEndOfWalkRange");
                            BrainTest.CustomFunc(
                delegate (TestContext context) {
                    SetupActionSelectForAbility(TestTag.Tag.Player1, AbilityKey.WhirlwindAttack);
                    
                    actionSelect.DebugUpdateHoverTile(interactFrom);
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(interactFrom), TileMarkers.MarkerType.Move, "");
                    ForEachEnemyInFirstRow(
                        delegate (IntPoint2D tile) {
                            context.AssertEQ(actionSelect.GetTileMarkerTypeAt(tile), TileMarkers.MarkerType.Attack, tile.ToString());
                        });
                    actionSelect.DebugUpdateHoverTile(targetTile);
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(targetTile), TileMarkers.MarkerType.Invalid, "Attack 7,9");
                    context.AssertFalse(actionSelect.CurrentHoverTileIsValid, "IsValidTargetTile");
                });
        BrainTest.AddPause(1);

        //
        // Attempt to attack yourself with Whirlwind
        //
        SetupBraintestWith9Enemies("TestWhilrwind_targetYourself");
                            BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.N * 3);

                            BrainTest.CustomFunc(
                delegate (TestContext context) {
                    SetupActionSelectForAbility(TestTag.Tag.Player1, AbilityKey.WhirlwindAttack);
                    context.AssertEQ(BrainTest.GetPieceTileCoordinates(TestTag.Tag.Player1), interactFrom, "check standing on correct tile");
                    
                    actionSelect.DebugUpdateHoverTile(playerStartTile);
                    actionSelect.DebugUpdateHoverTile(interactFrom);
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(interactFrom), TileMarkers.MarkerType.Interact, "");
                    ForEachEnemyInFirstRow(
                        delegate (IntPoint2D tile) {
                            context.AssertEQ(actionSelect.GetTileMarkerTypeAt(tile), TileMarkers.MarkerType.Attack, tile.ToString());
                        });
                    context.AssertEQ(actionSelect.CurrentMoveTo, interactFrom, "ActionSelect.CurrentMoveTo");
                    context.AssertTrue(actionSelect.CurrentHoverTileIsValid, "isValidTargetTile");
                });
        SetupBraintestWith9Enemies("TestWhirlwind_cannotMoveIntoImpossibleSpaces");
        BrainTest.GetPiece(TestTag.Tag.Enemy5).Init().SetHealth(0);
        BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.N * 3);
        BrainTest.AddPause(1);
                            BrainTest.CustomFunc(
                delegate (TestContext context) {
                    SetupActionSelectForAbility(TestTag.Tag.Player1, AbilityKey.WhirlwindAttack);
                    context.AssertEQ(BrainTest.GetPieceTileCoordinates(TestTag.Tag.Player1), interactFrom, "check standing on correct tile");
                    actionSelect.DebugUpdateHoverTile(interactFrom);
                    actionSelect.DebugUpdateHoverTile(invalidTile);
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(invalidTile), TileMarkers.MarkerType.Move, "7,10 Move");
                    context.AssertEQ(actionSelect.CurrentMoveTo, invalidTile, "ActionSelect.CurrentMoveTo");
                    context.AssertTrue(actionSelect.CurrentHoverTileIsValid, "isValidTargetTile");
                });

        //
        // Can walk on loot pile and end turn there
        // - (Which has interactable)
        BrainTest.NewTestCase("CanEndUpOnCoinsAfterAttack")
            .OnTeardown(TearDown)
            .CreatePiece(BoardPieceId.GoldPile, TestTag.Tag.Enemy2)
            .CreatePiece(BoardPieceId.Rat, TestTag.Tag.Enemy5);
        BrainTest.CurrentPiece().Init().SetPosition(7, 8);

                            BrainTest.CustomFunc(
                delegate (TestContext context) {
                    SetupActionSelectForPieceMove(TestTag.Tag.Player1);
                    actionSelect.DebugUpdateHoverTile(new IntPoint2D(7, 9));
                    
                    actionSelect.DebugUpdateHoverTile(new IntPoint2D(7, 10));
                    context.AssertTrue(actionSelect.CurrentHoverTileIsValid, "");
                    context.AssertEQ(actionSelect.CurrentMoveTo, new IntPoint2D(7, 9), "");
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(new IntPoint2D(7, 10)), TileMarkers.MarkerType.Attack, "Can attack through gold piles");
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(new IntPoint2D(7, 9)), TileMarkers.MarkerType.Move, "Can end up on gold");
                });

        BrainTest.NewTestCase("CanEndUpOnCoinsAfterInteract")
            .OnTeardown(TearDown)
            .CreatePiece(BoardPieceId.GoldPile, TestTag.Tag.Enemy2);
        BrainTest.CurrentPiece().Init().SetPosition(7, 8);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(8, 6);

                            BrainTest.CustomFunc(
                delegate (TestContext context) {
                    
                    SetupActionSelectForPieceMove(TestTag.Tag.Player1);
                    actionSelect.DebugUpdateHoverTile(new IntPoint2D(8, 6));
                    
                    actionSelect.DebugUpdateHoverTile(chestTile);
                    context.AssertTrue(actionSelect.CurrentHoverTileIsValid, "");
                    context.AssertEQ(actionSelect.CurrentMoveTo, new IntPoint2D(8, 6), "");
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(chestTile), TileMarkers.MarkerType.Interact, "Can interact through gold piles");
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(new IntPoint2D(8, 6)), TileMarkers.MarkerType.Move, "Can end up on gold");

                });

        //
        // Can NOT, CAN interact with exit
        //
        BrainTest.NewTestCase("CannotInteractWhenExitIsLocked")
            .OnTeardown(TearDown);
        BrainTest.CurrentPiece().Init().SetPosition(11, 9);

                            BrainTest.CustomFunc(
                delegate (TestContext context) {
                    
                    BrainTest.gameContext.pieceAndTurnController
                    .FindFirstPiece(piece => piece.boardPieceId == BoardPieceId.LevelExit, PieceAndTurnController.SearchPiece.All)
                    .EnableEffectState(EffectStateType.Locked);
                    SetupActionSelectForPieceMove(TestTag.Tag.Player1);
                    actionSelect.DebugUpdateHoverTile(levelExit);
                    context.AssertFalse(actionSelect.CurrentHoverTileIsValid, "");
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(levelExit), TileMarkers.MarkerType.Invalid, "");
                });
        BrainTest.NewTestCase("CannnotInteractWhenExitHasEnemiesClosedBy")
            .OnTeardown(TearDown);
        BrainTest.CurrentPiece().Init().SetPosition(11, 9);

                            BrainTest.CustomFunc(
                delegate (TestContext context) {
                    
                    BrainTest.gameContext.pieceAndTurnController
                    .FindFirstPiece(piece => piece.boardPieceId == BoardPieceId.LevelExit, PieceAndTurnController.SearchPiece.All)
                    .EnableEffectState(EffectStateType.DefeatNearbyEnemiesExit);
                    SetupActionSelectForPieceMove(TestTag.Tag.Player1);
                    actionSelect.DebugUpdateHoverTile(levelExit);
                    context.AssertFalse(actionSelect.CurrentHoverTileIsValid, "");
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(levelExit), TileMarkers.MarkerType.Invalid, "");
                });

        // You can interact when you have a key
        BrainTest.NewTestCase("CAN_InteractWithLockedExit_IfHaveKey")
            .OnTeardown(TearDown);
        BrainTest.CurrentPiece()
            .Init()
            .SetPosition(11, 9)
            .SetStatusEffect(EffectStateType.Key);

                            BrainTest.CustomFunc(
                delegate (TestContext context) {
                    
                    BrainTest.gameContext.pieceAndTurnController
                    .FindFirstPiece(piece => piece.boardPieceId == BoardPieceId.LevelExit, PieceAndTurnController.SearchPiece.All)
                    .EnableEffectState(EffectStateType.Locked);
                    SetupActionSelectForPieceMove(TestTag.Tag.Player1);
                    actionSelect.DebugUpdateHoverTile(levelExit);
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(levelExit), TileMarkers.MarkerType.Interact, "");
                });

        BrainTest.NewTestCase("CAN_InteractWithExit_unlocked")
            .OnTeardown(TearDown);
        BrainTest.CurrentPiece().Init().SetPosition(11, 9);
                            BrainTest.CustomFunc(
                delegate (TestContext context) {
                
                    SetupActionSelectForPieceMove(TestTag.Tag.Player1);
                    actionSelect.DebugUpdateHoverTile(levelExit);
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(levelExit), TileMarkers.MarkerType.Interact, "");
                });

        //
        // Can NOT interact with things from range
        //
        BrainTest.NewTestCase("AssureCannotRemotelyInteract")
            .OnTeardown(TearDown);
                            BrainTest.CustomFunc(
                delegate (TestContext context) {
                
                    SetupActionSelectForPieceMove(TestTag.Tag.Player1);
                    actionSelect.DebugUpdateHoverTile(playerStartTile);
                    actionSelect.DebugUpdateHoverTile(chestTile);
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(chestTile), TileMarkers.MarkerType.Interact, "");
                    context.AssertTrue(actionSelect.CurrentMoveTo.Equals(8, 5), "moveTo == 8,5");
                });
        BrainTest.AddPause(1);

        //
        // Can NOT attack when downed
        //
        BrainTest.NewTestCase("TestCannotAttackWhenDowned")
            .OnTeardown(TearDown)
            .CreatePiece(enemyDto, TestTag.Tag.Enemy2);
        BrainTest.CurrentPiece().Init().SetPosition(7, 8).SetStatusEffect(EffectStateType.Downed);
                            BrainTest.CustomFunc(
                delegate (TestContext context) {
                
                    SetupActionSelectForPieceMove(TestTag.Tag.Player1);
                    
                    actionSelect.DebugUpdateHoverTile(new IntPoint2D(7, 9));
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(new IntPoint2D(7, 9)), TileMarkers.MarkerType.Invalid, "Attack 7,9, invalid when downed");
                });

        BrainTest.NewTestCase("TestCannotUseAbilityWhenDowned")
            .OnTeardown(TearDown)
            .CreatePiece(enemyDto, TestTag.Tag.Enemy2);
        BrainTest.CurrentPiece().Init().SetStatusEffect(EffectStateType.Downed);
                            BrainTest.CustomFunc(
                delegate (TestContext context) {
                
                    SetupActionSelectForAbility(TestTag.Tag.Player1, AbilityKey.Fireball);
                    actionSelect.DebugUpdateHoverTile(new IntPoint2D(7, 8));
                    context.AssertFalse(actionSelect.CurrentHoverTileIsValid, "");
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(new IntPoint2D(7, 8)), TileMarkers.MarkerType.Invalid, "Fireball on tile 7,8, invalid when downed");
                    actionSelect.DebugUpdateHoverTile(new IntPoint2D(7, 9));
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(new IntPoint2D(7, 9)), TileMarkers.MarkerType.Invalid, "Fireball on tile 7,9, invalid when downed");
                    actionSelect.DebugUpdateHoverTile(playerStartTile);
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(playerStartTile), TileMarkers.MarkerType.Invalid, "Fireball on my own pos, invalid when downed");
                });

        //
        // Can please heal when downed
        //
        BrainTest.NewTestCase("Test_CAN_HealWhenDowned")
            .OnTeardown(TearDown);
        BrainTest.CurrentPiece().Init().SetStatusEffect(EffectStateType.Downed);
                            BrainTest.CustomFunc(
                delegate (TestContext context) {
                
                    SetupActionSelectForAbility(TestTag.Tag.Player1, AbilityKey.HealingPotion);
                    actionSelect.DebugUpdateHoverTile(playerStartTile);
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(playerStartTile), TileMarkers.MarkerType.Interact, "You can heal yourself even if you are downed!");
                });

        //
        // Can interact when downed
        //
        BrainTest.NewTestCase("Test_CAN_InteractWhenDowned")
            .OnTeardown(TearDown);
        BrainTest.CurrentPiece()
            .Init()
            .SetStatusEffect(EffectStateType.Downed)
            .SetPosition(8, 6);
                            BrainTest.CustomFunc(
                delegate (TestContext context) {
                
                    SetupActionSelectForPieceMove(TestTag.Tag.Player1);
                    actionSelect.DebugUpdateHoverTile(chestTile);
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(chestTile), TileMarkers.MarkerType.Interact, "You can interact even if you are downed!");
                });

        BrainTest
            .NewTestCase("Test_canRevive")
            .OnTeardown(TearDown)
            .CreatePiece(BoardPieceId.HeroSorcerer, TestTag.Tag.Player2); // 8 ,5
        BrainTest.GetPiece(TestTag.Tag.Player2).Init()
            .SetStatusEffect(EffectStateType.Downed)
            .SetHealth(0);

        BrainTest.CustomFunc(
            delegate (TestContext context) {
                IntPoint2D player2Pos = new IntPoint2D(8, 5);
                SetupActionSelectForPieceMove(TestTag.Tag.Player1);
                actionSelect.DebugUpdateHoverTile(player2Pos);

                context.AssertTrue(actionSelect.CurrentHoverTileIsValid, "hovering tile is valid");
                context.AssertTrue(actionSelect.HasTileMarkerTypeAt(player2Pos, TileMarkers.MarkerType.Revive), "has revive markers");
                context.AssertEQ(actionSelect.GetTileMarkerTypeAt(player2Pos), TileMarkers.MarkerType.Revive, "Revive your friend");
            });

        //
        // ReleaseTheCharmedOnes ability necessitate that you can move through charmed enemies, hence this will test
        // That you can not end in CharmedEnemies tiles, not we select moveTo for first tile, but last even if its charmed
        //
        BrainTest
            .NewTestCase("CanMoveThroughCharmedEnemies")
            .CreatePiece(DataKeys.BoardPieceId.ElvenHound, TestTag.Tag.Enemy1)
            .CreatePiece(DataKeys.BoardPieceId.ElvenHound, TestTag.Tag.Enemy2)
            .CreatePiece(DataKeys.BoardPieceId.ElvenHound, TestTag.Tag.Enemy3)
            .CreatePiece(DataKeys.BoardPieceId.ElvenHound, TestTag.Tag.Enemy4)
            .CreatePiece(DataKeys.BoardPieceId.ElvenHound, TestTag.Tag.Enemy6)
            .CreatePiece(DataKeys.BoardPieceId.ElvenHound, TestTag.Tag.Enemy7)
            .CreatePiece(DataKeys.BoardPieceId.ElvenHound, TestTag.Tag.Enemy8)
            .CreatePiece(DataKeys.BoardPieceId.ElvenHound, TestTag.Tag.Enemy9)
            .DisableEnemyAI();

        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(7, 10);
        BrainTest.CustomFunc(
            (TestContext context) => {
                
                SetupActionSelectForPieceMove(TestTag.Tag.Player1);
                actionSelect.DebugUpdateHoverTile(playerStartTile);
                actionSelect.DebugUpdateHoverTile(new IntPoint2D(7, 8));
                context.AssertFalse(actionSelect.CurrentHoverTileIsValid);
            });
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init()
            .SetStatusEffect(EffectStateType.Confused);
        BrainTest.CustomFunc(
            (TestContext context) => {
                
                SetupActionSelectForPieceMove(TestTag.Tag.Player1);
                actionSelect.DebugUpdateHoverTile(playerStartTile);
                actionSelect.DebugUpdateHoverTile(new IntPoint2D(7, 8));
                context.AssertTrue(actionSelect.CurrentHoverTileIsValid);
            });

        BrainTest
            .NewTestCase("TestCannotAttackThroughFriend")
            .SetCharacterClass(CharacterClass.Guardian)
            .CreatePiece(enemyDto, TestTag.Tag.Enemy1)
            .CreatePiece(BoardPieceId.HeroGuardian, TestTag.Tag.Enemy2)
            .CreatePiece(enemyDto, TestTag.Tag.Enemy3)
            .CreatePiece(enemyDto, TestTag.Tag.Enemy4)
            .CreatePiece(enemyDto, TestTag.Tag.Enemy6)
            .CreatePiece(enemyDto, TestTag.Tag.Enemy5);
        BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.N);
        BrainTest.CustomFunc(
            (TestContext context) => {
                SetupActionSelectForPieceMove(TestTag.Tag.Player1);
                
                IntPoint2D pos1 = BrainTest.GetPieceTileCoordinates(TestTag.Tag.Enemy2);
                IntPoint2D pos2 = BrainTest.GetPieceTileCoordinates(TestTag.Tag.Enemy5);
                actionSelect.DebugUpdateHoverTile(pos1);
                actionSelect.DebugUpdateHoverTile(pos2);
                context.AssertFalse(actionSelect.CurrentHoverTileIsValid);

            });

        //
        // Prevent Proximity mine placement on non-walkable tiles due to enemy
        // occupation
        //
        SetupBraintestWith9Enemies("TestCannotPlaceProximityMineOnTopOfEnemy");
        BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.N * 2);
        BrainTest.CustomFunc(delegate (TestContext context) {
            SetupActionSelectForAbility(TestTag.Tag.Player1, AbilityKey.BoobyTrap);
            actionSelect.DebugUpdateHoverTile(interactFrom);
            context.AssertTrue(actionSelect.CurrentHoverTileIsValid, "empty tile is valid");
            actionSelect.DebugUpdateHoverTile(targetTile);
            context.AssertFalse(actionSelect.CurrentHoverTileIsValid, "occupied tile is valid");

        });

        //
        // Piercing spear test cases
        //

        BrainTest.NewTestCase("TestPiercingSpear_canAttackAtEdgeOfAoE")
            .DisableEnemyAI()
            .CreatePiece(enemyDto, TestTag.Tag.Enemy1)
            .CreatePiece(enemyDto, TestTag.Tag.Enemy2)
            .OnTeardown(TearDown);

        BrainTest.CustomFunc(delegate(TestContext context)
        {
            Piece enemy1 = BrainTest.GetPieceFromTag(TestTag.Tag.Enemy1);
            Piece enemy2 = BrainTest.GetPieceFromTag(TestTag.Tag.Enemy2);
            Piece heroSorc = BrainTest.GetPieceFromTag(TestTag.Tag.Player1);

            int effectArea = AbilityFactory.GetAbility(AbilityKey.PiercingThrow).GetAreaOfEffectRange();
            var targetTile1 = heroSorc.gridPos.min + new IntPoint2D(0, effectArea);
            var targetTile2 = heroSorc.gridPos.min + new IntPoint2D(effectArea, effectArea);
            
            BrainTest.gameContext.pieceAndTurnController.SetPiecePosition(enemy1.networkID, targetTile1);
            BrainTest.gameContext.pieceAndTurnController.SetPiecePosition(enemy2.networkID, targetTile2);

            SetupActionSelectForAbility(TestTag.Tag.Player1, AbilityKey.PiercingThrow);
            actionSelect.DebugUpdateHoverTile(targetTile1);
            context.AssertEQ(actionSelect.GetTileMarkerTypeAt(targetTile1), TileMarkers.MarkerType.Attack, "Attack Fwd " + targetTile1);
            context.AssertTrue(actionSelect.CurrentHoverTileIsValid, "isValidTargetTileFwd");
            actionSelect.DebugUpdateHoverTile(targetTile2);
            context.AssertEQ(actionSelect.GetTileMarkerTypeAt(targetTile2), TileMarkers.MarkerType.Attack, "Attack Diagonal " + targetTile2);
            context.AssertTrue(actionSelect.CurrentHoverTileIsValid, "isValidTargetTileDiagonal");
        });

        //
        // Melee attack on target should ensure unwalkable tile is also marked as invalid
        //
        BrainTest.NewTestCase("TestMeleeAttackUnwalkableTile")
            .DisableEnemyAI()
            .CreatePiece(enemyDto, TestTag.Tag.Enemy1)
            .OnTeardown(TearDown);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(15, 2);

                            BrainTest.CustomFunc(delegate (TestContext context)
                {
                    SetupActionSelectForPieceMove(TestTag.Tag.Player1);
                    actionSelect.DebugUpdateHoverTile(new IntPoint2D(16, 2));
                    actionSelect.DebugUpdateHoverTile(new IntPoint2D(17, 2));
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(new IntPoint2D(17, 2)), TileMarkers.MarkerType.Invalid, "Invalid");
                    context.AssertFalse(actionSelect.CurrentHoverTileIsValid, "isValidTile move");
                });
        BrainTest.AddPause(5);

        BrainTest.NewTestCase("TestMeleeAttackUnwalkableTile_withOccupyingEnemy")
            .DisableEnemyAI()
            .CreatePiece(enemyDto, TestTag.Tag.Enemy1)
            .OnTeardown(TearDown);
        
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(17, 2);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(16, 2);

                            BrainTest.CustomFunc(delegate (TestContext context)
                {
                    SetupActionSelectForPieceMove(TestTag.Tag.Player1);
                    actionSelect.DebugUpdateHoverTile(new IntPoint2D(17, 2));
                    context.AssertEQ(actionSelect.GetTileMarkerTypeAt(new IntPoint2D(17, 2)), TileMarkers.MarkerType.Attack, "Attack");
                    context.AssertTrue(actionSelect.CurrentHoverTileIsValid, "isValidTile move");
                });
        BrainTest.AddPause(5);
    }
}
#endif
