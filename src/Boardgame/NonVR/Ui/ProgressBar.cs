/*
 * Sizes a bar's width as a fraction of its holder's width. The fraction is reset to its minimum
 * whenever the bar is enabled.
 */
using UnityEngine;

namespace Boardgame.NonVR.Ui
{
	public class ProgressBar : MonoBehaviour
	{
		#region Members

		[SerializeField] private GameObject progressBarHolder;
		[SerializeField] private GameObject progressBar;

		private RectTransform progressBarHolderRectTransform;
		private RectTransform progressBarRectTransform;
		#endregion

		#region Code

		public void Awake()
		{
			progressBarHolderRectTransform = progressBarHolder.GetComponent<RectTransform>();
			progressBarRectTransform = progressBar.GetComponent<RectTransform>();
		}

		public void OnEnable()
		{
			SetProportion(0f);
		}

		public void SetProportion(float pct)
		{
			// A 0.05 offset is added before clamping, so 0 still shows 5% and any value of 0.95 or
			// more fills the bar; for example, 0.5 gives 55% of the holder width.
			pct = Mathf.Clamp(pct + 0.05f, 0f, 1f);
			progressBarRectTransform?.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (progressBarHolderRectTransform.rect.width) * pct);
		}

		#endregion
	}
}
