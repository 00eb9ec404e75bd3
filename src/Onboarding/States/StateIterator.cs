/*
 * Cyclic cursor over an array of state names; Valid and HasValues both mean the array is non-null
 * and non-empty.
 */
using System;

namespace Onboarding.States {
	public class StateIterator {
		public int index;
		public string[] states;

		public StateIterator() {
		}

		public StateIterator SetStates(string[] states) {
			this.states = states;

			return this;
		}

		public bool Valid => states != null && states.Length != 0;

		public String Value => states[index];

		public bool HasValues => Valid && states.Length != 0;

		public void Next() {
			// Wraps around: with three names, index 2 advances to 0.
			this.index = ++this.index % states.Length;
		}

		public void Reset() {
			this.index = 0;
		}
	}
}
