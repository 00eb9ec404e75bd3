/*
 * Decides each time it runs whether the Ralma piece appears or vanishes, then turns it to face a
 * target, all by queuing nodes on a shared SequentialSequence. RunRalmaBehaviour first tries to
 * despawn an existing Ralma; only if none is found does it choose a spawn tile, either near a
 * fixed tile when a WizardBossRevealFOW effect exists or near the first visible, non-doppelganger
 * wizard boss. SpawnRalma reuses a removed Ralma piece when one exists and otherwise queues a
 * spawn action for a new one. The pointing turn is built lazily, so it reads piece positions when
 * the sequence reaches it rather than when it is queued. When a wizard is visible, the Ralma is
 * faded out again after one fade interval.
 */
using Boardgame.Board;
using Boardgame.BoardgameActions;
using Boardgame.Data;
using Boardgame.Sequence;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utils;

namespace Boardgame.BoardEntities.AI {
    /// <summary>
    /// A big fat script just for ralma, because ralma is special
    /// </summary>
    public static class RalmaBehaviour {
        //Note: This isn't exact, it's just for animation feedback
        const float degreesPerSecond = 45;

        const DataKeys.VFXId spawnVfx = DataKeys.VFXId.ralmaPoof;
        const DataKeys.VFXId despawnVfx = DataKeys.VFXId.ralmaPoof;

        /// <summary>
        /// Seconds used both for the fade tweens and for the wait before the second despawn.
        /// </summary>
        const float fadeTime = 1f;

        public static void RunRalmaBehaviour(GameContext gameContext, PieceAndTurnController pieceAndTurnController, BoardModel boardModel
            , PieceSpawner pieceSpawner, SequentialSequence sequence, IRnd random) {

            // Set if any tile on the board carries WizardBossRevealFOW; that case takes priority
            // over the wizard's position when choosing a spawn tile.
            var ralmaCanSpawnDueToTileEffect = false;
            boardModel.ForEachTileEffect((pos, effect) => {
                ralmaCanSpawnDueToTileEffect |= effect == TileEffect.WizardBossRevealFOW;
            });

            var wizardLocation = IntPoint2D.Invalid;
            // Takes the first wizard boss that is neither invisible nor a doppelganger;
            // FindPointTarget applies the same test to choose what to face.
            foreach (var piece in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All)) {
                if (piece.boardPieceId == DataKeys.BoardPieceId.WizardBoss
                    && !piece.HasEffectState(DataKeys.EffectStateType.Invisible)
                    && !piece.HasEffectState(DataKeys.EffectStateType.WizardDoppelganger)) {
                    wizardLocation = piece.gridPos.min;
                    break;
                }
            }


            {
                // A successful despawn skips spawning entirely, so each run either removes a
                // present Ralma or places an absent one, never both.
                if (!TryDespawnRalma(pieceAndTurnController, sequence, random)) {
                    var locationToSpawnAt = IntPoint2D.Invalid;
                    if (ralmaCanSpawnDueToTileEffect) {
                        // Searches for a free tile around the fixed tile (20, 19) with a search
                        // value of 5, against 2 around the wizard.
                        locationToSpawnAt = boardModel.TryFindFreeSpawnPoint(new TileRect(new IntPoint2D(20, 19)), 5).min;
                    } else if (wizardLocation != IntPoint2D.Invalid) {
                        locationToSpawnAt = boardModel.TryFindFreeSpawnPoint(new TileRect(wizardLocation), 2).min;
                    }

                    // With neither a reveal tile nor a visible wizard, or when no free tile is
                    // found, nothing spawns but the pointing node below is still queued.
                    if (locationToSpawnAt != IntPoint2D.Invalid) {
                        SpawnRalma(gameContext, pieceAndTurnController, boardModel, pieceSpawner, sequence, random, locationToSpawnAt);
                    }
                }
            }

            // Wrapped in a LazySequenceNode so the rotation is computed at playback, after any
            // queued spawn has already moved the Ralma into place.
            sequence.AddSequence(new LazySequenceNode(s => {
                var tween = RalmaPoint(boardModel.tileSet, pieceAndTurnController, boardModel.GetTileEffectsModel());
                if (tween != null) {
                    s.AddSequence(new TweenSequenceNode(tween));
                }
            }));

            // When a wizard was visible, the Ralma is shown only briefly: it waits fadeTime and is
            // then despawned again by the same routine, using the inner sequence.
            if (wizardLocation != IntPoint2D.Invalid) {
                sequence.AddSequence(new WaitSequenceNode(fadeTime));
                sequence.AddSequence(new LazySequenceNode((s => {
                    TryDespawnRalma(pieceAndTurnController, s, random);
                })));
            }
        }

        private static void SpawnRalma(GameContext gameContext, PieceAndTurnController pieceAndTurnController
            , BoardModel boardModel, PieceSpawner pieceSpawner, SequentialSequence sequence, IRnd random, IntPoint2D spawnLocation) {
            // A Ralma that was removed earlier is brought back rather than a second one being
            // created.
            var deadRalma = pieceAndTurnController.FindFirstRemovedPiece(
                piece => piece.boardPieceId == DataKeys.BoardPieceId.Ralma);
            if (deadRalma != null) {
                // A removed Ralma still carrying RessurectAfterTurns is left where it is and the
                // method returns without spawning, because the early return also skips
                // CreateDeadRalma.
                if (!deadRalma.HasEffectState(DataKeys.EffectStateType.RessurectAfterTurns)) {
                    Debug.Log($"Respawning ralma at {spawnLocation}");

                    pieceAndTurnController.AddRemovedPiece(deadRalma);
                    // The object is created with zero transparency so it stays hidden until the
                    // queued fade-in.
                    if (deadRalma.GameObject == null) {
                        Debug.Log($"Respawning ralma: gameobject was null, creating piece and setting fade to 0");

                        pieceSpawner.CreateGameObjectFromPiece(deadRalma);
                        FadeRalmaInstant(deadRalma.GameObject, 0); //This isn't shown anymore, as it is moved in the next step (without animation)
                    }

                    // Position, a random facing, the spawn sound and the VFX are all applied at
                    // playback, so they happen in order with the fade that follows.
                    sequence.AddSequence(new LambdaSequenceNode(() => {
                        var ralmaTransform = deadRalma.GameObject.transform;
                        ralmaTransform.SetPositionAndRotation(
                            boardModel.GetLocalPosForTile(spawnLocation),
                            Quaternion.AngleAxis(random.Range(0, 360), Vector3.up));
                        DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform("Ralma_Spawn", ralmaTransform);
                        spawnVfx.Play(ralmaTransform.position);
                    }));

                    sequence.AddSequence(new TweenSequenceNode(FadeRalma(deadRalma.GameObject, true, fadeTime)));
                }
                return;
            }

            CreateDeadRalma(gameContext, pieceAndTurnController, pieceSpawner, sequence, random, spawnLocation);
        }

        private static void CreateDeadRalma(GameContext gameContext, PieceAndTurnController pieceAndTurnController
            , PieceSpawner pieceSpawner, SequentialSequence sequence, IRnd random, IntPoint2D spawnLocation) {
            // Builds a fresh Ralma with no team at the chosen tile, with a random rotation and a
            // newly generated local network id, and queues the standard spawn action for it.
            var settings = new PieceSpawnSettings(DataKeys.BoardPieceId.Ralma, Team.None)
                .SetSpawnTile(spawnLocation)
                .SetRandomRotation(random)
                .SetNetworkId(NetworkIDController.GenerateLocalNetworkID());

            sequence.AddSequence(new BoardgameActionSpawnPiece(gameContext, pieceSpawner, new List<PieceSpawnSettings> { settings }, 0, random.Next()));

            sequence.AddSequence(new LambdaSequenceNode(() => {
            }));
        }

        private static bool TryDespawnRalma(PieceAndTurnController pieceAndTurnController
            , SequentialSequence sequence, IRnd random) {
            // Searches every piece, so a Ralma is found regardless of which piece group it is in;
            // null means there is nothing to despawn and the caller may spawn instead.
            var ralma = pieceAndTurnController.FindFirstPiece(
                piece => piece.boardPieceId == DataKeys.BoardPieceId.Ralma, PieceAndTurnController.SearchPiece.All);

            if (ralma == null) {
                Debug.Log("Tried to despawn ralma, but not found");
                return false;
            } else {
                Debug.Log("Despawning Ralma");

                // The piece returned from the turn queue removal is used from here on, and it
                // receives a RessurectAfterTurns delay taken from random.Range(3, 6), which also
                // blocks SpawnRalma from reusing it while the state is present.
                ralma = pieceAndTurnController.RemovePieceFromTurnQueue(ralma.networkID);

                var turnDelay = random.Range(3, 6);
                ralma.EnableEffectState(DataKeys.EffectStateType.RessurectAfterTurns, turnDelay);

                // The transform is read now and captured by the lambda, so the sound and VFX play
                // at the position the Ralma holds when despawned.
                var ralmaTransform = ralma.GameObject.transform;

                // Without a sequence the Ralma is hidden at once instead of being animated.
                if (sequence != null) {
                    sequence.AddSequence(new LambdaSequenceNode(() => {
                        DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform("Ralma_Despawn", ralmaTransform);
                        despawnVfx.Play(ralmaTransform.position);
                    }));

                    sequence.AddSequence(new TweenSequenceNode(FadeRalma(ralma.GameObject, false, fadeTime)));
                } else {
                    FadeRalmaInstant(ralma.GameObject, 0);
                }
                return true;
            }
        }

        /// <summary>
        /// Returns a LeanTween value tween from 0 to 1 when fading in, or 1 to 0 when fading out,
        /// that drives every RalmaTransparency in the object's hierarchy, inactive children
        /// included; the controller list is collected once, when the tween is built.
        /// </summary>
        static LTDescr FadeRalma(GameObject gameObject, bool fadeIn, float time) {
            var from = fadeIn ? 0 : 1;
            var to = fadeIn ? 1 : 0;

            var controllers = gameObject.GetComponentsInChildren<RalmaTransparency>(true);
            return LeanTween.value(gameObject, (value => {
                foreach (var controller in controllers) {
                    controller.SetTransparency(value);
                }
            }), from, to, time);
        }

        static void FadeRalmaInstant(GameObject gameObject, float value) {
            foreach (var controller in gameObject.GetComponentsInChildren<RalmaTransparency>(true)) {
                controller.SetTransparency(value);
            }
        }

        /// <summary>
        /// Make a living ralma point at a location.
        /// 
        /// The logic: First points at a tile with the wizard boss reveal effect. Else finds the first visible wizard boss and points at that.
        /// Then it turns the first ralma piece found towards the target.
        /// </summary>
        /// <param name="tileSet">Board tiles</param>
        /// <param name="pieceAndTurnController">Placed pieces</param>
        /// <param name="tileEffectsModel">Tile effects used to find the target location</param>
        /// <returns>A tween: Place on a sequential sequence, or null if there is nothing to animate</returns>
        public static LTDescr RalmaPoint(TileSet tileSet, PieceAndTurnController pieceAndTurnController
            , TileEffectsModel tileEffectsModel) {
            // Without any target there is no rotation and null is returned, so the lazy node in
            // RunRalmaBehaviour adds no tween.
            var to = FindPointTarget(pieceAndTurnController, tileEffectsModel);
            if (to == IntPoint2D.Invalid) {
                return null;
            }
            var localTo = tileSet.GetLocalPosForTile(to);

            foreach (var piece in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All)) {
                if (piece.boardPieceId == DataKeys.BoardPieceId.Ralma) {
                    Debug.Log($"Ralma point at {to}");

                    var go = piece.GameObject;
                    // The vertical part is zeroed so the Ralma turns only around the up axis and
                    // never tilts toward the target.
                    var look = localTo - go.transform.position;
                    look.y = 0;
                    var rotFrom = go.transform.rotation;
                    var rot = Quaternion.LookRotation(look, Vector3.up);
                    var time = Quaternion.Angle(rot, rotFrom) / degreesPerSecond;
                    // Turns that would last 0.01 seconds or less, meaning under about half a
                    // degree at 45 degrees per second, are applied instantly and no tween is
                    // returned.
                    if (time <= 0.01f) {
                        go.transform.rotation = rot;
                        return null;
                    }

                    // Tweens already running on this object are cancelled first, so an unfinished
                    // fade or turn cannot fight with the new rotation.
                    LeanTween.cancel(go);
                    // Only the first Ralma found is turned, because the method returns inside the
                    // loop.
                    return LeanTween.rotate(go, rot.eulerAngles, time).setEaseInOutQuad();
                }
            }
            Debug.Log($"Ralma tried to point at {to} but no ralma");

            return null;
        }

        private static IntPoint2D FindPointTarget(PieceAndTurnController pieceAndTurnController
            , TileEffectsModel tileEffectsModel) {
            var pointAt = IntPoint2D.Invalid;
            tileEffectsModel.ForEachTileEffect((pos, effect) => {
                // The Invalid check keeps the first reveal tile visited and ignores later ones.
                if (pointAt == IntPoint2D.Invalid && effect == TileEffect.WizardBossRevealFOW) {
                    pointAt = pos;
                }
            });

            if (pointAt != IntPoint2D.Invalid) {
                Debug.Log($"Ralma point at tile {pointAt}");
                return pointAt;
            }

            foreach (var piece in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All)) {
                if (piece.boardPieceId == DataKeys.BoardPieceId.WizardBoss
                    && !piece.HasEffectState(DataKeys.EffectStateType.Invisible)
                    && !piece.HasEffectState(DataKeys.EffectStateType.WizardDoppelganger)) {
                    Debug.Log($"Ralma point at wizard {piece.gridPos.min}");
                    return piece.gridPos.min;
                }
            }

            return IntPoint2D.Invalid;
        }

    }
}
