using UnityEngine;

namespace Boardgame
{
    /// <summary>
    /// Every class that needs access to the game context should inherit from StartupBehaviour
    /// </summary>
    public abstract class StartupBehaviour : MonoBehaviour
    {
        private GameContext gameContextInstance;
        private bool gameContextSet = false;

        public abstract void InternalSetup();

        public abstract void Init();

        /// <summary>
        /// The context is set once from outside through SetGameContext, before Init reads it; until
        /// then it is null.
        /// </summary>
        protected GameContext gameContext
        {
            get { return gameContextInstance; }
            private set
            {
                // Marks that a context was assigned, even if the value given is null.
                gameContextSet = true;
                gameContextInstance = value;
            }
        }

        public void SetGameContext(GameContext gameContext)
        {
            this.gameContext = gameContext;
        }
    }
}
