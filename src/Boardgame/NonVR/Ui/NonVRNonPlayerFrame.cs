/*
 * Player frame that switches between an active look and an inactive look for whose turn it is. It
 * does this by setting an optional animator flag and turning two sets of objects on or off as
 * opposites. The frame starts inactive on Awake, and Enable shows or hides the whole frame.
 */
using UnityEngine;

namespace Boardgame.NonVR.Ui {
	public class NonVRNonPlayerFrame : MonoBehaviour {

		#region Fields
		[SerializeField] public Transform turnMeterArrowPosition;

		[SerializeField] Animator animator;
		[SerializeField] GameObject[] activeState;
		[SerializeField] GameObject[] inactiveState;

		/// <summary>
		/// The parameter hash is computed once and shared by all frames.
		/// </summary>
		private static readonly int IsActive = Animator.StringToHash("IsActive");
		#endregion

		
		#region Initialization
		void Awake() {
			AnimateActiveState(false);
		}
		#endregion

		
		#region Frame Animation
		private bool isEnabled = true;

		public void AnimateActiveState(bool isMyTurnNow) {
			// The animator is optional; without one, only the object sets change.
			if (animator != null) {
				animator.SetBool(IsActive, isMyTurnNow);
			}

			for (int i = 0, hideAllUntil = activeState.Length; i < hideAllUntil; i++) {
				activeState[i].SetActive(isMyTurnNow);
			}
			for (int i = 0, hideAllUntil = inactiveState.Length; i < hideAllUntil; i++) {
				inactiveState[i].SetActive(!isMyTurnNow);
			}
		}

		public void Enable(bool enable) {
			// Compares with the cached flag, not with the object's real active state, so calling
			// with the cached value does nothing.
			if (enable == isEnabled) { return; };
			isEnabled = enable;
			gameObject.SetActive(enable);
		}
		#endregion
	}
}
