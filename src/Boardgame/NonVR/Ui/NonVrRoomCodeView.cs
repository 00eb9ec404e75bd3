/*
 * Non-VR room code display. It writes the code, or a mask when the code should not be visible,
 * into each localized label. When the copy button is pressed, it shows a brief fading "copied"
 * popup. The code holder is hidden in skirmish and onboarding modes.
 */
using System.Collections;
using UnityEngine;
using Fidelity.Localization;

namespace Boardgame.NonVR.Ui
{
	public class NonVrRoomCodeView : RoomCodeView
	{
		#region Members

		[SerializeField] private LocalizedText[] localizedRoomCodeTexts;
		[SerializeField] private GameObject roomCodeHolder;
		[SerializeField] private NonVrButton copyRoomCodeButton;
		[SerializeField] private GameObject copyInfoTextObject;
		[SerializeField] private CanvasGroup copyPopupGroup;
		[SerializeField] private float copyPopupLifetime = 1f;

		private IEnumerator activePopupRoutine;
		private int tweenId = -1;

		#endregion

		private void Awake()
		{
			if (copyRoomCodeButton != null)
			{
				copyRoomCodeButton.clickCallback = OnCopyRoomCodeButtonClicked;
			}
		}

		public override void SetRoomCode(string roomCode, bool visible)
		{
			// The real code is stored even when the display is masked.
			actualRoomCode = roomCode;

			string displayRoomCode = visible ? roomCode : "****";
			for (int i = 0, n = localizedRoomCodeTexts.Length; i < n; ++i)
			{
				localizedRoomCodeTexts[i].SetTemplateArgument(0, displayRoomCode);
			}
		}

		private void OnEnable()
		{
			if(GameHub.GameModeSkirmish || GameHub.IsOnboarding)
			{
				roomCodeHolder.SetActive(false);
				return;
			} else
			{
				roomCodeHolder.SetActive(true);
				copyPopupGroup.alpha = 0f;
			}
		}

		private void OnCopyRoomCodeButtonClicked()
		{
			CopyRoomCodeToClipboard();

			// Any running popup coroutine and tween are cancelled first, so rapid clicks restart
			// the fade instead of stacking overlapping ones.
			if (activePopupRoutine != null)
			{
				StopCoroutine(activePopupRoutine);
			}

			LeanTween.cancel(tweenId);
			copyInfoTextObject.SetActive(false);
			activePopupRoutine = CopyPopupAnimation();

			StartCoroutine(activePopupRoutine);
		}

		private IEnumerator CopyPopupAnimation()
		{
			copyPopupGroup.alpha = 1f;
			// The tween id is kept so the next click can cancel this fade. The info text is shown
			// again after the same lifetime that the fade takes.
			tweenId = LeanTween.alphaCanvas(copyPopupGroup, 0f, copyPopupLifetime).id;
			yield return new WaitForSeconds(copyPopupLifetime);
			copyInfoTextObject.SetActive(true);

			yield return null;
		}
	}
}
