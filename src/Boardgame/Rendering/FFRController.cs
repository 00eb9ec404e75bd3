/*
 * Two IFFRController implementations whose SetFFRLevel ignores its argument; the Rift one always
 * reports FFRLevel.Off, while the Quest one throws when asked for the current level.
 */
using System;
using Boardgame;

namespace Boardgame.Rendering
{
    public class FFRControllerQuest : IFFRController
    {
        public void SetFFRLevel(FFRLevel level)
        {
        }

        public FFRLevel GetCurrentFFRLevel()
        {
            throw new Exception("No FFR level available");
        }
    }
    
    public class FFRControllerRift : IFFRController
    {
        public void SetFFRLevel(FFRLevel level)
        {
        }

        public FFRLevel GetCurrentFFRLevel()
        {
            return FFRLevel.Off;
        }
    }
}
