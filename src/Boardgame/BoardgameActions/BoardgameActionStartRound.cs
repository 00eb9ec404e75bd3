/*
 * Sets up the start of a round. A single lambda node, run later, rescales every piece's
 * auto-balancing by the current count of player pieces and plays a laugh for each invisible
 * WizardBoss. The PVP branch runs at once, during construction. It plays a countdown line when
 * three, two or one rounds are left and, on the configured sudden-death round, gives each player
 * piece the configured effect.
 */
using Boardgame.Audio;
using Boardgame.BoardEntities;
using Boardgame.Sequence;
using Utils;
namespace Boardgame.BoardgameActions
{
    public class BoardgameActionStartRound : BoardgameAction
    {
        public BoardgameActionStartRound(GameContext gameContext, int randomSeed)
        {
            AddSequence(new LambdaSequenceNode(() =>
            {
                var numPlayers = gameContext.pieceAndTurnController.GetNumberOfPlayerPieces();
                Prototyping.RG.Log("AutoBalance", "------ AutoBalance for num players: " + numPlayers);
                foreach (Piece piece in gameContext.pieceAndTurnController.Pieces())
                {
                    piece.ModifyAutoBalancing(numPlayers);
                    if (piece.boardPieceId == DataKeys.BoardPieceId.WizardBoss && piece.HasEffectState(DataKeys.EffectStateType.Invisible))
                        MotherbrainAudio.WizardBossLaugh(piece.GameObject.transform, randomSeed);
                }
            }));

            if (GameHub.GetGameMode == GameHub.GameMode.PVP)
            {
                // Example: with 10 rounds configured and CurrentRound 8, roundsLeft is 2 and the
                // two-rounds-left line plays. Any value other than 1 to 3 plays nothing.
                int roundsLeft = PVPGameConfiguration.Instance.NumberOfRounds - gameContext.pieceAndTurnController.CurrentRound;
                if (roundsLeft == 3)
                {
                    MotherbrainAudio.PVPPlayThreeRoundsLeft(randomSeed);
                }
                else if (roundsLeft == 2)
                {
                    MotherbrainAudio.PVPPlayTwoRoundsLeft(randomSeed);
                }
                else if (roundsLeft == 1)
                {
                    MotherbrainAudio.PVPPlayOneRoundLeft(randomSeed);
                }  
                
                if (gameContext.pieceAndTurnController.CurrentRound == PVPGameConfiguration.Instance.SuddenDeathTurn)
                {
                    foreach (var pcs in gameContext.pieceAndTurnController.GetPlayerPieces())
                    {
                        pcs.effectSink.AddStatusEffect(PVPGameConfiguration.Instance.SuddenDeathEffectType, roundsLeft, true);

                        // A downed player piece that holds a HealingPotion consumes it here, and a
                        // use-ability event is sent with its own tile as both origin and target.
                        if (pcs.IsDowned() && pcs.inventory.TryConsumeAbility(DataKeys.AbilityKey.HealingPotion))
                        {
                            gameContext.serializableEventQueue.SendResponseEvent(new SerializableEvents.SerializableEventUseAbility(
                                pcs.networkID, pcs.gridPos.min, DataKeys.AbilityKey.HealingPotion, pcs.gridPos.min));
                        }
                    }
                }
            }
        }
    }
}
