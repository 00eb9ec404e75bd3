/*
 * Defines an action whose constructor has an empty body and adds no sequence.
 */
using System.Collections;
using static Boardgame.Board.TileEffect;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.BoardPieceBehaviourHelpers;
using Boardgame.BoardPiece;
using Boardgame.Sequence;
using Photon.Realtime;
using UnityEngine;
using Boardgame.Data;
using static Boardgame.FogOfWar;
using Photon.Pun;
using UnityEngine.SceneManagement;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Boardgame.BoardgameActions {
    public class BoardgameActionSaveGame : BoardgameAction {
        public BoardgameActionSaveGame() {

        }
    }
}
