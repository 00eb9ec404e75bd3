/*
 * Registers three BrainTest cases for AvoidElvenKingAttacksBehaviour on a
 * SellswordArbalestierActive piece (Enemy1) next to a BossTown piece at (1,1). Each case places
 * the pieces, links Enemy1's memory to Player1 through SetPieceAssociatedPiece, and ends turns
 * until Enemy1 acts. A CustomFunc then builds a fixture, wakes the piece, plans and creates the
 * plan, and asserts on the events. The cases differ in the boss's status effect, the
 * MadElvenKingHandLeft pieces with BossHandSmashState, and Enemy1's move range.
 */
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using static Boardgame.BoardEntities.Stats;
using Boardgame.Data;
using Boardgame.SerializableEvents;
using Boardgame.Testing;
using Boardgame.Testing.Impl;

using UnityEngine;
using Utils;

public class TestAIDodgeElvenKing : MonoBehaviour
{
	/// <summary>
	/// The lookup runs inside CustomFunc, so pieces are found by position when the test step
	/// executes, after the positions have been set. The piece at piecePos gets a single associated
	/// piece: the one at associatedPos.
	/// </summary>
	void SetPieceAssociatedPiece(IntPoint2D piecePos, IntPoint2D associatedPos) {
		BrainTest.CustomFunc(delegate(TestContext context) {
			Piece piece = BrainTest.gameContext.pieceAndTurnController.FindPieceWithPosition(piecePos);
			Piece assciatedPiece = BrainTest.gameContext.pieceAndTurnController.FindPieceWithPosition(associatedPos);
			piece.pieceAI.memory.SetAssociatedPieces(new int[] { assciatedPiece.networkID });
		});
	}

	public void Awake()
	{

		// Case 1: KingShockwaveCharge is set to -1 on the boss, and hands with BossHandSmashState
		// sit at (1,3), (1,6) and (1,9) around Enemy1 at (0,6), with move range 4.
		BrainTest.NewTestCase("SellswordArbalestier_SurroundedByUndodgeableDangerousAttack_SellswordsCancelsTheDodgeBehaviourOpeningUpForAnotherBehaviourInstead", 1)
			.SetCharacterClass(DataKeys.CharacterClass.Assassin)
			.CreatePiece(DataKeys.BoardPieceId.SellswordArbalestierActive, TestTag.Tag.Enemy1)
			.CreatePiece(DataKeys.BoardPieceId.BossTown, TestTag.Tag.Enemy2)
			.CreatePiece(DataKeys.BoardPieceId.MadElvenKingHandLeft, TestTag.Tag.Enemy3)
			.CreatePiece(DataKeys.BoardPieceId.MadElvenKingHandLeft, TestTag.Tag.Enemy4)
			.CreatePiece(DataKeys.BoardPieceId.MadElvenKingHandLeft, TestTag.Tag.Enemy5)
			.DisableEnemyAI()
			.SetRndAlwaysReturnValue(0f)
			;

		IntPoint2D associatedPos = new IntPoint2D(0, 6);
		IntPoint2D mainPos = new IntPoint2D(0, 0);
		BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(mainPos);
		BrainTest.GetPiece(TestTag.Tag.Enemy1).Init()
			.SetPosition(associatedPos)
			.SetStat(Stats.Type.MoveRange, 4)
			;
		BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(1, 1)
			.SetStatusEffect(DataKeys.EffectStateType.KingShockwaveCharge, -1);
		BrainTest.GetPiece(TestTag.Tag.Enemy3).Init().SetPosition(1, 3)
			.SetStatusEffect(DataKeys.EffectStateType.BossHandSmashState, 1)
			;
		BrainTest.GetPiece(TestTag.Tag.Enemy4).Init().SetPosition(1, 6)
			.SetStatusEffect(DataKeys.EffectStateType.BossHandSmashState, 1)
			;
		BrainTest.GetPiece(TestTag.Tag.Enemy5).Init().SetPosition(1, 9)
			.SetStatusEffect(DataKeys.EffectStateType.BossHandSmashState, 1)
			;
		// Enemy1 at (0,6) is linked to Player1 at (0,0). The call passes the positions as values,
		// so later reassignments of mainPos and associatedPos do not change this link.
		SetPieceAssociatedPiece(associatedPos, mainPos);


		BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);

		BrainTest.CustomFunc(delegate (TestContext context) {
			TestAI.BehaviourTestFixture fixture = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, new Boardgame.BoardEntities.AI.AvoidElvenKingAttacksBehaviour());
			fixture.WakeUpPiece();
			fixture.PlanNextAction();
			fixture.CreatePlan();

			// An empty plan together with a score of -1 is what this case expects. The behaviour
			// plans no action here.
			context.AssertEQ(fixture.events.Length, 0, "");
			context.AssertTrue(fixture.CurrentScore == -1, "");
		});



        // Case 2: the boss has no status effect and the same three hands stand on column 1. Enemy1
        // starts at (1,2), next to Player1 at (0,1).
        BrainTest.NewTestCase("SellswordArbalestier_HarmlessElvenKingAndATonOfHandsCoveringTheMapExceptAreaCloseToKing_SellswordsStaysCloseToTheKing", 1)
			.SetCharacterClass(DataKeys.CharacterClass.Assassin)
            .CreatePiece(DataKeys.BoardPieceId.SellswordArbalestierActive, TestTag.Tag.Enemy1)
            .CreatePiece(DataKeys.BoardPieceId.BossTown, TestTag.Tag.Enemy2)
            .CreatePiece(DataKeys.BoardPieceId.MadElvenKingHandLeft, TestTag.Tag.Enemy3)
            .CreatePiece(DataKeys.BoardPieceId.MadElvenKingHandLeft, TestTag.Tag.Enemy4)
            .CreatePiece(DataKeys.BoardPieceId.MadElvenKingHandLeft, TestTag.Tag.Enemy5)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0f)
            ;
		
        // Locals from case 1 are reused. Each SetPieceAssociatedPiece call keeps the values it was
        // given.
        mainPos = new IntPoint2D(0, 1);
        associatedPos = new IntPoint2D(1, 2);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(mainPos);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init()
            .SetPosition(associatedPos)
            .SetStat(Stats.Type.MoveRange, 4)
            ;
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(1, 1);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).Init().SetPosition(1, 3)
            .SetStatusEffect(DataKeys.EffectStateType.BossHandSmashState, 1)
            ;
        BrainTest.GetPiece(TestTag.Tag.Enemy4).Init().SetPosition(1, 6)
            .SetStatusEffect(DataKeys.EffectStateType.BossHandSmashState, 1)
            ;
        BrainTest.GetPiece(TestTag.Tag.Enemy5).Init().SetPosition(1, 9)
            .SetStatusEffect(DataKeys.EffectStateType.BossHandSmashState, 1)
            ;
        SetPieceAssociatedPiece(associatedPos, mainPos);


        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);

        BrainTest.CustomFunc(delegate (TestContext context) {
            TestAI.BehaviourTestFixture fixture = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, new Boardgame.BoardEntities.AI.AvoidElvenKingAttacksBehaviour());
            fixture.WakeUpPiece();
            fixture.PlanNextAction();
            fixture.CreatePlan();

            // The expected plan is exactly one Move followed by one EndAction.
            context.AssertEQ(fixture.events.Length, 2, "");
            context.AssertEQ(fixture.events[0].type, SerializableEvent.Type.Move, "");
            context.AssertEQ(fixture.events[1].type, SerializableEvent.Type.EndAction, "");

            
            IntPoint2D targetPos = ((SerializableEventMove)fixture.events[0]).targetTile;
            // Enemy1 starts at y = 2, so y < 2 means it moved to row 0 or 1, toward the boss at
            // (1,1) and Player1 at (0,1). It stays away from the hands further up column 1.
            context.AssertTrue(targetPos.y < 2, "");
        });



        // Case 3: no hands. The boss has KingShockwaveCharge 1, and Enemy1 gets move range 100, so
        // any tile on the board is reachable.
        BrainTest.NewTestCase("SellswordArbalestier_AssociatedPlayerAndElvenKingAboutToFireOffShockwave_SellswordsPrioritiesesRunningFromTheShockwaveOverStickingCloseToThePlayer", 1)
            .SetCharacterClass(DataKeys.CharacterClass.Assassin)
            .CreatePiece(DataKeys.BoardPieceId.SellswordArbalestierActive, TestTag.Tag.Enemy1)
            .CreatePiece(DataKeys.BoardPieceId.BossTown, TestTag.Tag.Enemy2)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0f)
            ;
        
        mainPos = new IntPoint2D(0, 1);
        associatedPos = new IntPoint2D(1, 2);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(mainPos);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init()
            .SetPosition(associatedPos)
            .SetStat(Stats.Type.MoveRange, 100)
            ;
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(1, 1)
            .SetStatusEffect(DataKeys.EffectStateType.KingShockwaveCharge, 1);
        SetPieceAssociatedPiece(associatedPos, mainPos);


        BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
        // A one-step pause is added after the turn changes, before the planning step runs.
        BrainTest.AddPause(1);

        BrainTest.CustomFunc(delegate (TestContext context) {
            TestAI.BehaviourTestFixture fixture = TestAI.SetupTestFixture(TestTag.Tag.Enemy1, new Boardgame.BoardEntities.AI.AvoidElvenKingAttacksBehaviour());
            fixture.WakeUpPiece();
            fixture.PlanNextAction();
            fixture.CreatePlan();

            context.AssertEQ(fixture.events.Length, 2, "");
            context.AssertEQ(fixture.events[0].type, SerializableEvent.Type.Move, "");
            context.AssertEQ(fixture.events[1].type, SerializableEvent.Type.EndAction, "");


            // The shockwave's area-of-effect range is read from the ability definition, so the
            // assertion follows that data and is not hard-coded.
            Ability shockwaveAbility = AbilityFactory.GetAbility(DataKeys.AbilityKey.BossShockwave);

            IntPoint2D targetPos = ((SerializableEventMove)fixture.events[0]).targetTile;
            // Chessboard distance is max(|dx|, |dy|). For example, a target at (1,5) is max(0, 4)
            // = 4 from the boss at (1,1), and it passes only if 4 exceeds the shockwave range.
            context.AssertTrue(IntPoint2D.ChessboardDistance(targetPos, new IntPoint2D(1, 1)) > shockwaveAbility.areaOfEffectRange, "");
        });
    }
}
