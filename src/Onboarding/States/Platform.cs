/*
 * Platform filter values; ANY is 0 and the default.
 */
namespace Onboarding.States{ 
	public enum Platform {
		ANY, 
		VR, 
		NonVR,
		NonVRGamepad
	}
}
