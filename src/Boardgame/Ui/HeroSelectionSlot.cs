/*
 * Runs one team slot in a hero picker. Each child of the hero container is one hero model tagged
 * with a piece id, and the slot shows at most one of them, picked by index. The add button
 * activates the slot and picks a random child. The remove button hides the shown child and clears
 * the id to None. The arrows, and clicks on any hero model, step the index with wraparound, and
 * each change raises HeroChanged so a listener can rebuild the team. The index and id move
 * together: while the id is None, no child is shown by this slot.
 */
using System;
using Localization;
using TMPro;
using UnityEngine;

namespace Boardgame.Ui
{
	public class HeroSelectionSlot : MonoBehaviour
	{
		public ClickableButton upArrow;
		public ClickableButton downArrow;

		public Transform herosContainerObj;
		private int currentSelectedHeroIndex;
		private DataKeys.BoardPieceId currentHeroPieceId;

		[SerializeField] private TextMeshPro heroName;
		[SerializeField] private ClickableButton addButton;
		[SerializeField] private ClickableButton removeButton;
		[SerializeField] private GameObject uiForActiveState;

		public Action HeroChanged;

		public DataKeys.BoardPieceId HeroId => currentHeroPieceId;
		public bool IsOccupied => currentHeroPieceId != DataKeys.BoardPieceId.None;

		private void Awake()
		{
			downArrow.clickCallback = ChangeHeroDown;
			upArrow.clickCallback = ChangeHeroUp;

			var heroesButtons = herosContainerObj.GetComponentsInChildren<ClickableButton>(true);
			foreach (var heroButton in heroesButtons)
			{
				// Clicking any hero model advances to the next hero, the same as the down arrow.
				heroButton.clickCallback = ChangeHeroDown;
			}

			addButton.clickCallback = ActivateSlot;
			removeButton.clickCallback = DectivateSlot;
		}

		public void ActivateSlot()
		{
			addButton.gameObject.SetActive(false);
			removeButton.gameObject.SetActive(true);
			uiForActiveState.SetActive(true);
			RandomHero();
		}

		public void DectivateSlot()
		{
			addButton.gameObject.SetActive(true);
			removeButton.gameObject.SetActive(false);
			uiForActiveState.SetActive(false);
			// The id check guards the GetChild call: when the id is None the index does not point
			// at a child this slot has shown.
			if (currentHeroPieceId != DataKeys.BoardPieceId.None)
			{
				herosContainerObj.GetChild(currentSelectedHeroIndex).gameObject.SetActive(false);
			}
			currentHeroPieceId = DataKeys.BoardPieceId.None;
			// -1 marks an empty slot. From here ChangeHeroDown lands on index 0, and ChangeHeroUp
			// wraps -2 to the last child.
			currentSelectedHeroIndex = -1;

			HeroChanged?.Invoke();
		}

		/// <summary>
		/// Hides the old child, shows the new one and reads its id from SimplePieceIdTag, so every
		/// child must carry that component. HeroChanged fires after the id is stored, so listeners
		/// already read the new HeroId.
		/// </summary>
		private void SetHero(int newIndex)
		{
			if (currentHeroPieceId != DataKeys.BoardPieceId.None)
			{
				herosContainerObj.GetChild(currentSelectedHeroIndex).gameObject.SetActive(false);
			}
			currentSelectedHeroIndex = newIndex;
			var heroChild = herosContainerObj.GetChild(currentSelectedHeroIndex).gameObject;
			heroChild.SetActive(true);

			currentHeroPieceId = heroChild.GetComponent<SimplePieceIdTag>().Id;

			HeroChanged?.Invoke();
			heroName.text = MotherbrainLocalization.GetHeroTitle(currentHeroPieceId);
		}

		private void ChangeHeroUp()
		{
			// Example: with 5 children, stepping up from index 0 gives -1, which wraps to 4.
			var newIndex = currentSelectedHeroIndex - 1;
			if (newIndex < 0)
			{
				newIndex = herosContainerObj.childCount - 1;
			}
			SetHero(newIndex);
		}

		private void ChangeHeroDown()
		{
			var newIndex = currentSelectedHeroIndex + 1;
			if (newIndex >= herosContainerObj.childCount)
			{
				newIndex = 0;
			}
			SetHero(newIndex);
		}

		public void RandomHero()
		{
			// The integer Range excludes its upper bound, so the index is 0 to childCount-1. It
			// may repeat the current hero.
			var newRandomIndex = UnityEngine.Random.Range(0, herosContainerObj.childCount);
			SetHero(newRandomIndex);
		}
	}
}
