using System;

namespace Boardgame.InputActions
{
	/// <summary>
	/// Shared phase state machine for discrete actions: Idle goes to Started, Perform moves to
	/// Active, End returns to Idle; Cancel returns to Idle only from Started.
	/// </summary>
	public class DiscreteInputActionCommonBase
	{
		public float StartTime { get; protected set; }
		public float Progress { get; protected set; }
		public ActionPhase Phase { get; protected set; }
		public bool IsStartedOrActive => Phase == ActionPhase.Started || Phase == ActionPhase.Active;

		/// <summary>
		/// Starts a new input action if possible.
		/// </summary>
		/// <returns>True IFF the action was started.</returns>
		public bool Start()
		{
			// Restarting while Started or Active is refused, so StartTime and Progress keep the
			// values of the running action.
			if (Phase != ActionPhase.Idle)
				return false;

			Progress     = 0;
			Phase        = ActionPhase.Started;
			// Real time rather than scaled game time, so StartTime keeps advancing while the game
			// is paused.
			StartTime    = UnityEngine.Time.realtimeSinceStartup;

			started?.Invoke();

			return true;
		}

		public event Action started;

		/// <summary>
		/// Updates the progress of an input action.
		/// </summary>
		/// <returns>True IFF the progress was updated.</returns>
		public bool UpdateProgress(float newReadiness)
		{
			// Progress only rises; an equal or lower value is ignored and raises no
			// readinessUpdated event, so 0.5 followed by 0.4 leaves 0.5.
			if (newReadiness <= Progress)
				return false;

			Progress = newReadiness;
			readinessUpdated?.Invoke(newReadiness);

			return true;
		}

		public event Action<float> readinessUpdated;

		/// <summary>
		/// Cancels an input action if started.
		/// </summary>
		/// <returns>Always true.</returns>
		public bool Cancel()
		{
			// An Active action cannot be canceled, only ended; Cancel still returns true, so
			// callers cannot tell a no-op apart.
			if (Phase != ActionPhase.Started)
				return true;

			Phase  = ActionPhase.Idle;
			canceled?.Invoke();

			return true;
		}

		public event Action canceled;

		/// <summary>
		/// Ends an input action iff it is active.
		/// </summary>
		/// <returns>True IFF the action is successfully ended.</returns>
		public bool End()
		{
			// Only an Active action can end; a Started action that was never performed has to be
			// canceled instead.
			if (Phase != ActionPhase.Active)
				return false;

			Phase = ActionPhase.Idle;
			ended?.Invoke();

			return true;
		}

		public event Action ended;
	}

	/// <summary>
	/// A typed discrete input action is an input action whose form is typed, and will fire
	/// once started when 'perform' is called.
	/// Examples of a discrete typed input action would be an on/off battle position toggle, a discrete card selection,
	/// a button press, etc.
	/// </summary>
	public class DiscreteInputAction<TValue> : DiscreteInputActionCommonBase
	{
		/// <summary>
		/// Performs an input action if started or active.
		/// </summary>
		/// <returns>Always false.</returns>
		public bool Perform(in TValue input)
		{
			// Perform may fire repeatedly while Active, raising performed each time without a new
			// Start.
			if (Phase != ActionPhase.Started && Phase != ActionPhase.Active)
				return false;

			// Performing pins progress to full, so any later UpdateProgress call is ignored until
			// the next Start.
			Progress = 1;
			Phase    = ActionPhase.Active;

			performed?.Invoke(input);
			return false;
		}

		public event Action<TValue> performed;

		/// <summary>
		/// Starts, performs, and ends an input action.
		/// </summary>
		/// <returns>True IFF the action is successfully performed.</returns>
		public bool Oneshot(in TValue input)
		{
			// Runs the whole cycle and fires started, performed and ended in that order, but only
			// from Idle.
			if (Phase != ActionPhase.Idle)
				return false;

			Start();
			Perform(input);
			End();

			return true;
		}
	}

	/// <summary>
	/// Value-less variant with the same phase rules as the typed action.
	/// </summary>
	public class DiscreteInputAction : DiscreteInputActionCommonBase
	{
		/// <summary>
		/// Performs an input action if started or active.
		/// </summary>
		/// <returns>Always false.</returns>
		public bool Perform()
		{
			if (Phase != ActionPhase.Started && Phase != ActionPhase.Active)
				return false;

			Progress = 1;
			Phase    = ActionPhase.Active;

			performed?.Invoke();
			return false;
		}

		public event Action performed;

		/// <summary>
		/// Starts, performs, and ends an input action.
		/// </summary>
		/// <returns>True IFF the action is successfully performed.</returns>
		public bool Oneshot()
		{
			if (Phase != ActionPhase.Idle)
				return false;

			Start();
			Perform();
			End();

			return true;
		}
	}
}
