/*
 * Pushes the inspector's name text and colour to every listed name view each frame, so edits show
 * up live.
 */
namespace Boardgame.Ui
{
	using UnityEngine;

	public class NameViewTester : MonoBehaviour
	{
		public NameViewBase[] nameViews;
		public string nameText;
		public Color nameColor;

		private void Update()
		{
			for (int i = 0; i < nameViews.Length; i++)
			{
				nameViews[i].UpdateNameColor(this.nameColor);
				nameViews[i].UpdateName(this.nameText);
			}
		}
	}
}
