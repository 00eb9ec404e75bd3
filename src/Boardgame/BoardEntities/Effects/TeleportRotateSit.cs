/*
 * Turns the attacking piece toward a neighbouring tile chosen by targetFaceTile, then teleports it
 * to the ability's target tile and settles it into a sitting pose. The teleport lifts the piece,
 * flies it above the target tile and drops it there. Start height, target position, flight time
 * and whether a landing sound plays are captured when the sequence is built. The pose switches,
 * effects and board update run later as nodes of the returned sequential sequence. The grid
 * position changes and the update is announced only after landing, so board logic sees the old
 * tile during the animation. newVisualStateFlags must hold at least three entries.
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
    public class TeleportRotateSit : GameplayEffects.GameplaySequence
    {
        /// <summary>
        /// Each value maps to a one-tile offset from the attacker: NORTH +y, EAST +x, SOUTH -y,
        /// WEST -x.
        /// </summary>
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
            
            // Starts from the attacker's current tile; for example, a piece at (3,5) facing EAST
            // turns toward (4,5).
            IntPoint2D targetFaceTilePos = abilityContext.attacker.piecePosition;
            switch(targetFaceTile)
            {
                case FaceDirection.NORTH:
                    targetFaceTilePos += new IntPoint2D(0 ,1);
                    break;
                case FaceDirection.SOUTH:
                    targetFaceTilePos += new IntPoint2D(0 ,-1);
                    break;
                case FaceDirection.EAST:
                    targetFaceTilePos += new IntPoint2D(1 ,0);
                    break;
                case FaceDirection.WEST:
                    targetFaceTilePos += new IntPoint2D(-1 ,0);
                    break;
            }
            // Added before the teleport steps, so turning toward the chosen tile comes ahead of
            // the lift-off.
            RotatePieceTowardsPointSequence rotateSequence = new RotatePieceTowardsPointSequence(gameContext, abilityContext.attacker.gameObject, targetFaceTilePos, Mathf.PI);
            sequence.AddSequence(rotateSequence);

            IntPoint2D targetTile = abilityContext.targetTile;
            

            sequence.AddSequence(TeleportSequence(abilityContext.attacker, targetTile, abilityContext, gameContext));
            
            return sequence;
        }
        

        /// <summary>
        /// waitTime defaults to 0 and only adds a pause before the hit-frame wait; the call in
        /// BuildSequence never passes it.
        /// </summary>
        private SequentialSequence TeleportSequence(Target target, IntPoint2D targetTile, GameplayEffects.AbilityContext abilityContext, GameContext gameContext, float waitTime = 0f)
        {
            SequentialSequence sequence = new SequentialSequence();
            sequence.AddSequence(new LambdaSequenceNode(() =>
            {
                var data = new ElvenKingSwitchStateData(newVisualStateFlags[0]);
                ElvenKingSwitchStateHelper.SwitchState(abilityContext.attacker.piece, data);
            }));
                
            sequence.AddSequence(new WaitSequenceNode(0.8f));
            
            
            // Captured at build time: whether the piece is a player decides if the Teleport
            // animator bool is cleared after landing.
            bool addTargetFog = target.piece.IsPlayer();
            bool targetHasAudio = onPieceLanded.HasTrigger;
            
            Piece involvedPiece = target.piece;
            float hitFrame = target.pieceConfig.GetAnimationHitTime("Teleport");
            GameObject targetPieceGO = target.gameObject;
            
            // The lift tween raises the piece by pickUpHeight above this starting local height.
            float startHeight = targetPieceGO.transform.localPosition.y;
            Vector3 targetPosition = abilityContext.boardModel.GetLocalPosForTile(targetTile);
            Vector3 onAirTargetPosition = targetPosition + Vector3.up * pickUpHeight;
            // Flight time scales with distance: 10 tiles at airDurationMultiplier 0.1 gives 1 s,
            // and a target on the same tile gives 0.
            float totalMoveTime = IntPoint2D.Distance(involvedPiece.gridPos.min, targetTile) * airDurationMultiplier;

            Transform characterMid = target.pieceAssets.midTransform;
                
            RG.Log("Teleport", "Target end pos " + targetPosition);
            RG.Log("Teleport", "Move time " + totalMoveTime);
           

            // The lambda below replaces this value. The release node at the end reads the same
            // captured variable, so it releases the effect that was actually acquired.
            PooledGameObject pooledMainVfx = new PooledGameObject();
            sequence.AddSequence(new LambdaSequenceNode(() =>
            {
                // Reveals the piece in fog of war, when it has a fog component, before the travel
                // effect starts at its mid transform.
                PieceFogOfWar fog = involvedPiece.GetPieceFogOfWar();
                if (fog != null)
                    fog.OnRevealed();
                pooledMainVfx = AquireAndPlayParticleSystem(VFXRegistry.Instance.GetVFX((VFXId)DataKeys.VFXId.PbanishTeleportTravel), characterMid.transform, 1f);
            }));
            sequence.AddSequence(new WaitSequenceNode(waitTime));
            // Waits for the Teleport animation's hit time, taken from the piece config, before the
            // lift.
            sequence.AddSequence(new WaitSequenceNode(hitFrame));

            // Lift, pause 1 s, glide at height to above the target, pause 1 s; only the lift is
            // eased.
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

            // Flags 1 and 2 are switched in consecutive nodes with no wait between them.
            sequence.AddSequence(new LambdaSequenceNode(() =>
            {
                var data = new ElvenKingSwitchStateData(newVisualStateFlags[2]);
                ElvenKingSwitchStateHelper.SwitchState(abilityContext.attacker.piece, data);
            }));

            // The drop ends at the tile's local board position, which removes the height added by
            // the lift.
            sequence.AddSequence(new TweenSequenceNode(LeanTween.moveLocal(targetPieceGO, targetPosition, dropDuration)));
            
            if(targetHasAudio)
            {
                sequence.AddSequence(new LambdaSequenceNode(() =>
                {
                    onPieceLanded.Play(targetPieceGO.transform, abilityContext.randomSeed);
                }));
            }
            
            sequence.AddSequence(new LambdaSequenceNode(() =>
            {
                // The board state moves only after landing, and the position change is then
                // reported by network id.
                involvedPiece.gridPos = involvedPiece.gridPos.GetMoveTo(targetTile);
                GameplayEffects.GameplaySequence.OnPieceUpdatedPosition(target.piece.networkID, targetTile);
            }));
            
            if(addTargetFog)
            {
                sequence.AddSequence(new LambdaSequenceNode(() =>
                {
                    involvedPiece.SetAnimationBool("Teleport", false);
                }));
            }
            
            // These animator bool changes run in order after landing. The landing bool is held for
            // 0.2 s and cleared before the sitting idle bool is set.
            sequence.AddSequence(new LambdaSequenceNode(() =>
            {
                involvedPiece.SetAnimationBool("Idle_Standing_Teleport_Start", false);
            }));
            
            //Hack to fix Anim Bug
            sequence.AddSequence(new LambdaSequenceNode(() =>
            {
                involvedPiece.SetAnimationBool("Teleport_Landing_Sitting", true);
            }));
            sequence.AddSequence(new WaitSequenceNode(0.2f));
            
            sequence.AddSequence(new LambdaSequenceNode(() =>
            {
                involvedPiece.SetAnimationBool("Teleport_Landing_Sitting", false);
            }));

            sequence.AddSequence(new LambdaSequenceNode(() =>
            {
                involvedPiece.SetAnimationBool("SItIdle", true);
            }));
            //Hack End
            
            sequence.AddSequence(new LambdaSequenceNode(1, () =>
            {
                // Returned to the pool by a node created with a 1 s delay, the same delay argument
                // TriggerAnimation passes.
                StartupSingleInstanceBehaviour<GameObjectPool>.Instance.ReleaseGameObject(pooledMainVfx);
            }));

            return sequence;
        }
    }
}
