/*
 * Debug panel that shows and edits the saved hero rank and experience. Init and every later
 * OnEnable hide all four buttons and reload player data from storage. Only a successful load shows
 * the buttons again and wires their callbacks. Add-level, rank-cosmetics and all-cosmetics appear
 * only when debug tools are allowed, while clear appears every time.
 */
using System;
using Boardgame.PlayerData;
using TMPro;
using UnityEngine;

public class DebugHeroLevels : MonoBehaviour
{
	public void Init(PlayerDataController controller)
	{
		this.playerDataController = controller;
		// The buttons stay hidden until the load succeeds, so no click can act on data that has
		// not loaded.
		this.addHeroLevel.gameObject.SetActive(false);
		this.clearAllHeroLevels.gameObject.SetActive(false);
		this.rankCosmetics.gameObject.SetActive(false);
		this.allCosmetics.gameObject.SetActive(false);
		this.playerDataController.LoadFromStorage(new Action(this.OnPlayerDataLoaded), new Action(this.OnPlayerDataLoadError));
	}

	private void OnEnable()
	{
		// Before Init the controller is null, so this does nothing. After Init, each re-enable
		// reloads the data and hides the buttons again until loading finishes.
		if (this.playerDataController != null)
		{
			this.addHeroLevel.gameObject.SetActive(false);
			this.clearAllHeroLevels.gameObject.SetActive(false);
			this.rankCosmetics.gameObject.SetActive(false);
			this.allCosmetics.gameObject.SetActive(false);
			this.playerDataController.LoadFromStorage(new Action(this.OnPlayerDataLoaded), new Action(this.OnPlayerDataLoadError));
		}
	}

	/// <summary>
	/// On failure the buttons stay hidden and the text keeps its previous value.
	/// </summary>
	private void OnPlayerDataLoadError()
	{
	}

	private void OnPlayerDataLoaded()
	{
		if (MotherbrainGlobalVars.IsDebugToolsAllowed)
		{
			this.addHeroLevel.gameObject.SetActive(true);
			this.allCosmetics.gameObject.SetActive(true);
			this.rankCosmetics.gameObject.SetActive(true);
		}
		this.clearAllHeroLevels.gameObject.SetActive(true);
		this.UpdateHeroLevels();
		// The callbacks are assigned, not added, so reloading replaces them instead of stacking
		// duplicates.
		this.addHeroLevel.clickCallback = delegate()
		{
			int savedRank = this.playerDataController.GetSavedRank();
			// Raises the rank by one from the saved value; a saved rank of 4 becomes 5.
			this.playerDataController.DebugSetRank(savedRank + 1);
			this.UpdateHeroLevels();
		};
		this.clearAllHeroLevels.clickCallback = delegate()
		{
			this.playerDataController.DebugResetRank();
			this.UpdateHeroLevels();
		};
		this.rankCosmetics.clickCallback = delegate()
		{
			// The rank-cosmetics button passes false and the all-cosmetics button passes true.
			this.playerDataController.DebugUpdateCosmetics(false);
		};
		this.allCosmetics.clickCallback = delegate()
		{
			this.playerDataController.DebugUpdateCosmetics(true);
		};
	}

	private void UpdateHeroLevels()
	{
		// Shows text such as "Current Rank: 3 Saved XP: 1200".
		this.textField.text = "Current Rank: " + this.playerDataController.GetSavedRank().ToString() + " Saved XP: " + this.playerDataController.GetSavedExperience().ToString();
	}

	public ClickableButton addHeroLevel;

	public ClickableButton clearAllHeroLevels;

	public ClickableButton rankCosmetics;

	public ClickableButton allCosmetics;

	public TextMeshPro textField;

	private PlayerDataController playerDataController;
}
