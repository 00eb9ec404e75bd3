/*
 * Blinks an expand button after a delay: Init finds the CanvasGroup and hides the button,
 * OnTouchStatus resets a 1.3 second delay, and each CountDown call subtracts the frame time and
 * shows the button with a looping fade once the delay runs out. Hiding cancels the GameObject's
 * tweens and deactivates it.
 */
using Fidelity.UnityMisc;
using UnityEngine;

namespace Boardgame.BoardPiece;

public class UiExpandButton : MonoBehaviour
{
	private CanvasGroup expandButtonAlpha;

	private bool isShowing;

	[HideInInspector]
	public float delay;

	public void Init()
	{
		expandButtonAlpha = Find.ComponentOnGameObject<CanvasGroup>(this);
		OnTouchStatus(doShow: false);
	}

	private void OnDestroy()
	{
		// The hide only runs once Init has found the CanvasGroup.
		if (!(expandButtonAlpha == null))
		{
			ShowBlinkingButton(doShow: false);
		}
	}

	public void OnTouchStatus(bool doShow)
	{
		// doShow is not read; each call restarts the delay and hides the button.
		isShowing = false;
		delay = 1.3f;
		ShowBlinkingButton(doShow: false);
	}

	public void CountDown()
	{
		if (!isShowing)
		{
			delay -= Time.deltaTime;
			if (delay <= 0f)
			{
				isShowing = true;
				ShowBlinkingButton(doShow: true);
			}
		}
	}

	public bool IsShowing()
	{
		return isShowing;
	}

	private void ShowBlinkingButton(bool doShow)
	{
		if (!doShow)
		{
			LeanTween.cancel(base.gameObject);
			base.gameObject.SetActive(value: false);
			return;
		}
		base.gameObject.SetActive(value: true);
		// Starting from alpha 0 makes each show fade in over 0.7 seconds, then ping-pong back.
		expandButtonAlpha.alpha = 0f;
		LeanTween.alphaCanvas(expandButtonAlpha, 1f, 0.7f).setEase(LeanTweenType.easeOutQuad).setLoopPingPong(0);
	}

	public void Hide()
	{
		ShowBlinkingButton(doShow: false);
	}
}
