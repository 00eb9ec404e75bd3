using UnityEngine;
using Boardgame.BoardEntities;
using BoardPieceBehaviourHelper = Boardgame.BoardEntities.BoardPieceBehaviourHelper;
using static Boardgame.Testing.BrainTest;
using Boardgame.Testing.Impl;

/// <summary>
/// Play-through tests for critical fails, queued from Awake; each NewTestCase step runs in order
/// and the AddPause calls between cases keep results on screen before the next case starts.
/// </summary>
public class TestCriticalFails : MonoBehaviour
{
    public TileMarker debugTileMarker;
    Transform spawnParent;

    public void Awake()
    {
        PieceConfigDTOConfigurer playerConfig = ConfigurePieceConfigDTO().SetupPlayer();

        // Every random roll returns 0 in this case, so the critical-fail roll always succeeds and
        // the Miss outcome becomes a critical fail.
        NewTestCase("TestCritFail_rangedArrow", 1)
            .DisableEnemyAI()
            .SetCharacterClass(DataKeys.CharacterClass.Hunter)
            .SetRndAlwaysReturnValue(0.0f);  //Override the random value generator .. for the Critical fail decision this is going to be Lower than always thus triggering the critical fail

        GetPiece(TestTag.Tag.Enemy1).Init().SetHealth(2);
        
        AddPause(0.5f);
        CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Arrow, N * 5, Dice.Outcome.Miss);
        // A critical-fail arrow must leave the enemy at the health set above, 2.
        GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(2); // The player takes 1 damage and returns to the point from where the action started. Damage is reverted

        AddPause(1f);
        NewTestCase("TestCritFail_Melee", 1)
            .DisableEnemyAI()
            .SetCharacterClass(DataKeys.CharacterClass.Assassin)
            .SetRndAlwaysReturnValue(0.0f);  //Override the random value generator .. for the Critical fail decision this is going to be Lower than always thus triggering the critical fail

        GetPiece(TestTag.Tag.Enemy1).Init().SetHealth(2);
        
        AddPause(0.5f);
        CurrentPiece().Action1().MoveRel(N * 4);
        CurrentPiece().Action2().Attack(N, Dice.Outcome.Miss);
        GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(2); // The player takes 1 damage and returns to the point from where the action started. Damage is reverted

        AddPause(1f);
        int OriginalHealth = 5;
        // Same setup but the assassin attacks on its first action, so the self-hit happens at the
        // starting tile.
        NewTestCase("TestCritFail_MeleeHurtSelf_FirstAction", 1)
            .DisableEnemyAI()
            .SetCharacterClass(DataKeys.CharacterClass.Assassin)
            .SetRndAlwaysReturnValue(0.0f);  //Override the random value generator .. for the Critical fail decision this is going to be Lower than always thus triggering the critical fail

        CurrentPiece().Init().SetHealth(OriginalHealth);
        CurrentPiece().Action1().Attack(N, Dice.Outcome.Miss);
        CurrentPiece().Check().AssertHasHealth(OriginalHealth); // The player takes 1 damage and returns to the point from where the action started. Damage is reverted

        AddPause(2f);
        NewTestCase("TestCritFail_MeleeHurtSelf_SecondAction", 1)
            .DisableEnemyAI()
            .SetCharacterClass(DataKeys.CharacterClass.Assassin)
            .SetRndAlwaysReturnValue(0.0f);  //Override the random value generator .. for the Critical fail decision this is going to be Lower than always thus triggering the critical fail

        CurrentPiece().Init().SetHealth(OriginalHealth);
        CurrentPiece().Action1().MoveRel(N);
        CurrentPiece().Action2().Attack(N, Dice.Outcome.Miss);
        GetPiece(TestTag.Tag.Player1).AssertHasHealth(OriginalHealth); // The player takes 1 damage and returns to the point from where the action started. Damage is reverted

        AddPause(2f);
        // Player2 is placed so the east-side crit fail has another hero nearby to hit instead of
        // an enemy.
        NewTestCase("TestCritFail_MeleeHurtOtherPlayer", 1)
            .DisableEnemyAI()
            .SetCharacterClass(DataKeys.CharacterClass.Assassin)
            .SetRndAlwaysReturnValue(0.0f)  //Override the random value generator .. for the Critical fail decision this is going to be Lower than always thus triggering the critical fail
            .CreatePiece(playerConfig, TestTag.Tag.Player2);

        CurrentPiece().Action1().MoveRel(E * 4); // Here we Move one tile to the east
        CurrentPiece().Action2().Attack(E, Dice.Outcome.Miss); //And perform a melee crit fail. Now the player gets a random effect, unless the target tile is empty. We want the target tile to be empty. Because we now want to test if the player effect fails properly when no target is available.
        //The reason we chose to go east is because the unit in our test tag.Enemy1 is in the north etc.
        CustomFunc(delegate (TestContext context)
        {
            Piece second = GetPieceFromTag(TestTag.Tag.Player2);
            context.AssertNotNull(second,"");

            // -1 is passed as the fallback when the piece has no Health maximum.
            second.effectSink.TryGetStatMax(Stats.Type.Health, out int maxHealth, -1);
            // Health below max proves the crit-fail effect landed on Player2.
            context.AssertNE(second.GetHealth(), maxHealth,""); //the second piece has been attacked and does not have max_health anymore. This proves that its effect has been triggered..
        });

        AddPause(2f);
        NewTestCase("VisualTestCritFailMelee", 1)
            .DisableEnemyAI();
        CurrentPiece().Action1().MoveRel(N * 4);

        CustomFunc(delegate (TestContext context)
        {
            Piece player = GetPieceFromTag(TestTag.Tag.Player1);
            Piece enemy = GetPieceFromTag(TestTag.Tag.Enemy1);

            // Builds the same weighted list the critical-fail controller rolls from, for a melee
            // attack from the player's tile at Enemy1, so it can be inspected on the board.
            var items = BoardPieceBehaviourHelper.CriticalFailController.DebugGetRandomList(player,enemy.gridPos.min, player.gridPos.min,DataKeys.AbilityKey.PlayerMelee,gameContext.pieceAndTurnController,gameContext.boardModel);
            VisDebugWeightedList(items, enemy.gridPos.min);
        });

        AddPause(8f);
        // Visual cases below each aim Freeze at a different enemy tag so the weighting can be seen
        // from several directions, near a lamp and against a wall; they assert nothing.
        NewTestCase("VisualTestCritFailControllerEast", 1)
            .DisableEnemyAI()
            .SetCharacterClass(DataKeys.CharacterClass.Hunter);
        //and the east tile is preferred and gets the bigger chance of attacking or moving

        AddPause(3f);
        CustomFunc(delegate (TestContext context)
        {
            Piece player = GetPieceFromTag(TestTag.Tag.Player1);
            Piece enemy7 = GetPieceFromTag(TestTag.Tag.Enemy3);
            var items = BoardPieceBehaviourHelper.CriticalFailController.DebugGetRandomList(player, enemy7.gridPos.min, player.gridPos.min,DataKeys.AbilityKey.Freeze,gameContext.pieceAndTurnController,gameContext.boardModel);
            VisDebugWeightedList(items, enemy7.gridPos.min);
        });

        AddPause(8f);
        NewTestCase("VisualTestCritFailControllerSouth", 1)
            .DisableEnemyAI()
            .SetCharacterClass(DataKeys.CharacterClass.Hunter);

        CustomFunc(delegate (TestContext context)
        {
            Piece player = GetPieceFromTag(TestTag.Tag.Player1);
            Piece enemy7 = GetPieceFromTag(TestTag.Tag.Enemy5);
            var items = BoardPieceBehaviourHelper.CriticalFailController.DebugGetRandomList(player,enemy7.gridPos.min, player.gridPos.min,DataKeys.AbilityKey.Freeze,gameContext.pieceAndTurnController,gameContext.boardModel);
            VisDebugWeightedList(items, enemy7.gridPos.min);
        });

        AddPause(8f);
        NewTestCase("VisualTestCritFailControllerNorth", 1)
            .DisableEnemyAI()
            .SetCharacterClass(DataKeys.CharacterClass.Hunter);

        CustomFunc(delegate (TestContext context)
        {
            Piece player = GetPieceFromTag(TestTag.Tag.Player1);
            Piece enemy7 = GetPieceFromTag(TestTag.Tag.Enemy1);
            var items = BoardPieceBehaviourHelper.CriticalFailController.DebugGetRandomList(player,enemy7.gridPos.min, player.gridPos.min,DataKeys.AbilityKey.Freeze,gameContext.pieceAndTurnController,gameContext.boardModel);
            VisDebugWeightedList(items, enemy7.gridPos.min);
        });

        AddPause(8f);
        NewTestCase("VisualTestCritFailControllerNorthEast", 1)
            .DisableEnemyAI()
            .SetCharacterClass(DataKeys.CharacterClass.Hunter);

        CustomFunc(delegate (TestContext context)
        {
            Piece player = GetPieceFromTag(TestTag.Tag.Player1);
            Piece enemy7 = GetPieceFromTag(TestTag.Tag.Enemy2);
            var items = BoardPieceBehaviourHelper.CriticalFailController.DebugGetRandomList(player,enemy7.gridPos.min, player.gridPos.min,DataKeys.AbilityKey.Freeze,gameContext.pieceAndTurnController,gameContext.boardModel);
            VisDebugWeightedList(items, enemy7.gridPos.min);
        });

        AddPause(8f);
        NewTestCase("VisualTestCritFailControllerLamp", 1)
            .DisableEnemyAI()
            .SetCharacterClass(DataKeys.CharacterClass.Hunter);

        CustomFunc(delegate (TestContext context)
        {
            Piece player = GetPieceFromTag(TestTag.Tag.Player1);
            Piece enemy7 = GetPieceFromTag(TestTag.Tag.Enemy6);
            var items = BoardPieceBehaviourHelper.CriticalFailController.DebugGetRandomList(player,enemy7.gridPos.min, player.gridPos.min,DataKeys.AbilityKey.Freeze,gameContext.pieceAndTurnController,gameContext.boardModel);
            VisDebugWeightedList(items, enemy7.gridPos.min);
        });

        AddPause(8f);
        NewTestCase("VisualTestCritFailControllerAgainstWall", 1)
            .DisableEnemyAI()
            .SetCharacterClass(DataKeys.CharacterClass.Hunter);

        CustomFunc(delegate (TestContext context)
        {
            Piece player = GetPieceFromTag(TestTag.Tag.Player1);
            Piece enemy7 = GetPieceFromTag(TestTag.Tag.Enemy7);
            var items = BoardPieceBehaviourHelper.CriticalFailController.DebugGetRandomList(player,enemy7.gridPos.min, player.gridPos.min,DataKeys.AbilityKey.Freeze,gameContext.pieceAndTurnController,gameContext.boardModel);
            VisDebugWeightedList(items, enemy7.gridPos.min);
        });

        AddPause(8f);
        // Enemy2 shoots at Player3 while Player1 is downed and Player2 stealthed; neither may be a
        // weighted crit-fail target.
        NewTestCase("TestCritFail_dontTargetStealthedOrDowned", 1)
            .DisableEnemyAI()
            .SetCharacterClass(DataKeys.CharacterClass.Hunter)
            .CreatePiece(DataKeys.BoardPieceId.HeroHunter, TestTag.Tag.Player2)
            .CreatePiece(DataKeys.BoardPieceId.HeroHunter, TestTag.Tag.Player3)
            .CreatePiece(DataKeys.BoardPieceId.ElvenArcher, TestTag.Tag.Enemy2)
            .SetRndAlwaysReturnValue(0.0f);  //Override the random value generator .. for the Critical fail decision this is going to be Lower than always thus triggering the critical fail

        GetPiece(TestTag.Tag.Player1).Init() 
            .SetStatusEffect(DataKeys.EffectStateType.Downed, -1); // make player1 Downed

        GetPiece(TestTag.Tag.Player2).Init() 
            .SetStatusEffect(DataKeys.EffectStateType.Stealthed, -1); // make player2 Stealthed

        CustomFunc(delegate (TestContext context)
        {
            Piece enemy2 = GetPieceFromTag(TestTag.Tag.Enemy2);
            Piece player3 = GetPieceFromTag(TestTag.Tag.Player3);
            var weightedList = BoardPieceBehaviourHelper.CriticalFailController.DebugGetRandomList(enemy2, player3.gridPos.min, enemy2.gridPos.min, DataKeys.AbilityKey.EnemyArrowSnipe, gameContext.pieceAndTurnController, gameContext.boardModel);
            VisDebugWeightedList(weightedList, player3.gridPos.min);

            // Tile coordinates are where the test board places Player1 and Player2; a missing
            // entry also yields the default weight.
            context.AssertEQ(GetItemForTile(7, 5, ref weightedList).weigth, 0f, ""); // Assure the downed player1 is NOT weighted as a valid target for crit attack.
            context.AssertEQ(GetItemForTile(11, 6, ref weightedList).weigth, 0f, ""); // Assure the stealthed player2 is NOT weighted as a valid target for crit attack.
        });

        AddPause(8f);
    }

    /// <summary>
    /// Marks the target tile and every entry of the weighted list; each marker shows the entry
    /// weight "w", and "a" and "b" as the previous and current cumulative value divided by
    /// TotalWeight, so the span a..b is that entry's share of the roll. For weights 1, 3 with
    /// cumulative values 1, 4 and total 4, the second marker shows a0.25 and b1.
    /// </summary>
    void VisDebugWeightedList(Utils.WeightedRandom<BoardPieceBehaviourHelper.CriticalFailController.CritFailItem> list, Boardgame.Data.IntPoint2D target)
    {
        MarkTile(target,0.5f).SetTextAndColor("TARGET",new Color(0f, 0.5f, 0f));

        for (int i = 0, c = list.Count; i < c; i++)
        {
            var item = list.DebugGetFromIndex(i);

            TileMarker tileMarker = MarkTile(item.gridPos);

            // The first entry has no predecessor, so its span starts at 0.
            var a = i == 0 ? 0f : list.DebugGetFromIndex(i - 1).value / list.TotalWeight;
            var b = item.value / list.TotalWeight;

            string ab = "a" + FormatFloat(a) + "\nb" + FormatFloat(b);
            tileMarker.SetText("w" + FormatFloat(item.weigth) + "\n" + ab);

            // Entries of type Tile are plain tiles rather than pieces and are coloured red to tell
            // them apart.
            if (item.type == BoardPieceBehaviourHelper.CriticalFailController.CritFailTarget.Tile)
            {
                //this is a random target tile go red!
                tileMarker.SetColor(new Color(1f, 0.2f, 0f));
            }
        }
    }

    /// <summary>
    /// Linear search by grid coordinates; when no entry sits on the tile it returns a default
    /// CritFailItem, so a weight check on an absent tile still reads the default weight.
    /// </summary>
    BoardPieceBehaviourHelper.CriticalFailController.CritFailItem GetItemForTile(int x, int y, ref Utils.WeightedRandom<BoardPieceBehaviourHelper.CriticalFailController.CritFailItem> list)
    {
        for (int i = 0, c = list.Count; i < c; i++)
        {
            var item = list.DebugGetFromIndex(i);

            if (item.gridPos.x == x && item.gridPos.y == y)
                return item;
        }

        return new BoardPieceBehaviourHelper.CriticalFailController.CritFailItem();
    }

   

    /// <summary>
    /// Rounds to two decimals for the marker text, for example 0.3333 gives 0.33.
    /// </summary>
    string FormatFloat(float f)
    {
        return (Mathf.Round(f * 100f) / 100f).ToString();
    }

    TileMarker MarkTile(Boardgame.Data.IntPoint2D gridPos, float extraY = 0)
    {
        // The parent is looked up once from Player1 and cached, so markers share the board pieces'
        // parent and use the board's local tile positions.
        if (spawnParent == null)
        {
            var piece = GetPieceFromTag(TestTag.Tag.Player1);
            spawnParent = piece.GameObject.transform.parent;
        }

        Vector3 pos = gameContext.boardModel.GetLocalPosForTile(gridPos);
        pos.y += extraY;
        return Instantiate(debugTileMarker, pos, Quaternion.identity, spawnParent);
    }

    /// <summary>
    /// Queues the check as a test step, so it runs when the sequence reaches it, not when this
    /// method is called.
    /// </summary>
    void AssertPieceCannotDoActionThisTurn(TestTag.Tag tag)
    {
        CustomFunc(delegate (TestContext context)
        {
            Piece piece = GetPieceFromTag(tag);
            context.AssertTrue(piece.CannotDoActionsThisTurn(), "cannot do more actions this turn");
        });
    }

}
