/*
 * Supplies the win screen's buttons to the base class as IClickCallback members. It also turns the
 * screen to face the active camera on the horizontal plane, and shows or hides the play-again
 * button.
 */
using Boardgame;
using Fidelity;
using Prototyping;
using TMPro;
using UnityEngine;

public class WinScreenView : WinScreenViewBase
{
	public ClickableButton playAgainButton;
	public ClickableButton adventureUpButton;
	public ClickableButton adventureDownButton;
	public ClickableButton skirmishPlayersUpButton;
	public ClickableButton skirmishPlayersDownButton;
	public ClickableButton mainMenuButton;
	public ClickableButton hero2DownButton;
	public ClickableButton hero2UpButton;
	public ClickableButton hero3DownButton;
	public ClickableButton hero3UpButton;
	public ClickableButton hero4DownButton;
	public ClickableButton hero4UpButton;
	public ClickableButton showPlayAgainButton;

	/// <summary>
	/// Each override passes a serialized ClickableButton through as an IClickCallback, so the base
	/// class can subscribe without knowing the concrete type.
	/// </summary>
	public override IClickCallback playAgainButtonClick => playAgainButton;

	public override IClickCallback adventureUpButtonClick => adventureUpButton;

	public override IClickCallback adventureDownButtonClick => adventureDownButton;

	public override IClickCallback skirmishPlayersUpButtonClick => skirmishPlayersUpButton;

	public override IClickCallback skirmishPlayersDownButtonClick => skirmishPlayersDownButton;

	public override IClickCallback mainMenuButtonClick => mainMenuButton;

	public override IClickCallback hero2DownButtonClick => hero2DownButton;

	public override IClickCallback hero2UpButtonClick => hero2UpButton;

	public override IClickCallback hero3DownButtonClick => hero3DownButton;

	public override IClickCallback hero3UpButtonClick => hero3UpButton;

	public override IClickCallback hero4DownButtonClick => hero4DownButton;

	public override IClickCallback hero4UpButtonClick => hero4UpButton;

	public override IClickCallback showPlayAgainButtonClick => showPlayAgainButton;
	public void RotateWinscreenToPlayer()
	{
		// Zeroing y limits the turn to the vertical axis. For example, a camera at (0,2,5) and the
		// screen at the origin give a direction of (0,0,5), and forward becomes (0,0,-1).
		var direction = RG.ActiveCamera.transform.position - transform.position;
		direction.y = 0;
		transform.forward = -direction;
	}

	// Keep the same disabled ClickableButton logic as buttons that dont need a specific button must be a ClickableButton to use the interface
	public override void ShowPlayAgainButton(bool show)
	{
		// Visibility and the component's enabled flag are switched together.
		showPlayAgainButton.gameObject.SetActive(show);
		showPlayAgainButton.enabled = show;
	}
}
