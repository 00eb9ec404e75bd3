/*
 * Builds the sequence for a chain-lightning ability. After the spell's init and buildup steps and
 * a sound, it fires one bolt, or a burst over an area for the Overload ability key, and then
 * spreads child bolts from node to node over several generations. Nodes are every piece of a valid
 * target type other than the attacker, plus every water tile, held in a Graph whose edges are
 * built on demand and cached. Each generation takes the nodes hit in the one before and picks
 * targets by weighted random among live, visible, close and level nodes. All bolts of a generation
 * play in parallel. An ElectricitySettings component on the same GameObject, fetched in Start,
 * replaces the default rules when present.
 */
using UnityEngine;
using Boardgame.Data;
using Boardgame;
using Boardgame.BoardEntities.Abilities;
using Boardgame.BoardEntities;
using Boardgame.Board;
using Boardgame.GameplayEffects;
using System.Collections.Generic;
using PrefabRegistry = Boardgame.PrefabRegistries.PrefabRegistry;
using System;
using Boardgame.Sequence;

namespace Electricity
{
public partial class Electricity : GameplaySequence
{
    /// <summary>
    /// Particles for the first bolt; they are also the fallback for child bolts when the child
    /// settings are not valid.
    /// </summary>
    [SerializeField] ParticleSetting projectileParticles;
    [SerializeField] ParticleSetting hitParticles;

    [HeaderAttribute("Child particles is optional parameters for any projectile after the first one")]
    [SerializeField] ParticleSetting childProjectileParticles;
    [SerializeField] ParticleSetting childHitParticles;

    GameContext gameContext;

    /// <summary>
    /// Injects the haptic module before playing, so gameContext must already be set. BuildSequence
    /// assigns it before any queued lambda that calls this can run.
    /// </summary>
    void PlayProjectileSound(Vector3 p)
    {
        Debug.Log("t2: playParticleSound");
        Ability.soundTriggers.projectile.InjectHapticModule(gameContext.hapticModule);
        Ability.soundTriggers.projectile.Play(p);
    }



    /// <summary>
    /// Chain tuning. maxTileDistance is squared before comparison, so 6 allows a squared tile
    /// distance of up to 36, e.g. an offset of (6,0) or (4,4) but not (5,4). The height limit is
    /// compared against the absolute difference in tile heights.
    /// </summary>
    [HeaderAttribute("Electricity settings")]
    [SerializeField] int maxGenerations = 3;
    [SerializeField] int maxTileDistance = 6;
    [SerializeField] float maxTileHeightDifference = 1.75f;
    [SerializeField] float pauseBetweenGenerations = 0.5f;
    /// <summary>
    /// Stagger between successive child bolts spawned from the same node within one generation.
    /// </summary>
    [SerializeField] float pauseBetweenChildspawnsWithingGeneration = 0.3f;
    [SerializeField] float projectileSpeed = 75;
    [SerializeField] float childProjectilesSpeed = 15;
    /// <summary>
    /// Vertical offset added to a tile's local position when a bolt starts or ends on a tile with
    /// no piece on it.
    /// </summary>
    [SerializeField] float heightAboveWaterTile = .2f;
    [SerializeField] float pauseAfterSeconds = 1;

    /// <summary>
    /// A piece must have at least one of these types to become a chain node. Pieces with none of
    /// them are never targeted.
    /// </summary>
    static readonly DataKeys.PieceType[] electricValidTargetTypes = new DataKeys.PieceType[]
    {
        DataKeys.PieceType.Player,
        DataKeys.PieceType.Creature,
        DataKeys.PieceType.ExplodingLamp
    };

    ElectricitySettings electricitySettings; 
    /// <summary>
    /// Stays null when no ElectricitySettings is on this GameObject, and then each rule method
    /// below falls back to its built-in default.
    /// </summary>
    void Start()
    {
        electricitySettings = transform.gameObject.GetComponent<ElectricitySettings>();
    }


    /// <summary>
    /// Default weight is 1, raised to 5 when wet, then multiplied by the remaining squared
    /// distance. With maxSqrDist 36, a wet node at squared distance 4 gets 5 × 32 = 160, and a dry
    /// node at 25 gets 1 × 11 = 11. A node exactly at the limit gets weight 0.
    /// </summary>
    private float GetNodeRandomWeight(ElectricTarget nodeType, IntPoint2D tile, bool isWet, int sqrDist, int maxSqrDist, int generation, Utils.IRnd rng, PieceAndTurnController pieceAndTurnController)
    {
        if (electricitySettings != null)
        {
            return electricitySettings.GetNodeRandomWeight(nodeType, tile, isWet, sqrDist, maxSqrDist, generation, rng, pieceAndTurnController);
        }

        float weight = 1;
        if (isWet) //wet characters are preferred
        {
            weight += 4;
        }

        weight *= (maxSqrDist - sqrDist); //closer characters are preferred
        return weight;
    }

    /// <summary>
    /// Without a settings component, every hit node can branch up to three times. The caller caps
    /// this at the number of candidates it found.
    /// </summary>
    private int GetNumberOfSubLightingsFromHit(ElectricTarget hitObject, IntPoint2D tile, bool isWet, int generation, Utils.IRnd rng, bool isCritical)
    {
        if (electricitySettings != null)
        {
            return electricitySettings.GetNumberOfSubLightingsFromHit(hitObject, tile, isWet, generation, rng, isCritical);
        }
        return 3; // up to three sub-lightings from each node
    }

    /// <summary>
    /// Without a settings component, no child bolt is spent on striking the ground.
    /// </summary>
    private bool LightingShouldHitGround(int generation, Utils.IRnd rng, bool isCritical)
    {
        if (electricitySettings != null)
        {
            return electricitySettings.LightingShouldHitGround(generation, rng, isCritical);
        }
        return false;
    }

    /// <summary>
    /// Without a settings component, the chain starts only from the ability's target tile.
    /// </summary>
    private List<IntPoint2D> GetPossibleStartingPoints(AbilityContext abilityContext)
    {
        if (electricitySettings != null)
        {
           return electricitySettings.GetPossibleStartingPoints(abilityContext);
        }
        List<IntPoint2D> startingPoints = new List<IntPoint2D>();
        startingPoints.Add(new IntPoint2D(abilityContext.targetTile.x, abilityContext.targetTile.y));
        return startingPoints;
    }



    //sets up the sequence that is evaluated when ability is used
    internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
    {
        // soundPos is the attacker's tile position. Every generation's sound plays there, not
        // where the bolts land.
        Target attacker = abilityContext.attacker;
        var soundPos = gameContext.boardModel.GetLocalPosForTile(attacker.piecePosition);
        this.gameContext = gameContext;

        var hasCrit = abilityContext.damage.IsCritical;

        List<Node> allNodes = new List<Node>();

        //ElectricBoltPiece
        foreach (var p in gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All))
        {
            // The attacker never becomes a node, so the chain cannot strike the caster.
            if (p == abilityContext.attacker.piece) continue;
            if (!p.HasAnyOf(electricValidTargetTypes)) continue;

            // Players map to Hero, exploding lamps to Lamp, and any other qualifying piece to
            // Piece. A piece with both Player and ExplodingLamp counts as Hero.
            var nodeType = ElectricTarget.Piece;     
            if (p.HasPieceType(DataKeys.PieceType.Player))
            {
                nodeType = ElectricTarget.Hero;
            }
            else if (p.HasPieceType(DataKeys.PieceType.ExplodingLamp))
            {
                nodeType = ElectricTarget.Lamp;
            }
           
            // A piece covering several tiles is represented by the min corner of its grid area.
            IntPoint2D tile = p.gridPos.min;
            float height = gameContext.boardModel.tileSet.GetTile(tile).height;
            // Wetness is sampled once here, when the sequence is built. The default weight uses it
            // to prefer wet targets.
            allNodes.Add(new Node(nodeType, tile, height, p, p.HasEffectState(DataKeys.EffectStateType.Wet)));
        }

        //ElectricBoltTileType.Water
        gameContext.boardModel.GetTileEffectsModel().ForEachTileEffect((tile, tileEffect) =>
        {
            // Water tiles become nodes with no piece. They are added after all pieces, so
            // GetNodesAt returns the piece node when a piece stands on water.
            if (tileEffect == TileEffect.Water)
            {
                var height = gameContext.boardModel.tileSet.GetTile(tile).height;
                allNodes.Add(new Node(ElectricTarget.Water, tile, height));
            }
        });


        var projectileBoltSettings = new BoltSettings()
        {
            projectileParticles = projectileParticles,
            hitParticles = hitParticles,
            ability = Ability,
            heightAboveWaterTile = heightAboveWaterTile,
            projectileSpeed = projectileSpeed,
        };
        // Child bolts fall back to the first bolt's particles when the child settings are not
        // valid. They also use projectileSpeed when childProjectilesSpeed is zero or negative.
        var childBoltSettings = new BoltSettings()
        {
            projectileParticles = childProjectileParticles.Valid() ? childProjectileParticles : projectileParticles,
            hitParticles = childHitParticles.Valid() ? childHitParticles : hitParticles,
            ability = Ability,
            heightAboveWaterTile = heightAboveWaterTile,
            projectileSpeed = (childProjectilesSpeed > 0) ? childProjectilesSpeed : projectileSpeed,
        };
        var spellSequence = GetComponent<SpellSequence>();

        SequentialSequence sequentialSequence = new SequentialSequence();
        sequentialSequence.AddSequence(spellSequence.GetInitSequence(abilityContext));
        sequentialSequence.AddSequence(spellSequence.GetBuildupSequence(abilityContext));
        sequentialSequence.AddSequence(new LambdaSequenceNode(() =>
        {
            PlayProjectileSound(soundPos);
        }));

        // Overload replaces the single opening bolt with an area burst. The chain generations
        // below are still built after it.
        if (abilityContext.damage.AbilityKey == DataKeys.AbilityKey.Overload)
        {
            sequentialSequence.AddSequence(ElectricityBurst.CreateFromSource(abilityContext, this, projectileBoltSettings, 0, gameContext));
        }
        else
        {
            // The opening bolt starts at the spell origin transform and follows the ability's
            // bounce segments, unlike child bolts.
            sequentialSequence.AddSequence(ElectricityBolt.CreateFromSource(gameContext, abilityContext, spellSequence.GetSpellOriginTransform(spellSequence.transformSettings, abilityContext, null), abilityContext.targetTile, projectileBoltSettings, 0));
        }



        Queue<Node> active = new Queue<Node>();
        Queue<Node> inactive = new Queue<Node>();

        Graph graph = new Graph(allNodes, gameContext.boardModel);
        Utils.WeightedRandom<Node> rand = new Utils.WeightedRandom<Node>();
        // Only starting points that have a node become chain roots. A target tile with neither a
        // qualifying piece nor water adds nothing.
        List<IntPoint2D> startingPoints = GetPossibleStartingPoints(abilityContext);
        {
            var sNodes = new List<Node>();
            foreach (var p in startingPoints)
            {
                var start = graph.GetNodesAt(p.x, p.y);
                if (start != null)
                {
                    sNodes.Add(start);
                }
            }
            if (sNodes.Count == 0)
            {
                // With no root, the sequence ends after the opening bolt and skips the
                // pauseAfterSeconds wait at the end.
                return sequentialSequence;
            }

            foreach (var start in sNodes)
            {
                // Starting nodes and hit nodes are marked dead. Dead nodes are skipped as targets
                // below, and GetEdge caches a dead target's edge as unseen, so a chain never arcs
                // back into where it started.
                start.alive = false; // current node should always be treated as dead
                active.Enqueue(start);
            }

            var rng = abilityContext.Random;

            var maxSqrDist = maxTileDistance * maxTileDistance;
            // Holds the same value as maxSqrDist and is passed as the maximum to the weight
            // function.
            var sqaredabsSquareDist = maxTileDistance * maxTileDistance;
            // Breadth-first spread. Generation g holds the nodes first hit in generation g − 1,
            // and generation 0 holds the roots. The loop stops early once a generation hits
            // nothing new.
            for (int generation = 0; generation < maxGenerations; generation++)
            {
                if (active.Count == 0)
                {
                    break;
                }
                // The wait and the sound are added even if this generation's bolts end up empty,
                // because active may still hold nodes that find no target.
                sequentialSequence.AddSequence(new WaitSequenceNode(pauseBetweenGenerations));
                sequentialSequence.AddSequence(new LambdaSequenceNode(() =>
                {
                    PlayProjectileSound(soundPos);
                }));

                var parallelSequence = new ParallelSequence();
                parallelSequence.SetDebugLabel("Generation " + generation);

                // loop through all nodes in current generation
                while (active.Count > 0)
                {
                    var n = active.Dequeue();

                    // find all valid edges for current node
                    var edges = graph.GetAllEdgesForNode(n);
                    // The weighted pool is rebuilt for each source node, so candidates never carry
                    // over between sources.
                    rand.Clear();

                    for (int i = 0; i < edges.Count; i++)
                    {
                        var otherNode = edges[i].Other(n);
                        if (!otherNode.alive) continue; //target node must be ""alive"" for edge to be valid
                        if (!edges[i].hasVisibility) continue;
                        // The limit is inclusive, so a node at exactly maxSqrDist stays a
                        // candidate, with weight 0 under the default rule.
                        if (edges[i].tileSqrDist > maxSqrDist) continue;
                        if (edges[i].HeightDifference > maxTileHeightDifference) continue;

                        float weight = GetNodeRandomWeight(otherNode.nodeType, otherNode.coord, otherNode.isWet, edges[i].tileSqrDist, sqaredabsSquareDist, generation, rng, gameContext.pieceAndTurnController);
                        rand.Add(otherNode, weight);
                    }


                    // The branch count is capped by the candidate count. A node with no live
                    // visible neighbours fires nothing unless ground strikes are rolled.
                    var numSubIlluminations = Mathf.Min(GetNumberOfSubLightingsFromHit(n.nodeType, n.coord, n.isWet, generation, rng, hasCrit), rand.Count);
                    // Starts one step negative so the first child gets delay 0. With 0.3 the
                    // delays are 0, 0.3, 0.6. Bolt creation adds a wait only for a positive delay.
                    float curWaitTime = -pauseBetweenChildspawnsWithingGeneration;
                    while (numSubIlluminations-- > 0)
                    {
                        curWaitTime += pauseBetweenChildspawnsWithingGeneration;
                        // A ground strike uses up one branch without taking a candidate, and the
                        // struck tile is not queued, so the chain never continues from the ground.
                        if (LightingShouldHitGround(generation, rng, hasCrit))
                        {
                            // Searches within 3 tiles of the node. An invalid result means no
                            // suitable tile was found, and this branch adds no bolt.
                            IntPoint2D fromGround = GetEmptyTileInVisionOf(n.coord, 3, rng, gameContext.boardModel, gameContext.pieceAndTurnController);
                            if (fromGround != IntPoint2D.Invalid)
                            {
                                parallelSequence.AddSequence(ElectricityBolt.CreateGeneric(gameContext, abilityContext, n.coord, fromGround, childBoltSettings, curWaitTime).SetDebugLabel(("HitGround")));
                            }
                        }
                        else
                        {
                            // The roll comes from the ability's own random source.
                            var nextNode = rand.GetFromRandom(rng.Value);
                            if (nextNode == null)
                                break;
                            parallelSequence.AddSequence(ElectricityBolt.CreateGeneric(gameContext, abilityContext, n.coord, nextNode.coord, childBoltSettings, curWaitTime).SetDebugLabel(("HitNode " + nextNode.nodeType)));
                            // A node is marked dead and queued only once, when it is first hit, and
                            // this node does not pick it again.
                            if (nextNode.alive)
                            {
                                nextNode.alive = false;
                                inactive.Enqueue(nextNode);
                                rand.Remove(nextNode);
                            }
                        }
                    }
                }

                // put all hit nodes to next generation
                while (inactive.Count > 0)
                {
                    // New hits become active only after the whole generation is processed. This
                    // keeps a node hit in this generation from branching in the same generation.
                    active.Enqueue(inactive.Dequeue());
                }

                // add *all* bolts simultaneously so that they trigger at the same time.
                sequentialSequence.AddSequence(parallelSequence);
            }
            sequentialSequence.AddSequence(new WaitSequenceNode(pauseAfterSeconds));
            return sequentialSequence;
        }
    }

    /// <summary>
    /// Makes nine random attempts, since the pre-decrement stops when numTries reaches 0. A try is
    /// kept only if it lands on an existing tile with no piece, in view of fromPos, and within the
    /// height limit. Otherwise it returns IntPoint2D.Invalid.
    /// </summary>
    IntPoint2D GetEmptyTileInVisionOf(IntPoint2D fromPos, int range, Utils.IRnd rng, BoardModel bm, PieceAndTurnController pieceAndTurnController)
    {
        int numTries = 10;
        while (--numTries > 0)
        {
            var x = rng.Range(fromPos.x - range, fromPos.x + range);
            var y = rng.Range(fromPos.y - range, fromPos.y + range);
            var tryP = new IntPoint2D(x, y);
            if (bm.TileExist(tryP) &&
                pieceAndTurnController.FindPieceWithPosition(tryP, PieceAndTurnController.SearchPiece.All) == null &&
                bm.CanSeeTile(null, fromPos, tryP) &&
                bm.GetTileHeightDifference(fromPos, tryP) <= maxTileHeightDifference)
            {
                return tryP;
            }
        }

        return IntPoint2D.Invalid;
    }

    /// <summary>
    /// Emits the area-of-effect tile prefab at a world position. The burst uses it once per
    /// affected tile.
    /// </summary>
    static void ElectricityBurstTileHitVFX(Vector3 targetPos, Electricity electricity)
    {
        electricity.emitter.Emit(electricity.tileParticleAOE.GetVFXPrefab(), targetPos);
    }


    /// <summary>
    /// Builds single bolt sequences: an optional wait, the projectile or projectiles, then the hit
    /// at the target.
    /// </summary>
    private static class ElectricityBolt
    {
        /// <summary>
        /// The start point is resolved now, at build time: the mid transform of a piece on that
        /// tile, or else the raised tile position. A later move of that piece does not change the
        /// bolt's start.
        /// </summary>
        public static ISequenceNode CreateGeneric(GameContext gameContext, AbilityContext abilityContext, IntPoint2D from, IntPoint2D to, BoltSettings settings, float delay)
        {
            Vector3 fromV3;
            var PieceAndTurnController = gameContext.pieceAndTurnController;
            var p = PieceAndTurnController.FindPieceWithPosition(from, PieceAndTurnController.SearchPiece.All);
            if (p != null)
            {
                fromV3 = p.GetPieceInternalAssets().midTransform.position;
            }
            else
            {
                fromV3 = gameContext.boardModel.GetLocalPosForTile(from);
                fromV3.y += settings.heightAboveWaterTile;
            }
            return Internal(gameContext, abilityContext, () => fromV3, to, settings, delay, false);
        }

        /// <summary>
        /// Reads the transform's position only when the projectile step runs, so movement of the
        /// source during earlier steps is followed. Bounce segments apply only here.
        /// </summary>
        public static ISequenceNode CreateFromSource(GameContext gameContext, AbilityContext abilityContext, Transform fromTransform, IntPoint2D to, BoltSettings settings, float delay)
        {
            return Internal(gameContext, abilityContext, () => fromTransform.position, to, settings, delay, true);
        }
        static ISequenceNode Internal(GameContext gameContext, AbilityContext abilityContext, Func<Vector3> fromV3Generator, IntPoint2D to, BoltSettings settings, float delay, bool useBounces)
        {
            var sequentialSequence = new SequentialSequence();
            // add a delaytime to sequence
            if (delay > 0)
            {
                sequentialSequence.AddSequence(new WaitSequenceNode(delay));
            }

            // The end point is fixed at build time, like a generic start. The piece found here,
            // which may be null, is also handed to the hit sequence.
            Vector3 toV3;
            var pieceAndTurnController = gameContext.pieceAndTurnController;
            var p = pieceAndTurnController.FindPieceWithPosition(to, PieceAndTurnController.SearchPiece.All);
            if (p != null)
            {
                toV3 = p.GetPieceInternalAssets().midTransform.position;
            }
            else
            {
                toV3 = gameContext.boardModel.GetLocalPosForTile(to);
                toV3.y += settings.heightAboveWaterTile;
            }

            float speed = settings.projectileSpeed;
            var spawnHolder = PrefabRegistry.Instance.DefaultSpawnHolder;
            // This node is added empty to the sequence. The lambda before it fills it with
            // projectiles when it runs, which has to happen before the sequence reaches this node.
            var placeholderSequence = new SequentialSequence();
            sequentialSequence.AddSequence(new LambdaSequenceNode(() =>
            {
                var fromV3 = fromV3Generator();
                if (useBounces)
                {
                    // For each bounce segment it fires a projectile. It adds that bounce's actions
                    // only when the ability has a bounce entry for that index.
                    for (var i = 0; i < abilityContext.NumBounceSegments; i++)
                    {
                        var (start, end) = abilityContext.GetBounceSegment(fromV3, toV3, i);
                        placeholderSequence.AddSequence(new FireProjectileSequence(settings.projectileParticles, spawnHolder, start, end, speed, false, default(SoundTriggerCollection)));
                        if (i < abilityContext.bounces.Length)
                        {
                            placeholderSequence.AddSequence(abilityContext.bounces[i].TriggerBounceActions());
                        }
                    }
                }
                else
                {
                    placeholderSequence.AddSequence(new FireProjectileSequence(settings.projectileParticles, spawnHolder, fromV3, toV3, speed, false, default(SoundTriggerCollection)));
                }
            }));

            sequentialSequence.AddSequence(placeholderSequence);

            // The hit always plays at toV3 after every projectile segment, whether or not a piece
            // stands there.
            sequentialSequence.AddSequence(new ProjectileHitSequence(abilityContext, settings.ability, settings.hitParticles, p, gameContext, toV3, true));
            return sequentialSequence;
        }

        
    }

    /// <summary>
    /// Builds the Overload burst: particles at the caster, a VFX on each affected tile, and a hit
    /// on each affected piece.
    /// </summary>
    private static class ElectricityBurst
    {
        public static ISequenceNode CreateFromSource(AbilityContext abilityContext, Electricity electricity, BoltSettings settings, float delay, GameContext gameContext)
        {
            return Internal(abilityContext, electricity, settings, delay, gameContext);
        }

        static ISequenceNode Internal(AbilityContext abilityContext, Electricity electricity, BoltSettings settings, float delay, GameContext gameContext)
        {
            var attacker = abilityContext.attacker;
            var bm = abilityContext.boardModel;
            // The area comes from the ability's own area-of-effect rule, centred on the target
            // tile and taking the attacker's position and team.
            MoveSet aoe = settings.ability.CreateAreaOfEffect(abilityContext.targetTile, attacker.piece.gridPos, gameContext.pieceAndTurnController, bm, attacker.piece.Team, false);
            var sequentialSequence = new SequentialSequence();
            // add a delaytime to sequence
            if (delay > 0)
            {
                sequentialSequence.AddSequence(new WaitSequenceNode(delay));
            }

            // Gather list of all points that are potential affected (moveset will gather all paths to a point, and we only need one)
            List<IntPoint2D> targets = new List<IntPoint2D>();
            List<IntPoint2D> tilesInRange = new List<IntPoint2D>();
            aoe.ForEach((point, action, dist) =>
            {
                var heightDiff = bm.GetTileHeightDifference(point, abilityContext.targetTile);
                // A tile gets the VFX only if it is walkable and within the height limit of the
                // target tile.
                if (heightDiff <= electricity.maxTileHeightDifference && bm.IsWalkable(point))
                {
                    tilesInRange.Add(point);
                }
                var targetPiece = gameContext.pieceAndTurnController.FindPieceWithPosition(point, PieceAndTurnController.SearchPiece.All);
                // A piece is hit if it stands within the height limit of the target tile and is
                // not the attacker. Walkability is not checked for hits.
                if (heightDiff <= electricity.maxTileHeightDifference && targetPiece != null && targetPiece != attacker.piece)
                {
                    targets.Add(point);
                }
            });

            sequentialSequence.AddSequence(new LambdaSequenceNode(0, () =>
            {
                // The hit particles play once at the attacker's tile when the burst starts.
                settings.hitParticles.AquireAndPlay(bm.GetLocalPosForTile(abilityContext.attacker.piece.gridPos.min), Boardgame.PrefabRegistries.PrefabRegistry.Instance.DefaultSpawnHolder, out var _);
            }));

            foreach (var item in tilesInRange)
            {
                sequentialSequence.AddSequence(new LambdaSequenceNode(0, () =>
                {
                    ElectricityBurstTileHitVFX(bm.GetLocalPosForTile(item), electricity);
                }));
            }

            var hitParticles = settings.hitParticles;
            // Hit sequences for burst targets use these settings with vfxId set to None.
            hitParticles.vfxId = DataKeys.VFXId.None;
            foreach (var targetPos in targets)
            {
                // The piece is looked up again by position and skipped when it has no GameObject.
                var target = abilityContext.pieceAndTurnController.FindPieceWithPosition(targetPos, PieceAndTurnController.SearchPiece.All);
                if ((target?.GameObject) != null)
                {
                    sequentialSequence.AddSequence(new ProjectileHitSequence(abilityContext, settings.ability, hitParticles, target, gameContext, bm.GetLocalPosForTile(targetPos), true));
                }
            }

            return sequentialSequence;
        }
    }

    /// <summary>
    /// Holds the chain nodes and a cache of the edges between them.
    /// </summary>
    private class Graph
    {
        private readonly Node[] nodes;
        /// <summary>
        /// Keyed by Edge.GetHash, which gives the same key in both directions, so one entry serves
        /// (a,b) and (b,a).
        /// </summary>
        private readonly Dictionary<int, Edge> edges;

        readonly BoardModel boardModel;

        public Graph(List<Node> nodes, BoardModel boardModel)
        {
            this.nodes = nodes.ToArray();
            edges = new Dictionary<int, Edge>();
            this.boardModel = boardModel;
        }

        /// <summary>
        /// Returns one edge from n to every node on a different tile. Nodes on the same tile as n,
        /// including n itself, are skipped because IsSame compares only coordinates.
        /// </summary>
        public List<Edge> GetAllEdgesForNode(Node n)
        {
            List<Edge> neighbors = new List<Edge>(nodes.Length);
            for (int i = 0, c = nodes.Length; i < c; ++i)
            {
                if (!nodes[i].IsSame(n))
                    neighbors.Add(GetEdge(n, nodes[i]));
            }
            return neighbors;
        }



        /// <summary>
        /// Returns the first node at the coordinate in insertion order, or null when there is none.
        /// </summary>
        public Node GetNodesAt(int x, int y)
        {
            for (int i = 0; i < nodes.Length; i++)
            {
                if (nodes[i].X == x && nodes[i].Y == y)
                {
                    return nodes[i];
                }
            }

            return null;
        }



        /// <summary>
        /// An edge is computed once and then served from the cache unchanged. Visibility is checked
        /// from a to b. When b is dead at first lookup, the edge is stored with no visibility and
        /// distance -1, so it never qualifies later. This holds because nodes only go from alive to
        /// dead.
        /// </summary>
        private Edge GetEdge(Node a, Node b)
        {
            int hash = Edge.GetHash(a, b);
            if (edges.ContainsKey(hash))
                return edges[hash];

            Edge newEdge = new Edge();
            newEdge.nodeA = a;
            newEdge.nodeB = b;
            if (b.alive)
            {
                newEdge.hasVisibility = boardModel.CanSeeTile(null, a.coord, b.coord);
                var X = Math.Abs(a.X - b.X);
                var Y = Math.Abs(a.Y - b.Y);
                newEdge.tileSqrDist = X * X + Y * Y;
            }
            else
            {
                newEdge.hasVisibility = false;
                newEdge.tileSqrDist = -1;
            }
            // The hash is symmetric, so a later request for (b,a) returns this same edge.
            edges.Add(Edge.GetHash(a, b), newEdge);

            return newEdge;
        }
    }

    /// <summary>
    /// One chain target, either a piece or a water tile. alive is cleared when the node is a root
    /// or has been hit.
    /// </summary>
    private class Node
    {
        public ElectricTarget nodeType;
        public IntPoint2D coord;
        public Piece piece;

        public bool isWet;
        public bool alive;
        public float height;

        public Node(ElectricTarget nodeType, IntPoint2D coord, float height, Piece piece = null, bool isWet = false)
        {
            this.nodeType = nodeType;
            this.coord = coord;
            this.piece = piece;
            this.isWet = isWet;
            this.height = height;
            alive = true;
        }

        public int X { get { return coord.x; } }
        public int Y { get { return coord.y; } }

        /// <summary>
        /// X × 40 + Y, so (1,2) gives 42 and (3,0) gives 120.
        /// </summary>
        public override int GetHashCode()
        {
            return X * 40 + Y;
        }

        /// <summary>
        /// Equality by tile only. A piece node and a water node on the same tile count as the same.
        /// </summary>
        public bool IsSame(Node other)
        {
            return other != null && other.X == X && other.Y == Y;
        }
    }

    /// <summary>
    /// Particle, speed and ability settings for one kind of bolt, either the first bolt or the
    /// child bolts.
    /// </summary>
    struct BoltSettings
    {
        public ParticleSetting projectileParticles;
        public ParticleSetting hitParticles;
        public float heightAboveWaterTile;
        public float projectileSpeed;
        public Ability ability;
    }

    private class Edge
    {
        public Node nodeA;
        public Node nodeB;

        /// <summary>
        /// True when both ends are alive and visible. The chain loop checks liveness and visibility
        /// itself instead of reading this.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return nodeA.alive && nodeB.alive && hasVisibility;
            }
        }

        public bool hasVisibility;
        public int tileSqrDist;
        /// <summary>
        /// Absolute difference of the two nodes' tile heights, compared with
        /// maxTileHeightDifference.
        /// </summary>
        public float HeightDifference => Mathf.Abs(nodeB.height - nodeA.height);

        public override int GetHashCode()
        {
            return GetHash(nodeA, nodeB);
        }

        /// <summary>
        /// Returns the end that is not on a's tile.
        /// </summary>
        public Node Other(Node a)
        {
            return a.IsSame(nodeA) ? nodeB : nodeA;
        }

        /// <summary>
        /// Larger node hash × 1000 plus the smaller one. For hashes 42 and 120 this gives 120042 in
        /// either order.
        /// </summary>
        public static int GetHash(Node a, Node b)
        {
            if (a.GetHashCode() <= b.GetHashCode())
                return b.GetHashCode() * 1000 + a.GetHashCode();
            else
                return a.GetHashCode() * 1000 + b.GetHashCode();
        }
    }
}

    /// <summary>
    /// Kinds of chain node. Hero is a player piece, Lamp is an exploding lamp, Water is a water
    /// tile, and Piece is any other qualifying piece.
    /// </summary>
    public enum ElectricTarget
    {
        Hero,
        Piece,
        Water,
        Lamp
    }

    /// <summary>
    /// Optional component on the same GameObject as Electricity. When present, its four rules fully
    /// replace Electricity's built-in defaults for weighting, branching, ground strikes and
    /// starting points.
    /// </summary>
    public abstract class ElectricitySettings : MonoBehaviour
    {
        public abstract float GetNodeRandomWeight(ElectricTarget nodeType, IntPoint2D tile, bool isWet, int sqrDist, int maxSqrDst, int generation, Utils.IRnd rng, Boardgame.PieceAndTurnController pieceAndTurnController);


        public abstract int GetNumberOfSubLightingsFromHit(ElectricTarget hitObject, IntPoint2D tile, bool isWet, int generation, Utils.IRnd rng, bool isCritical);

        public abstract bool LightingShouldHitGround(int generation, Utils.IRnd rng, bool isCritical);

        public abstract List<IntPoint2D> GetPossibleStartingPoints(AbilityContext abilityContext);
    }
}
