/*
 * Watches whether the local player has left the play area and brings them back. While detection is
 * on and AR is off, Update checks every 11th frame; the player counts as inside when the table
 * collider is not intersecting and the avatar is not out of bounds. On leaving in VR, it fades
 * out, locks the hand menus and counts down on a floating notice, then recenters and resets the
 * avatar unless the player returns first. On non-VR it resets the avatar at once. EnterBounds
 * undoes the fade, layer mask, notice and locks.
 */
using Boardgame.NonVR.Ui;
using Fidelity.Localization;
using Fidelity.Singleton;
using Prototyping;
using System;
using System.Collections;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.XR;

namespace Boardgame
{
	public class LobbyBounds : MonoBehaviour
	{
		public Collider[] bounds;
	}

	/// <summary>
	/// Controller for out of bounds detection
	/// </summary>
	public class OutOfBoundsController : StartupSingleInstanceBehaviour<OutOfBoundsController>
	{
		public Action OnExitBounds;

		/// <summary>
		/// After each check the counter is reset to 10 and counts down one per frame, so checks run
		/// once every 11 frames.
		/// </summary>
		private const int detectionFrequency = 10;
		/// <summary>
		/// Countdown before teleporting, in milliseconds.
		/// </summary>
		private const int waitForTeleport = 4000;
		private const bool debug = true;
		private const float notificationDistance = 20f;

		private bool isDetecting = false;
		private bool isWithinBoundsCache = false;
		private int detectionCounter = 0;

		private Camera mainCamera;
		private GameObject notificationParent;
		private LobbyBounds lobbyBounds;
		private LocalizedText notificationLocalizedText;
		private Rendering.CameraFadeController cameraFade;
		private CardHandController cardHandController;
		private BoundsCollision tableCollision;

		public bool IsWithinBounds { get; private set; }

		public override void Init()
		{
			lobbyBounds = Instantiate(gameContext.commonRegistry.lobbyBounds, Vector3.zero, Quaternion.identity);
			mainCamera = RG.ActiveCamera;
			cameraFade = gameContext.cameraFadeController;

			notificationParent = Instantiate(gameContext.commonRegistry.outOfBoundsNotification);
			notificationLocalizedText = notificationParent.GetComponentInChildren<LocalizedText>(true);
			notificationParent.SetActive(false);

			if (gameContext.cardHandController is CardHandController)
			{
				cardHandController = gameContext.cardHandController as CardHandController;
			}
			tableCollision = gameContext.tableCollision;

			if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
			{
				InitializeNonVrPlatform();
			}
		}

		private void InitializeNonVrPlatform()
		{
			// On non-VR, detection follows the UI state: it runs only while the canvas is in
			// Playing, and entering Playing also marks the player as inside.
			GlobalCanvasSystem.Instance.UiStateChanged += (NonVrCanvasState state) => {
				isDetecting = (state == NonVrCanvasState.Playing);
				if (isDetecting)
					GameStarted();
			};
		}

		public void SetBoundsParent(Transform parent)
		{
			lobbyBounds.transform.SetParent(parent);
		}

		/// <summary>
		/// Clears the intersecting flag so the next check does not act on a contact from before the
		/// toggle, and returns the lobby bounds to the origin.
		/// </summary>
		public void ToggleTiltCollision(bool active)
		{
			tableCollision.boundsCollider.enabled = active;
			tableCollision.intersecting = false;
			lobbyBounds.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
		}

		public void GameStarted()
		{
			IsWithinBounds = true;
			isDetecting = true;
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
		}

		private void Update()
		{
			if (!isDetecting)
			{
				return;
			}

			if (gameContext.arController.IsAREnabled())
			{
				return;
			}

			if (detectionCounter <= 0)
			{
				detectionCounter = detectionFrequency;
				isWithinBoundsCache = false;

				if (!tableCollision.intersecting && !AvatarController.Instance.IsMyAvatarOutOfBounds())
					isWithinBoundsCache = true;

				if (isWithinBoundsCache)
				{
					EnterBounds();
				}
				else
				{
					ExitBounds();
				}
			}
			else
			{
				detectionCounter--;
			}

			if (!IsWithinBounds)
			{
				// While the player is outside, keeps the notice 20 units in front of the camera
				// and turned toward it.
				notificationParent.transform.position = mainCamera.transform.position + mainCamera.transform.forward.normalized * notificationDistance;
				notificationParent.transform.LookAt(mainCamera.transform.position, mainCamera.transform.up);
			}
		}

		private void UpdateNotificationText(int time)
		{
			notificationLocalizedText.SetTemplateArgument(0, time);
		}

		/// <summary>
		/// Acts only on the change from inside to outside, so repeated failed checks do nothing
		/// more, and OnExitBounds fires once per exit.
		/// </summary>
		private void ExitBounds()
		{
			if (IsWithinBounds)
			{
				Log("ExitBounds");
				IsWithinBounds = false;

				if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
				{
					cameraFade.FadeOut(() =>
					{
						StartCoroutine(FadedOutAwaiting());
					}, 0.1f, true);

					gameContext.handMenuController.Lock(LockType.TableCollision);
					cardHandController?.Lock(LockType.TableCollision);
				}
				else
				{
					StartCoroutine(DesktopTeleport());
				}

				OnExitBounds?.Invoke();
			}
		}

		private void EnterBounds()
		{
			if (!IsWithinBounds)
			{
				IsWithinBounds = true;
				Log("EnterBounds");

				mainCamera.cullingMask = MotherbrainGlobalVars.cameraDefaultCullingMask;

				cameraFade.FadeIn(0.2f, true);

				HideNotification();

				gameContext.handMenuController.Unlock(LockType.TableCollision);
				cardHandController?.Unlock(LockType.TableCollision);
			}
		}

		private IEnumerator FadedOutAwaiting()
		{
			Log("FadedOutAwaiting");

			// Only layer 21 is rendered while faded out; EnterBounds restores the default mask.
			mainCamera.cullingMask = (1 << 21);

			// Integer division: 4000 / 1000 gives 4 seconds at the start.
			int timeToTeleport = Mathf.FloorToInt(waitForTeleport / 1000);
			int lastTime = timeToTeleport;
			UpdateNotificationText(timeToTeleport);

			ShowNotification();

			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();

			while (!IsWithinBounds && timeToTeleport > 0)
			{
				if (timeToTeleport != lastTime)
				{
					Log("timeToTeleport: " + timeToTeleport + "  realtimeSinceStartup: " + Time.realtimeSinceStartup);
					UpdateNotificationText(timeToTeleport);
					lastTime = timeToTeleport;
				}

				// Remaining seconds rounded up, e.g. 2500 ms elapsed gives (4000 - 2500) / 1000 = 1.5, shown as 2;
				// the loop ends when this reaches 0 or the player returns.
				timeToTeleport = Mathf.CeilToInt((waitForTeleport - stopwatch.ElapsedMilliseconds) / 1000f);
				yield return null;
			}

			// If the player returned during the countdown, EnterBounds has already run and no
			// teleport is made.
			if (!IsWithinBounds)
			{
				HideNotification();
				TeleportUser();
			}
		}

		private IEnumerator DesktopTeleport()
		{
			if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
			{
				TeleportUser();
			}
			yield return null;
		}

		private void HideNotification()
		{
			notificationParent.SetActive(false);
		}

		private void ShowNotification()
		{
			notificationParent.SetActive(true);
		}

		/// <summary>
		/// Resets the avatar for the local slot, then calls EnterBounds, which restores the view
		/// and sets IsWithinBounds back to true.
		/// </summary>
		private void TeleportUser()
		{
			Log(">>> TeleportUser - realtimeSinceStartup: " + Time.realtimeSinceStartup);

			if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
			{
				InputTracking.Recenter();
			}

			gameContext.avatarController.ResetAvatarPositionRotationScaleTilt(PlayerHub.MyPlayerSlot, true);

			EnterBounds();
		}

		private void Log(string msg)
		{
			RG.Log("[OutOfBoundsController] - " + msg);
		}
	}
}
