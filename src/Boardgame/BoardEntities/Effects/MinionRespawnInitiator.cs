/*
 * Starts a respawn for the piece linked to the attacker. It enables RespawnCounter with -1 on the
 * associated piece found in the attacker's AI memory, then resets the attacker's experience. This
 * happens at build time, not when the sequence runs. Any exception is logged as a warning, and a
 * 0.1 s wait is still returned.
 */
using Boardgame.GameplayEffects;
using Boardgame.Sequence;
using DataKeys;
using UnityEngine.Assertions;

namespace Boardgame.BoardEntities.Effects
{
    public class MinionRespawnInitiator : GameplayEffects.GameplaySequence
    {
        internal override ISequenceNode BuildSequence(GameplayEffects.AbilityContext abilityContext, GameContext gameContext)
        {
            GameplayEffects.Target target = abilityContext.attacker;
            
            try
            {
                Piece key = abilityContext.pieceAndTurnController.GetPiece(target.piece.pieceAI.memory.AssociatedPiece, PieceAndTurnController.SearchPiece.All);
                key.EnableEffectState(EffectStateType.RespawnCounter, -1);
                MinionHelper.ResetExperience(target.piece, gameContext.pieceAndTurnController);
            }
            catch
            {
                UnityEngine.Debug.LogWarning("AssociatedPiece to Warlock Pet NOT FOUND!");
            }

            return new WaitSequenceNode(0.1f);
        }
    }
}
