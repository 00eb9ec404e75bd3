/*
 * Keeps a reusable pool of marker GameObjects placed 0.2 units above board tiles, using positions
 * from TileSet. Only the first `count` pool entries are live; Clear and Shrink lower `count` and
 * deactivate entries but keep their GameObjects, so later Add calls reuse them instead of
 * instantiating. MoveTo either adds a marker or retargets a live one by index. Update must run
 * every frame for retargeted markers to glide, and TileSet must be set before Add or MoveTo.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Boardgame.Board;
using Boardgame.Data;

namespace Boardgame
{
	public class ActionMarker
	{
		/// <summary>
		/// Per-marker record holding the pooled GameObject, the tile it stands for, and the
		/// SmoothDamp target and velocity.
		/// </summary>
		private class MarkerState
		{
			public GameObject gameObject;
			public IntPoint2D tile;

			private Vector3 targetPosition;

			private Vector3 currentVelocity;

			/// <summary>
			/// Snaps instantly and zeroes the velocity, so no motion from an earlier tween carries
			/// over.
			/// </summary>
			public void SetPosition(Vector3 position)
			{
				gameObject.transform.position = position;
				targetPosition = position;
				currentVelocity = Vector3.zero;
			}

			/// <summary>
			/// Only moves the target; the actual motion happens in Update.
			/// </summary>
			public void TweenTowards(Vector3 position)
			{
				targetPosition = position;
			}

			public void Update(float moveSpeed)
			{
				Vector3 position = gameObject.transform.position;
				// moveSpeed is the SmoothDamp smoothing time, not a speed, and the max-speed cap
				// is lifted.
				position = Vector3.SmoothDamp(position, targetPosition, ref currentVelocity, moveSpeed, float.MaxValue, Time.deltaTime);
				gameObject.transform.position = position;
			}
		}

		Transform parent;

		List<MarkerState> pool;
		/// <summary>
		/// Number of live entries at the front of pool; entries from this index on are spares kept
		/// for reuse.
		/// </summary>
		int count;

		GameObject prefab;
		private float moveSpeed = 0.03f;

		public int Count { get { return count; } }

		public TileSet TileSet { private get; set; }

		public ActionMarker(Transform parent, GameObject prefab)
		{
			this.pool = new List<MarkerState>();

			this.parent = parent;
			this.prefab = prefab;
			this.count = 0;
		}

		public bool IsActiveOnTile(IntPoint2D tile)
		{
			for (int i = 0; i < count; i++)
			{
				if (pool[i].tile == tile)
				{
					return true;
				}
			}

			return false;
		}

		private void Hide()
		{
			for (int i = 0; i < count; i++)
			{
				var instance = pool[i];
				if (instance.gameObject.activeSelf)
				{
					instance.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Deactivates the entries from newSize up to count, e.g. count 5 and Shrink(2) hides
		/// indices 2, 3 and 4; a larger newSize throws and an equal one does nothing.
		/// </summary>
		public void Shrink(int newSize)
		{
			if (newSize > count) { throw new ArgumentException("newSize"); }

			if (newSize < count)
			{
				for (int i = newSize; i < count; i++)
				{
					var instance = pool[i];
					if (instance.gameObject.activeSelf)
					{
						instance.gameObject.SetActive(false);
					}
				}

				count = newSize;
			}
		}

		public void Show()
		{
			for (int i = 0; i < count; i++)
			{
				var instance = pool[i];
				if (!instance.gameObject.activeSelf)
				{
					instance.gameObject.SetActive(true);
				}
			}
		}

		public void Clear()
		{
			Hide();
			count = 0;
		}

		/// <summary>
		/// Returns -1 if a live marker is already on the tile; otherwise fills the first spare slot
		/// and returns the new count, which is the marker's index plus one (the first Add on an
		/// empty pool returns 1 for pool[0]).
		/// </summary>
		public int Add(IntPoint2D tile)
		{
			for (int i = 0; i < count; i++)
			{
				if (pool[i].tile == tile) { return -1; }
			}

			if (count == pool.Count)
			{
				pool.Add(new MarkerState());
			}

			var instance = pool[count];
			// A slot's GameObject is instantiated only the first time the slot is used.
			if (instance.gameObject == null)
			{
				instance.gameObject = GameObject.Instantiate<GameObject>(this.prefab, this.parent);
			}

			instance.tile = tile;
			instance.SetPosition(TileSet.GetLocalPosForTile(tile) + new Vector3(0, 0.2f, 0));
			instance.gameObject.SetActive(true);
			pool[count++] = instance;
			return count;
		}

		/// <summary>
		/// A negative id delegates to Add and returns its result; an id at or beyond count is
		/// returned unchanged with nothing moved.
		/// </summary>
		public int MoveTo(IntPoint2D tile, int markerId = -1)
		{
			if (markerId < 0)
			{
				return Add(tile);
			}

			if ((markerId >= 0) && (markerId < count))
			{
				Vector3 pos = TileSet.GetLocalPosForTile(tile) + new Vector3(0, 0.2f, 0);
				var instance = pool[markerId];

				// Unhide instance if hidden
				if (!instance.gameObject.activeSelf)
				{
					// A hidden marker snaps straight to the new spot instead of gliding from its
					// old one.
					instance.SetPosition(pos);
				}
				else if (instance.tile != tile)
				{
					// A visible marker glides over later Update calls; on the same tile its target
					// is left alone.
					instance.TweenTowards(pos);
				}

				instance.tile = tile;
				pool[markerId] = instance;
			}

			return markerId;
		}

		/// <summary>
		/// Scans the whole pool, spare entries included, and returns the first GameObject whose
		/// name contains find.
		/// </summary>
		public bool GetMarkerGO(string find, out GameObject marker)
		{
			for (int i = 0; i < pool.Count; i++)
			{
				if (pool[i].gameObject.name.Contains(find))
				{
					marker = pool[i].gameObject;
					return true;
				}
			}

			marker = null;

			return false;
		}

		public bool GetMarkerTile(string find, out IntPoint2D tile)
		{
			for (int i = 0; i < pool.Count; i++)
			{
				if (pool[i].gameObject.name.Contains(find))
				{
					tile = pool[i].tile;
					return true;
				}
			}

			tile = new IntPoint2D();

			return false;
		}

		/// <summary>
		/// Steps every pooled marker, inactive spares included.
		/// </summary>
		public void Update()
		{
			foreach (MarkerState pos in pool)
			{
				pos.Update(moveSpeed);
			}
		}
	}
}
