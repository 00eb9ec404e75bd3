/*
 * Exposes an intro timeline to the sequence system: Setup seeds the randomness of its sound
 * triggers, and CreateSequence wraps the same director in a sequence node.
 */
using Boardgame.Sequence;
using Boardgame.Sound;
using UnityEngine;
using UnityEngine.Playables;


namespace Boardgame.IntroSequences
{
	public class MadElvenKingHandsIntroTimeline : MonoBehaviour
	{
		[SerializeField]
		private PlayableDirector playableDirector;

		[SerializeField]
		private TimelineSoundTriggerController timelineSoundTriggerController;

		public void Setup(int randomSeed)
		{
			this.timelineSoundTriggerController.SetSoundTriggerRandomSeed(randomSeed);
		}

		public SequenceNode CreateSequence()
		{
			return new PlayableDirectorSequenceNode(this.playableDirector);
		}
	}
}
