/*
 * Carries per-player test results and checks them together. A Result packs two small integers,
 * such as a grid position, into one float value. Results compares, evaluates and prints a batch of
 * them.
 */
using System;
using UnityEngine;
using Boardgame.BoardEntities;
using Boardgame.Data;

namespace Boardgame.Testing {
	public struct Result {
		public int playerId;
		public float value;
		public bool failed;
		
		public IntPoint2D position => new IntPoint2D(value1, value2);
		/// <summary>
		/// Unpacks the value that SetTwoValues built as a * 100 + b: (3, 7) gives 307, value1 is 3
		/// and value2 is 7; b must stay within 0 to 99 or it spills into a.
		/// </summary>
		public int value1 => Mathf.FloorToInt(value / valueMaxSize);
		public int value2 => (int)(value - value1 * valueMaxSize);

		private const int valueMaxSize = 100;

		public static float SetValueAsPosition(int x, int y) {
			return SetTwoValues(x, y);
		}

		public static float SetTwoValues(int a, int b) {
			return a * valueMaxSize + b;
		}
	}

	public struct Results {
		public Result[] results;

		public Results(Result[] results) {
			this.results = results;
		}

		/// <summary>
		/// Fewer than two results are trivially equal; otherwise each later value must match the
		/// first and must not be marked failed.
		/// </summary>
		public bool AllEqual() {
			if (results.Length < 2) {
				return true;
			}
			float first = results[0].value;
			for (int i = 1; i < results.Length; i++) {
				if (results[i].value != first || results[i].failed) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Failed results skip evalFunc; the loop never stops early, so errStr collects a line for
		/// every problem found.
		/// </summary>
		public bool Eval(Func<Result, bool> evalFunc, ref string errStr) {
			bool success = true;
			for (int i = 0; i < results.Length; i++) {
				if (results[i].failed) {
					errStr += "Result " + i + " reported failed from player: " +
					              results[i].playerId + "\n";
					success = false;
				}
				else if (!evalFunc(results[i])) {
					errStr += "Result " + i + " failed evaluation. Player: " +
					              results[i].playerId + ", value: [" + results[i].value + "]\n";
					success = false;
				}
			}
			return success;
		}

		public override string ToString() {
			string result = "";
			for (int i = 0; i < results.Length; i++) {
				// A failed entry prints a FAILED line and then its value line as well.
				if (results[i].failed) {
					result += "Player " + results[i].playerId + ": ** FAILED (timeout?) **\n";
				}
				result += "Player " + results[i].playerId + ": " + results[i].value + "\n";
			}
			return result;
		}
	}
}
