/*
 * Runs the HeavensFury ability twice against the same board: once with dice outcome None and once
 * with Crit, each in a fresh test case. Each case has a Hunter player and seven enemies at 12
 * health, with enemy AI off. Before each ability use, a queued command swaps the random factory
 * for a fixed-seed generator. Afterwards, every piece's health is logged and then asserted, so the
 * two runs differ only in player health and dice outcome.
 */
using DataKeys;
using Boardgame.Testing.Impl;

public class TestGodsFury : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Builds one log string for the player and seven enemy tags. Any exception from looking up a
    /// piece or reading its health becomes a fallback line, so one missing piece does not stop the
    /// rest from being logged.
    /// </summary>
    void LogPiecesHealth(TestContext context)
    {
        UnityEngine.Debug.Log("------------------------------");
        TestTag.Tag[] pieces = new TestTag.Tag[] {
            TestTag.Tag.Player1,
            TestTag.Tag.Enemy1,
            TestTag.Tag.Enemy2,
            TestTag.Tag.Enemy3,
            TestTag.Tag.Enemy4,
            TestTag.Tag.Enemy6,
            TestTag.Tag.Enemy7,
            TestTag.Tag.Enemy8
        };

        var healthLog = "";
        for(int i = 0; i < pieces.Length; i++)
        {
            try
            {
            var p = Boardgame.Testing.BrainTest.GetPieceFromTag(pieces[i]);
            healthLog +=  pieces[i].ToString() + ", hp: " + p.GetHealth().ToString()+ "\n";
            } catch(System.Exception)
            {
            healthLog +=  pieces[i].ToString() + ", can't check piece, likely dead\n";

            }
        }

        UnityEngine.Debug.Log(healthLog);
    }
    public void Awake()
    {
        var pConfig = Boardgame.Testing.BrainTest.ConfigurePieceConfigDTO()
            .SetupEnemy()
            .SetStartHealth(12);

        Boardgame.Testing.BrainTest.NewTestCase("TestGodsFury", 1)
            .DisableEnemyAI()
            .SetCharacterClass(DataKeys.CharacterClass.Hunter)
            .CreatePiece(pConfig, TestTag.Tag.Enemy1)
            .CreatePiece(pConfig, TestTag.Tag.Enemy2)
            .CreatePiece(pConfig, TestTag.Tag.Enemy3)
            .CreatePiece(pConfig, TestTag.Tag.Enemy4)
            .CreatePiece(pConfig, TestTag.Tag.Enemy6)
            .CreatePiece(pConfig, TestTag.Tag.Enemy7)
            .CreatePiece(pConfig, TestTag.Tag.Enemy8);
            
        Boardgame.Testing.BrainTest.GetPiece(TestTag.Tag.Player1).Init()
            .SetHealth(7);

        Boardgame.Testing.BrainTest.CurrentPiece().AssertIsPiece(TestTag.Tag.Player1);
        
        Boardgame.Testing.BrainTest.CustomFunc(new PieceTestCommand((context) => {
            // The factory ignores its seed argument and returns a generator seeded with 99. Any
            // random rolls during the ability therefore repeat from run to run.
            Utils.Rnd.SetFactory((seed) => {
                return new Utils.RandomWithControlledSeed(99);
            });
        }));
        
        // The target is BrainTest.N * 3 with no dice modifier. The crit case below changes only
        // this outcome and the player's health.
        Boardgame.Testing.BrainTest.CurrentPiece().Action1().UseAbility(AbilityKey.HeavensFury, Boardgame.Testing.BrainTest.N * 3, Dice.Outcome.None);
        Boardgame.Testing.BrainTest.CustomFunc(new PieceTestCommand(LogPiecesHealth));

        // The player keeps 7 health, and Enemy1, Enemy7 and Enemy8 keep 12. Enemy2, Enemy3 and
        // Enemy6 lose 6 each, going from 12 to 6, while Enemy4 loses 9 and drops to 3.
        Boardgame.Testing.BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(7);
        Boardgame.Testing.BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(12);
        Boardgame.Testing.BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(6);
        Boardgame.Testing.BrainTest.GetPiece(TestTag.Tag.Enemy3).AssertHasHealth(6);
        Boardgame.Testing.BrainTest.GetPiece(TestTag.Tag.Enemy4).AssertHasHealth(3);
        Boardgame.Testing.BrainTest.GetPiece(TestTag.Tag.Enemy6).AssertHasHealth(6);
        Boardgame.Testing.BrainTest.GetPiece(TestTag.Tag.Enemy7).AssertHasHealth(12);
        Boardgame.Testing.BrainTest.GetPiece(TestTag.Tag.Enemy8).AssertHasHealth(12);

        Boardgame.Testing.BrainTest.AddPause(1);


        //------------
        //Crit
        
        Boardgame.Testing.BrainTest.NewTestCase("TestGodsFury-CriticalHit", 1)
            .DisableEnemyAI()
            .SetCharacterClass(DataKeys.CharacterClass.Hunter)
            .CreatePiece(pConfig, TestTag.Tag.Enemy1)
            .CreatePiece(pConfig, TestTag.Tag.Enemy2)
            .CreatePiece(pConfig, TestTag.Tag.Enemy3)
            .CreatePiece(pConfig, TestTag.Tag.Enemy4)
            .CreatePiece(pConfig, TestTag.Tag.Enemy6)
            .CreatePiece(pConfig, TestTag.Tag.Enemy7)
            .CreatePiece(pConfig, TestTag.Tag.Enemy8);
            
        Boardgame.Testing.BrainTest.GetPiece(TestTag.Tag.Player1).Init()
            .SetHealth(9);

        Boardgame.Testing.BrainTest.CurrentPiece().AssertIsPiece(TestTag.Tag.Player1);
        
        Boardgame.Testing.BrainTest.CustomFunc(new PieceTestCommand((context) => {
            Utils.Rnd.SetFactory((seed) => {
                return new Utils.RandomWithControlledSeed(99);
            });
        }));
        
        // Same call as the first case, but with Dice.Outcome.Crit.
        Boardgame.Testing.BrainTest.CurrentPiece().Action1().UseAbility(AbilityKey.HeavensFury, Boardgame.Testing.BrainTest.N * 3, Dice.Outcome.Crit);
        Boardgame.Testing.BrainTest.CustomFunc(new PieceTestCommand(LogPiecesHealth));

        Boardgame.Testing.BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(9);
        Boardgame.Testing.BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(12);
        // Under a crit, Enemy2, Enemy3 and Enemy6 lose 8 each, going from 12 to 4. Enemy4 is
        // expected to die, and the untouched enemies stay at 12.
        Boardgame.Testing.BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(4);
        Boardgame.Testing.BrainTest.GetPiece(TestTag.Tag.Enemy3).AssertHasHealth(4);
        Boardgame.Testing.BrainTest.GetPiece(TestTag.Tag.Enemy4).AssertIsDead();
        Boardgame.Testing.BrainTest.GetPiece(TestTag.Tag.Enemy6).AssertHasHealth(4);
        Boardgame.Testing.BrainTest.GetPiece(TestTag.Tag.Enemy7).AssertHasHealth(12);
        Boardgame.Testing.BrainTest.GetPiece(TestTag.Tag.Enemy8).AssertHasHealth(12);

        Boardgame.Testing.BrainTest.AddPause(1);

    }
}
