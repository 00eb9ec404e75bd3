/*
 * Base for objects the desktop camera can follow. Subclasses call Register and Unregister to add
 * or remove themselves from the DesktopCameraBehaviorSystem singleton, and isRegistered keeps
 * either call from repeating.
 */
using Boardgame.BoardPiece;
using Boardgame.NonVR.BoardPiece;
using Prototyping;
using UnityEngine;

namespace Boardgame.NonVR.CameraControl
{
	public abstract class CameraTargetBase : MonoBehaviour
	{
		[HideInInspector]
		public Grabbable grabbable;

		[HideInInspector]
		public NonVrGrabbableMiniature miniature;

		[HideInInspector]
		public BoardPieceContext boardPieceContext;

		private bool isQuitting;
		private bool isRegistered;

		public PlayerId PlayerId => boardPieceContext.playerId;

		public abstract CameraTargetType targetType { get; }

		protected void Register()
		{
			// If the singleton doesn't exist yet, isRegistered stays false, so a later Register
			// can still succeed.
			if (!isRegistered && StartupSingleInstanceBehaviour<DesktopCameraBehaviorSystem>.Instance != null)
			{
				isRegistered = true;
				StartupSingleInstanceBehaviour<DesktopCameraBehaviorSystem>.Instance.RegisterTarget(this);
			}
		}

		protected void Unregister()
		{
			if (isRegistered && StartupSingleInstanceBehaviour<DesktopCameraBehaviorSystem>.Instance != null)
			{
				isRegistered = false;
				StartupSingleInstanceBehaviour<DesktopCameraBehaviorSystem>.Instance.UnregisterTarget(this);
			}
		}

		private void OnDestroy()
		{
			// Objects destroyed during application quit skip unregistering.
			if (!isQuitting)
			{
				Unregister();
			}
		}

		private void OnApplicationQuit()
		{
			isQuitting = true;
		}
	}
}
