/*
 * Idle animation for a non-VR die that skips its base Update while paused; a Photon RPC disables
 * it and hides its vfx object.
 */
using Photon.Pun;
using UnityEngine;

namespace Boardgame.NonVR.DiceHandling
{
	public class NonVRDiceIdleAnimation : DiceIdleAnimation
    {
		private bool pauseIdleAnimation;
		protected override void Update()
		{
			if (!pauseIdleAnimation)
			{
				base.Update();
			}
		}
		public void Pause(bool pause)
		{
			pauseIdleAnimation = pause;
		}
		[PunRPC]
		private void RPCDisableIdleAnimation()
		{
			enabled = false;

			if (vfx)
			{
				vfx.gameObject.SetActive(false);
			}
		}
	}
}
