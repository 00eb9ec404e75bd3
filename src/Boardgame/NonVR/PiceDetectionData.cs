/*
 * Tracks one piece for a hover or selection role. Start takes hover data that must hold a
 * grabbable and caches its name, End clears every reference and the bounds, and the outline
 * helpers do nothing without an outline. Position requires a tracked piece.
 */
using System;
using Boardgame.NonVR.Effects;
using Boardgame.Ui;
using Prototyping;
using UnityEngine;

namespace Boardgame.NonVR
{
	public class PiceDetectionData
	{
		public Vector3 hitPoint;

		public PieceNonVrHoverData data;

		public bool HasPiece => data.grabbable != null;
		public string Name { get; private set; }
		public Vector3 Position => data.grabbable.transform.position;
		public Bounds WorldBounds => data.worldBounds;

		public Grabbable Grabbable => data.grabbable;
		public GrabbedPieceHudInstantiator HudInstantiator => data.hudInstantiator;
		public bool HasHudInstantiator => HudInstantiator != null;

		public PiceDetectionData()
		{
			data = default;
		}

		public void Start(PieceNonVrHoverData newData)
		{
			if (newData.grabbable == null)
			{
				throw new Exception("Unhandled data");
			}

			data = newData;
			Name = data.grabbable.name;
		}

		public void End()
		{
			data.grabbable = null;
			data.hudInstantiator = null;
			data.outline = null;
			data.worldBounds = default;
			Name = string.Empty;
		}

		public bool CanGrab(HandId handId)
		{
			return HasPiece && !data.grabbable.IsDestroyed && data.grabbable.CanGrab();
		}

		public bool Compare(Grabbable grab)
		{
			return data.grabbable == grab;
		}

		/// <summary>
		/// Two empty trackers never count as the same piece, since both grabbables must be
		/// non-null.
		/// </summary>
		public bool IsTrackingTheSamePieceAs(PiceDetectionData other)
		{
			return Grabbable != null && other.Grabbable != null && Grabbable == other.Grabbable;
		}

		public bool IsTrackingTheSamePieceAs(DesktopInputSettings.PieceGrabData other)
		{
			return Grabbable != null && other.Grabbable != null && Grabbable == other.Grabbable;
		}

		public void UpdateHitPoint(Vector3 hitPoint)
		{
			this.hitPoint = hitPoint;
		}

		public void UpdateOutlineHoverState(bool isHovering)
		{
			if (data.outline != null)
			{
				data.outline.IsHovering = isHovering;
			}
		}

		public void LockHoverEffect(bool lockEffect)
		{
			if (data.outline != null)
			{
				data.outline.LockHoverEffectEnabled(lockEffect);
			}
		}

		/// <summary>
		/// Projects the stored world bounds through the active camera, so the result reflects the
		/// bounds captured at Start rather than the piece's current position.
		/// </summary>
		public Vector3[] GetBoundsPointsOnScreen()
		{
			return WorldBounds.GetBoundsPointsOnScreen(RG.ActiveCamera);
		}
	}
}
