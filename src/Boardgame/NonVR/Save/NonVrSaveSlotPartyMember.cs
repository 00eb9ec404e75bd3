/*
 * Shows one party member of a save slot: a visibility toggle, a name label and a single class icon
 * picked from an array.
 */
using TMPro;
using UnityEngine;

namespace Boardgame.NonVR.Save
{
    public class NonVrSaveSlotPartyMember : MonoBehaviour
    {
        [SerializeField] private TMP_Text nameText;
        [SerializeField] private GameObject[] characterClassIcons;

        public bool IsVisible
        {
            set { gameObject.SetActive(value); }
        }

        public string Name
        {
            set { nameText.text = value; }
        }

        private DataKeys.CharacterClass characterClass;

        public DataKeys.CharacterClass CharacterClass
        {
            set
            {
                // The field starts at the enum's zero value, so setting that value first returns
                // here without touching the icons.
                if (value == characterClass)
                {
                    return;
                }

                characterClass = value;

                // Icons are indexed by enum value minus one: value 1 shows icon 0, value 3 shows
                // icon 2, and value 0 gives -1 and hides every icon.
                int classIndex = (int)value - 1;

                for (int iii = 0, count = characterClassIcons.Length; iii < count; ++iii)
                {
                    characterClassIcons[iii].SetActive(iii == classIndex);
                }
            }
        }
    }
}
