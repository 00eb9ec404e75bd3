/*
 * Base for skirmish setup screens: OnEnable calls ResetView each time the component is enabled,
 * and heroesSetupUpdated is a delegate field for reporting hero selections.
 */
using System;
using Boardgame.PlayerData;
using UnityEngine;
using Fidelity.Localization;
using Fidelity.Telemetry;

namespace Boardgame.Ui
{
	public abstract class BaseSkirmishSetupViewController : MonoBehaviour
	{
		public Action<CharacterSelectData[]> heroesSetupUpdated;

		protected GameContext gameContext;

		public abstract void ResetView();
		public abstract void SetSelectedSkirmishAdventureType(LevelSequence.GameType gameType);
		public abstract void SetAdventureSelectedCallback(Action<LevelSequence.GameType> adventureSelectedCallback);

		/// <summary>
		/// Pairs a game type with its GameObject; being serializable lets inspector arrays of it be
		/// filled in.
		/// </summary>
		[Serializable] protected struct AdventureLeaf
		{
			public LevelSequence.GameType gameType;
			public GameObject leaf;
		}

		protected virtual void OnEnable()
		{
			ResetView();
		}

		public virtual void InjectContext(GameContext gameContext)
		{
			this.gameContext = gameContext;
		}
	}
}
