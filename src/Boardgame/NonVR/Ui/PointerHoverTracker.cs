/*
 * Reports pointer enter and exit on this UI element through HoverChanged, passing itself and the
 * new hover state to listeners.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Boardgame.NonVR.Ui
{
	public class PointerHoverTracker : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		#region Members

		public event HoverChangedDelegate HoverChanged; //<hoverTracker, isHovered>

		bool isHovered;
		#endregion

		private void OnDisable()
		{
			// Disabling while hovered raises a false event, so listeners end up in the unhovered
			// state.
			if (isHovered)
			{
				isHovered = false;
				HoverChanged?.Invoke(this, false);
			}
		}

		void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
		{
			isHovered = true;
			HoverChanged?.Invoke(this, true);
		}

		void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
		{
			isHovered = false;
			HoverChanged?.Invoke(this, false);
		}

		public delegate void HoverChangedDelegate(PointerHoverTracker hoverTracker, bool hovered);
	}
}
