/*
 * Resolves interactions between a piece's status effects after an effect is added.
 * CheckForEffectCombinatorics looks up the owner piece, returning when it is missing. It then runs
 * four checks in a fixed order: wet plus overcharge, corrupted rage plus wet, clearing effects
 * under invincibility, and grab blocking. The first three test the activeEffects list the caller
 * passed. The grab check reads the piece's current state instead.
 */
using System.Collections.Generic;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using DataKeys;

public class StatusEffectCombinatoric
{
    readonly DamageTag[] WetOverloadDamageTags = { DamageTag.Unblockable };
    const int WetOverloadDamage = 1;

    public void CheckForEffectCombinatorics(List<EffectStateType> activeEffects, EffectStateType lastAddedEffect, int ownerPieceId)
    {
        StatusEffect.pieceAndTurnController.TryGetPiece(ownerPieceId, out Piece piece, PieceAndTurnController.SearchPiece.All);
        if (piece == null) { return; }

        CheckForWetOverloadInteraction(piece, activeEffects);
        CheckForCorruptionInteraction(piece, activeEffects);
        ClearNegativeEffectsOnInvincibility(piece, activeEffects, lastAddedEffect);
        CheckForGrabBlockingEffects(piece);
    }

    void CheckForWetOverloadInteraction(Piece piece, List<EffectStateType> activeEffects)
    {
        
        if (activeEffects.Contains(EffectStateType.Wet) && activeEffects.Contains(EffectStateType.Overcharge))
        {
            // Use OverkillController from StatusEffect, because triggerring overkill animation will call into this function creating a recursion loop
            Damage.DealDamage(piece, new Damage(WetOverloadDamage, WetOverloadDamageTags), piece.gridPos.min, StatusEffect.pieceAndTurnController, StatusEffect.boardModel, StatusEffect.overkillController, null);
            // Consumes both triggering effects and replaces them with Stunned and Discharge,
            // passing -1 as the second argument to EnableEffectState.
            piece.DisableEffectState(EffectStateType.Wet);
            piece.DisableEffectState(EffectStateType.Overcharge);
            piece.EnableEffectState(EffectStateType.Stunned, -1);
            piece.EnableEffectState(EffectStateType.Discharge, -1);
        }
    }

    void CheckForCorruptionInteraction(Piece piece, List<EffectStateType> activeEffects)
    {
        if (activeEffects.Contains(EffectStateType.CorruptedRage) && activeEffects.Contains(EffectStateType.Wet))
        {
            // Consumes both effects and resets the bonus corruption damage stat to 0.
            piece.DisableEffectState(EffectStateType.CorruptedRage);
            piece.DisableEffectState(EffectStateType.Wet);
            piece.SetStatAbsoluteValue(Stats.Type.BonusCorruptionDamage, 0);
        }
    }

    void ClearNegativeEffectsOnInvincibility(Piece piece, List<EffectStateType> activeEffects, EffectStateType lastAddedEffect)
    {
        //If piece is invincible, remove all negative effects
        if (piece.IsImmuneToDamage())
        {
            // Each effect that invincibility blocks and that appears in activeEffects is disabled.
            // The one exception is an effect that is also in effectsImmuneToDamage and was the one
            // just added; that effect stays.
            foreach (var effectType in StatusEffectsConfig.effectsBlockedByInvincibility)
            {
                if (activeEffects.Contains(effectType))
                {
                    bool disableEffect = true;
                    //Do not disable effect if it is fireshield and it was just added. This is so the shield can block the burning effect
                    foreach (var immuneEffectType in StatusEffectsConfig.effectsImmuneToDamage)
                    {
                        if (immuneEffectType == effectType && lastAddedEffect == effectType)
                        {
                            disableEffect = false;
                            break;
                        }
                    }

                    if (disableEffect)
                    {
                        piece.DisableEffectState(effectType);
                    }
                }
            }
        }
    }

    void CheckForGrabBlockingEffects(Piece piece)
    { 
        // If CC effects => do not allow grab
        bool shouldBlock = piece.HasAnyEffectState(StatusEffectsConfig.effectsPreventingPieceGrab);

        // Should be BaseBoardPieceMiniature, but how NVR does it, is on the BaseBoardPiece, so target that instead. 
        if (piece.GameObject.TryGetComponent(out Boardgame.BoardPiece.BaseGrabbableMiniature blocker))
        {
            // Pieces without a BaseGrabbableMiniature component are left unchanged.
            if (shouldBlock)
            {
                blocker.DisableGrabbing();
            }
            else
            {
                blocker.EnableGrabbing();
            }
        }
    }
}
