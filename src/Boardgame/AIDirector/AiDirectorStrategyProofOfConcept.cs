/*
 * A minimal strategy that only stores the game context and the board model. Every other hook does
 * nothing.
 */
using System.IO;
using Boardgame.Board;
using Boardgame.LayerCake;

namespace Boardgame.AIDirector
{
    public sealed class AiDirectorStrategyProofOfConcept : AiDirectorStrategy
    {
        private GameContext gameContext;
        private BoardModel boardModel;
        
        public void Init(GameContext gameContext)
        {
            this.gameContext = gameContext;
        }

        /// <summary>
        /// Writes nothing, so Deserialize has nothing to read. Any state added later must be
        /// written and read in the same order.
        /// </summary>
        public void Serialize(BinaryWriter binaryWriter)
        {
            
        }

        public void Deserialize(BinaryReader binaryReader)
        {
            
        }

        public void OnBecameMasterClient()
        {
            
        }

        public void SetupReferencesAllPeers(BoardModel boardModel, Zone[] zones)
        {
            this.boardModel = boardModel;
        }

        public void OnGameStartAllPeers()
        {
            
        }

        public void OnGameStartMasterClient()
        {
            
        }

        public void OnEnemyTurn()
        {
            
        }

        public void TryDiscoverZones(VisibilityCalculator tileVisibility, ref TransientBoardState boardState)
        {
            
        }

        /// <summary>
        /// Returns the default value of AITrackerData, so callers get no tracker information from
        /// this strategy.
        /// </summary>
        public AITrackerData GetTrackerData()
        {
            return default;
        }
    }
}
