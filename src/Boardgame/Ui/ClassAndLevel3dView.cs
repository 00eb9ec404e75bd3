/*
 * Writes class and level into two separate 3D texts, storing each value for the base class
 * getters.
 */
using TMPro;
using UnityEngine;

namespace Boardgame.Ui
{
    public class ClassAndLevel3dView : ClassAndLevelViewBase
    {
        [SerializeField] private TextMeshPro LevelText;
        [SerializeField] private TextMeshPro ClassText;

        public override void UpdateClass(string newClass)
        {
            // A null class is ignored with a warning, keeping the previous text; otherwise the
            // class is stored and shown in uppercase.
            if (newClass == null)
            {
                Debug.LogWarning("newClass was null. Will not update Class Text.");
                return;
            }

            currentClass = newClass;
            ClassText.SetText(currentClass.ToUpper(), true);
        }

        public override void UpdateLevel(int newLevel)
        {
            currentLevel = newLevel;
            // The level text is optional; the level is stored even when no text is assigned.
            if (LevelText != null)
                LevelText.SetText(newLevel.ToString(), true);
        }
    }
}
