/*
 * Shows one of two graphics depending on whether a menu item is selected.
 */
using UnityEngine;
using Prototyping.Gui;
using Fidelity.Singleton;

/// <summary>
/// QoL Menu Selected Effect.
/// </summary>
public class MenuItemSelectedEffect : MonoBehaviour
{
    [SerializeField]
    private GameObject selectedGraphic;
    [SerializeField]
    private GameObject unselectedGraphic;
    private bool isSelected;
    public bool IsSelected
    {
        set
        {
            isSelected = value;

            // Each set turns on one graphic and turns off the other, even when the value has not
            // changed; before the first set the getter returns false and the graphics are left
            // alone.
            selectedGraphic.SetActive(isSelected);
            unselectedGraphic.SetActive(!isSelected);
        }
        get
        {
            return isSelected;
        }
    }
}
