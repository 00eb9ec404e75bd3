/*
 * Turns the tile effects under a piece into a timed chain of steps that run one after another once
 * the sequence starts. PopulateOnStart reads the tile's effect state once, at the round given by
 * the controller. It then queues damage, layer removal and status steps in a fixed order: acid,
 * gas, corruption damage, web, water, wizard reveal, corruption clearing and arena limit. Some
 * changes happen at once while the chain is being built: the applied counter, clearing Wet,
 * CorruptedRage and the AP edits. The queued damage, heal and layer removals apply only later, as
 * each node runs.
 */
using System;
using System.Collections.Generic;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.GameplayEffects;
using Boardgame.Sequence;
using UnityEngine;
using Board = Boardgame.Board;
using NonVR = Boardgame.NonVR;

public class ApplyTileEffects : SequentialSequence
{
    private readonly PieceAndTurnController pieceAndTurnController;
    private readonly BoardModel boardModel;
    private readonly OverkillController overkillController;
    private Piece piece;
    private IntPoint2D tile;

    public ApplyTileEffects(Piece piece, IntPoint2D tile, PieceAndTurnController pieceAndTurnController, BoardModel boardModel, OverkillController overkillController)
    {
        this.piece = piece;
        this.tile = tile;
        this.pieceAndTurnController = pieceAndTurnController;
        this.boardModel = boardModel;
        this.overkillController = overkillController;
    }

    /// <summary>
    /// Called when the sequence starts, so every check sees the board as it is then, not as it was
    /// when the sequence was built.
    /// </summary>
    protected override void PopulateOnStart()
    {
        // A dead piece gets nothing, and the applied counter is not bumped.
        if (piece.IsDead())
        {
            return;
        }

        // Counted before any layer check, so it is bumped even on an empty tile or for a
        // NonAttackable piece.
        piece.TryAddTileEffectsAppliedCounter(1);

        Board.TileEffectState tileEffectState = boardModel.GetTileEffectState(tile);
        int currentRound = pieceAndTurnController.CurrentRound;

        if (tileEffectState.HasActiveLayers(currentRound))
        {
            // NonAttackable pieces skip every effect, so their corruption layer is left in place
            // too.
            if (piece.HasPieceType(DataKeys.PieceType.NonAttackable))
            {
                return;
            }

            // Pieces the player can see get a 0.7 s pause after each damage step so it can be
            // followed. Hidden pieces get 0.25 s.
            float delayInSecs = boardModel.IsVisibleInFogOfWar(piece.gridPos.min) ? 0.7f : 0.25f;

            // The acid layer is used up by the hit, but only for non-slime pieces. On a slime the
            // layer stays on the tile.
            if (tileEffectState.IsActive(Board.TileEffect.Acid))
            {
                bool isSlime = piece.HasPieceType(DataKeys.PieceType.SmallSlime);
                bool isGiantSlime = piece.HasPieceType(DataKeys.PieceType.GiantSlime);

                if (!isSlime && !isGiantSlime)
                {
                    AddSequence(new LambdaSequenceNode(() =>
                    {
                        Damage.DealDamage(piece, new Damage(1, DataKeys.DamageTag.Acid), piece.gridPos.min, pieceAndTurnController, boardModel, overkillController);
                        boardModel.RemoveTileLayer(Board.TileEffect.Acid, tile);
                    }));
                    AddSequence(new WaitSequenceNode(delayInSecs));
                }
            }

            // Gas does 1 poison damage to any piece not immune to Diseased, and unlike acid it
            // leaves its layer in place.
            if (tileEffectState.IsActive(Board.TileEffect.Gas) && !piece.IsImmuneToStatusEffect(DataKeys.EffectStateType.Diseased))
            {
                AddSequence(new LambdaSequenceNode(() =>
                {
                    Damage.DealDamage(piece, new Damage(1, DataKeys.DamageTag.Poison), piece.gridPos.min, pieceAndTurnController, boardModel, overkillController);
                }));
                AddSequence(new WaitSequenceNode(delayInSecs));
            }

            if (tileEffectState.IsActive(Board.TileEffect.Corruption))
            {
                bool isSerpent = piece.HasPieceType(DataKeys.PieceType.Reptile);
                bool isProp = piece.HasPieceType(DataKeys.PieceType.Prop);
                bool isCorruption = piece.HasPieceType(DataKeys.PieceType.Corruption);
                bool isBoss = piece.HasPieceType(DataKeys.PieceType.Boss);

                // Reptile, Prop, Corruption and Boss pieces take no corruption damage. The layer
                // is still cleared further down.
                if (!isSerpent && !isProp && !isCorruption && !isBoss)
                {
                    bool shouldGainTempAP = false;

                    // Wet is checked now, while building the chain, so water on this same tile
                    // (whose Wet is set by a later queued node) does not shield against this
                    // corruption hit. Being Wet only absorbs the hit and uses up the Wet.
                    if (piece.HasEffectState(DataKeys.EffectStateType.Wet))
                    {
                        piece.DisableEffectState(DataKeys.EffectStateType.Wet);
                    }
                    else
                    {
                        // Only player or bot pieces that are not props get CorruptedRage and the
                        // AP change. Every other piece that gets here still takes the 2 damage.
                        if ((piece.IsPlayer() || piece.IsBot()) && !piece.IsProp())
                        {
                            shouldGainTempAP = true;
                            piece.EnableEffectState(DataKeys.EffectStateType.CorruptedRage);
                        }

                        AddSequence(new LambdaSequenceNode(() =>
                        {
                            Damage.DealDamage(piece, new Damage(2, default(DataKeys.DamageTag)), piece.gridPos.min, pieceAndTurnController, boardModel, overkillController);
                        }));
                        AddSequence(new WaitSequenceNode(delayInSecs));

                        if (shouldGainTempAP)
                        {
                            // This runs while building the chain, before the damage node. Example:
                            // with 3 ActionPoints, ActionPoints becomes 2 and CorruptionAP becomes
                            // 1.
                            piece.effectSink.TryGetStat(Boardgame.BoardEntities.Stats.Type.ActionPoints, out int currentAp);
                            piece.effectSink.TrySetStatBaseValue(Boardgame.BoardEntities.Stats.Type.CorruptionAP, 1);
                            piece.effectSink.TrySetStatBaseValue(Boardgame.BoardEntities.Stats.Type.ActionPoints, currentAp - 1);
                        }
                    }
                }
            }

            if (tileEffectState.IsActive(Board.TileEffect.Web))
            {
                AddSequence(new LambdaSequenceNode(() =>
                {
                    // The web is used up only when SetIsTangled reports true. Otherwise the layer
                    // stays for the next piece.
                    if (piece.SetIsTangled(true))
                    {
                        boardModel.RemoveTileLayer(Board.TileEffect.Web, tile);
                    }
                }));
            }

            if (tileEffectState.IsActive(Board.TileEffect.Water))
            {
                AddSequence(new LambdaSequenceNode(() =>
                {
                    // The water layer is removed before Wet is set. A Rootling also heals 3 and
                    // shows the heal number.
                    boardModel.RemoveTileLayer(Board.TileEffect.Water, tile);
                    piece.EnableEffectState(DataKeys.EffectStateType.Wet);

                    if (piece.HasPieceType(DataKeys.PieceType.Rootling))
                    {
                        int healAmount = 3;
                        piece.effectSink.Heal(healAmount);
                        Notification.ShowHeal(piece, piece.GameObject, healAmount);
                    }
                }));
            }

            // Runs only when a player steps on a reveal tile. The reveal needs every player piece
            // on the board to be standing on a reveal tile at this moment.
            if (piece.IsPlayer() && tileEffectState.IsActive(Board.TileEffect.WizardBossReveal))
            {
                bool isRevealed = true;
                Piece wizard = null;

                foreach (Piece p in pieceAndTurnController.Pieces())
                {
                    if (p.IsPlayer())
                    {
                        // A single player off a reveal tile turns isRevealed false for good. The
                        // same loop also picks up the wizard piece, if there is one.
                        isRevealed &= boardModel.GetTileEffectState(p.gridPos.min).IsActive(Board.TileEffect.WizardBossReveal);
                    }

                    if (p.boardPieceId == DataKeys.BoardPieceId.WizardBoss)
                    {
                        wizard = p;
                    }
                }

                // The wizard must still be Invisible, so once the wizard is revealed, stepping on
                // these tiles again does nothing.
                if (isRevealed && wizard != null && wizard.HasEffectState(DataKeys.EffectStateType.Invisible))
                {
                    Prototyping.RG.Log("All wizard reveal tiles pressed, revealing wizard");
                    MotherTracker.TrackSpecialEvent(MotherTracker.SpecialEvent.DesertBossRevealed);

                    AddSequence(new LambdaSequenceNode(() => {
                        // The matches are gathered first and removed after ForEachTileEffect
                        // returns, so the tile effects are not changed while they are being
                        // walked.
                        List<(IntPoint2D tile, Board.TileEffect effect)> positionsToClear = new List<(IntPoint2D tile, Board.TileEffect effect)>();
                        boardModel.ForEachTileEffect((IntPoint2D tile, Board.TileEffect effect) => {
                            if (Board.TileEffectExtensions.IsWizardBossRelated(effect))
                            {
                                positionsToClear.Add((tile, effect));
                            }
                        });

                        foreach ((IntPoint2D tile, Board.TileEffect effect) in positionsToClear) {
                            boardModel.GetTileEffectsModel().RemoveTileAttrib(effect, tile);
                        }
                    }));

                    // Each player gets its own travel effect. The effects run side by side, and
                    // the next step waits until all of them end.
                    ParallelSequence parallel = new ParallelSequence();
                    Vector3 wizardLocation = wizard.GetPieceInternalAssets().midTransform.position;

                    foreach (Piece player in pieceAndTurnController.Pieces())
                    {
                        if (player.IsPlayer())
                        {
                            Vector3 playerLocation = player.GetPieceInternalAssets().midTransform.position;
                            // A bare GameObject carries the particle effect from the player to the
                            // wizard over 2 s.
                            GameObject go = new GameObject();
                            go.transform.position = playerLocation;
                            SequentialSequence sequence = new SequentialSequence();
                            Boardgame.PrefabRegistries.PooledGameObject vfx = default;

                            // vfx is set when this node runs. The cleanup node below reads the
                            // same captured variable.
                            sequence.AddSequence(new LambdaSequenceNode(() => {
                                vfx = GameplaySequence.AquireAndPlayParticleSystem(VFXRegistry.Instance.GetVFX(DataKeys.VFXId.PbanishTeleportTravel), go.transform, 1f);
                                NonVRCameraHighlight.RunCameraHighlight(wizardLocation, 1f, 2, NonVR.CameraHighlightPriority.Immediately);
                                NonVRCameraHighlight.RunRefocusThisTurnHero();
                            }));
                            sequence.AddSequence(new TweenSequenceNode(LeanTween.moveLocal(go, wizardLocation, 2f)));
                            // The temporary object is destroyed and the pooled effect handed back
                            // only after the move tween ends.
                            sequence.AddSequence(new LambdaSequenceNode(() => {
                                UnityEngine.Object.Destroy(go);
                                Boardgame.PrefabRegistries.GameObjectPool.Instance.ReleaseGameObject(vfx);
                            }));

                            parallel.AddSequence(sequence);
                        }
                    }

                    AddSequence(parallel);
                    // The wizard becomes visible and the fog reveal fires only after every travel
                    // effect has ended.
                    AddSequence(new LambdaSequenceNode(() => {
                        wizard.DisableEffectState(DataKeys.EffectStateType.Invisible);
                        wizard.GetPieceFogOfWar().OnRevealed();
                    }));
                }
            }

            // Corruption is cleared for every piece that got this far, including the exempt types
            // and Wet pieces. It runs after the wizard steps.
            if (tileEffectState.IsActive(Board.TileEffect.Corruption))
            {
                AddSequence(new LambdaSequenceNode(() =>
                {
                    boardModel.RemoveTileLayer(Board.TileEffect.Corruption, tile);
                }));
            }

            if (tileEffectState.IsActive(Board.TileEffect.LimitArena))
            {
                AddSequence(new LambdaSequenceNode(() =>
                {
                    // Damage comes from the PVP configuration at the moment the node runs, not
                    // from when the chain was built.
                    Damage.DealDamage(piece, new Damage(PVPGameConfiguration.Instance.limitArenaDamage, DataKeys.DamageTag.LimitArena), piece.gridPos.min, pieceAndTurnController, boardModel, overkillController);
                }));
                AddSequence(new WaitSequenceNode(delayInSecs));
            }
        }
    }
}
