/*
 * Holds the director's shared services plus the persistent state data and monster deck that
 * AIDirector2 saves and restores.
 */
namespace Boardgame.AIDirector
{
    public class AIDirectorContext 
    {
        public GameContext gameContext;
        public AIDirectorDataHelper dataHelper;
        public AIDirectorSpawnZoneModel spawnZoneModel;
        public AIDirectorSpawner spawner;

        //Persistent game state!
        public AIDirectorStateData stateData = new AIDirectorStateData();
        public MonsterDeck monsterDeck = new MonsterDeck();
    }
}
