/*
 * Plays the desert boss's fake-death cutscene as three ordered steps. The first takes a timeline
 * object from the pool, places it above the boss, fills it with pooled copies of the boss piece
 * and starts camera highlights. The second runs the sequence that timeline builds. The last cleans
 * up the timeline and returns every acquired object to the pool. The steps share the timeline, its
 * pooled object and the boss copies through locals captured in SetupSequences, so they only work
 * in that order.
 */
using Boardgame.Board;
using Boardgame.BoardEntities;
using Boardgame.GameplayEffects;
using Boardgame.PrefabRegistries;
using Boardgame.Sequence;
using Fidelity.UnityMisc;
using UnityEngine;
using DataKeys;

namespace Boardgame.EndGameSequences
{
	public class DesertBossFakeDeathSequence : SequentialSequence
	{
		readonly GameObjectPool gameObjectPool;
		readonly Transform bossPieceTf;
		readonly GameObject bossPiecePrefab;
		/// <summary>
		/// Places the timeline six units above the boss piece.
		/// </summary>
		static Vector3 timelineSpawnOffset = new Vector3(0, 6, 0);
		
		public DesertBossFakeDeathSequence(Piece bossPiece, BoardPieceRegistry boardPieceRegistry, GameObjectPool gameObjectPool)
		{
			this.gameObjectPool = gameObjectPool;
			
			bossPieceTf = bossPiece.GameObject.transform;
			// The prefab is resolved once here so every copy made by CreateBossPieceGOs uses the
			// boss's own piece prefab.
			bossPiecePrefab = boardPieceRegistry.GetPrefab(bossPiece.boardPieceId);

			SetupSequences();
		}
		
		private void SetupSequences()
		{
			// These locals are written by the first step and read by the later ones. They stay
			// null until that step runs, which is why the timeline's own sequence is added through
			// a lazy node and not built here.
			DesertBossFakeDeathSequenceTimeline timeline = null;
			PooledGameObject timelineGO = default;

			// Setup up Timeline
			PooledGameObject[] bossPieceGOs = null;
			AddSequence(new LambdaSequenceNode(() =>
			{
				timelineGO = gameObjectPool.AquireGameObject(PrefabRegistry.Instance.desertBossFakeDeathSequenceTimeline, null);
				timelineGO.gameObject.transform.position = bossPieceTf.position + timelineSpawnOffset;

				timeline = Find.ComponentOnGameObject<DesertBossFakeDeathSequenceTimeline>(timelineGO, timelineGO.gameObject);

				// One boss copy is made for each spawn point the timeline reports.
				bossPieceGOs = CreateBossPieceGOs(timeline.NumOfSpawnPoints);
				timeline.SetupTimeline(bossPieceTf, bossPieceGOs);
				
				NonVRCameraHighlight.RunCameraHighlight(bossPieceTf, 5f, 0f, 8, 0, LeanTweenType.notUsed, false);
				NonVRCameraHighlight.RunCameraHighlight(timeline.transform, 14f, 200f, 20, 0, LeanTweenType.notUsed, false);
				NonVRCameraHighlight.RunCameraHighlight(bossPieceTf, 6f, 0f, 10, 0, LeanTweenType.notUsed, false);
			}));
			
			// Perform Timeline
			AddSequence(new LazySequenceNode(s => s.AddSequence(timeline.CreateSequence())));
			
			// Cleanup
			AddSequence(new LambdaSequenceNode(() =>
			{
				timeline.CleanupTimeline();
				foreach (PooledGameObject go in bossPieceGOs)
				{
					gameObjectPool.ReleaseGameObject(go);
				}
				gameObjectPool.ReleaseGameObject(timelineGO);
			}));
		}
		
		/// <summary>
		/// Acquires numOfPieces copies from the pool, and the caller must release each one, as the
		/// cleanup step does. A count of zero gives an empty array.
		/// </summary>
		private PooledGameObject[] CreateBossPieceGOs(int numOfPieces)
		{
			PooledGameObject[] gos = new PooledGameObject[numOfPieces];
			for (int i = 0; i < numOfPieces; i++)
			{
				gos[i] = gameObjectPool.AquireGameObject(bossPiecePrefab, null);
			}

			return gos;
		}
	}
}
