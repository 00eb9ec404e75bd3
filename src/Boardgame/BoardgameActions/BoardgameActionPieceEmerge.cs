/*
 * Turns scorpion sand piles inside an ability's area into berserk sand scorpions, with an animated
 * swap. A first loop finds the piles and builds spawn settings and health for each. A second loop
 * spawns each scorpion right away, hidden below the board, and carries over health and Key state.
 * It also queues the rock sinking and shrinking before the scorpion grows in its place.
 * settings[i] and hp[i] belong to sandPiles[i].
 */
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.Sequence;
using UnityEngine;
using System.Collections.Generic;
using Boardgame.BoardEntities;

namespace Boardgame.BoardgameActions
{
    public class BoardgameActionPieceEmerge : BoardgameAction
    {
        private GameObject gameObject;
        private Piece piece;

        public BoardgameActionPieceEmerge(GameContext gameContext, int pieceId, IntPoint2D targetTile, IntPoint2D coordToInteractFrom, int randomSeed, DataKeys.AbilityKey abilityKey)
        {
            Ability ability = AbilityFactory.GetAbility(abilityKey);
            piece = gameContext.pieceAndTurnController.GetPiece(pieceId);
            // The area centers on targetTile and is computed from the interacting tile with the
            // acting piece's team.
            MoveSet aoeAffectedTiles = ability.CreateAreaOfEffect(targetTile, new TileRect(coordToInteractFrom), gameContext.pieceAndTurnController, gameContext.boardModel, piece.Team, false);
            List<Piece> sandPiles = new List<Piece>();
            aoeAffectedTiles.ForEachAction(delegate(IntPoint2D t, ActionType a, int d)
            {   
                //test for scorpion sand
                Piece sandRock = gameContext.pieceAndTurnController.FindPieceWithPosition(t); 
                if(sandRock != null)
                {
                    if (sandRock.boardPieceId == DataKeys.BoardPieceId.ScorpionSandPile)
                    {
                        sandPiles.Add(sandRock);
                    }
                }
            });
            List<PieceSpawnSettings> settings = new List<PieceSpawnSettings>();
            List<int> hp = new List<int>();
            foreach (Piece piece in sandPiles)
            {
                int currentHp;
                // The pile's health is later copied to its scorpion.
                piece.effectSink.TryGetStat(Boardgame.BoardEntities.Stats.Type.Health, out currentHp, -1);

                int scorpionId = NetworkIDController.GenerateLocalNetworkID();
                // Each scorpion is on team Two and takes the pile's tile and rotation value, with
                // a locally generated network id.
                PieceSpawnSettings scorpionSpawnSettings = new PieceSpawnSettings(DataKeys.BoardPieceId.SandScorpion, Team.Two)
                    .SetFixedRotation(piece.GameObject.transform.rotation.y)
                    .SetSpawnTile(piece.gridPos.min)
                    .SetNetworkId(scorpionId);
                hp.Add(currentHp);
                settings.Add(scorpionSpawnSettings);
            }

            for(int i =0; i < sandPiles.Count; i++)
            {
                piece = sandPiles[i];
                pieceId = piece.networkID;
                PieceSpawnSettings sandReplacement = settings[i];
                GameObject rock = piece.GameObject;
                bool hasKeyObject = false;

                if (piece.HasEffectState(DataKeys.EffectStateType.Key))
                {
                    hasKeyObject = true;
                }

                Vector3 rockPos = gameContext.boardModel.GetLocalPosForTile(piece.gridPos.min);
                Vector3 destination = gameContext.boardModel.GetLocalPosForTile(piece.gridPos.min);
                Vector3 scorpion = destination + new Vector3(0f, -1f, 0f);

                rock.transform.position = rockPos;
                
                
                // The pile leaves the turn queue before its scorpion is spawned.
                gameContext.pieceAndTurnController.RemovePieceFromTurnQueue(pieceId);
                Piece spawnPiece = gameContext.pieceSpawner.SpawnNewPiece(sandReplacement, null);
                spawnPiece.effectSink.AddStatusEffect(DataKeys.EffectStateType.Berserk);
                int modofiedMaxHP;
                spawnPiece.effectSink.TryGetStatMax(Boardgame.BoardEntities.Stats.Type.Health, out modofiedMaxHP, -1);
                // A pile at 1 HP yields a scorpion at 2 HP when its modified max allows it: max 3
                // gives 2, max 1 keeps 1. Other values are copied unchanged.
                if(hp[i] == 1 && hp[i]+1 <= modofiedMaxHP)
                    hp[i]++;
                spawnPiece.effectSink.TrySetStatScaled(Boardgame.BoardEntities.Stats.Type.Health, hp[i]);
                GameObject scorpionGO = spawnPiece.GameObject;
                // Spawned 5 units below the tile so it stays out of view until its reveal node.
                scorpionGO.transform.position = destination + new Vector3(0f, -5f, 0f);

                // The rock first drops 1 unit over 0.4s. The next node starts a 0.8s move to 0.25
                // above the tile and a shrink from 1 to 0 after a 0.3s delay, without waiting for
                // either.
                AddSequence(new TweenSequenceNode(LeanTween.move(rock, scorpion, 0.4f).setEase(LeanTweenType.easeOutQuad)));
                AddSequence(new LambdaSequenceNode(delegate
                {
                    LeanTween.move(rock, destination + new Vector3(0f, 0.25f, 0f), 0.8f).setEase(LeanTweenType.easeInBack).setOnUpdate(delegate (float dt)
                    {
                    });
                    LeanTween.value(1f, 0f, 0.6f).setDelay(0.3f).setEase(LeanTweenType.easeInBack).setOnUpdate(delegate (float scale)
                    {
                        Vector3 localScale = new Vector3(scale, scale, scale);
                        rock.transform.localScale = localScale;
                    });
                }));
                // The 0.8f matches the rock's last move. The scorpion is then placed on the tile
                // at zero scale and grows to full size over 1s.
                AddSequence(new LambdaSequenceNode(0.8f, delegate
                {
                    scorpionGO.transform.position = destination;
                    scorpionGO.transform.localScale = new Vector3(0f, 0f, 0f);
                    LeanTween.scale(scorpionGO, Vector3.one, 1f).setEase(LeanTweenType.easeOutBack);
                }));
                // Key state is set at construction, not when the animation plays.
                if(hasKeyObject)
                {
                    spawnPiece.EnableEffectState(DataKeys.EffectStateType.Key);
                }
            }
            AddSequence(new WaitSequenceNode(1f));
        }
    }
}
