/*
 * Default selection that uses the primary object while it is active in the hierarchy. Otherwise it
 * walks an ordered fallback list and returns the first usable entry, or null if none qualifies.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui
{
    public class DefaultSelectionDetectFromMultiple : DefaultSelection
    {
        [Tooltip("The selection objects (or DefaultSelections) to use if the first options aren't available")]
        [SerializeField]
        private GameObject[] fallbackSelectionObjects;

        public override GameObject GetDefaultSelectable()
        {
            if (defaultSelectedObject.activeInHierarchy)
                return defaultSelectedObject;

            int count = fallbackSelectionObjects.Length;

            for (int i = 0; i < count; i++)
            {
                GameObject current = fallbackSelectionObjects[i];

                if (current == null)
                {
                    continue;
                }
                
                // A fallback carrying another enabled DefaultSelection makes the choice itself and
                // ends the search, even when it returns null. Skipping this component prevents it
                // from recursing into itself.
                DefaultSelection defaultSel = current.GetComponent<DefaultSelection>();
                if (defaultSel != null && defaultSel != this)
                {
                    if (defaultSel.isActiveAndEnabled)
                    {
                        return defaultSel.GetDefaultSelectable();
                    }

                }
                Selectable sel = current.GetComponent<Selectable>();
                if (sel != null && sel.isActiveAndEnabled)
                {
                    // Buttons that are not interactable are passed over; other Selectable types
                    // are not checked for interactability.
                    if (sel is Button { interactable: false })
                    {
                       continue;
                    }

                    return current;
                }
            }
            return null;
        }
    }
}
