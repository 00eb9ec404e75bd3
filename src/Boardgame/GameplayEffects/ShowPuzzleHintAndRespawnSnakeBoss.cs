/*
 * Plays the desert boss hint: it records the DesertBossClueTriggered special event and returns the
 * sequence built by WizardBossBehaviour.DesertBossHint.
 */
using Boardgame.Board;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.AI;
using Boardgame.BoardPiece;
using Boardgame.Data;
using Boardgame.GameplayEffects.Sequences;
using Boardgame.PrefabRegistries;
using Boardgame.Sequence;
using UnityEngine;

namespace Boardgame.GameplayEffects
{
    public class ShowPuzzleHintAndRespawnSnakeBoss : GameplaySequence
    {
        internal override ISequenceNode BuildSequence(
            AbilityContext abilityContext,
            GameContext gameContext)
        {
            // The event is tracked when the sequence is built, not when it plays.
            MotherTracker.TrackSpecialEvent(MotherTracker.SpecialEvent.DesertBossClueTriggered);
            return WizardBossBehaviour.DesertBossHint(gameContext.pieceAndTurnController, gameContext.boardModel, abilityContext.Random);
        }
    }
}
