/*
 * Declares the shared types of the AI director: spawn-zone tags, a struct of tracker counters, and
 * the strategy interface an implementation fulfils. The strategy gets the game context, is set up
 * on every peer with the board and zones, is started on all peers and on the master client, and
 * saves and loads through binary streams.
 */
using Boardgame.Board;
using Boardgame.LayerCake;
using System.IO;

namespace Boardgame.AIDirector
{
    /// <summary>
    /// Undefined is 0, so a default SpawnZoneTag is Undefined.
    /// </summary>
    public enum SpawnZoneTag
    {
        Undefined = 0,
        Zone1 = 1,
        Normal = 2,
        Zone2 = 3,
        Zone2_OuterRing = 4,
        Zone2_Inner = 5

    }

    public struct AITrackerData
    {
        public int boardStateAveragePlayerHealth;
        public int boardStatePowerIndexOnboard;
        public int boardStateEnemiesOnBoard;
        public int spawnedEnemies;
        public int dreadLevel;
        public int levelIndex;
    }
    public interface AiDirectorStrategy
    {
        void Init(GameContext gameContext);
        void Serialize(BinaryWriter binaryWriter);
        void Deserialize(BinaryReader binaryReader);
        void OnBecameMasterClient();
        void SetupReferencesAllPeers(BoardModel boardModel, Zone[] zones);
        void OnGameStartAllPeers();
        void OnGameStartMasterClient();
        /// <summary>
        /// boardState is passed by ref, so the strategy can change the caller's board state in
        /// place.
        /// </summary>
        void TryDiscoverZones(VisibilityCalculator tileVisibility, ref TransientBoardState boardState);
        void OnEnemyTurn();
        AITrackerData GetTrackerData();
    }
}
