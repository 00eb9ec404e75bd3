/*
 * Runs the skirmish team setup screen from several HeroSelectionSlot instances. ResetView
 * subscribes to each slot's HeroChanged, gives the first slot a random hero and empties the rest.
 * Each slot change rebuilds the list of occupied heroes, sends it through heroesSetupUpdated, and
 * disables Play while the list is empty. Randomize rerolls the occupied slots over several frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Boardgame.Ui
{
	public class SkirmishSetupViewController : BaseSkirmishSetupViewController
	{
		[SerializeField] private ClickableButton playButton;
		[SerializeField] private ClickableButton randomizeButton;
		[SerializeField] private List<HeroSelectionSlot> heroSelectionSlots;
		
		private const int RandomizationSteps = 10;

		private Coroutine randomizerCoroutine;

		public override void ResetView()
		{
			for (var i = 0; i < heroSelectionSlots.Count; i++)
			{
				var heroSlot = heroSelectionSlots[i];
				// Removing before adding keeps one subscription per slot even when ResetView runs
				// more than once.
				heroSlot.HeroChanged -= UpdateHeroesList;
				heroSlot.HeroChanged += UpdateHeroesList;
			}

			//activate at least 1
			heroSelectionSlots[0].RandomHero();
			
			//deactivate the rest
			for (var i = 1; i < heroSelectionSlots.Count; i++)
			{
				heroSelectionSlots[i].DectivateSlot();	
			}

			GetComponent<Animator>().SetTrigger("ShowUp");
			randomizeButton.clickCallback = RandomizeTeam;
		}

		private void UpdateHeroesList()
		{
			var heroesSelected = new List<CharacterSelectData>();
			foreach (var heroSlot in heroSelectionSlots)
			{
				if (heroSlot.IsOccupied)
				{
					heroesSelected.Add(new CharacterSelectData(heroSlot.HeroId));
				}
			}
			// Heroes are listed in slot order, with empty slots skipped.
			heroesSetupUpdated?.Invoke(heroesSelected.ToArray());

			playButton.ButtonDisabled = heroesSelected.Count == 0;
		}

		public override void SetAdventureSelectedCallback(Action<LevelSequence.GameType> adventureSelectedCallback) {}


		public override void SetSelectedSkirmishAdventureType(LevelSequence.GameType gameType) {}


		public void RandomizeTeam()
		{
			// Stops a roll already in progress, so only one coroutine rerolls at a time.
			if (randomizerCoroutine != null)
			{
				StopCoroutine(randomizerCoroutine);
			}

			randomizerCoroutine = StartCoroutine(RandomizeCoroutine());
		}

		private IEnumerator RandomizeCoroutine()
		{
			// One reroll of every occupied slot per frame for 10 frames, so the last roll stands.
			// Each reroll raises HeroChanged and rebuilds the team list.
			for (var i = 0; i < RandomizationSteps; i++)
			{
				foreach (var slot in heroSelectionSlots)
				{
					if (slot.IsOccupied)
					{
						slot.RandomHero();
					}
				}
				yield return null;
			}
		}
	}
}
