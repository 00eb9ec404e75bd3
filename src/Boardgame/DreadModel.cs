/*
 * Holds the current dread mode id, starting at 1, and raises OnDreadModeChanged only when the
 * value really changes.
 */
using System;

namespace Boardgame
{
    public class DreadModel
    {
        public event Action<int> OnDreadModeChanged;
        
        private int dreadModeId = 1;

        public int DreadModeId
        {
            get => dreadModeId;
            set
            {
                if (value == dreadModeId)
                {
                    return;
                }

                dreadModeId = value;
                OnDreadModeChanged?.Invoke(dreadModeId);
            }
        }

        /// <summary>
        /// 1 is the starting value and means no dread mode; only higher ids count.
        /// </summary>
        public bool HasDreadMode => dreadModeId > 1;
    }
}
