/*
 * Point display whose Show and Hide only toggle the crystal child, not this component's own
 * GameObject.
 */
using UnityEngine;
using DG.Tweening;

namespace Boardgame.Ui
{
	public class ActionPoint3dUI : PointUI
	{

		[SerializeField]
		private GameObject crystal;


		public override void Show()
		{
			crystal.SetActive(true);
		}

		public override void Hide()
		{
			crystal.SetActive(false);
		}
	}
}
