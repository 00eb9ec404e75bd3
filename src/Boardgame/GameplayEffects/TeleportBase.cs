/*
 * Base for effects that teleport a piece. BuildTeleportSequence turns one Target and a destination
 * tile into a fixed chain: reveal, lift, flight, drop, landing and cleanup nodes. Subclasses pick
 * the pieces and tiles in BuildSequence and call it once per piece.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using Boardgame.Data;
using Boardgame.PrefabRegistries;
using Boardgame.Sequence;
using UnityEngine;

namespace Boardgame.GameplayEffects
{
    public abstract class TeleportBase : GameplaySequence
    {
        [Header("Teleport animation settings")]
        public float startEffectDuration = 1.5f;
        public float endEffectDuration = 1f;
        public float pickUpHeight = 3f;
        public float pickUpDuration = 1f;
        public float dropDuration = 1f;
        [Range(0, 1)]
        public float airDurationMultiplier = 0.1f;
        [SerializeField] private SoundTriggerCollection onPieceLanded;
        /// <summary>
        /// When set, the teleported piece itself takes the ability's damage on landing.
        /// </summary>
        public bool dealDropDamage;

        protected ISequenceNode BuildTeleportSequence(Target target, IntPoint2D targetTile, AbilityContext abilityContext, GameContext gameContext, float waitTime = 0f)
        {
            SequentialSequence container = new SequentialSequence();
            
            bool teleportingPlayer = target.piece.IsPlayer();

            // Checked at build time, so a trigger added afterwards does not affect a sequence that
            // is already built.
            bool playOnPieceLandedSounds = onPieceLanded.HasTrigger;

            Piece pieceToTeleport = target.piece;

            float targetAnimHitTime = target.pieceConfig.GetAnimationHitTime("Teleport");

            GameObject targetPieceGO = target.gameObject;

            float yHeightLocalPos = targetPieceGO.transform.localPosition.y;

            Vector3 targetEndPos = abilityContext.boardModel.GetLocalPosForTile(targetTile);
            // The flight ends pickUpHeight above the destination tile. The piece keeps its lifted
            // height while travelling and then drops straight down.
            Vector3 targetMidPos = targetEndPos + Vector3.up * pickUpHeight;

            float travelTime = IntPoint2D.Distance(pieceToTeleport.gridPos.min, targetTile) * airDurationMultiplier;

            Transform characterMid = target.pieceAssets.midTransform;
            
            Prototyping.RG.Log("Teleport", "Target end pos " + targetEndPos);
            Prototyping.RG.Log("Teleport", "Move time " + travelTime);

            // Only players get the Teleport animation bool switched on and off around the move.
            if (teleportingPlayer)
            {
                container.AddSequence(new LambdaSequenceNode(() =>
                {
                    pieceToTeleport.SetAnimationBool("Teleport", true);
                }));
            }
            
            // pooledMainVfx is assigned inside the node below, when that node runs. The release
            // node at the end captures the same local, so it frees the object acquired there.
            PooledGameObject pooledMainVfx = default;
            container.AddSequence(new LambdaSequenceNode(() =>
                {
                    // The piece's fog-of-war reveal runs before it moves, when the piece has a fog
                    // component.
                    BoardPiece.PieceFogOfWar pieceFogOfWar = pieceToTeleport.GetPieceFogOfWar();
                    if (pieceFogOfWar != null)
                    {
                        pieceFogOfWar.OnRevealed();
                    }

                    pooledMainVfx = AquireAndPlayParticleSystem(VFXRegistry.Instance.GetVFX(DataKeys.VFXId.PbanishTeleportTravel), characterMid.transform, 1f);
                }));
            
            container.AddSequence(new WaitSequenceNode(waitTime));
            // The caller's waitTime comes first, then the animation's hit time, so the lift starts
            // when the teleport animation reaches its hit point.
            container.AddSequence(new WaitSequenceNode((targetAnimHitTime)));


            // Lift height is measured from the current local y; easeOutQuint makes the piece rise
            // fast and then settle.
            container.AddSequence(new TweenSequenceNode(
                LeanTween.moveLocalY(targetPieceGO, yHeightLocalPos + pickUpHeight, pickUpDuration)
                    .setEase(LeanTweenType.easeOutQuint))
            );
            
            container.AddSequence(new WaitSequenceNode(1));

            container.AddSequence(
                new TweenSequenceNode(LeanTween.moveLocal(targetPieceGO, targetMidPos,
                    travelTime))
            );
            
            container.AddSequence(new WaitSequenceNode(1));
            
            container.AddSequence(new TweenSequenceNode(
                LeanTween.moveLocal(targetPieceGO, targetEndPos, dropDuration))
            );

            if (playOnPieceLandedSounds)
            {
                container.AddSequence(new LambdaSequenceNode(() =>
                {
                    onPieceLanded.InjectHapticModule(gameContext.hapticModule);
                    onPieceLanded.Play(targetPieceGO.transform, abilityContext.randomSeed);
                }));
            }

            // The grid position changes only after landing, so the board reports the old tile for
            // the whole animation. Drop damage is dealt after the move.
            container.AddSequence(new LambdaSequenceNode(() =>
            {
                pieceToTeleport.gridPos = pieceToTeleport.gridPos.GetMoveTo(targetTile);

                OnPieceUpdatedPosition(target.piece.networkID, targetTile);

                if (dealDropDamage)
                {
                    DealAttackDamage(target, abilityContext);
                }
            }));

            if (teleportingPlayer)
            {
                container.AddSequence(new LambdaSequenceNode(() =>
                {
                    pieceToTeleport.SetAnimationBool("Teleport", false);
                }));
            }

            container.AddSequence(new LambdaSequenceNode(1, () =>
            {
                StartupSingleInstanceBehaviour<GameObjectPool>.Instance.ReleaseGameObject(pooledMainVfx);
            }));
            
            return container;
        }
    }
}
