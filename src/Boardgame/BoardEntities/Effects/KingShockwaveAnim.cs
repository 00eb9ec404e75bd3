/*
 * Animates the king piece for a shockwave in one of two modes chosen by hunkerDown. Hunker down
 * waits 1 s and sets the first visual flag directly. The other mode switches to a compound of the
 * first flag and the current state and holds it for 4.5 s. It then switches to the second flag,
 * clears KingShockwaveCharge, plays per-tile shockwave effects that ripple out by distance, and
 * ends with 3 s of waits. The tile effects come from the BossShockwave ability's area, computed
 * when the sequence is built.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.BoardPiece;
using Boardgame.GameplayEffects;
using Boardgame.Sequence;
using DataKeys;
using UnityEngine;
using Boardgame.Board;
using Boardgame.Data;

namespace Boardgame.BoardEntities.Effects
{
    public class KingShockwaveAnim : GameplayEffects.GameplaySequence
    {
        public PieceVisualStateFlag[] newVisualStateFlags;
        public bool hunkerDown;
        internal override ISequenceNode BuildSequence(GameplayEffects.AbilityContext abilityContext, GameContext gameContext)
        {
            SequentialSequence sequence = new SequentialSequence();
            
            sequence.AddSequence(AnimSequence(abilityContext, gameContext));

            return sequence;
        }
        
        
        private SequentialSequence AnimSequence(GameplayEffects.AbilityContext abilityContext, GameContext gameContext)
        {
            SequentialSequence sequence = new SequentialSequence();

            var piece = abilityContext.attacker.piece;
            
            // This branch only needs newVisualStateFlags[0]; the other branch also reads index 1.
            if(hunkerDown)
            {
                sequence.AddSequence(new WaitSequenceNode(1));
                

                sequence.AddSequence(new LambdaSequenceNode(() =>
                {
                    //We apply only the first state since vertical axis will always be the default for the King
                    var data = new ElvenKingSwitchStateData(newVisualStateFlags[0]);
                    ElvenKingSwitchStateHelper.SwitchState(piece, data);
                }));
            }
            else
            {
                ParallelSequence hitEffectSequences = new ParallelSequence();

                // With no effect id set, no tile nodes are added to hitEffectSequences.
                if(tileParticleAOE.vfxId != VFXId.None)
                {
                    // The area is computed from the piece's position at build time, so moving the
                    // piece during the earlier waits does not shift the effects.
                    Ability ability = AbilityFactory.GetAbility(AbilityKey.BossShockwave);
                    var targetTileAreaOfEffect = ability.CreateAreaOfEffect(
                        piece.gridPos.min, piece.gridPos, 
                        gameContext.pieceAndTurnController, gameContext.boardModel, 
                        piece.Team, false);
                    
                    (targetTileAreaOfEffect).ForEachMove((tile, action, dist) =>
                    {
                        var tileSequence = new SequentialSequence();
                        // Staggers each tile by its distance: a tile at distance 4 starts 4 ×
                        // 0.075 = 0.3 s after the group begins, which gives an outward ripple.
                        tileSequence.AddSequence(new WaitSequenceNode(dist * 0.075f));

                        tileSequence.AddSequence(new LambdaSequenceNode(() =>
                        {
                            Vector3 p = gameContext.boardModel.GetLocalPosForTile(tile);
                            tileParticleAOE.vfxId.Play(p);
                        }));

                        hitEffectSequences.AddSequence(tileSequence);
                    });
                }
                    
                
                // The compound flag merges flag 0 with the piece's visual state data as it is read
                // when this node runs.
                sequence.AddSequence(new LambdaSequenceNode(() =>
                {
                    var data = new ElvenKingSwitchStateData(ElvenKingSwitchStateHelper.GetCompoundVisualStateFlag(newVisualStateFlags[0], piece.PieceVisualState.data));
                    ElvenKingSwitchStateHelper.SwitchState(piece, data);
                }));

                sequence.AddSequence(new WaitSequenceNode(4.5f));

                sequence.AddSequence(new LambdaSequenceNode(() =>
                {
                    var data = new ElvenKingSwitchStateData(newVisualStateFlags[1]);
                    ElvenKingSwitchStateHelper.SwitchState(piece, data);

                    // The charge state is cleared together with the release pose, after the 4.5 s
                    // hold.
                    piece.DisableEffectState(EffectStateType.KingShockwaveCharge);
                }));
                sequence.AddSequence(new WaitSequenceNode(0.3f));

                // The tile sequences run in parallel from here, each delayed by its own distance.
                sequence.AddSequence(hitEffectSequences);
                
                sequence.AddSequence(new WaitSequenceNode(0.5f));

                sequence.AddSequence(new WaitSequenceNode(2.5f));
            }
                
            return sequence;
        }
    }
}
