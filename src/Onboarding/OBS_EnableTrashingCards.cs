/*
 * Onboarding step component whose only behaviour is describing itself as "Enable trashing cards".
 */
using System;
using UnityEngine;
using Boardgame.Data;
using Boardgame.Onboarding;

namespace Onboarding {
	public class OBS_EnableTrashingCards : OBS_BaseClass {
		public override String Describe() {
			return "Enable trashing cards";
		}
	}
}
