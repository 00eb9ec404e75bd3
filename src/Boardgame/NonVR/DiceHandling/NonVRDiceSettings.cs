/*
 * Holds the tunable numbers for rolling dice by mouse or button on non-VR platforms as a
 * ScriptableObject asset, together with a list of behaviour profiles. SetProfile makes one of
 * those profiles current. The CurrentProfileType setter routes through SetProfile, so the profile
 * object and its key always change together. CurrentProfile stays null until the first successful
 * call.
 */
using System;
using UnityEngine;

namespace Boardgame.NonVR.DiceHandling
{
    [CreateAssetMenu(fileName = "NonVRDiceSettings", menuName = "ScriptableObjects/Non VR/NonVR Dice Settings", order = 0)]
    public class NonVRDiceSettings : ScriptableObject
    {
        public enum RollType
        {
            Click,
            DragOnPlane,
            DragOnRope
        }
        public RollType mouseRollType;
        public ForceMode clickForceMode = ForceMode.Impulse;
        public ForceMode clickTorqueForceMode = ForceMode.Impulse;
        public ForceMode throwingForceMode;
        
        [Header("Throwing dice using button ")]
        public float buttonClickForce = 2000f;
        public float buttonClickTorque = 1000f;
        public float maxClickForce = 80f;
        public float maxClickTorque = 180f;
        public float clickUpForceMuliplier = 0.1f;

        [Header("Throwing dice using dragging")]
        public float throwTorque = 1f;
        public float throwForce = 2000f;
        public float minThrowTorque = 2f;
        public float maxAngularVelocity = 50f;

        [Header("Dice spinning settings")]
        public float spinAccelerationStatic = 0.5f;
        public float spinAccelerationOnRope = 2f;
        public float spinStartSpeed = 20f;
        public float spinMaxSpeed = 100f;
        public float magnitudeMultiplayer = 5f;
        public float maxMagnitude = 100f;

        [Header("Behaviors profiles"), ArrayElementTitle("profile")]
        public NonVRDiceBehaviourProfile[] diceBehaviourProfiles;
        public NonVRDiceBehaviourProfile CurrentProfile { get; private set; }

        private NonVRDiceProfile currentProfileType;
        public NonVRDiceProfile CurrentProfileType
        {
            get => currentProfileType;
            set => SetProfile(value);
        }
        
        /// <summary>
        /// Linear search over diceBehaviourProfiles where the first entry with a matching profile
        /// key wins, so with duplicate keys the later entries are never chosen. The array must be
        /// assigned before this is called. A key with no match throws and leaves the current
        /// profile unchanged.
        /// </summary>
        public void SetProfile(NonVRDiceProfile profile)
        {
            for (int i = 0; i < diceBehaviourProfiles.Length; i++)
            {
                if (diceBehaviourProfiles[i].profile == profile)
                {
                    CurrentProfile = diceBehaviourProfiles[i];
                    currentProfileType = profile;
                    return;
                }
            }
            throw new Exception("Missing dice profile: " + profile.ToString()); 
        }
    }
    
}
