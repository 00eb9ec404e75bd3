/*
 * Holds a table-slot model's painted canvas, its threshold for scale audio feedback, and
 * runtime-only fields for scale buildup and grab colliders.
 */
using System.Collections.Generic;
using Bowser.Core;
using UnityEngine;

namespace Bowser.PaintingRoom
{
	public class ModelBaseData : TableSlotObject
	{
		public CanvasData canvasData;
		
		[Header("Audio")]
		public float audioScaleFeedbackThreshold = 1f;

		[System.NonSerialized]
		public float audioScaleChangeBuildup;
		[System.NonSerialized]
		public List<GameObject> grabColliderCache;
	}
}
