using UnityEngine;

namespace Boardgame.GameplayEffects
{
    // Selects whether the "Charge Up" spell or the "Charge" spell is used.
    public class ChargeUpSelector : MonoBehaviour
    {
        /// <summary>
        /// Read through shouldUseChargeUp.
        /// </summary>
        [SerializeField] private bool useChargeUp;

        public bool shouldUseChargeUp()
        {
            return useChargeUp;
        }
    }

}
