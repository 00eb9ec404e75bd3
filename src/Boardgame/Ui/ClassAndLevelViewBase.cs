using UnityEngine;

namespace Boardgame.Ui
{
    /// <summary>
    /// Base Class for views that need to handle level and class texts
    /// </summary>
    public abstract class ClassAndLevelViewBase : MonoBehaviour
    {
        protected string currentClass;
        protected int currentLevel;

        /// <summary>
        /// Derived views store the value in currentClass or currentLevel so CurrentLevel can be
        /// compared against new values.
        /// </summary>
        public abstract void UpdateClass(string newClass);
        
        public abstract void UpdateLevel(int newLevel);

        public string CurrentClass => currentClass;

        public int CurrentLevel => currentLevel;
    }
}
