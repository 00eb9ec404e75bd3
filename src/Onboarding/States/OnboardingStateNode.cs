/*
 * Abstract onboarding step; by default it finishes after one Tick, passes validation and supports
 * every platform.
 */
using System;

namespace Onboarding.States {
	public abstract class OnboardingStateNode {
		public abstract void Enter(OnboardingFSM fsm);
		public abstract String Describe();

		public virtual void Tick(OnboardingFSM fsm, float deltaTime) {
		}

		public virtual bool IsDone() {
			return true;
		}

		public virtual bool Validate(OnboardingFSM fsm, string stateName, Platform platform, out string errorDescr) {
			errorDescr = "";

			return true;
		}

		public virtual bool StepSupportsPlatform(Platform p) {
			return true;
		}

		public override String ToString() {
			// Keeps the text after the first '+', so a nested type's name loses its outer type;
			// without '+' the full name is kept.
			string name = base.ToString();
			return name.Substring(name.IndexOf('+') + 1);
		}
	}
}
