/*
 * Grows and heals rootlings in an ability's area. Every rootling found on an area tile may be
 * healed. Those with the configured piece ID may, after a random roll, be replaced by a newly
 * spawned piece of another ID. Replacements are staggered and run in one parallel sequence with
 * the heals. The nested sequence shrinks the old model, spawns the new piece on the same tile
 * growing from flat, then destroys the old piece.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.GameplayEffects;
using Boardgame.Sequence;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Boardgame.GameplayEffects
{
    public class GrowRootlings : GameplaySequence
    {
        /// <summary>
        /// In randomChanceToRaiseRooling below, a piece converts only when the roll is not greater
        /// than the value.
        /// </summary>
        [Header("GrowRootling settings")]
        [Range(0,1)] public float randomChanceToRaiseRooling = 1f;
        public bool spawnWithSummoningSickness = true;

        public DataKeys.BoardPieceId pieceIdToRemove;
        public DataKeys.BoardPieceId pieceToSpawn;
        /// <summary>
        /// Amount healed on each rootling below full health; 0 or less skips healing.
        /// </summary>
        [Header("set to 0 to disable")]
        public int healAllRootlings = 3;

        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            var rootlingsInRange = new List<Piece>();
            abilityContext.areaOfEffect.ForEach((tile, actionType, dist) =>
            {
                var piece = gameContext.pieceAndTurnController.FindPieceWithPosition(
                    tile,
                    PieceAndTurnController.SearchPiece.All);
                if(piece == null)
                    return;
                if (piece.HasPieceType(DataKeys.PieceType.Rootling))
                {
                    rootlingsInRange.Add(piece);
                }
            });
            
            // Returns null rather than an empty sequence when no rootling is in the area.
            if (rootlingsInRange.Count == 0)
                return null;
            
            var healAndGrow = new ParallelSequence();
            
            var random = abilityContext.Random;
            for (int i = 0, length = rootlingsInRange.Count; i < length; i++)
            {
                if (healAllRootlings > 0)
                {
                    var healsToDo = 0;
                    var pieceHeal = new ParallelSequence();
                    if (rootlingsInRange[i].GetHealth() < rootlingsInRange[i].GetMaxHealth())
                    {
                        pieceHeal.AddSequence(new Heal.HealSequence(rootlingsInRange[i], healAllRootlings, gameContext.pieceAndTurnController, abilityContext, Ability));
                        healsToDo++;
                    }
                    if (healsToDo > 0)
                        healAndGrow.AddSequence(pieceHeal);
                }

                if (rootlingsInRange[i].boardPieceId == pieceIdToRemove && !(random.Value > randomChanceToRaiseRooling))
                {
                    var pieceToRemove = rootlingsInRange[i];
                    // The piece leaves the turn queue while the sequence is being built, before
                    // its conversion plays.
                    gameContext.pieceAndTurnController.RemovePieceFromTurnQueue(pieceToRemove.networkID);
                    // The delay grows with the index in the rootling list, not the number
                    // converted; e.g. the third rootling found waits 2 × 0.4 = 0.8 s even if the
                    // first two were not converted.
                    healAndGrow.AddSequence(new ConvertPieceToRootling(gameContext,
                        pieceToRemove,
                        pieceToSpawn,
                        spawnWithSummoningSickness,
                        i * .4f));
                }
            }

            return healAndGrow;
        }

        
        /// <summary>
        /// Sequence that swaps one piece for a new one; its steps are added only when it starts,
        /// after the optional wait queued in the constructor.
        /// </summary>
        private class ConvertPieceToRootling : SequentialSequence
        {
            private GameContext context;
            private Piece pieceToRemove;
            private GameObject gameObjectToRemove;
            private DataKeys.BoardPieceId replaceWith;
            private bool useSummoningSicness;
            public ConvertPieceToRootling(GameContext gameContext, Piece pieceToRemove, DataKeys.BoardPieceId replaceWith, bool summoningSickness, float delay = 0f)
            {
                context = gameContext;
                this.pieceToRemove = pieceToRemove;
                this.replaceWith = replaceWith;
                useSummoningSicness = summoningSickness;
                // The game object is captured at construction so PopulateOnStart can still use it
                // later.
                gameObjectToRemove = pieceToRemove.GameObject;
                if(delay > 0)
                    AddSequence(new WaitSequenceNode(delay));
            }

            protected override void PopulateOnStart()
            {
                // To be safe here. This should only happen if the code somehow calls this
                // to convert a piece that doesn't have a gameObject, like units within the bench
                // or possibly pieces that haven't been properly spawned
                if (gameObjectToRemove == null)
                    return;

                AddSequence(new LambdaSequenceNode(()=>
                {
                    // Set removed character in a temporary state
                    LeanTween.scaleY(gameObjectToRemove, 0, .45f).setEase(LeanTweenType.easeInBack);
                }));
                // Replace with new piece
                AddSequence(new LambdaSequenceNode(0.6f, () =>
                {
                    // The new piece keeps the old one's team, minimum tile and the y component of
                    // its rotation, and gets a fresh local network ID.
                    var spawnLocation =
                        new PieceSpawnSettings(replaceWith,
                                                 pieceToRemove.Team)
                                        .SetSpawnTile(pieceToRemove.gridPos.min)
                                        .SetFixedRotation(gameObjectToRemove.transform.rotation.y)
                                        .SetNetworkId(NetworkIDController.GenerateLocalNetworkID());

                    if (useSummoningSicness)
                        spawnLocation.ApplySummoningSickness();
                    
                    var spawnedPiece = context.pieceSpawner.SpawnNewPiece(spawnLocation);
                    // If spawning fails nothing is grown, but the next step still destroys the old
                    // piece.
                    if (spawnedPiece == null) return;
                    GameObject pieceParent = spawnedPiece.GameObject;
                    
                    // Starts the new piece flat on Y and grows it to full height over 0.4 s.
                    Vector3 scale = pieceParent.transform.localScale;
                    scale.y = 0;
                    pieceParent.transform.localScale = scale;                    
                    LeanTween.scaleY(pieceParent, 1f, .4f).setEase(LeanTweenType.easeOutBack);
                }));

                // Remove the old piece
                AddSequence(new LambdaSequenceNode(0.5f, () =>
                {
                    // Destroyed only after the replacement has been spawned in the step before.
                    context.pieceAndTurnController.DestroyPiece(pieceToRemove);
                }));
            }
        }
    }
}
