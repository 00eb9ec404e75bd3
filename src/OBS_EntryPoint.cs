/*
 * Holds what an onboarding run starts from: the first state's name, the config asset, the VR skip
 * view and the debug display.
 */
using Boardgame.Onboarding;
using UnityEngine;

public class OBS_EntryPoint : MonoBehaviour
{
    public string firstStateName;

    public OnboardingConfig config;
    public SkipOnboardingView skipOnboardingViewForVR;
    public OBS_Debug debug;
}
