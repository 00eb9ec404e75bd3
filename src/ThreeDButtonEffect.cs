/*
 * Gives a 3D button scale and haptic feedback. Init must run before the state callbacks, because
 * they scale from the recorded original scale. Hovering enlarges the button by 5 percent and
 * buzzes the hovering hand, while the down and regular states restore the original scale. Clicks
 * use a PS5-specific haptic on that platform. The haptic module is static and shared by every
 * instance, and until InjectHapticModule sets it, Vibrate does nothing.
 */
using Prototyping.Gui;
using UnityEngine;
using Boardgame.Haptic;
using Prototyping;

public class ThreeDButtonEffect : MonoBehaviour, IButtonEffect
{
	private Vector3 originalPos;
	private Vector3 originalScale;
	private Grabbable grabbable;
	private static IHapticModule hapticModule;

	public void Init()
	{
		originalPos = gameObject.transform.localPosition;
		originalScale = gameObject.transform.localScale;
		grabbable = gameObject.GetComponent<Grabbable>();
	}

	public static void InjectHapticModule(IHapticModule hapticModule)
	{
		ThreeDButtonEffect.hapticModule = hapticModule;
	}

	public void OnButtonDisable()
	{
	}

	public void OnButtonDown()
	{
		gameObject.transform.localScale = originalScale;
	}

	public void OnButtonEnable()
	{
	}

	public void OnButtonHover(IButtonEffect.ControllerHandedness h)
	{
		gameObject.transform.localScale = originalScale * 1.05f;
		Vibrate(h, HapticId.DefaultHoverButton);
	}

	public void OnButtonOther()
	{
	}

	public void OnButtonRegular()
	{
		gameObject.transform.localScale = originalScale;
	}

	public void OnClicked(IButtonEffect.ControllerHandedness h)
	{
		HapticId hapticId = MotherbrainGlobalVars.SelectedPlatform == MotherbrainPlatform.NonVrPlayStation5
			? HapticId.ButtonClick_PS5
			: HapticId.DefaultClickButton;

		Vibrate(h, hapticId);
	}

	private void Vibrate(IButtonEffect.ControllerHandedness handedness, HapticId hapticId)
	{
		HapticHand hand = HapticHandConverter.GetHapticHand(handedness);
		hapticModule?.Play(hand, hapticId, false);
	}
}
