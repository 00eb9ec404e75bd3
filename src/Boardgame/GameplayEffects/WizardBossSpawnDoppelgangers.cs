using System;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using UnityEngine;

namespace Boardgame.GameplayEffects
{
    /// <summary>
    /// Brings every doppelganger wizard in line with the original's health and look. The original
    /// is the WizardBoss piece without the WizardDoppelganger state.
    /// </summary>
    public class WizardBossSpawnDoppelgangers : CustomSpellSequenceHitEffect
    {
        public override Sequence.ISequenceNode OnHitSequence(Ability ability, AbilityContext abilityContext, GameContext gameContext)
        {
            return new Sequence.LambdaSequenceNode(() =>
            {
                // FindFirstPiece returns the first match only. If more than one wizard lacked the
                // doppelganger state, the others would also be handled as originals and skipped.
                var canonicalWizard = gameContext.pieceAndTurnController.FindFirstPiece(
                    wiz => wiz.boardPieceId == DataKeys.BoardPieceId.WizardBoss &&
                           !wiz.HasEffectState(DataKeys.EffectStateType.WizardDoppelganger));

                if (canonicalWizard == null)
                {
                    Prototyping.RG.LogWarn("Original wizard not found in WizardBossSpawnDoppelgangers");
                    return;
                }
                                
                // Dead copies are included as well, so they too take on the original's health and
                // view.
                foreach (var piece in gameContext.pieceAndTurnController.Pieces(includeInactivePieces: true))
                {
                    if(piece.boardPieceId != DataKeys.BoardPieceId.WizardBoss)
                        continue;

                    if(!piece.HasEffectState(DataKeys.EffectStateType.WizardDoppelganger))
                        continue;
                    
                    // This is a doppelganger wizard. Synchronize stats
                    piece.effectSink.TrySetStatScaled(Stats.Type.Health, canonicalWizard.GetHealth());
                    
                    // Sync its appearance
                    piece.effectSink.ReplaceViewWith(canonicalWizard);

                    // Update fog: when a piece is revealed through this custom hit effect it doesn't take
                    // care of the fog correctly we have to force the unhinding manually
                    piece.GetPieceFogOfWar().OnRevealed();
                    
                }
            });
        }
    }
}
