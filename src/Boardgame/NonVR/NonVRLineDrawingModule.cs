using System.Linq;
using Boardgame.NonVR.Cursor;
using Boardgame.NonVR.Ui;
using Boardgame.Ui;
using Fidelity.Singleton;
using Prototyping;
using UnityEngine;

namespace Boardgame.NonVR
{
	/// <summary>
	/// Manager for player drawing lines on non VR platforms.
	/// </summary>
	public class NonVRLineDrawingModule : LineDrawingModule
	{
		const float boardHeightOffset = 4.5f;
		const float normalOffset = 0.1f;

		DesktopInputSettings settings;
		bool isDrawingLine = false; // True or false based on whether the button on the cursor is down or not
		/// <summary>
		/// Reset on button release, so the next press starts a new line with a freshly chosen
		/// height.
		/// </summary>
		bool startedDrawingLine = false; // True only on the first drawing frame so the players have a starting point for their line

		public override void Init()
		{
			if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
			{
				return;
			}

			settings = gameContext.nonVr.settings.desktopInputSettings;

			Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.Interactions.ping.performed += TriggerCirclePing;
			Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.Interactions.enableDrawing.performed += SetDrawingState;
		}

		private void TriggerCirclePing()
		{
			CirclePingHelper.TriggerCirclePing(gameContext);
		}

		/// <summary>
		/// At most four recent points are kept for smoothing: one is removed only once the count
		/// before adding exceeds three.
		/// </summary>
		const int trackedPositionLimit = 3;
		readonly System.Collections.Generic.List<Vector3> lastDrawPositions = new System.Collections.Generic.List<Vector3>();

		// Update is called once per frame
		void Update()
		{
			// Make sure we have a slot to draw with first
			if (PlayerHub.PlayerHasSlot(PlayerHub.MyPlayerID))
			{
				int localPlayerSlot = PlayerHub.MyPlayerSlot;

				bool actionAllowed =
					MotherbrainGlobalVars.IsRunningOnNonVRPlatform &&
					isDrawingLine &&
					GlobalCanvasSystem.CurrentState == NonVrCanvasState.Playing &&
					gameContext.pieceAndTurnController.GameIsRunning &&
					!gameContext.nonVr.settings.CurrentCardsController.IsDraggingCard();

				if (actionAllowed)
				{
					DrawLineFromCursor(localPlayerSlot);
				}
			}

			base.Update();
		}

		public void SetDrawingState(bool state)
		{
			// Drawing starts only when not grabbing, in None or Move mode and with the pointer
			// off UI; releasing is always accepted.
			if (state && (settings.IsGrabbing || !((gameContext.nonVr.settings.CurrentUserAction == UserActionType.None || gameContext.nonVr.settings.CurrentUserAction == UserActionType.Move) && !NonVrInput.IsPointerOverUIElement)))
			{
				return;
			}

			// Pressing over a miniature does not start drawing.
			if (state && Physics.Raycast(RG.ActiveCamera.ScreenPointToRay(PointerController.Position), Mathf.Infinity, LayerMask.GetMask("MiniaturePiece")))
			{
				return;
			}

			isDrawingLine = state;

			if (!state)
			{
				startedDrawingLine = false;
			}
		}

		void DrawLineFromCursor(int slot)
		{
			bool isMyLine = false;
			PlayerLine playerLine = GetPlayerLine(slot, isMyLine);

			var tileSet = gameContext.boardModel.tileSet;
			float boardPositionY = tileSet.Position.y;
			
			var ray = RG.ActiveCamera.ScreenPointToRay(NonVrInput.MousePosition);


			Vector3 lineOriginPos;

			var currentTile = settings.CurrentTileHover.Data.tile;
			bool hasTile = currentTile.IsValid;
			bool isFirstLinePart = false;
			bool resetPositions = true;
			
			if (!startedDrawingLine)
			{
				// If we have drawn on a tile, then that will be the height from which new lines will originate
				if (hasTile && tileSet.TileExist(currentTile))
				{
					// lastDrawHeight is stored negated, as the Plane distance for an up normal, so
					// a world height y is stored as -y.
					playerLine.lastDrawHeight = boardPositionY - tileSet.GetTileHeight(currentTile);
				}
				// Else we need to do a raycast out from the camera to figure out where we can begin
				else
				{
					if (Physics.Raycast(ray, out var hit, Mathf.Infinity, LayerMask.GetMask("TileWall")))
					{
						playerLine.lastDrawHeight = -hit.point.y;
					}
					// If we didn't hit a tile wall, set the line height to be a bit above the board.
					else
					{
						playerLine.lastDrawHeight = boardPositionY - boardHeightOffset;
					}
				}

				startedDrawingLine = true;

				lastDrawPositions.Clear();

				//This reset the circle ping position when we start drawing...
				ClearCirclePing();

				isFirstLinePart = true;
				resetPositions = false;
			}

			// Points are lifted along the surface normal by normalOffset so the line sits just
			// above the surface.
			if (Physics.Raycast(ray, out var boardHit, Mathf.Infinity, hasTile ? settings.findTilePassOne : settings.sceneDetectionNoExteriorLayerMask))
			{
				lineOriginPos = boardHit.point + boardHit.normal.normalized * normalOffset;
				playerLine.lastDrawHeight = -lineOriginPos.y;
			}
			else
			{
				// With no surface hit the ray meets a horizontal plane at the last height; a miss
				// leaves distance zero, putting the point at the camera.
				Plane plane = new Plane(Vector3.up, playerLine.lastDrawHeight);

				plane.Raycast(ray, out float distance);
				lineOriginPos = RG.ActiveCamera.transform.position + ray.direction * distance;
			}

			int positionCount = lastDrawPositions.Count;

			// Smoothing blends the new point half and half with the last point plus the mean step;
			// for points 0, 1, 2 on x and a new 4, the result is 0.5*4 + 0.5*(2 + 2/3) = 3.33.
			if (resetPositions && positionCount > 1)
			{
				var deltaSum = Vector3.zero;

				for (int i = 0; i < positionCount - 1; i++)
				{
					deltaSum += lastDrawPositions[i + 1] - lastDrawPositions[i];
				}

				lineOriginPos = 0.5f * lineOriginPos + 0.5f * (lastDrawPositions[positionCount - 1] + deltaSum / positionCount);
			}

			AddLineNodeForCurrentPlayer(slot, isMyLine, lineOriginPos, true, isFirstLinePart);

			lastDrawPositions.Add(lineOriginPos);

			if (positionCount > trackedPositionLimit)
			{
				lastDrawPositions.RemoveAt(0);
			}
		}
	}
}
