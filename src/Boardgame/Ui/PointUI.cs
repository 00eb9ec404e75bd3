/*
 * Shows or hides a point marker by toggling its GameObject.
 */
using UnityEngine;

namespace Boardgame.Ui
{
	public class PointUI : MonoBehaviour
	{
		public virtual void Show()
		{
			gameObject.SetActive(true);
		}

		public virtual void Hide()
		{
			gameObject.SetActive(false);
		}
	}
}
