/*
 * Defines named dice profiles and the serializable parameters for each, such as rotation speed,
 * rope length, section count, gravity and velocity scaling, for dice hung on a rope.
 */
using System;
using UnityEngine;

namespace Boardgame.NonVR.DiceHandling
{
	public enum NonVRDiceProfile
	{
		Profile0,
		Profile1,
		Profile2,
	}

	[Serializable]
	public struct NonVRDiceBehaviourProfile
	{
		public NonVRDiceProfile profile;
		public float hangOnRopeRotationSpeed;
		public float ropeLength;
		public float ropeSectionsCnt;
		public float diceOnRopeGravityStrenght;
		public float diceOnRopeVelocityMultiplayer;
	}
}
