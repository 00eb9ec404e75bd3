/*
 * Lifts the attacking piece, flies it above the ability's target tile and drops it there. Its
 * visual state switches at the start, in mid-air and on landing. Start height, target position,
 * flight time and whether a landing sound exists are captured when the sequence is built. The pose
 * switches, travel effect, sound and board update run later as nodes of the returned sequential
 * sequence. The piece is not turned first, fog is not revealed, no animator bools are changed, and
 * the travel effect is released right on landing. The grid position changes only after landing.
 * newVisualStateFlags needs at least three entries.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.BoardPiece;
using Boardgame.GameplayEffects;
using Boardgame.GameplayEffects.Sequences;
using Boardgame.PrefabRegistries;
using Boardgame.Sequence;
using DataKeys;
using UnityEngine;
using System.Diagnostics;
using Boardgame.Board;
using Boardgame.Data;
using Prototyping;

namespace Boardgame.BoardEntities.Effects
{
    public class TeleportToBattle : GameplayEffects.GameplaySequence
    {
        public enum FaceDirection { NORTH = 0, EAST = 1, SOUTH = 2, WEST = 3 }
        public FaceDirection targetFaceTile = FaceDirection.EAST;

        public ParticleSetting areaOfEffectParticles;
        public PieceVisualStateFlag[] newVisualStateFlags;
        
        [Header("Teleport animation settings")]
        public float startEffectDuration = 1.5f;
        public float endEffectDuration = 1f;
        public float pickUpHeight = 3f;
        public float pickUpDuration = 1f;
        public float dropDuration = 1f;

        [SerializeField]
        private SoundTriggerCollection onPieceLanded;

        [Range(0f, 1f)]
        public float airDurationMultiplier = 0.1f;
        
        internal override ISequenceNode BuildSequence(GameplayEffects.AbilityContext abilityContext, GameContext gameContext)
        {
            SequentialSequence sequence = new SequentialSequence();
            
            // The destination comes straight from the ability context, with no facing turn
            // beforehand.
            IntPoint2D targetTile = abilityContext.targetTile;
            sequence.AddSequence(TeleportSequence(abilityContext.attacker, targetTile, abilityContext, gameContext));
            
            return sequence;
        }
        

        private SequentialSequence TeleportSequence(Target target, IntPoint2D targetTile, GameplayEffects.AbilityContext abilityContext, GameContext gameContext, float waitTime = 0f)
        {
            SequentialSequence sequence = new SequentialSequence();
            // The first pose switch, followed by a fixed 0.8 s before the effect and the lift.
            sequence.AddSequence(new LambdaSequenceNode(() =>
            {
                var data = new ElvenKingSwitchStateData(newVisualStateFlags[0]);
                ElvenKingSwitchStateHelper.SwitchState(abilityContext.attacker.piece, data);
            }));
                
            sequence.AddSequence(new WaitSequenceNode(0.8f));
            
            
            // Read once at build time; the sound node is added only if the collection had a
            // trigger then.
            bool targetHasAudio = onPieceLanded.HasTrigger;
            
            Piece involvedPiece = target.piece;
            float hitFrame = target.pieceConfig.GetAnimationHitTime("Teleport");
            GameObject targetPieceGO = target.gameObject;
            
            float startHeight = targetPieceGO.transform.localPosition.y;
            Vector3 targetPosition = abilityContext.boardModel.GetLocalPosForTile(targetTile);
            Vector3 onAirTargetPosition = targetPosition + Vector3.up * pickUpHeight;
            // Flight time is tile distance times airDurationMultiplier, for example 5 tiles × 0.1
            // = 0.5 s; zero distance gives an instant glide.
            float totalMoveTime = IntPoint2D.Distance(involvedPiece.gridPos.min, targetTile) * airDurationMultiplier;

            Transform characterMid = target.pieceAssets.midTransform;
                
            RG.Log("Teleport", "Target end pos " + targetPosition);
            RG.Log("Teleport", "Move time " + totalMoveTime);
           

            // Replaced inside the effect lambda. The landing node reads the same captured
            // variable, so it releases the pooled object acquired at the start.
            PooledGameObject pooledMainVfx = new PooledGameObject();
            
            sequence.AddSequence(new LambdaSequenceNode(() =>
            {
                pooledMainVfx = AquireAndPlayParticleSystem(VFXRegistry.Instance.GetVFX((VFXId)DataKeys.VFXId.PbanishTeleportTravel), characterMid.transform, 1f);
            }));
            sequence.AddSequence(new WaitSequenceNode(waitTime));
            // The lift starts after the Teleport animation's hit time from the piece config.
            sequence.AddSequence(new WaitSequenceNode(hitFrame));

            // Lift by pickUpHeight with easing, pause 1 s, glide level to above the target, pause
            // 1 s.
            sequence.AddSequence(new TweenSequenceNode(LeanTween.moveLocalY(targetPieceGO, startHeight + pickUpHeight, pickUpDuration).setEase(LeanTweenType.easeOutQuint)));
            sequence.AddSequence(new WaitSequenceNode(1));
            sequence.AddSequence(new TweenSequenceNode(LeanTween.moveLocal(targetPieceGO, onAirTargetPosition, totalMoveTime)));
            sequence.AddSequence(new WaitSequenceNode(1));
            //Switch pose to sit down on throne
            sequence.AddSequence(new LambdaSequenceNode(() =>
            {
                var data = new ElvenKingSwitchStateData(newVisualStateFlags[1]);
                ElvenKingSwitchStateHelper.SwitchState(abilityContext.attacker.piece, data);
            }));

            // The drop lands at the tile's local position, which removes the lift height.
            sequence.AddSequence(new TweenSequenceNode(LeanTween.moveLocal(targetPieceGO, targetPosition, dropDuration)));
            
            // The effect release and the landing pose (flag 2) happen in the same node, right
            // after the drop.
            sequence.AddSequence(new LambdaSequenceNode(() =>
            {
                StartupSingleInstanceBehaviour<GameObjectPool>.Instance.ReleaseGameObject(pooledMainVfx);
                
                var data = new ElvenKingSwitchStateData(newVisualStateFlags[2]);
                ElvenKingSwitchStateHelper.SwitchState(abilityContext.attacker.piece, data);
            }));
            
            if(targetHasAudio)
            {
                sequence.AddSequence(new LambdaSequenceNode(() =>
                {
                    onPieceLanded.Play(targetPieceGO.transform, abilityContext.randomSeed);
                }));
            }
            
            sequence.AddSequence(new LambdaSequenceNode(() =>
            {
                // The board position and network update follow the landing sound node, so logic
                // sees the old tile until this point.
                involvedPiece.gridPos = involvedPiece.gridPos.GetMoveTo(targetTile);
                GameplayEffects.GameplaySequence.OnPieceUpdatedPosition(target.piece.networkID, targetTile);
            }));
            
            return sequence;
        }
    }
}
