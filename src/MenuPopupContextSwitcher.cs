using UnityEngine;

/// <summary>
/// Switches a menu between its normal context and a popup context: while a popup is open the menu's
/// own canvas groups stop taking input, so selection stays inside the popup.
/// </summary>
public class MenuPopupContextSwitcher : MonoBehaviour
{
	[SerializeField] private CanvasGroup[] menuContextGroups = new CanvasGroup[0];

	private bool inPopupContext;

	public bool InPopupContext => inPopupContext;

	/// <summary>
	/// Returns true only when the context actually changed.
	/// </summary>
	public bool TrySetWhetherInPopupContext(bool inPopupContext)
	{
		if (this.inPopupContext == inPopupContext)
		{
			return false;
		}
		this.inPopupContext = inPopupContext;
		for (int i = 0; i < menuContextGroups.Length; i++)
		{
			menuContextGroups[i].interactable = !inPopupContext;
		}
		return true;
	}
}
