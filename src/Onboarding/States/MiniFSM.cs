/*
 * Steps through a goal's list of fallback state names and enters each chosen state in the parent
 * OnboardingFSM; a currentState of -1 means no fallback state is running.
 */
using System;
using Boardgame.Onboarding;

namespace Onboarding.States {
	public class MiniFSM {
		/// <summary>
		/// Stays ANY, so GetState only finds states whose own platform is ANY.
		/// </summary>
		private Platform platform;

		private StateIterator stateList;
		private int currentState = -1;

		public String[] States => stateList.states;

		public bool HasStates => stateList != null && stateList.HasValues;

		public bool HasStateName(string name) {
			if (!this.HasStates) {
				return false;
			}

			for (var i = 0; i < stateList.states.Length; i++) {
				if (stateList.states[i] == name) {
					return true;
				}
			}

			return false;
		}

		public MiniFSM() {
			platform = Platform.ANY;
		}

		public MiniFSM SetStates(string[] states) {
			stateList = new StateIterator().SetStates(states);

			return this;
		}

		public void Enter(OnboardingFSM fsm) {
			stateList?.Reset();
			currentState = -1;
		}

		public void Tick(OnboardingFSM fsm, float deltaTime) {
			// A running fallback state is ticked until its nodes are exhausted, and then the
			// machine counts as done again.
			if (currentState >= 0) {
				fsm.states[currentState].Tick(fsm, deltaTime);
				if (fsm.states[currentState].IsAtEnd()) {
					currentState = -1;
				}
			}
		}

		public bool IsDone() {
			return currentState == -1;
		}

		public void NextState(OnboardingFSM fsm) {
			// Next advances before the name is read, and a name with no matching state leaves
			// currentState at -1.
			stateList.Next();
			currentState = fsm.GetState(stateList.Value, this.platform);
			if (currentState != -1) {
				fsm.states[currentState].Enter(fsm);
			}
		}
	}
}
