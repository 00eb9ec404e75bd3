/*
 * Slider that reports its value through EndDragging when the pointer is released, but only if that
 * value differs from the last one reported.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;
using System;
using UnityEngine.UI;

namespace Boardgame.Ui
{
	
	public class SettingSlider : Slider
	{
		private float lastValue = -1;

		public Action<float> EndDragging;

		protected override void Awake()
		{
			base.Awake();
		}

		public override void OnPointerUp(PointerEventData eventData)
		{
			base.OnPointerUp(eventData);

			// lastValue starts at -1, so the first release is reported unless the slider's value
			// is exactly -1.
			if (lastValue != value)
			{
				EndDragging?.Invoke(value);

				lastValue = value;
			}
		}
	}
}
