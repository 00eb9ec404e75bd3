/*
 * Starts boss music once the piece can be seen. If there is no fog-of-war component, or the piece
 * is already fully or partly visible, the music starts at assembly; otherwise it waits for the
 * fog's reveal event. The value passed to Rnd.Factory joins the piece id and the current room code
 * as a string, so the same piece in the same room gives the same input.
 */
namespace Boardgame.BoardPiece
{
    using Fidelity.UnityMisc;
    using global::Utils;
    using UnityEngine;
    
    public class BossRevealedMusicSwitcher : MonoBehaviour, IBoardPieceComponent
    {
        private PieceFogOfWar fogOfWar;
        int pieceId;

        public void OnAssembled(BoardPieceContext context)
        {
            pieceId = context.pieceId;
            fogOfWar = context.fogOfWar;
            if (fogOfWar != null)
            {
                if (fogOfWar.IsFullyOrPartiallyVisible)
                {
                    StartBossMusic();
                }
                else
                {
                    fogOfWar.OnRevealedEvent += StartBossMusic;
                }
            }
            else
            {
                StartBossMusic();
            }

            return;
        }

        /// <summary>
        /// Unsubscribes first, so a reveal event starts the music no more than once.
        /// </summary>
        void StartBossMusic()
        {
            RemoveCallback();
            MotherbrainAudio.StartBossMusic(Rnd.Factory(pieceId + PlayerHub.GetCurrentRoomCode()));
            return;
        }

        private void OnDestroy()
        {
            RemoveCallback();
            return;
        }

        /// <summary>
        /// Removing the handler when it was never added has no effect.
        /// </summary>
        private void RemoveCallback()
        {
            if (fogOfWar != null)
            {
                fogOfWar.OnRevealedEvent -= StartBossMusic;
            }

            return;
        }
    }
}
