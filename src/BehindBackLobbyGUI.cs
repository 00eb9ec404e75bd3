/*
 * Builds a grid of clickable level buttons the first time a level list arrives. It labels one
 * button per level and hides the rest. A click reads the button's label back, sanitizes it and
 * passes it to OnNewLevelClicked.
 */
using System;
using TMPro;
using UnityEngine;

public class BehindBackLobbyGUI : MonoBehaviour
{
	public GameObject buttonPrefab;

	private Transform startLevelButtonPos;

	public BehindBackLobbyGUI.OnClick OnNewLevelClicked;

	public BehindBackLobbyGUI.OnClick OnRunningGameClicked;

	private ClickableButton[] buttonsWIP;

	private bool initiated;

	private void Init()
	{
		this.startLevelButtonPos = Fidelity.UnityMisc.Find.ChildTransformByName(this, "BtnWIP");
		// The grid has 15 × 3 = 45 slots, so at most 45 levels can be shown.
		this.buttonsWIP = new ClickableButton[maxButtonsPerRow * maxButtonRows];
		int buttonIndex = 0;
		for (int i = 0; i < maxButtonRows; i++)
		{
			// Each outer pass is one column, placed 270 units further along x. The inner loop
			// stacks that column's buttons 40 units apart.
			float columnX = 270f * (float)i;
			for (int j = 0; j < maxButtonsPerRow; j++)
			{
				// Copy the counter so each click delegate keeps its own slot, not the final value
				// of buttonIndex.
				int index = buttonIndex;
				GameObject buttonObject = UnityEngine.Object.Instantiate<GameObject>(this.buttonPrefab, base.transform);
				// Subtracting (-columnX, j*40) moves a button +columnX in x and -j*40 in y from
				// the BtnWIP anchor. For example, i=1, j=2 gives (+270, -80).
				buttonObject.transform.localPosition = this.startLevelButtonPos.localPosition - new Vector3(-columnX, (float)(j * 40), 0f);
				buttonObject.name = "btnWIP " + buttonIndex;
				buttonObject.SetActive(false);
				this.buttonsWIP[buttonIndex] = Fidelity.UnityMisc.Find.ComponentOnGameObject<ClickableButton>(buttonObject);
				this.buttonsWIP[buttonIndex].clickCallback = delegate()
				{
					this.OnWIPGameClick(index);
				};
				buttonIndex++;
			}
		}
	}

	private void OnWIPGameClick(int i)
	{
		// With no subscriber the click does nothing. The label is read from the button, so it is
		// the text last set by UpdateLevelButtons.
		if (this.OnNewLevelClicked != null)
		{
			string levelName = this.buttonsWIP[i].GetText();
			levelName = Boardgame.MotherbrainSceneUtil.SanitizeLevelName(levelName);
			this.OnNewLevelClicked(levelName);
		}
	}

	public void UpdateLevelButtons(string[] wipLevels)
	{
		// Init runs only on the first call; later calls reuse the same 45 buttons.
		if (!this.initiated)
		{
			this.Init();
			this.initiated = true;
		}
		for (int i = 0; i < this.buttonsWIP.Length; i++)
		{
			// Levels past index 44 are dropped. Slots past the list's length keep their old text
			// but are hidden.
			if (i < wipLevels.Length)
			{
				this.buttonsWIP[i].SetText(wipLevels[i]);
			}
			this.buttonsWIP[i].gameObject.SetActive(i < wipLevels.Length);
		}
	}

	public const int maxButtonsPerRow = 15;

	public const int maxButtonRows = 3;

	public delegate void OnClick(string text);
}
