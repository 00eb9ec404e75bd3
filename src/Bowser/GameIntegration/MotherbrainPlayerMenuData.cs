/*
 * Holds the scene references that the player menu reads from its prefab copy: header texts, page
 * data objects, their side buttons, close and exit buttons, and the leave popup.
 */
using Bowser.Interaction;
using TMPro;
using UnityEngine;
using Fidelity.Localization;

namespace Bowser.GameIntegration
{
    public class MotherbrainPlayerMenuData : MonoBehaviour
    {
        [Header("Header References")]
        public TextMeshPro playerNameText;
        public TextMeshPro playerRankText;
        public TextMeshPro roomText;
        /// <summary>
        /// Filled through template arguments 0 and 1, the current and maximum player count.
        /// </summary>
        public LocalizedText playerCountText;
        
        [Header("Pages")]
        public GameObject[] pageData;

        /// <summary>
        /// pageButtons must be at least as long as pageData, because the button at index i is
        /// paired with the page data at index i.
        /// </summary>
        [Header("Page Buttons")]
        public MenuPageSideButtonData[] pageButtons;

        public Selectable3D closeSelectable;
        public Selectable3D exitSelectable;
        
        /// <summary>
        /// exitPopup is toggled by the menu's exit button and popup No button; Yes runs the exit
        /// action.
        /// </summary>
        [Header("Leave Parea popup")]
        public GameObject exitPopup;
        public Selectable3D exitPopupYesSelectable;
        public Selectable3D exitPopupNoSelectable;
    }
}
