/*
 * Declares an empty MonoBehaviourPun component with no members.
 */
using Photon.Pun;

namespace Boardgame.BoardPiece {
public class BoardPieceLevelExit : MonoBehaviourPun {
    }
}
