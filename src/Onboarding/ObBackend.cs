/*
 * Collects state nodes in call order between StartRecording and StopRecording and returns them as
 * an array.
 */
using System.Collections.Generic;
using DataKeys;
using Boardgame.Data;
using Boardgame.BoardEntities;
using Onboarding.States;

namespace Onboarding
{
    static public class ObBackend
    {
        private static bool initialized;

        private static List<OnboardingStateNode> steps;

        /// <summary>
        /// Must run before the first PushStep, or steps is null and Add throws. The list is created
        /// once and then reused.
        /// </summary>
        public static void StartRecording()
        {
            if (steps == null)
                steps = new List<OnboardingStateNode>();

            initialized = true;
        }

        public static ObStateDataWrapper PushStep(OnboardingStateNode onboardingStep)
        {
            steps.Add(onboardingStep);

            return new ObStateDataWrapper(onboardingStep);
        }

        public static OnboardingStateNode[] StopRecording()
        {
            // The array is copied before clearing, so the returned steps outlive the next
            // recording.
            OnboardingStateNode[] states = steps.ToArray();
            steps.Clear();

            initialized = false;

            return states;
        }
    }
}
