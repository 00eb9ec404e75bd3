/*
 * Holds the desktop input tuning values and the live hover, selection and grab state for board
 * pieces, and raises events as that state changes. Raycast code passes the piece under the cursor
 * to TryHoverPiece. TryStartGrabbing and EndGrabbing follow the button press and release, and
 * TrySelectPiece decides whether the press was a click that toggles selection. HoveredPiece,
 * SelectedPiece and GrabbedPiece start unassigned and are dereferenced by these methods, so they
 * must be set first. PieceGrabData holds the grabbed piece; for pointer grabs it also keeps a
 * pivot and moves miniature colliders out of raycasts until release.
 */
using System;
using System.Collections.Generic;
using Boardgame.NonVR.Ui;
using Boardgame.Ui;
using Fidelity;
using Prototyping;
using UnityEngine;

namespace Boardgame.NonVR
{
	[CreateAssetMenu(fileName = "DesktopInputSettings", menuName = "ScriptableObjects/Non VR/Desktop Input Settings")]
	public class DesktopInputSettings : ScriptableObject
	{
		public bool debug;

		public LayerMask findTilePassZero;
		public LayerMask findTilePassOne;
		public LayerMask findTilePassTwo;
		public LayerMask miniaturePieceLayerMask;
		public LayerMask sceneDetectionLayerMask;
		public LayerMask sceneDetectionNoExteriorLayerMask;
		public LayerMask mousePiecesHoverMask;
		public LayerMask focusCamerasDetectionMask;
		public LayerMask dissolveEffectDetectionMask;

		[Header("Double click")]
		public float doubleClickMaxDelay = .5f;
		[Tooltip("Minimum time [s] between double clicks")]
		public float doubleClickPause = 1f;

		[Header("These views blocks in game input when enabled")]
		public List<NonVrCanvasId> blockInGameplayInput;

		[Header("Time difference between click down and click up")]
		public float clickToSelectMaxTime = .2f;

		[Space]
		[Header("Cursor")]
		[Tooltip("Defined size on screen with 1080p in height")]
		public float defaultCursorSize = 55;
		public CursorTheme[] cursorThemes;

		[Space]
		[Header("Gamepad navigation")]
		public float moveHoverTimerLongPause = .25f;
		public float moveHoverTimerShortPause = .08f;
		public float moveHoverTimerPauseDecrease = .02f;
		public float moveHoverClampMagnitude = 1.5f;
		public Vector2 moveHoverDeadZone = new Vector2(.25f, .25f);
		public Vector2 moveHoverSpeedUpZone = new Vector2(.7f, .7f);

		public const float holdButtonDelay = .25f;

		[Space]
		[Header("Selecting piece")]
		public bool unselectIfClickingOnSelected;

		public Action<MouseClickButtonType> MouseClick;

		public void InvokeMouseClick(MouseClickButtonType buttonType)
		{
			MouseClick?.Invoke(buttonType);
		}

		public Action<PiceDetectionData> PieceSelected;
		public Action<PiceDetectionData> PieceDeselected;
		public Action<PiceDetectionData> StartHoveringPiece;
		public Action<PiceDetectionData> EndHoveringPiece;

		public int CurrentCursorThemeId { get; set; } = 0;

		public NonVRHoverData CurrentTileHover { get; set; }

		public PiceDetectionData HoveredPiece { get; set; }
		public PiceDetectionData SelectedPiece { get; set; }
		public PieceGrabData GrabbedPiece { get; set; }

		public CursorTheme CursorTheme => cursorThemes[CurrentCursorThemeId];

		public bool IsGrabbing => GrabbedPiece.IsGrabbing;
		public bool IsGrabbingWithPointer => GrabbedPiece.IsGrabbing && GrabbedPiece.GrabType == PieceGrabType.Pointer;
		public bool IsGrabbingWithGamepad => GrabbedPiece.IsGrabbing && GrabbedPiece.GrabType == PieceGrabType.Gamepad;

		public void TrySelectPiece()
		{
			// True when the current grab began at most clickToSelectMaxTime seconds ago in real
			// time. grabTime is stale when nothing is held, but every later use of this value is
			// paired with IsGrabbing.
			bool clickStartedInThisFrame = Time.realtimeSinceStartup - GrabbedPiece.grabTime <= clickToSelectMaxTime;

			// Clicking the piece that is already selected, either by a short grab of it or by
			// hovering it without a grab, toggles it off and stops here.
			bool selectingValidSelectedPiece =
				IsGrabbing && SelectedPiece.IsTrackingTheSamePieceAs(GrabbedPiece) && clickStartedInThisFrame ||
				!IsGrabbing && SelectedPiece.IsTrackingTheSamePieceAs(HoveredPiece);

			if (selectingValidSelectedPiece)
			{
				PieceDeselected?.Invoke(SelectedPiece);
				SelectedPiece.End();
				return;
			}

			// Any other selection is dropped before a new one is made, except during a long press
			// (a drag), which keeps the current selection unchanged.
			if (SelectedPiece.HasPiece)
			{
				if (IsGrabbing && !clickStartedInThisFrame) // prevent deselection if mouse is down and unpressed under this threshold
				{
					return;
				}

				PieceDeselected?.Invoke(SelectedPiece);
				SelectedPiece.End();
			}

			if (!IsGrabbing && HoveredPiece.HasPiece) // selecting hovered
			{
				SelectedPiece.Start(HoveredPiece.data);
				Log("Piece selected - " + SelectedPiece.Name);
				PieceSelected?.Invoke(SelectedPiece);
			}
			else if (IsGrabbing && clickStartedInThisFrame) // selecting grabbed
			{
				SelectedPiece.Start(GetHoverData(GrabbedPiece.Grabbable, GrabbedPiece.WorldBounds));
				Log("Piece selected - " + SelectedPiece.Name);
				PieceSelected?.Invoke(SelectedPiece);
			}
		}

		public void EndHoveringCurrentPiece()
		{
			if (!HoveredPiece.HasPiece)
			{
				return;
			}

			Log("End hovering piece: " + HoveredPiece.Name);
			EndHoveringPiece?.Invoke(HoveredPiece);
			HoveredPiece.End();
		}

		/// <summary>
		/// The hit point is refreshed on every call, even when the same piece stays hovered. A
		/// different piece first ends the old hover, then starts the new one with bounds taken from
		/// its colliders on active objects.
		/// </summary>
		public void TryHoverPiece(Grabbable toGrab, Vector3 hitPoint)
		{
			HoveredPiece.UpdateHitPoint(hitPoint);

			if (HoveredPiece.Compare(toGrab))
			{
				return;
			}

			EndHoveringCurrentPiece();

			if (!HoveredPiece.HasPiece)
			{
				Log("Start hovering piece: " + toGrab.name);

				var colliders = toGrab.GetComponentsInChildren<Collider>();
				var worldBounds = Boardgame.BoardPiece.PieceColliderUtils.CalculateWorldBounds(toGrab.gameObject, colliders);

				HoveredPiece.Start(GetHoverData(toGrab, worldBounds));
				StartHoveringPiece?.Invoke(HoveredPiece);

				return;
			}

			throw new Exception("Unhandled hover state");
		}

		private PieceNonVrHoverData GetHoverData(Grabbable grab, in Bounds worldBounds)
		{
			return new PieceNonVrHoverData
			{
				grabbable = grab,
				hudInstantiator = grab.GetComponentInChildren<GrabbedPieceHudInstantiator>(true),
				outline = grab.GetComponent<Effects.BasePieceOutline>(),
				worldBounds = worldBounds
			};
		}

		public void TryStartGrabbingHoveredPiece(PieceGrabType grabType)
		{
			TryStartGrabbing(grabType, HoveredPiece.Grabbable);
		}

		/// <summary>
		/// toGrab must not be null, because its override is cleared before it is resolved. If the
		/// resolved object is null, the call returns false without touching GrabbedPiece.
		/// Otherwise, when connected, Photon ownership is requested so this client can move a
		/// networked piece, and the grab starts.
		/// </summary>
		public bool TryStartGrabbing(PieceGrabType grabType, Grabbable toGrab)
		{
			// Reset to prevent any invalid reference
			toGrab.OverrideObjectToGrab = null;
			toGrab = toGrab.GetActualObjectToGrab();

			if (toGrab == null)
			{
				return false;
			}

			var pView = toGrab.transform.GetComponent<Photon.Pun.PhotonView>();
			if (Photon.Pun.PhotonNetwork.IsConnected && pView != null)
			{
				pView.RequestOwnership();
			}

			GrabbedPiece.Grab(toGrab, grabType);
			Log("Start grabbing: " + GrabbedPiece.Name);

			return true;
		}

		/// <summary>
		/// Hover ends before the release, so EndHoveringPiece fires while the grab is still held.
		/// Nothing happens when no piece is held.
		/// </summary>
		public void EndGrabbing()
		{
			if (IsGrabbing)
			{
				Log("End grabbing: " + GrabbedPiece.Name);

				EndHoveringCurrentPiece();

				GrabbedPiece.Release();
			}
		}

		public void UpdateGrabbedPieceTransform(Transform source)
		{
			GrabbedPiece.Update(source);
		}

		void Log(string text)
		{
			if (debug)
			{
				RG.Log(GetType().Name + ": " + text);
			}
		}

		void LogWarning(string text)
		{
			if (debug)
			{
				RG.LogWarn(GetType().Name + ": " + text);
			}
		}

		void LogError(string text)
		{
			RG.LogError(GetType().Name + ": " + text);
		}

		public class PieceGrabData
		{
			private Transform offsetPivot;
			/// <summary>
			/// Original layer of each collider, filled only for pointer grabs of miniatures and
			/// used by Release to restore them.
			/// </summary>
			private readonly Dictionary<Collider, int> defaultLayerMasks = new Dictionary<Collider, int>();
			private BoardPiece.NonVrGrabbableMiniature miniature;

			public GrabbedPieceHudInstantiator HudInstantiator { get; private set; }
			public Grabbable Grabbable { get; private set; }

			public float grabTime;

			public Bounds WorldBounds => worldBounds;
			public PieceGrabType GrabType;

			private Bounds worldBounds;

			/// <summary>
			/// Screen-space vector from the piece origin to the grab pivot, with depth dropped. For
			/// example, a pivot at (520, 300) and a piece at (500, 280) give (20, 20, 0). It needs
			/// offsetPivot, which only a pointer grab creates.
			/// </summary>
			public Vector3 GetOnScreenOffset
			{
				get
				{
					var cam = RG.ActiveCamera;
					var pivotPos = cam.WorldToScreenPoint(offsetPivot.position);
					var grabPos = cam.WorldToScreenPoint(Grabbable.transform.position);
					pivotPos.z = 0;
					grabPos.z = 0;

					return pivotPos - grabPos;
				}
			}

			public bool IsGrabbing => Grabbable != null;

			public HandId handId;

			public PieceGrabData()
			{
				UpdateHandId();
			}

			/// <summary>
			/// A grab type other than Pointer or Gamepad sets GrabType only and leaves the previous
			/// piece in place.
			/// </summary>
			public void Grab(Grabbable toGrab, PieceGrabType grabType)
			{
				GrabType = grabType;
				switch (grabType)
				{
					case PieceGrabType.Pointer:
						GrabWithPointer(toGrab);
						break;
					case PieceGrabType.Gamepad:
						GrabWithGamepad(toGrab);
						break;
				}
			}

			private void GrabWithPointer(Grabbable toGrab)
			{
				UpdateHandId();

				// grabTime and Grabbable are set before the null check, so a null piece still
				// clears IsGrabbing.
				grabTime = Time.realtimeSinceStartup;
				Grabbable = toGrab;

				if (Grabbable == null)
				{
					return;
				}

				var targetPiece = Grabbable.gameObject;

				defaultLayerMasks.Clear();

				miniature = targetPiece.GetComponent<BoardPiece.NonVrGrabbableMiniature>();
				HudInstantiator = Grabbable.GetComponentInChildren<GrabbedPieceHudInstantiator>(true);

				var colliders = Grabbable.GetComponentsInChildren<Collider>(true);
				worldBounds = Boardgame.BoardPiece.PieceColliderUtils.CalculateWorldBounds(targetPiece, colliders);

				// A held miniature's colliders move to layer 2 so cursor raycasts reach what lies
				// beneath it. ContainsKey keeps a repeated collider from throwing in Add or saving
				// layer 2 as its original.
				if (miniature != null)
				{
					for (int i = 0; i < colliders.Length; i++)
					{
						if (!defaultLayerMasks.ContainsKey(colliders[i]))
						{
							defaultLayerMasks.Add(colliders[i], colliders[i].gameObject.layer);
							colliders[i].gameObject.layer = 2; // Ignore Raycast
						}
					}
				}

				var camPos = RG.ActiveCamera.transform.position;

				// The pivot object is created once and reused, reparented to each newly grabbed
				// piece.
				if (offsetPivot == null)
				{
					offsetPivot = new GameObject("[PieceGrabData] - offsetPivot").transform;
				}

				offsetPivot.SetParent(Grabbable.transform, false);

				// The pivot goes where the mouse ray meets a plane through the piece whose normal
				// points horizontally at the camera, so the offset matches where the cursor picked
				// the piece up. If the ray misses the plane, the pivot stays at the piece origin.
				var vectorToCamera = new Vector3(camPos.x, Position.y, camPos.z) - Position;
				var plane = new Plane(vectorToCamera.normalized, Position);

				var mouseRay = Camera.main.ScreenPointToRay(NonVrInput.MousePosition);
				var pivotPosition = Position;

				if (plane.Raycast(mouseRay, out var enter))
				{
					pivotPosition = mouseRay.GetPoint(enter);
				}

				offsetPivot.transform.position = pivotPosition;

				Grabbable.OnGrabbed(handId, true);
			}

			private void GrabWithGamepad(Grabbable toGrab)
			{
				UpdateHandId();

				grabTime = Time.realtimeSinceStartup;
				Grabbable = toGrab;

				if (Grabbable == null)
				{
					return;
				}

				Grabbable.OnGrabbed(handId, true);
			}

			/// <summary>
			/// Call only while a piece is held, because Grabbable is dereferenced. Pointer grabs
			/// detach the pivot and restore the saved layers, skipping colliders already destroyed.
			/// </summary>
			public void Release()
			{
				if (GrabType == PieceGrabType.Pointer)
				{
					offsetPivot?.SetParent(null);

					foreach (var item in defaultLayerMasks)
					{
						if (item.Key != null)
						{
							item.Key.gameObject.layer = item.Value;
						}
					}
				}

				defaultLayerMasks.Clear();

				Grabbable.OnGrabbed(handId, false);

				miniature = null;

				Grabbable = null;
				HudInstantiator = null;
			}

			public bool IsValidTile(in Data.IntPoint2D destination)
			{
				return miniature != null && miniature.IsValidDestinationTile(destination);
			}

			public void Update(Transform targetTransform)
			{
				if (Grabbable != null && targetTransform != null)
				{
					Grabbable.GrabUpdate(handId, targetTransform);
				}
			}

			void UpdateHandId()
			{
				handId = GetHand(HandType.Mouse);
			}

			HandId GetHand(HandType handType)
			{
				return new HandId(handType, PlayerHub.MyPlayerID);
			}

			public string Name => Grabbable != null ? Grabbable.name : "!!! Missing !!!";

			public Vector3 Position => Grabbable != null ? Grabbable.transform.position : Vector3.zero;
			public Transform Transform => Grabbable != null ? Grabbable.transform : null;
		}
	}
}
