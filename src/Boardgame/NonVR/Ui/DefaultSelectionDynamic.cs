/*
 * Default selection that picks the first active Selectable found beneath the assigned object,
 * skipping the object itself, or returns null if there is none.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui
{
    public class DefaultSelectionDynamic : DefaultSelection
    {
        public override GameObject GetDefaultSelectable()
        {
            // Passing false leaves out inactive children. The results include the root itself when
            // it carries a Selectable, which is why the loop below skips it.
            Selectable[] selectables = defaultSelectedObject.GetComponentsInChildren<Selectable>(false);
            Selectable selection = null;

            for (int i = 0, max = selectables.Length; i < max; i++)
            {
                if (selectables[i].gameObject != defaultSelectedObject)
                {
                    selection = selectables[i];
                    break;
                }
            }
            if (selection != null)
            {
                return selection.gameObject;

            }
            else
            {
                return null;
            }
        }
    }
}
