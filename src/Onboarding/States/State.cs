/*
 * A named onboarding state holding an ordered list of nodes. Enter starts at node 0; each Tick
 * ticks the current node and, once that node reports done, enters the next one, so at most one
 * node is entered per Tick. The state is at its end once currentNode passes the last node, and an
 * empty node list is at its end immediately.
 */
using System;
using Boardgame.Data;
using Boardgame.Onboarding;

namespace Onboarding.States {
	public class State : OnboardingStateNode {
		public int currentNode;
		public OnboardingStateNode[] nodes;
		public Platform platform;

		public State(String name) {
			Name = name;

			currentNode = 0;
		}

		public String Name {
			get;
		}

		public bool SupportsPlatform(Platform platform) {
			if (this.platform == Platform.ANY) {
				return true;
			}

			return this.platform == platform;
		}


		public override void Enter(OnboardingFSM fsm) {
			OnEnterNewNode(0, fsm);
		}

		public override String Describe() {
			return "state " + Name;
		}

		public override void Tick(OnboardingFSM fsm, float deltaTime) {
			if (IsAtEnd()) {
				return;
			}

			nodes[currentNode].Tick(fsm, deltaTime);

			// Go to next node if done
			if (nodes[currentNode].IsDone()) {
				OnEnterNewNode(currentNode + 1, fsm);
			}

		}

		/// <summary>
		/// The end check guards Enter, so moving past the last node only records the index.
		/// </summary>
		private void OnEnterNewNode(int i, OnboardingFSM fsm) {
			currentNode = i;
			if (!IsAtEnd()) {
				nodes[i].Enter(fsm);
			}
			// Refreshes the machine's debug text after every node change, including the step that
			// reaches the end.
			fsm.Debug();
		}

		public bool IsAtEnd() {
			return currentNode >= nodes.Length;
		}

		public String Debug() {
			var hasNode = IsAtEnd() ? "State completed" : nodes[currentNode].ToString();
			return string.Format("State: '{0}'\n    Node: '{1}' {2}/{3}\n", Name, hasNode, currentNode, nodes.Length);
		}

		public string Validate(OnboardingFSM fsm) {
			var errors = "";
			for (var i = 0; i < nodes.Length; i++) {
				string nodeError;

				// Step numbers in these messages are zero-based, so the first of three nodes shows
				// as 0/3.
				if (!nodes[i].Validate(fsm, this.Name, this.platform, out nodeError)) {
					errors += $"## ERROR: State <color=lightblue>'{Name}'</color>, step {i}/{nodes.Length} ==> <b>{nodes[i]}</b> <color=red>{nodeError}</color>" +
							  $" on platform '{platform}'\n";
				}

				// Check platforms
				if (!nodes[i].StepSupportsPlatform(this.platform)) {
					var stepToLog = nodes[i].ToString();
					// For SetGoal steps the goal to set is appended, so failing goal steps can be
					// told apart in the message.
					if (nodes[i] is SetGoal) {
						stepToLog += " (goal: " + ((SetGoal) nodes[i]).goalToSet + ")";
					}

					errors += $"## ERROR: State <color=lightblue>'{Name}'</color>, step {i}/{nodes.Length} ==> <b>{stepToLog}</b> <color=red>Step does not support the current platform!</color>" +
							  $" on platform '{platform}'\n";
				}
			}
			return errors;
		}
	}
}
