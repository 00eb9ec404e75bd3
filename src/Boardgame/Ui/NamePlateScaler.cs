/*
 * Resizes a three-part plate. The middle part's x scale is set to the text width plus padding, but
 * never below minWidth. The left and right caps then move so they keep the gap to the middle's
 * edges that they had at construction. The constructor reads the middle's current scale and
 * records those gaps, so the parts must already be laid out when it runs.
 */
using UnityEngine;

namespace Boardgame.Ui
{
	public class NamePlateScaler
	{
		private readonly Transform middleTf;
		private readonly Transform leftTf;
		private readonly Transform rightTf;
		private readonly float minWidth;
		private float leftXPosOffset;
		private float rightXPosOffset;
		private float middleHalfWidth;
		private readonly float widthPadding;

		public NamePlateScaler(Transform middleTf, Transform leftTf, Transform rightTf, float minWidth = 1, float widthPadding = 0)
		{
			this.middleTf = middleTf;
			this.leftTf = leftTf;
			this.rightTf = rightTf;
			this.minWidth = minWidth;
			this.widthPadding = widthPadding;

			// The middle's x scale is treated as its width throughout.
			middleHalfWidth = middleTf.localScale.x * 0.5f;
			CalculateOffsets();
		}

		public void ScaleNamePlate(float textWidth)
		{
			// Example: text 3, padding 0.5 and min 4 gives width 4. Text 5 gives 5.5, and a half
			// width of 2.75.
			textWidth += widthPadding;
			var newWidth = Mathf.Max(textWidth, minWidth);
			middleHalfWidth = newWidth * 0.5f;

			middleTf.localScale = new Vector3(newWidth, middleTf.localScale.y, middleTf.localScale.z);

			AdjustSidePartsAccordingToMiddleWidth();
		}

		private void AdjustSidePartsAccordingToMiddleWidth()
		{

			var leftXLocalPos = GetLeftEdgeOfMiddle() - leftXPosOffset;
			leftTf.localPosition = new Vector3(leftXLocalPos, leftTf.localPosition.y, leftTf.localPosition.z);

			var rightXLocalPos = GetRightEdgeOfMiddle() - rightXPosOffset;
			rightTf.localPosition = new Vector3(rightXLocalPos, rightTf.localPosition.y, rightTf.localPosition.z);
		}

		private void CalculateOffsets()
		{
			// Gap from each middle edge to its cap. Subtracting the same gap later moves each cap
			// by exactly as much as its edge moved.
			leftXPosOffset = GetLeftEdgeOfMiddle() - leftTf.localPosition.x;
			rightXPosOffset = GetRightEdgeOfMiddle() - rightTf.localPosition.x;
		}

		/// <summary>
		/// The left edge adds the half width, so in this local space positive x is the left side.
		/// </summary>
		private float GetLeftEdgeOfMiddle()
		{
			return middleTf.localPosition.x + middleHalfWidth;
		}

		private float GetRightEdgeOfMiddle()
		{
			return middleTf.localPosition.x - middleHalfWidth;
		}
	}
}
