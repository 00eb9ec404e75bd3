/*
 * Base MonoBehaviour for onboarding step components. It supplies a default Describe text and a
 * ToString that returns the type name. Its helpers bold GameObject names, or return placeholder
 * text when the objects are missing.
 */
using System;
using UnityEngine;
using Boardgame.Data;
using Boardgame.Onboarding;

namespace Onboarding {
	public abstract class OBS_BaseClass : MonoBehaviour {
		[HideInInspector]
		public bool editorExpanded;

		public virtual String Describe() {
			return "some of this and some of that";
		}

		protected String NameFromGO(GameObject go) {
			return go == null ? "NO STATE" : "<b>" + go.name + "</b>";
		}

		protected String NameFromGOArray(GameObject[] goArr) {
			if (goArr == null || goArr.Length == 0) {
				return "NO STATE(s)";
			}
			string result = "";
			for (var i = 0; i < goArr.Length; i++) {
				if (goArr[i] != null) result += "<b>" + goArr[i].name + "</b>, ";
			}
			return result;
		}

		/// <summary>
		/// The int casts truncate toward zero, so (1.9, -0.5) becomes (1, 0).
		/// </summary>
		public IntPoint2D AsIntPoint(Vector2 vec2) {
			return new IntPoint2D((int)vec2.x, (int)vec2.y);
		}

		public override String ToString() {
			return this.GetType().Name;
		}
	}
}
