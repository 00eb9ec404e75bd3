/*
 * Onboarding step component with no members beyond those inherited from OBS_BaseClass.
 */
using UnityEngine;
using Boardgame.Data;
using Boardgame.Onboarding;
using Boardgame.SerializableEvents;

namespace Onboarding {
	public class OBS_GameMasterIntro : OBS_BaseClass {
	}
}
