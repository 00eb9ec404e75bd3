using TMPro;
using UnityEngine;

namespace Boardgame.Ui
{
    /// <summary>
    /// This class updates the address text in the boss compendium with our real address
    /// </summary>
    public class BossCompendiumAddressUpdater : MonoBehaviour
    {
        // ReSharper disable once InconsistentNaming
        private const string address =
            "Example Studio<br>Sample Street 1<br>000 00 Sample City<br>www.studio.example";

      
        
        private TextMeshPro addressText;

        /// <summary>
        /// Needs a TextMeshPro on the same object; GetComponent returns null without one, and
        /// SetText would then throw.
        /// </summary>
        private void Awake()
        {
            addressText = GetComponent<TextMeshPro>();
            
            // The <br> tags are TextMeshPro rich text line breaks.
            addressText.SetText(address, true);
        }
    }
}
