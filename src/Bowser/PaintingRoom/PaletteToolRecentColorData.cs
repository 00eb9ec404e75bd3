/*
 * Holds one recent-color slot's tinted renderer, pick collider, hover scale and current color
 * index.
 */
using UnityEngine;

namespace Bowser.PaintingRoom
{
	public class PaletteToolRecentColorData : MonoBehaviour
	{
		public Renderer colorRenderer;
		public Collider pickCollider;
		public Vector3 hoverScale = Vector3.one;
		[System.NonSerialized] public byte colorIndex;
	}
}
