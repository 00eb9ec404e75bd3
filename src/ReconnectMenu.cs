/*
 * Thin view over a reconnect panel. Show and Hide toggle the panel object, the callback properties
 * read and replace the click callbacks of the reconnect and leave buttons, and StatusText writes
 * into the status label. Every member is virtual so a subclass can replace the behavior.
 */
using TMPro;
using UnityEngine;


public class ReconnectMenu : MonoBehaviour
{
    [SerializeField]
    private ClickableButton reconnectButton;
    [SerializeField]
    private ClickableButton leaveGameButton;
    public TMP_Text statusText;
    [SerializeField]
	private GameObject reonnectMenu;

	public virtual void Hide()
	{
		reonnectMenu.SetActive(false);
	}

	public virtual void Show()
	{
		reonnectMenu.SetActive(true);
	}

	public virtual System.Action GetReconnectClickCallback
	{
		get => reconnectButton.clickCallback;
		set => reconnectButton.clickCallback = value;
	}

	public virtual System.Action GetLeaveGameClickCallback
	{
		get => leaveGameButton.clickCallback;
		set => leaveGameButton.clickCallback = value;
	}

	public virtual GameObject GetReconnectButton => reconnectButton.gameObject;
	public virtual GameObject GetLeaveGameButton => leaveGameButton.gameObject;

	public virtual string StatusText
	{
		set => statusText.text = value;
	}

	public virtual void SetDisabledStateOnReconnectButton(bool disabled)
	{
		reconnectButton.ButtonDisabled = disabled;
	}

	public virtual void TryReselectReconnectButton()
	{
	}
}
