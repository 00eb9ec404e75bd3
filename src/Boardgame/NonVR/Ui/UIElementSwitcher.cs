/*
 * Toggles between two GameObjects. Awake shows object1 and hides object2 unless Switch, Activate1
 * or Activate2 already ran. Switch flips each object's own active state, so two objects that start
 * in the same state stay in the same state.
 */
using UnityEngine;

namespace Boardgame.NonVR.Ui
{
    public class UIElementSwitcher : MonoBehaviour
    {
        [SerializeField] private GameObject object1;
        [SerializeField] private GameObject object2;

        private bool initialized;

        public void Awake()
        {
            if (!initialized)
                Activate1();
        }

        public void Switch()
        {
            object1.SetActive(!object1.activeSelf);
            object2.SetActive(!object2.activeSelf);
            initialized = true;
        }

        public void Activate1()
        {
            object1.SetActive(true);
            object2.SetActive(false);
            initialized = true;
        }

        public void Activate2()
        {
            object1.SetActive(false);
            object2.SetActive(true);
            initialized = true;
        }
    }
}
