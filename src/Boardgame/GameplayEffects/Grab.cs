/*
 * Plays a grab that slides the defenders by tween onto tiles found by flood-filling outward from
 * the attacker. As each slide finishes, the defender's board position is updated, a drop sound
 * plays and damage may be dealt. OnStarted picks the tiles, starts the tweens and shows the
 * grabbed text. Tick then polls the tween ids and reports done once none is still running. Both
 * methods share the targetTiles and tweens arrays, which are indexed in step with
 * abilityContext.defenders.
 */
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.Sequence;
using Fidelity.Localization;
using UnityEngine;

namespace Boardgame.GameplayEffects
{
    public class Grab : GameplaySequence
    {
        /// <summary>
        /// Only tested for being above zero; when it is, DealAttackDamage runs for each landed
        /// defender, and this value itself is never passed on.
        /// </summary>
        [SerializeField] private int damage;
        [SerializeField] private string grabbedLocalizationKey = "Ui/pieceUi/notification/grabbed";
        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            return new GrabSequence(this, abilityContext, gameContext);
        }
        
        private class GrabSequence : SequenceNode
        {
            private bool isDone;

            private readonly Grab config;
            private readonly AbilityContext abilityContext;
            private readonly GameContext gameContext;
            private IntPoint2D[] targetTiles;
            /// <summary>
            /// LeanTween ids, one per found tile; an entry becomes -1 once its tween has finished
            /// and that landing has been handled.
            /// </summary>
            private int[] tweens;
            
            public GrabSequence(Grab config, AbilityContext abilityContext, GameContext gameContext)
            {
                this.config = config;
                this.abilityContext = abilityContext;
                this.gameContext = gameContext;
            }

            public override bool IsDone()
            {
                return isDone;
            }
            
            protected override void OnStarted()
            {
                // With no defenders the node finishes at once and tweens stays null, which Tick
                // also treats as done.
                if (abilityContext.defenders.Length == 0)
                {
                    isDone = true;
                    return;
                }
                
                Target attacker = abilityContext.attacker;
                Target[] defenders = abilityContext.defenders;
                targetTiles = new IntPoint2D[abilityContext.defenders.Length];

                int tilesFound = 0;
                string targetLocale = Locale.Instance.GetString(config.grabbedLocalizationKey);
                Notification.ShowGoldenText(attacker.piece, attacker.gameObject, targetLocale);
                
                // Tiles are recorded in the order the fill reaches them; both empty tiles and
                // tiles occupied by a defender count as destinations.
                gameContext.boardModel.FloodFill(attacker.piece.gridPos, int.MaxValue, (IntPoint2D tile, int distance) =>
                {
                    if (tilesFound == targetTiles.Length)
                        return false;
                    
                    Piece piece = gameContext.pieceAndTurnController.FindPieceWithPosition(tile, PieceAndTurnController.SearchPiece.All);

                    if (piece is null)
                    {
                        targetTiles[tilesFound++] = tile;
                        return true;
                    }

                    // This check comes before the defender check, so a tile under an interactable
                    // piece is never recorded, even if that piece is a defender; the fill still
                    // continues through it.
                    if (piece.IsInteractable())
                        return true;

                    for (int i = 0, c = defenders.Length; i < c; ++i)
                    {
                        if (defenders[i].piece == piece)
                        {
                            targetTiles[tilesFound++] = tile;
                            return true;
                        }
                    }

                    return true;
                });
                
                // tilesFound can be smaller than the defender count; then only the first
                // tilesFound defenders get a tween and the rest stay where they are.
                tweens = new int[tilesFound];
                
                for (int i = 0, c = tweens.Length; i < c; ++i)
                {
                    Vector3 tilePosition = gameContext.boardModel.GetLocalPosForTile(targetTiles[i]);
                    // Tile i goes to defender i in fill order, regardless of which defender stood
                    // on which recorded tile.
                    tweens[i] = LeanTween.moveLocal(defenders[i].gameObject, tilePosition, 0.4f)
                        .setEase(LeanTweenType.easeOutBounce).id;

                    // A hidden defender whose destination some player can see is revealed as it
                    // starts moving; on landing, Tick hides a visible defender whose tile nobody
                    // can see.
                    if (!defenders[i].gameObject.activeSelf &&
                        gameContext.pieceAndTurnController.CanAnyPlayerSeeTile(targetTiles[i]))
                    {
                        defenders[i].piece.GetPieceFogOfWar()?.OnRevealed();
                    }
                }
            }

            public override void Tick()
            {
                if (isDone || tweens == null)
                {
                    isDone = true;
                    return;
                }
                
                bool allDone = true;
                
                for (int i = 0, c = tweens.Length; i < c; ++i)
                {
                    if (tweens[i] >= 0)
                    {
                        if (!LeanTween.isTweening(tweens[i]))
                        {
                            // Resetting the id to -1 ensures each landing (position update, sound,
                            // damage, fog) is handled only once.
                            tweens[i] = -1;
                            OnPieceUpdatedPosition(abilityContext.defenders[i].piece.networkID, targetTiles[i]);
                            MotherbrainAudio.OnPieceDropped(abilityContext.defenders[i].piece, abilityContext.randomSeed);

                            if (config.damage > 0)
                            {
                                DealAttackDamage(abilityContext.defenders[i], abilityContext, false);
                            }
                            
                            if (abilityContext.defenders[i].gameObject.activeSelf &&
                                !gameContext.pieceAndTurnController.CanAnyPlayerSeeTile(targetTiles[i]))
                            {
                                abilityContext.defenders[i].piece.GetPieceFogOfWar()?.OnHidden();
                            }
                        }
                        else
                        {
                            allDone = false;
                        }
                    }
                }
                
                if (allDone)
                    isDone = true;
            }
        }
    }
}
