using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace Boardgame.Ui
{
    /// <summary>
    /// Class used to manage a set of side buttons that are animated and should only have one selected at the time.
    /// </summary>
    public class SideAnimatedButtons : MonoBehaviour
    {
        [SerializeField]
        private AnimatedButton[] animatedButtons;

        /// <summary>
        /// Unselects every other button, then selects id only if it is not already selected. An id
        /// outside the array throws.
        /// </summary>
        public void CurrentlySelected(int id)
        {
            for (int i = 0; i < animatedButtons.Length; i++)
            {
                if (id != i)
                {
                    animatedButtons[i].UnSelect();
                }
            }

            if (!animatedButtons[id].IsSelected)
            {
                animatedButtons[id].Select();
            }
        }

        /// <summary>
        /// Checks that the array has a value, and then fetches the buttons under this gameobject.. this code is very poorly written, but it did not work without it.
        /// </summary>
        public void InitWithDefaultId(int defaultId = 0)
        {
            if (animatedButtons == null || animatedButtons.Length == 0)
            {
                // Falls back to child buttons when the serialized array is empty.
                animatedButtons = GetComponentsInChildren<AnimatedButton>();
            }

            // A negative defaultId is not checked here and would throw.
            if (animatedButtons != null && defaultId < animatedButtons.Length)
            {
                animatedButtons[defaultId].Select();
            }
        }
    }
}
