/*
 * Shows a world-space prompt that floats in front of the active camera. Show sets the text by
 * localization key or raw. ShowPrompt then snaps the visuals to a point the set distance ahead
 * along the camera's horizontal facing, turns them toward the camera, and enables only the button
 * pair whose layout matches the settings. Each Update takes a new anchor direction if the view has
 * turned past freedomAngle and settled, or if the camera has left the distance band. For some
 * frames after that, the distance is recomputed along the anchor. The visuals then ease toward the
 * target, and button clicks raise NotificationConfirmed or NotificationDeclined.
 */
using System;
using Fidelity.Localization;
using Prototyping;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;


namespace Boardgame.Ui
{
	public class NotificationPromptController : MonoBehaviour
	{
		[SerializeField]
		LocalizedText text;

		[SerializeField]
		GameObject visuals;

		[SerializeField]
		ButtonsLayout[] buttonsLayouts;

		/// <summary>
		/// Used by the overloads that take only a string. positionSpeed is passed as SmoothDamp's
		/// smooth time, so larger values move the prompt more slowly. rotationSpeed scales the Lerp
		/// factor, so larger values turn it faster.
		/// </summary>
		public NotificationPromptSettings defaultSettings = new NotificationPromptSettings()
		{
			distance = 20f,
			freedomAngle = 60,
			freedomDistance = 6,
			positionOffest = Vector3.zero,
			positionSpeed = 3.5f,
			rotationSpeed = 3f,
			motionDeteactionAngle = 0.05f,
			buttonsLayout = ButtonsLayoutType.None
,
		};

		bool active = false;

		private Vector3 velocity = Vector3.zero;

		bool enableTranformCnt = false;

		Vector3 initialDirection;
		Vector3 currentDirection;
		Vector3 prevDirection;

		Vector3 targetPosition;
		Quaternion targetRotation;

		NotificationPromptSettings currentSettings;

		[Serializable]
		public class ButtonsLayout
		{
			public ButtonsLayoutType layout;
			public ClickableButton acceptButton;
			public ClickableButton declineButton;
		}

		public enum ButtonsLayoutType
		{
			None = 0,
			OneAtTheBottom = 1,
			TwoAtTheBottom = 2,
		}

		public delegate void NotificationDelegate();
		public event NotificationDelegate NotificationConfirmed;
		public event NotificationDelegate NotificationDeclined;

		//Delays the position recalculation duent to looking around
		//so this huge distance change doesn't create nausea.
		int positionDelay;
		int positionDelayCoundter;

		void Awake()
		{
			Hide();

			for (int i = 0; i < buttonsLayouts.Length; i++)
			{
				if (buttonsLayouts[i].acceptButton != null)
				{
					// Every layout's buttons feed the same two events. The event is read at click
					// time, so handlers added after Awake are still called.
					buttonsLayouts[i].acceptButton.clickCallback += delegate () { if (NotificationConfirmed != null) NotificationConfirmed(); };
				}
				if (buttonsLayouts[i].declineButton != null)
				{
					buttonsLayouts[i].declineButton.clickCallback += delegate () { if (NotificationDeclined != null) NotificationDeclined(); };
				}
			}
		}

		public void Show(string stringID)
		{
			NotificationPromptSettings newSettings = defaultSettings;
			newSettings.stringID = stringID;
			Show(ref newSettings);
		}

		public void Show(ref NotificationPromptSettings settings)
		{
			text.ShowString(settings.stringID);
			ShowPrompt(ref settings);
		}

		public void ShowWithoutLocalization(string promptText)
		{
			text.GetComponent<TMP_Text>().text = promptText;
			ShowPrompt(ref defaultSettings);
		}

		public void ShowWithoutLocalization(ref NotificationPromptSettings settings)
		{
			text.GetComponent<TMP_Text>().text = settings.stringID;
			ShowPrompt(ref settings);
		}

		private void ShowPrompt(ref NotificationPromptSettings settings)
		{
			// The delay counts frames and is set to the target frame rate. With a target of 60,
			// the distance follows the camera for about 60 frames after a re-anchor. With the
			// default target of -1, the first check already ends that window.
			positionDelay = Application.targetFrameRate;
			currentSettings = settings;
			UpdatePromptPosition();
			UpdatePromptRotation();
			// Snaps without easing, so the prompt does not slide in from its hidden position.
			visuals.transform.position = targetPosition;
			visuals.transform.rotation = targetRotation;

			visuals.SetActive(active = true);

			for (int i = 0; i < buttonsLayouts.Length; i++)
			{
				// Only buttons whose layout equals the requested one are shown; every other
				// layout's buttons are hidden.
				buttonsLayouts[i].acceptButton?.gameObject.SetActive(buttonsLayouts[i].layout == settings.buttonsLayout);
				buttonsLayouts[i].declineButton?.gameObject.SetActive(buttonsLayouts[i].layout == settings.buttonsLayout);
			}
		}

		public void Hide()
		{
			visuals.SetActive(active = false);
			// Parks the hidden visuals at (1000, 1000, 1000).
			visuals.transform.position = Vector3.one * 1000f;
			for (int i = 0; i < buttonsLayouts.Length; i++)
			{
				buttonsLayouts[i].acceptButton?.gameObject.SetActive(false);
				buttonsLayouts[i].declineButton?.gameObject.SetActive(false);
			}
		}

		public void HideAndDestroy()
		{
			Hide();
			Destroy(gameObject);
		}

		void Update()
		{
			if (active == false)
				return;

			prevDirection = currentDirection;
			currentDirection = GetCameraDir();

			// Both checks measure from targetPosition, not from the eased position of the visuals.
			if (IsOutOfViewRange() || IsOutOfDistanceRange())
			{
				enableTranformCnt = true;
				UpdatePromptPosition();
				UpdatePromptRotation();
			}
			else if (CheckPositionDelayCounter())
			{
				UpdatePromptDistance();
				UpdatePromptRotation();
			}

			// SmoothDamp keeps its running velocity in the field between frames.
			visuals.transform.position = Vector3.SmoothDamp(visuals.transform.position,
				targetPosition, ref velocity, currentSettings.positionSpeed);
			visuals.transform.rotation = Quaternion.Lerp(visuals.transform.rotation,
				targetRotation, Time.smoothDeltaTime * currentSettings.rotationSpeed);
		}

		private bool IsOutOfDistanceRange()
		{
			float distance = Vector3.Distance(targetPosition, RG.ActiveCamera.transform.position);
			return distance > currentSettings.distance + currentSettings.freedomDistance
				|| distance < currentSettings.distance - currentSettings.freedomDistance;
		}

		private bool IsOutOfViewRange()
		{
			// Re-anchors only when the view has turned past freedomAngle from the anchor and moved
			// less than motionDeteactionAngle since the last frame. Example: with freedomAngle 60,
			// turning 70 degrees and holding still re-anchors, but no re-anchor happens while
			// still turning.
			return Vector3.Angle(initialDirection, currentDirection) > currentSettings.freedomAngle &&
				Vector3.Angle(prevDirection, currentDirection) < currentSettings.motionDeteactionAngle;
		}

		private bool CheckPositionDelayCounter()
		{
			if (enableTranformCnt)
			{
				positionDelayCoundter++;
				// Counts frames since the last re-anchor. It returns true until the count passes
				// positionDelay, then resets and stops.
				if (positionDelayCoundter > positionDelay)
				{
					positionDelayCoundter = 0;
					enableTranformCnt = false;
					return false;
				}
				return true;
			}
			return false;
		}

		void UpdatePromptPosition()
		{
			if(RG.ActiveCamera == null)
			{
				return;
			}
			
			// All three directions reset, so the view check measures from the new anchor.
			initialDirection = currentDirection = prevDirection = GetCameraDir();

			Vector3 position = RG.ActiveCamera.transform.position + (initialDirection * currentSettings.distance);
			// Only the y of positionOffest is used, and it lowers the prompt.
			position.y -= currentSettings.positionOffest.y;
			targetPosition = position;
		}

		void UpdatePromptDistance()
		{
			if(RG.ActiveCamera == null)
			{
				return;
			}
			
			Vector3 position = RG.ActiveCamera.transform.position + (initialDirection * currentSettings.distance);
			position.y -= currentSettings.positionOffest.y;
			targetPosition = position;
		}

		void UpdatePromptRotation()
		{
			if(RG.ActiveCamera == null)
			{
				return;
			}
			
			Quaternion rot = Quaternion.LookRotation(targetPosition - RG.ActiveCamera.transform.position, Vector3.up);
			// LookRotation faces away from the camera; the extra 180-degree turn makes the
			// prompt's front face it.
			targetRotation = rot * Quaternion.AngleAxis(180, Vector3.up);
		}

		Vector3 GetCameraDir()
		{
			if(RG.ActiveCamera != null)
			{
				// Flattened onto the horizontal plane, so looking up or down does not move the
				// anchor. It is zero when there is no camera.
				return Vector3.ProjectOnPlane(RG.ActiveCamera.transform.forward, Vector3.up).normalized;
			}

			return Vector3.zero;
		}
	}
}
