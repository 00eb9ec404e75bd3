/*
 * Shows one armor unit as filled or empty by toggling its filled indicator.
 */
using UnityEngine;

namespace Boardgame.NonVR.Ui
{
    public class NonVrBarkArmorUnit : MonoBehaviour
    {
        [SerializeField] private GameObject filledIndicator = null;

        public void SetFilled(bool value)
        {
            filledIndicator.SetActive(value);
        }
    }
}
