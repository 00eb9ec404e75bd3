/*
 * Pairs a defeated boss's piece id with its end-game key object; the constructor just stores both.
 */
namespace Boardgame.BoardgameActions
{
    using DataKeys;

    public class KilledBossData
    {
        public BoardPieceId bossId;

        public EndGameKeyObject keyObject;

        public KilledBossData(BoardPieceId bossId, EndGameKeyObject keyObject)
        {
            this.bossId = bossId;
            this.keyObject = keyObject;
        }
    }
}
