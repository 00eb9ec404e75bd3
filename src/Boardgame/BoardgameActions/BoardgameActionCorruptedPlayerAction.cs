/*
 * Makes a corrupted piece walk next to a randomly chosen visible teammate and strike it, all as
 * queued sequences. The constructor picks the ally from a shuffle seeded by randomSeed, so the
 * same seed always yields the same target and path. GetMovePath supplies the route, and
 * CreateAttackSequence builds the hit. The attack first tries the piece's melee ability with its
 * team flipped, and falls back to a hand-built animation, sound and damage sequence. Once the
 * early-exit checks pass, the piece's corruption AP is cleared whether or not a target was found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.AI;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.GameplayEffects.Sequences;
using Boardgame.Sequence;
using DataKeys;
using Utils;
using RG = Prototyping.RG;

namespace Boardgame.BoardgameActions
{
    public class BoardgameActionCorruptedPlayerAction : BoardgameAction
    {
        readonly GameContext gameContext;

        public BoardgameActionCorruptedPlayerAction(GameContext gameContext, int attackerPieceId, int randomSeed)
        {
            this.gameContext = gameContext;
            if (gameContext.serializableEventQueue.HasEventType(Boardgame.SerializableEvents.SerializableEvent.Type.EndLevel))
            {
                // Ongoing Boardgame Actions can finish after the level has ended.
                // The logic checks are designed for levels and not end of level.
                return;
            }
            
            var attackerPiece = gameContext.pieceAndTurnController.GetPiece(attackerPieceId);
            // A piece that cannot act this turn gets an empty action and keeps its CorruptionAP.
            if (attackerPiece.CannotDoActionsThisTurn())
            {
                return;
            }
            
            // These are the tiles the attacker can reach; only they are considered as places to
            // stand next to an ally.
            var rangeMoveSet = gameContext.boardModel.GetMovesInRange(attackerPiece);
            var pieceEnumerable = gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All);
            // The pieces are copied into a list because DeterministicShuffle takes the list by ref
            // and reorders it.
            var pieces = new List<Piece>();
            foreach (var piece in pieceEnumerable)
            {
                pieces.Add(piece);
            }

            var targetTile = IntPoint2D.Invalid;
            Piece targetPiece = null;
            
            var rnd = Rnd.Factory(randomSeed);
            // The same seed gives the same order, so allies are tried in a repeatable sequence.
            rnd.DeterministicShuffle(ref pieces);
            foreach (var piece in pieces)
            {
                // Only other members of the attacker's own team qualify, and only if they are not
                // stealthed, PVP-stealthed or invisible.
                if (piece != attackerPiece && piece.Team == attackerPiece.Team 
                    && !piece.HasAnyEffectState(EffectStateType.Stealthed, EffectStateType.PVPStealthed, EffectStateType.Invisibility))
                {
                    // ForEachMove does not stop early, so when several reachable tiles touch the
                    // ally, the last one visited is kept.
                    rangeMoveSet.ForEachMove((tile, action, dist) =>
                    {
                        if (piece.gridPos.IsAdjacent(tile))
                        {
                            targetTile = tile;
                            targetPiece = piece;
                        }
                    });
                    // The first ally in shuffled order that has any reachable adjacent tile
                    // becomes the target.
                    if (targetTile != IntPoint2D.Invalid)
                    {
                        break;
                    }
                }
            }

            if (targetTile != IntPoint2D.Invalid) {
                this.AddSequence(new RotatePieceTowardsPointSequence(gameContext, attackerPiece, targetTile, (float) Math.PI));
                var path = GetMovePath(attackerPiece.gridPos.min, targetTile, attackerPiece);
                // Each path step gets a turn, a move animation and a position update. For a
                // three-tile path, tiles 0 and 1 are committed with SetPiecePosition, and tile 2
                // goes through UpdatePiecePositionSequence.
                for (var i = 0; i < path.Count; i++)
                {
                    this.AddSequence(new RotatePieceTowardsPointSequence(gameContext, attackerPiece, path[i], (float) Math.PI));
                    this.AddSequence(LegacyMovePieceSequenceNode.Create(gameContext, rnd, attackerPiece,
                        new TileRect(path[i]),
                        false));
                    if (i < path.Count - 1) {
                        // path[i] is copied to a local because the lambda runs later. A C# for
                        // loop shares one i across iterations, so reading path[i] inside the
                        // lambda would see i after the loop has finished.
                        var pos = path[i];
                        this.AddSequence(new LambdaSequenceNode(() => gameContext.pieceAndTurnController.SetPiecePosition(attackerPiece.networkID, pos)));
                    }
                    else {
                        this.AddSequence(new UpdatePiecePositionSequence(attackerPiece.networkID, path[i], randomSeed, gameContext));
                    }
                }
                // After arriving, the piece faces the ally and then attacks it.
                this.AddSequence(new RotatePieceTowardsPointSequence(gameContext, attackerPiece, targetPiece, (float) Math.PI));
                this.AddSequence(CreateAttackSequence(attackerPiece, targetPiece, randomSeed));
            }
            

            // This runs when the action is built, not when its sequence plays, and it also runs
            // when no target was found.
            attackerPiece.effectSink.TrySetStatBaseValue(Stats.Type.CorruptionAP, 0);
            
            this.AddSequence(new WaitSequenceNode(0.2f));
            // Fog of war is refreshed after the move and attack have played, following a 0.2 s
            // pause.
            this.AddSequence(new LambdaSequenceNode(() => 
            {
                gameContext.boardModel.UpdateFogOfWar(true);
            }));
        }
        
        
        /// <summary>
        /// Returns the node that plays the attack; if the piece or the target is missing, it
        /// returns only a 0.1 s wait.
        /// </summary>
        ISequenceNode CreateAttackSequence(Piece piece, Piece target, int randomSeed)
        {
            if (target == null || piece == null)
            {
                return new WaitSequenceNode(0.1f);
            }

            // Any exception from the ability lookup or from sequence creation is swallowed, and
            // the hand-built melee sequence below is used instead.
            try
            {
                var ability = AbilityFactory.GetAbility(BoardEntities.AI.Behaviour.TryGetUsableAbilityWithAttribute(piece, Ability.AbilityAttribute.MeleeAttack));
                // The team is flipped around CreateAbilitySequence and flipped back, so the
                // ability treats the ally as an enemy. The second flip runs even if the call
                // throws.
                piece.UncharmedBaseTeam = TeamData.GetOtherTeam(piece.UncharmedBaseTeam);
                try
                {
                    return ability.CreateAbilitySequence(gameContext, piece, Array.Empty<AbilityBounce>(), target.gridPos.min, randomSeed, Dice.Outcome.Hit);
                }
                finally
                {
                    piece.UncharmedBaseTeam = TeamData.GetOtherTeam(piece.UncharmedBaseTeam);
                }
            }
            catch
            {
                // Not good but we need something untill we have the right abilities ready.
            }
            
            // In the fallback melee, the swing sound and attack animation play first. At the
            // clip's hit time come the impact sound, the wobble and the queued damage, then a 0.2
            // s wait.
            var meleeSequence = new SequentialSequence();
            meleeSequence.SetDebugLabel("MeleeDamageSequence");
            meleeSequence.AddSequence(new LambdaSequenceNode(() => { MotherbrainAudio.OnPieceMeleeAttack(piece, randomSeed); }));
            var animation = "Attack";
            // This is the delay of the hit node, read from the piece config for the Attack clip.
            var animTime = piece.GetPieceConfig().GetAnimationHitTime(animation);
            meleeSequence.AddSequence(new LambdaSequenceNode(() =>
            {
                var animator = piece.GetPieceInternalAssets().pieceAnimator;
                if (animator != null)
                {
                    animator.Play(animation);
                }
            }));
            
            meleeSequence.AddSequence(
                new LambdaSequenceNode(animTime,
                    () =>
                    {
                        var t = target.GameObject.transform;
                        // Armor takes precedence over bark armor when choosing the impact sound.
                        if (target.GetStat(Stats.Type.Armor) > 0)
                        {
                            MotherbrainAudio.OnMeleeHitArmor(t, randomSeed);
                        }
                        else if (target.GetStat(Stats.Type.BarkArmor) > 0)
                        {
                            MotherbrainAudio.OnMeleeHitBarkArmor(t, randomSeed);
                        }
                        else
                        {
                            RG.Log("hitArmor", "melee hit - no Armour!");
                            MotherbrainAudio.OnMeleeHit(t, randomSeed);
                        }

                        // The damage node is appended to meleeSequence while meleeSequence runs, so it plays after
                        // the wait below instead of at hit time.
                        meleeSequence.AddSequence(new LambdaSequenceNode(() =>
                        {
                            var damageTags = Array.Empty<DamageTag>();
                            // Damage uses the attacker's configured AttackDamage with no tags, and
                            // its source is the attacker's current tile.
                            Damage.DealDamage(target, new Damage(piece.GetPieceConfig().AttackDamage, damageTags), piece.gridPos.min, gameContext.pieceAndTurnController, gameContext.boardModel, gameContext.overkillController, piece);
                        }));
                        target.AnimateWobble();
                    }).SetDebugLabel("Deal damage at 'animHitTime'"));
            meleeSequence.AddSequence(new WaitSequenceNode(0.2f));

            return meleeSequence;
        }
        
        /// <summary>
        /// Builds a heat map toward the destination, then walks it from the start, limited to the
        /// piece's move range.
        /// </summary>
        List<IntPoint2D> GetMovePath(IntPoint2D from, IntPoint2D to, Piece piece)
        {
            var heatMap = gameContext.boardModel.levelHeatMaps.UpdatePathMap(piece, to.x, to.y);
            return heatMap.FindPath(from, piece.GetMoveRange(), gameContext.pieceAndTurnController, gameContext.boardModel);
        }
    }
}
