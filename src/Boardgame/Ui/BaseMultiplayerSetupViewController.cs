/*
 * Base for multiplayer setup screens. Subclasses must wire adventure selection, while the
 * control-type hooks do nothing unless overridden. InjectContext stores the game context for
 * subclasses to use. IsDisallowedInDemo allows every game type, and IsSubPageOpen reports no open
 * sub page.
 */
using System;
using Fidelity.Localization;
using Boardgame.PlayerData;
using UnityEngine;
using Fidelity.Telemetry;

namespace Boardgame.Ui
{
	public abstract class BaseMultiplayerSetupViewController : MonoBehaviour
	{
		protected GameContext gameContext;

		public abstract void SetAdventureSelectedCallback(Action<LevelSequence.GameType> adventureSelectedCallback);
		public abstract void SetSelectedAdventureType(LevelSequence.GameType gameType);
		
		public virtual void InjectContext(GameContext gameContext)
		{
			this.gameContext = gameContext;
		}
		
		public virtual void SetControlTypeSelectedCallback(Action<LevelSequence.ControlType> controlTypeSelectedCallback)
		{
			
		}
		
		public virtual void SetSelectedControlType(LevelSequence.ControlType controlType)
		{

		}

		protected bool IsDisallowedInDemo(LevelSequence.GameType gameType)
		{
			return false;
		}
		
		public virtual bool IsSubPageOpen()
		{
			return false;
		}
	}
	
	

}
