/*
 * Thin helpers over the selected object of the current UI EventSystem; each call needs
 * EventSystem.current to exist.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public static class NonVrUiUtils
{
    public static void ClearCurrentSelectedObject()
    {
        EventSystem.current.SetSelectedGameObject(null);
    }

    public static void SetCurrentSelectedObject(GameObject target)
    {
        // A null target clears the selection through ClearCurrentSelectedObject, so both ways end
        // in the same state.
        if (target != null)
        {
            EventSystem.current.SetSelectedGameObject(target);
        }
        else
        {
            ClearCurrentSelectedObject();
        }
    }

    public static GameObject GetCurrentSelectedObject()
    {
        return EventSystem.current.currentSelectedGameObject;
    }

    public static void ClearCurrentSelectedObjectIfViewActive(MonoBehaviour view)
    {
        // Only a view that is active and enabled may change focus, so hidden views leave the
        // selection alone.
        if (view.isActiveAndEnabled)
        {
            ClearCurrentSelectedObject();
        }
    }

    public static void SetCurrentSelectedObjectIfViewActive(MonoBehaviour view, GameObject target)
    {
        if (view.isActiveAndEnabled)
        {
            SetCurrentSelectedObject(target);
        }
    }
    
    public static bool IsAnyObjectCurrentlySelected()
    {
        return EventSystem.current.currentSelectedGameObject != null;
    }
    
    public static bool IsObjectCurrentlySelected(GameObject query)
    {
        return EventSystem.current.currentSelectedGameObject == query;
    }
}
