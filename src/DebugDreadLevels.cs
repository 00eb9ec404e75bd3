/*
 * Debug panel that changes the player's saved dread modes. The Add1 button calls
 * LevelUpDreadModes(-1), and Sub1 clears the saved dread modes. After either action the status is
 * saved, the change-dread button and label are shown only if any dread is unlocked, and the dread
 * selector is redrawn. Init must run first, because it sets the controller and selector that the
 * clicks and OnEnable use.
 */
using Boardgame;
using Boardgame.Networking;
using Boardgame.PlayerData;
using Fidelity.UnityMisc;
using TMPro;
using UnityEngine;

public class DebugDreadLevels : MonoBehaviour
{
	public void Init(PlayerDataController controller, DreadModeSelector dreadSelector)
	{
		this.controller = controller;
		this.dreadModeSelector = dreadSelector;
		this.textField = Find.ComponentOnChild<TextMeshProUGUI>(this, "Text");
		this.addDread = Find.ComponentOnChild<ClickableButton>(this, "Add1");
		this.subDread = Find.ComponentOnChild<ClickableButton>(this, "Sub1");
		this.addDread.clickCallback = delegate()
		{
			this.controller.LevelUpDreadModes(-1);
			// Both save callbacks are empty, so a failed save goes unreported and the panel still
			// updates.
			this.controller.SaveDreadLevelStatus(delegate
			{
			}, delegate(SaveDataError error)
			{
			});
			this.DebugChangeDreadButtonVisible(this.controller.HasUnlockedAnyDread());
			this.UpdateGui();
		};
		this.subDread.clickCallback = delegate()
		{
			this.controller.DebugClearSavedDreadModes();
			this.controller.SaveDreadLevelStatus(delegate
			{
			}, delegate(SaveDataError error)
			{
			});
			this.DebugChangeDreadButtonVisible(this.controller.HasUnlockedAnyDread());
			this.UpdateGui();
		};
		this.UpdateGui();
	}

	private void DebugChangeDreadButtonVisible(bool isVisible)
	{
		// Both are public fields; if either is unset, a click throws here.
		this.changeDreadButton.SetActive(isVisible);
		this.dreadLabel.SetActive(isVisible);
	}

	private void OnEnable()
	{
		// Before Init, the controller and selector are both null, so an early enable skips the
		// redraw.
		if (this.controller != null)
		{
			this.UpdateGui();
		}
	}

	private void UpdateGui()
	{
		this.dreadModeSelector.DebugRedraw();
	}

	public GameObject changeDreadButton;

	public GameObject dreadLabel;

	private const string text = "Debug Dread Modes\nDread Level: {0}";

	private TextMeshProUGUI textField;

	private ClickableButton addDread;

	private ClickableButton subDread;

	private PlayerDataController controller;

	private DreadModeSelector dreadModeSelector;
}
