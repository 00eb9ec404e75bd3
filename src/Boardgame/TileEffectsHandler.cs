/*
 * Shows tile effects on the board as pooled GameObjects placed under one container. Each effect
 * type has its own layer, a tile-to-object map indexed by the enum's integer value. AddLayer
 * acquires and positions an object from the registry's prefab, RemoveLayer and Clear return
 * objects to the pool, and Show and Hide toggle existing objects without creating any.
 */
namespace Boardgame{
	using System;
	using System.Collections.Generic;
	using Boardgame.Data;
	using Boardgame.PrefabRegistries;
	using UnityEngine;
	

	public class TileEffectsHandler : ITileEffectsView {

		public TileEffectsHandler(TileEffectsRegistry tileEffectRegistry, BoardModel boardModel) {
			rootTransform = new GameObject("TileEffectsContainer").transform;
			this.tileEffectRegistry = tileEffectRegistry;
			this.boardModel = boardModel;

			// One layer for each TileEffect value, indexed by (int)type; an effect whose value is
			// 12 or more would throw an out-of-range error.
			layers = new EffectLayer[12];
			for (int i=0; i< layers.Length; ++i) {
				layers[i] = new EffectLayer();
			}
		}

		public void Clear() {
			//Clear all effect tiles
			foreach (EffectLayer l in layers) {
				l.Clear();
			}
		}

		/// <summary>
		/// WizardBossReveal and WizardBossRevealFOW share one prefab. An effect without a case
		/// throws NotImplementedException.
		/// </summary>
		private PooledGameObject Instantiate(Board.TileEffect type, Boardgame.Data.IntPoint2D tile) {
			PooledGameObject go;
			switch (type) {
				case Board.TileEffect.Acid:
					go = GameObjectPool.Instance.AquireGameObject(tileEffectRegistry.acidTrail, rootTransform);
					break;
				case Board.TileEffect.Gas:
					go = GameObjectPool.Instance.AquireGameObject(tileEffectRegistry.poisonousGas, rootTransform);
					break;
				case Board.TileEffect.Web:
					go = GameObjectPool.Instance.AquireGameObject(tileEffectRegistry.spiderWeb, rootTransform);
					break;
				case Board.TileEffect.Water:
					go = GameObjectPool.Instance.AquireGameObject(tileEffectRegistry.waterTile, rootTransform);
					break;
				case Board.TileEffect.Target:
					go = GameObjectPool.Instance.AquireGameObject(tileEffectRegistry.targetTile, rootTransform);
					break;
                case Board.TileEffect.WizardBossReveal:
                case Board.TileEffect.WizardBossRevealFOW:
					go = GameObjectPool.Instance.AquireGameObject(tileEffectRegistry.wizardBossRevealedTile, rootTransform);
                    break;
                case Board.TileEffect.Corruption:
					go = GameObjectPool.Instance.AquireGameObject(tileEffectRegistry.corruptionTile, rootTransform);
                    break;
				case Board.TileEffect.WizardBossBlank:
					go = GameObjectPool.Instance.AquireGameObject(tileEffectRegistry.wizardBossBlankTile, rootTransform);
					break;
				case Board.TileEffect.LimitArena:
					go = GameObjectPool.Instance.AquireGameObject(tileEffectRegistry.limitArenaTile, rootTransform);
					break;
				case Board.TileEffect.LimitArenaHint:
					go = GameObjectPool.Instance.AquireGameObject(tileEffectRegistry.limitArenaTileHint, rootTransform);
					break;
				default:
					throw new NotImplementedException($"{type}");
			}

			Vector3 pos = boardModel.GetLocalPosForTile(tile);
			go.gameObject.transform.position = pos;

			return go;
		}

		public void AddLayer(IntPoint2D tile, Board.TileEffect type) {
			EffectLayer layer = layers[(int)type];
			// Adding a tile that is already present does nothing, so each layer has at most one
			// object per tile.
			if (!layer.ContainsTile(tile)) {
				layer.Add(tile, Instantiate(type, tile));
			}
		}

		/// <summary>
		/// Removing a tile that is not present does nothing.
		/// </summary>
		public void RemoveLayer(IntPoint2D tile, Board.TileEffect type) {
			layers[(int)type].Remove(tile);
		}

		public void ShowTile(IntPoint2D tile, Board.TileEffect type) {
			layers[(int)type].Show(tile);
		}
		/// <summary>
		/// Show and Hide affect only existing entries; a hidden object stays in the layer until it
		/// is removed.
		/// </summary>
		public void HideTile(IntPoint2D tile, Board.TileEffect type) {
			layers[(int)type].Hide(tile);
		}

		private TileEffectsRegistry tileEffectRegistry;
		private BoardModel boardModel;
		private Transform rootTransform;

		private class EffectLayer {
			public bool ContainsTile(IntPoint2D tile) {
				return tileGameObjects.ContainsKey(tile);
			}

			public void Add(IntPoint2D tile, PooledGameObject parent) {
				tileGameObjects.Add(tile, parent);
			}

			public void Remove(IntPoint2D tile) {
				PooledGameObject go;
				// An object already destroyed by Unity compares equal to null and is not released,
				// but its entry is still dropped.
				if (tileGameObjects.TryGetValue(tile, out go)) {
					if (go.gameObject != null) {
                        GameObjectPool.Instance.ReleaseGameObject(go);
					}
					tileGameObjects.Remove(tile);
				}
			}

			public void Clear() {
				foreach (var tileKeyValPair in tileGameObjects) {
                    if (tileKeyValPair.Value.gameObject != null) {
                        GameObjectPool.Instance.ReleaseGameObject(tileKeyValPair.Value);
                    }
				}
				// The dictionary is emptied after the loop, because removing entries while
				// iterating would throw.
				tileGameObjects.Clear();
			}

			public void Hide(IntPoint2D tile)
			{
				ToggleGameObjectVisibility(tile, false);
			}

			public void Show(IntPoint2D tile)
			{
				ToggleGameObjectVisibility(tile, true);
			}

			private void ToggleGameObjectVisibility(IntPoint2D tile, bool isVisible)
			{
				PooledGameObject go;
				if (tileGameObjects.TryGetValue(tile, out go))
				{
					if (go.gameObject != null)
					{
						go.gameObject.SetActive(isVisible);
					}
				}
			}

			public Dictionary<IntPoint2D, PooledGameObject> tileGameObjects = new Dictionary<IntPoint2D, PooledGameObject>();
		}

		private EffectLayer[] layers;
	}
}
