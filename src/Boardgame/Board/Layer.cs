/*
 * Tracks how many turns a poison gas or acid slime tile layer has left, and owns the pooled visual
 * shown while it lasts. SetTurnsToLive acquires the visual on the first non-zero value and only
 * ever raises the count. DecrementTurnsToLive and Release return the visual to the pool at zero.
 * Serialize and Deserialize share one format: a turn byte followed, when it is non-zero, by three
 * position floats.
 */
using System;
using System.IO;
using Boardgame.PrefabRegistries;
using UnityEngine;

namespace Boardgame.Board
{
	internal class Layer
	{
		public PooledGameObject gameObject;

		/// <summary>
		/// Zero means the layer is inactive and holds no visual.
		/// </summary>
		public byte turnsToLive;

		public void SetTurnsToLive(LayerType layerType, byte turnsToLive, Vector3 position, Transform parent = null)
		{
			// Lower or equal values are ignored, so overlapping effects keep the longest duration;
			// for example, 3 turns left and a new 2 stays at 3.
			if (turnsToLive <= this.turnsToLive)
			{
				return;
			}
			if (this.turnsToLive == 0)
			{
				GameObject layerPrefab = GetLayerPrefab(layerType);
				gameObject = GameObjectPool.Instance.AquireGameObject(layerPrefab, parent);
				gameObject.gameObject.transform.position = position;
			}
			else if (turnsToLive == 0 && gameObject.prefab != null)
			{
				GameObjectPool.Instance.ReleaseGameObject(gameObject);
			}
			this.turnsToLive = turnsToLive;
		}

		public void DecrementTurnsToLive()
		{
			if (turnsToLive > 0)
			{
				turnsToLive--;
				if (turnsToLive == 0 && gameObject.prefab != null)
				{
					GameObjectPool.Instance.ReleaseGameObject(gameObject);
				}
			}
		}

		public void Release()
		{
			turnsToLive = 0;
			if (gameObject.prefab != null)
			{
				GameObjectPool.Instance.ReleaseGameObject(gameObject);
			}
		}

		private static GameObject GetLayerPrefab(LayerType layerType)
		{
			return layerType switch
			{
				LayerType.PoisonGas => VFXRegistry.Instance.GetVFX(DataKeys.VFXId.PpoisonCloud2), 
				LayerType.AcidSlime => VFXRegistry.Instance.GetVFX(DataKeys.VFXId.SlimePlaceHolder), 
				_ => throw new ArgumentException(string.Format("unexpected LayerType {0}", layerType), "layerType"), 
			};
		}

		public void Serialize(BinaryWriter binaryWriter)
		{
			binaryWriter.Write(turnsToLive);
			if (turnsToLive > 0)
			{
				Vector3 position = gameObject.gameObject.transform.position;
				binaryWriter.Write(position.x);
				binaryWriter.Write(position.y);
				binaryWriter.Write(position.z);
			}
		}

		public void Deserialize(LayerType layerType, BinaryReader binaryReader)
		{
			Vector3 position = default(Vector3);
			// Recorded before the byte is read, so an existing visual is released before its
			// replacement is acquired.
			bool hadVisual = turnsToLive > 0 && gameObject.prefab != null;
			turnsToLive = binaryReader.ReadByte();
			if (turnsToLive == 0)
			{
				if (gameObject.prefab != null)
				{
					GameObjectPool.Instance.ReleaseGameObject(gameObject);
				}
				return;
			}
			position.x = binaryReader.ReadSingle();
			position.y = binaryReader.ReadSingle();
			position.z = binaryReader.ReadSingle();
			GameObject layerPrefab = GetLayerPrefab(layerType);
			if (hadVisual)
			{
				GameObjectPool.Instance.ReleaseGameObject(gameObject);
			}
			// Restored visuals get no parent transform.
			gameObject = GameObjectPool.Instance.AquireGameObject(layerPrefab, null);
			gameObject.gameObject.transform.position = position;
		}
	}
}
