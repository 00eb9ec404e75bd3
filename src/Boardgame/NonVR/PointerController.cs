/*
 * Wraps Unity's cursor. It stores the pointer position and applies lock, confinement, visibility
 * and texture, with gamepad mode taken into account.
 */
using UnityEngine;

namespace Boardgame.NonVR
{
	public static class PointerController
	{
		private static readonly Vector2 lockedPosition = new Vector2(-1f, -1f);
		private static Vector2 position = lockedPosition;

		private static CursorLockMode FreeCursorMode
		{
			get
			{
				if (!Application.isEditor && !NonVrInput.IsGamepad)
				{
					return CursorLockMode.Confined;
				}
				return CursorLockMode.None;
			}
		}

		public static Vector2 Position
		{
			// While the cursor is locked this reports (-1, -1), which IsPointerInsideScreen treats
			// as outside the screen.
			get => Locked ? lockedPosition : position;
			set => position = value;
		}

		public static bool Locked
		{
			get => UnityEngine.Cursor.lockState == CursorLockMode.Locked;
			set
			{
				// Locking is ignored in gamepad mode. Unlocking confines the cursor in a built
				// player using keyboard and mouse, and frees it in the editor or in gamepad mode.
				if (value && NonVrInput.IsGamepad)
				{
					return;
				}
				UnityEngine.Cursor.lockState = value ? CursorLockMode.Locked : FreeCursorMode;
			}
		}

		public static bool Visible
		{
			get => UnityEngine.Cursor.visible;
			set => UnityEngine.Cursor.visible = value;
		}

		public static void SetPointerTexture(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
		{
			UnityEngine.Cursor.SetCursor(texture, hotspot, cursorMode);
		}

		public static bool IsPointerInsideScreen
		{
			get
			{
				Vector2 pointer = Position;
				float width = Screen.width;
				float height = Screen.height;
				return pointer.x >= 0f && pointer.y >= 0f && pointer.x < width && pointer.y < height;
			}
		}
	}
}
