/*
 * Shows class and level together in one UI text; each setter stores its value and rebuilds the
 * whole string.
 */
using Fidelity.Localization;
using TMPro;
using UnityEngine;

namespace Boardgame.Ui
{
    public class ClassAndLevel2dView : ClassAndLevelViewBase
    {
        [SerializeField] private TextMeshProUGUI textComp;

        public override void UpdateClass(string newClass)
        {
            currentClass = newClass;
            
            UpdateText();
        }

        public override void UpdateLevel(int newLevel)
        {
            currentLevel = newLevel;
            UpdateText();
        }

        private void UpdateText()
        {
            // A level of 0 or less hides the level, and a null class shows as empty. For example,
            // Rogue at level 3 gives "Rogue, Level: 3", and at level 0 just "Rogue".
            if (currentLevel > 0)
            {
                textComp.text = $"{currentClass}, Level: {currentLevel}";
            }
            else
            {
                textComp.text = currentClass ?? "";
            }
        }
    }
}
