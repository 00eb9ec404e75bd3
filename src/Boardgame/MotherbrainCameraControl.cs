/*
 * Desktop camera look that adds keyboard, mouse and touch input to the Euler angles in
 * currentRotation on each Update and writes them to the local rotation. Mouse and touch input
 * count while mouseEnabled is on or while the right button is held. The arrow keys work unless a
 * modal text input is open. When vrHead is set, the head's tracked rotation and offset are
 * cancelled. OnEnable records the starting rotation and OnDisable restores it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Boardgame
{
	public class MotherbrainCameraControl:MonoBehaviour
	{
		public float mouseSpeed = 2;

		public float maxKeyboardRotation = 30f;

		public KeyCode freezeKey = KeyCode.F;

		public float touchRotationSpeed = 0.3f;

		public float keyboardRotationSpeed = 5;

		public KeyCode turnLeftKey = KeyCode.LeftArrow;

		public KeyCode turnRightKey = KeyCode.RightArrow;

		public KeyCode lookUpKey = KeyCode.UpArrow;

		public KeyCode lookDownKey = KeyCode.DownArrow;

		public KeyCode recenterKey = KeyCode.Home;

		public bool lockMouse = true;

		[SerializeField]
		private GameObject mousePointerForDesktopMode;

		[Tooltip("If set, rotate the camera in the opposite direction of this object's orientation to disable head rotation tracking")]
		public Transform vrHead;

		private Quaternion startRotation;

		private Vector3 currentRotation;

		private Vector3? currentPosition;

		private bool mouseEnabled;

		private bool tempMouseEnabled;

		private GameObject mousePointer;

		void Start()
		{
			// Removes this component as soon as it starts. Unity then calls OnDisable, which
			// restores startRotation, and OnDestroy.
			Destroy(this);
		}

		/// <summary>
		/// In VR mode this removes the pointer and disables the component. In desktop mode the
		/// pointer comes back only when lockMouse is set.
		/// </summary>
		void OnVrModeChanged()
		{
			if (Prototyping.RG.VrMode)
			{
				DisableCustomMousePointer();
			}
			else
			{
				if (lockMouse)
				{
					EnableCustomMousePointer();
				}
			}

			enabled = !Prototyping.RG.VrMode;
		}


		void OnEnable()
		{
			startRotation = transform.localRotation;

			currentRotation = startRotation.eulerAngles;
		}

		void OnDisable()
		{
			transform.localRotation = startRotation;
		}

		void OnDestroy()
		{
			Prototyping.RG.OnVrModeChanged -= OnVrModeChanged;
		}

		/// <summary>
		/// Update reads the stored value whenever vrHead is set. Until this is called,
		/// currentPosition is null and Update leaves the position alone.
		/// </summary>
		public void SetPosition(Vector3 localPosition)
		{
			currentPosition = localPosition;

			transform.localPosition = currentPosition.GetValueOrDefault();
		}

		void EnableCustomMousePointer()
		{
			mouseEnabled = true;
			Cursor.lockState = CursorLockMode.Locked;

			// Destroys any earlier pointer first, so enabling twice, such as a right click while
			// frozen, leaves a single instance.
			if (mousePointer != null)
			{
				Destroy(mousePointer);
			}

			mousePointer = Instantiate(mousePointerForDesktopMode);
			mousePointer.transform.parent = transform;
			mousePointer.transform.rotation = Quaternion.identity;
			// The pointer is parented to the camera with its world rotation reset and sits 0.05
			// units ahead on local z.
			mousePointer.transform.localPosition = new Vector3(0, 0, 0.05f);
		}

		void DisableCustomMousePointer()
		{
			mouseEnabled = false;

			Cursor.lockState = CursorLockMode.None;

			if (mousePointer != null)
			{
				Destroy(mousePointer);
			}
		}

		void Update()
		{
			if (Input.GetKeyDown(freezeKey))
			{
				if (!mouseEnabled && lockMouse)
				{
					EnableCustomMousePointer();
				}
				else if (mouseEnabled && lockMouse)
				{
					DisableCustomMousePointer();
				}
			}

			if (Input.GetKeyDown(recenterKey))
			{
				UnityEngine.XR.InputTracking.Recenter();
				// Resets the angles to zero, not to startRotation.
				currentRotation = Vector3.zero;
			}

			if (Input.GetMouseButtonDown(1))
			{
				EnableCustomMousePointer();
			}

			if (Input.GetMouseButtonUp(1))
			{
				DisableCustomMousePointer();
			}

			if (Input.GetMouseButton(1))
			{
				tempMouseEnabled = true;
			}
			else
			{
				tempMouseEnabled = false;
			}

			if (mouseEnabled || tempMouseEnabled)
			{
				if (Input.touchCount > 0)
				{
					Touch touch = Input.GetTouch(0);

					Vector2 deltaPos = touch.deltaPosition * touchRotationSpeed * touch.deltaTime;
					currentRotation.y += deltaPos.x;
					currentRotation.x -= deltaPos.y;
				}
			}
			if (mouseEnabled || tempMouseEnabled)
			{
				float mouseX = Input.GetAxis("Mouse X");
				float mouseY = Input.GetAxis("Mouse Y");
				float horizontalInput = Input.GetAxis("Horizontal");
				currentRotation.y += mouseX * mouseSpeed;
				currentRotation.x -= mouseY * mouseSpeed;
				// Roll is set, not accumulated. A Horizontal axis of 1 gives -maxKeyboardRotation,
				// and 0 levels the camera again.
				currentRotation.z = horizontalInput * -maxKeyboardRotation;
			}
			if (!Prototyping.RG.HasModalTextInput)
			{
				if (Input.GetKey(turnLeftKey))
				{
					currentRotation.y -= keyboardRotationSpeed;
				}
				if (Input.GetKey(turnRightKey))
				{
					currentRotation.y += keyboardRotationSpeed;
				}
				if (Input.GetKey(lookUpKey))
				{
					currentRotation.x -= keyboardRotationSpeed;
				}
				if (Input.GetKey(lookDownKey))
				{
					currentRotation.x += keyboardRotationSpeed;
				}
			}

			Quaternion cameraControlRotation = Quaternion.Euler(currentRotation);
			if (vrHead != null)
			{
				// Multiplying by the head's inverse rotation cancels the tracked head turn, so the
				// resulting view equals cameraControlRotation.
				transform.localRotation = cameraControlRotation * Quaternion.Inverse(vrHead.localRotation);
				if (currentPosition != null)
				{
					// Shifting by the rotated negative head offset keeps the head's viewpoint at
					// currentPosition.
					transform.localPosition = currentPosition.Value + transform.localRotation * -vrHead.localPosition;
				}
			}
			else
			{
				transform.localRotation = cameraControlRotation;
			}
		}
	}
}
