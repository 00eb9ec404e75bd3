/*
 * Two small grid value types: an inclusive integer bounding box and a flood-fill step record. The
 * box tests whether points and tile rectangles lie inside it and converts itself to a TileRect;
 * the step pairs a tile with a step count and an interaction flag.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;
using Photon.Pun;


namespace Boardgame.Data {
	[Serializable] 
	public struct BoundingBox2D {
		public IntPoint2D min;
		public IntPoint2D max;
		
		public bool IsOneByOne => min.Equals(max);
		/// <summary>
		/// Bounds are inclusive, so min.x 2 and max.x 4 give a width of 3.
		/// </summary>
		public int width => max.x - min.x + 1;
		public int height => max.y - min.y + 1;
		
		public BoundingBox2D(IntPoint2D point) {
			this.min = point;
			this.max = point;
		}
		
		public BoundingBox2D(IntPoint2D min, IntPoint2D max) {
			this.min = min;
			this.max = max;
		}

		/// <summary>
		/// Integer division rounds toward min: min (0,0) and max (3,3) give (1,1).
		/// </summary>
		public IntPoint2D Center => new(min.x + (max.x - min.x) / 2, min.y + (max.y - min.y) / 2);

		public bool IsInside(IntPoint2D tile) {
			return tile.x >= min.x && tile.x <= max.x && tile.y >= min.y && tile.y <= max.y;
		}
		
		public bool IsInside(TileRect rect) {
			// A one-by-one rect is tested through its single min point.
			if (rect.IsOneByOne) {
				return IsInside(rect.min);
			}
			
			return rect.min.x >= min.x && rect.max.x <= max.x && rect.min.y >= min.y && rect.max.y <= max.y;
		}
		
		public TileRect ToTileRect() {
			// The second argument is the box's width and height, not its max corner.
			return new TileRect(min, new IntPoint2D(width, height));
		}
	}

	
	public struct FloodFillStep {
		public readonly IntPoint2D coordinates;
		public readonly int steps;
		public readonly bool isInteraction;
		
		public FloodFillStep(IntPoint2D coordinates, int steps, bool isInteraction = false){
			this.coordinates = coordinates;
			this.steps = steps;
			this.isInteraction = isInteraction;
		}

		/// <summary>
		/// Compares only the tile and ignores steps and isInteraction.
		/// </summary>
		public bool Equals(IntPoint2D p) {
			return coordinates.x == p.x && coordinates.y == p.y;
		}
		
		public bool Equals(FloodFillStep other) {
			return coordinates.x == other.coordinates.x && coordinates.y == other.coordinates.y && steps == other.steps && isInteraction == other.isInteraction;
		}

		public override string ToString() {
			return $"{{{coordinates.ToString()}, {steps.ToString()}, {isInteraction.ToString()}}}";
		}
	}
}
