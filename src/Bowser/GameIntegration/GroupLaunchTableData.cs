/*
 * Configures the group launch table: its launch data, attach point, module slot, per-seat slot
 * colliders, visuals and UI, plus haptic strengths, the join hold time and module attach distance
 * and speeds. Stop shuts down all the table's collider proxies together.
 */
using Bowser.GroupLaunchParty;
using UnityEngine;

namespace Bowser.GameIntegration
{
	public class GroupLaunchTableData : MonoBehaviour
	{
		public GroupLaunchData groupLaunchData;

		[Header("References")]
		public Transform attachRangeCenterPoint;
		public Transform moduleSlot;
		public ColliderProxy[] tableSlotColliders;
		public GroupLaunchTableVisualsData tableVisualsData;
		public MotherbrainGroupLaunchUIData uiData;

		[Header("Module attachment")]
		public ColliderProxy moduleAttachCollider;

		/// <summary>
		/// Stops every seat collider first and then the module attach collider, so the table stops
		/// reacting to both joining and module placement.
		/// </summary>
		public void Stop()
		{
			foreach (var c in tableSlotColliders)
				c.Stop();
			moduleAttachCollider.Stop();
		}

		[Header("Settings")]
		[Tooltip("Time in seconds before the module is reset")]
		public float hoverHapticAmplitude = 0.3f;
		public float joinHapticAmplitude = 0.7f;
		/// <summary>
		/// Seconds a player must hold to confirm joining; the visuals fill the join progress bar
		/// over this span.
		/// </summary>
		public float joinConfirmHoldTime = 2.0f;

		public float attachDistance = 0.3f;
		public float moduleAttachSpeed = 1f;
        public float moduleAttachRotationSpeed = 1f;
	}
}
