/*
 * Drops debris strikes on random tiles inside the ability's area of effect, favouring tiles marked
 * for attack, and damages a defender standing on each struck tile. All strike tiles are drawn when
 * the sequence is built. Each strike then runs as its own sequential chain inside a parallel
 * sequence: a staggered delay, the ground-hit effect, damage after the impact time, and a wait
 * while the effect is recycled.
 */
using Boardgame;
using Boardgame.BoardEntities;
using UnityEngine;
using Boardgame.Data;
using Boardgame.GameplayEffects;
using Boardgame.Sequence;
using Utils;

public class RainOfDamage : GameplaySequence
{
    /// <summary>
    /// Strike counts for normal and critical hits. Tiles are drawn with replacement, so one tile
    /// can be struck more than once.
    /// </summary>
    [SerializeField] int numFallingDebris = 6;
    [SerializeField] int numFallingDebrisCrit = 12;
    /// <summary>
    /// These are relative weights: with the defaults, an attack tile is four times as likely to be
    /// drawn as any other tile in the area.
    /// </summary>
    [SerializeField] float randomWeightForAttackableTiles = 0.8f;
    [SerializeField] float randomWeightForEmptyTiles = 0.2f;
    [SerializeField] float debrisDropStartDelay = 0.5f;
    [SerializeField] float debrisSpawnHeight = 20f;
    [SerializeField] float debrisTimeToImpact = 1.7f;
    [SerializeField] float timeBetweenDebrisDrops = 0.3f;
    [SerializeField] float sequenceEndDelay = 0.5f;
    public GameObject debrisPrefab;
    private readonly string componentName = "RainOfDamage";
    public ParticleSetting debrisHitTheGroundEffect;


    internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
    {
        return new RainOfDamageSequence(abilityContext, this, gameContext.pieceAndTurnController);
    }


    private class RainOfDamageSequence : ParallelSequence
    {
        private RainOfDamage config;
        private readonly Target[] defenders;

        public RainOfDamageSequence(AbilityContext abilityContext, RainOfDamage config, PieceAndTurnController pieceAndTurnController)
        {
            this.config = config;
            defenders = abilityContext.defenders;

            var random = abilityContext.Random;

            var weightedRandom = new WeightedRandom<IntPoint2D>();

            MoveSet areaOfEffect = config.Ability.CreateAreaOfEffect(abilityContext.targetTile,
                                                                     abilityContext.attacker.piece.gridPos,
                                                                     pieceAndTurnController,
                                                                     abilityContext.boardModel,
                                                                     abilityContext.attacker.piece.Team);

            ApplyWeightedRandomToAreaOfEffect(areaOfEffect, weightedRandom);

            var isCritical = abilityContext.damage.IsCritical;
            var debrisFallingTargets = CalculateTargets(weightedRandom, isCritical, random, pieceAndTurnController, abilityContext.boardModel);

            var debrisFallingTargetsLength = debrisFallingTargets.Length;
            for (int index = 0; index < debrisFallingTargetsLength; index++)
            {
                if (!debrisFallingTargets[index].valid)
                {
                    continue;
                }

                var sequence = new SequentialSequence();
                // Strikes are staggered by index: with the defaults, strike 3 gets 0.5 + 3 × 0.3 =
                // 1.4 seconds.
                float delay = config.debrisDropStartDelay + index * config.timeBetweenDebrisDrops;
                // Copied per iteration because a for loop's index is one variable shared by every
                // lambda; capturing it directly would make each lambda read the final value.
                int targetIndex = index;

                sequence.AddSequence(new LambdaSequenceNode(delay, () =>
                     {
                         StartDropDebrisVFX(debrisFallingTargets[targetIndex].debrisEndPos);
                     }));
                sequence.AddSequence(new LambdaSequenceNode(config.debrisTimeToImpact, () =>
                     {
                         DroppedDebrisDealDamage(debrisFallingTargets[targetIndex].target, abilityContext);
                     }));

                // The trailing wait keeps this chain alive for the effect's recycle time.
                sequence.AddSequence(new WaitSequenceNode(config.debrisHitTheGroundEffect.recycleEffectAfterSeconds));

                AddSequence(sequence);
            }
        }

        private void StartDropDebrisVFX(Vector3 targetPos)
        {
            config.emitter.Emit(config.debrisHitTheGroundEffect.GetVFXPrefab(), targetPos);
        }

        void DroppedDebrisDealDamage(Target target, AbilityContext abilityContext)
        {
            // Damage and wobble apply only to a target that has a game object. A defender struck
            // by several debris takes damage each time.
            if (target.gameObject != null)
            {
                DealAttackDamage(target, abilityContext);
                target.piece.AnimateWobble();
            }
        }

        private void ApplyWeightedRandomToAreaOfEffect(
            MoveSet areaOfEffect, WeightedRandom<IntPoint2D> weightedRandom)
        {
            areaOfEffect.ForEach((tile, action, dist) =>
            {
                // Each tile in the area is added once, with either the attack weight or the
                // empty-tile weight.
                if (action == ActionType.Attack)
                {
                    weightedRandom.Add(tile, config.randomWeightForAttackableTiles);
                }
                else
                {
                    weightedRandom.Add(tile, config.randomWeightForEmptyTiles);
                }
            });
        }

        private DebrisFallingTarget[] CalculateTargets(
            WeightedRandom<IntPoint2D> weightedRandom, bool isCritical, IRnd random,
            PieceAndTurnController pieceAndTurnController,
            BoardModel boardModel)
        {
            int numDebris = isCritical ? config.numFallingDebrisCrit : config.numFallingDebris;
            var targets = new DebrisFallingTarget[numDebris];

            for (int i = 0; i < numDebris; i++)
            {
                // Each draw consumes one value from the ability's random source.
                var position = weightedRandom.GetFromRandom(random.Value);
                var piece = pieceAndTurnController.FindPieceWithPosition(position, PieceAndTurnController.SearchPiece.All);

                // Pieces that are not among the ability's defenders, and empty tiles, get
                // default(Target) instead of a defender.
                var target = (piece != null) ? GetTargetByPieceId(piece.networkID) : default(Target);
                // The board-local position of the tile is where the ground-hit effect is emitted.
                var endPosition = boardModel.GetLocalPosForTile(position);

                targets[i] = new DebrisFallingTarget()
                {
                    target = target,
                    debrisEndPos = endPosition,
                    valid = true,
                };
            }

            return targets;
        }

        /// <summary>
        /// Linear search of the defenders by network id; returns default(Target) when none matches.
        /// </summary>
        private Target GetTargetByPieceId(int photonViewId)
        {
            for (var index = 0; index < defenders.Length; index++)
            {
                if (defenders[index].piece.networkID == photonViewId)
                {
                    return defenders[index];
                }
            }

            return default(Target);
        }

        private struct DebrisFallingTarget
        {
            public Target target;
            public Vector3 debrisEndPos;
            public bool valid;
        }
    }
}
