/*
 * Marks a grabbable group launch module that picks which adventure to launch (or a random one),
 * and links its animation, glow, network-synced rigidbody and localized title.
 */
using Bowser.Core;
using UnityEngine;

namespace Bowser.GameIntegration
{
	public class GroupLaunchModuleData : MonoBehaviour
	{
		public enum ModuleType
		{
			Random,
			ElvenQueen,
			RatKing,
			RootsOfEvil,
			SerpentLord,
			MadElvenKing
		}

		public ModuleType moduleType;
		public string localizedModuleTitleId;
		public GrabbableData grabbable;
		public Animator animator;
		public ParticleSystem glowParticles;
		public BowserPhotonRigidbodyView photonRigidbodyView;


		/// <summary>
		/// NonSerialized keeps this out of saved data, so it reads as zero until runtime code
		/// assigns it.
		/// </summary>
		[System.NonSerialized]
		public Vector3 spawnPosition;

		/// <summary>
		/// Before assignment this is the all-zero quaternion, not Quaternion.identity.
		/// </summary>
		[System.NonSerialized]
		public Quaternion spawnRotation;
	}

}
