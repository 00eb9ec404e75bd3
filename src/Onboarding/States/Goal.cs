/*
 * Base for goals: nodes that stay current until a subclass reports success or failure. Success
 * clears the machine's goal and goes to StateOnSuccess. Each failure moves a MiniFSM to the next
 * name in StringGoOnFail and enters that state. Those same names are the only states the goal
 * survives a GoToState into.
 */
using System;
using Boardgame.Data;
using Boardgame.SerializableEvents;
using Boardgame.Onboarding;
using Prototyping;

namespace Onboarding.States {
	public abstract class Goal : OnboardingStateNode {
		private MiniFSM subStateMachine;
		private bool success;
		private int lastFailFrame;

		protected Goal() {
			subStateMachine = new MiniFSM();
		}

		// -- Properties ---
		public String StateOnSuccess {
			get; set;
		}

		public String[] StringGoOnFail {
			get => subStateMachine.States; 
			set => subStateMachine.SetStates(value);
		}

		// --- BASE METHODS ---
		public override string Describe() {
			string goOnFail = subStateMachine.HasStates ? string.Join(", ", subStateMachine.States) : "no fail states";
			return string.Format("GOAL -> {0}\ngoOnSuccess: {1}\ngoOnFail: {2}", this, StateOnSuccess, goOnFail);
		}

		public bool SurviveStateChange(String stateName) {
			return subStateMachine.HasStateName(stateName);
		}

		public bool IsPersistentGoal() {
			return true;
		}

		protected void OnFail(OnboardingFSM fsm) {
			var frame = UnityEngine.Time.frameCount;
			// Example: a fail at frame 100 is acted on, fails at 100 or 101 are ignored, and one
			// at 102 is acted on again, because ignored fails do not move lastFailFrame.
			if (frame == lastFailFrame || frame == lastFailFrame + 1) {
				// Ignore rapid fails. This is used for stuff that might tick multiple times in one frame (some Goals, LookAt, Dialogue)
				return;
			}

			lastFailFrame = frame;
			subStateMachine?.NextState(fsm);
		}

		protected virtual void OnSuccess(OnboardingFSM fsm) {
			// The goal is cleared before GoToState, so the survival check there has nothing to
			// keep.
			fsm.currentGoal = null;
			if (!String.IsNullOrEmpty(StateOnSuccess)) {
				RG.Log("GOAL SUCCESS! Go to state " + StateOnSuccess);
				fsm.GoToState(StateOnSuccess);
			}
		}

		// Goals in waiting till Persistance check are never done
		public override bool IsDone() {
			// Because this stays false, OnboardingFSM.Tick never drops a goal on its own.
			return false;
		}

		public String Debug() {
			return this.ToString().Replace("Onboarding.States.", "") + "\n";
		}
	}
}
