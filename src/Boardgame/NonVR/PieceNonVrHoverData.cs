/*
 * Bundles what non-VR hover handling needs for one piece: its grabbable, HUD instantiator, outline
 * and world-space bounds.
 */
using Boardgame.NonVR.Effects;
using Boardgame.Ui;
using Prototyping;
using UnityEngine;

namespace Boardgame.NonVR
{
	public struct PieceNonVrHoverData
	{
		public Grabbable grabbable;
		public GrabbedPieceHudInstantiator hudInstantiator;
		public BasePieceOutline outline;
		public Bounds worldBounds;
	}
}
