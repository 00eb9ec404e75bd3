/*
 * Scene references for the wrist menu reminder; the particles and look-at component may be left
 * empty.
 */
using TMPro;
using UnityEngine;

namespace Bowser.GameIntegration
{
	public class MotherbrainWristMenuTutorialData : MonoBehaviour
	{
		public TextMeshPro wristReminderText;
		public GameObject wristReminderVisuals;
		public ParticleSystem wristReminderParticles;
		public TurretLookAt rotateTowardsPlayer;
	}
}
