/*
 * Plays a PlayableDirector when started and finishes on the first Tick after that in which the
 * director is no longer in the Playing state; Cancel stops the director unless the node has
 * already finished.
 */
using UnityEngine.Playables;

namespace Boardgame.Sequence
{
    public class PlayableDirectorSequenceNode : SequentialSequence
    {
        private readonly PlayableDirector playableDirector;

        private bool hasStarted = false;
        private bool isDone = false;

        public PlayableDirectorSequenceNode(PlayableDirector playableDirector)
        {
            this.playableDirector = playableDirector;
        }

        protected override void OnStarted()
        {
            playableDirector.Play();
            hasStarted = true;
        }

        protected override void OnCancelled()
        {
            if (!isDone)
            {
                playableDirector.Stop();
                isDone = true;
            }
        }

        public override void Tick()
        {
            if (isDone)
            {
                return;
            }

            // Without hasStarted, a Tick before Start would end the node early; a paused director
            // also fails this test and so ends the node.
            if (hasStarted &&
                playableDirector.state != PlayState.Playing)
            {
                isDone = true;
            }
        }

        public override bool IsDone()
        {
            return isDone;
        }
    }
}
