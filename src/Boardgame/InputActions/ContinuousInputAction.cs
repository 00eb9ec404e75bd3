using System;

namespace Boardgame.InputActions
{
	/// <summary>
	/// A continuous input action is an input action allowing continuous updates
	/// or checks of some typed input state.  Examples of such actions would be
	/// mouse movement, controller button hold etc.
	/// </summary>
	public struct ContinuousInputAction<TValue>
	{
		/// <summary>
		/// Being a struct, a copy carries its own Phase and its own updated subscriber list, so
		/// changes made on a copy do not reach the original.
		/// </summary>
		public ActionPhase Phase { get; private set; }

		public bool Start()
		{
			if (Phase != ActionPhase.Idle)
				return false;

			// Skips Started: a continuous action is Active from the first frame.
			Phase = ActionPhase.Active;
			return true;
		}

		public bool End()
		{
			if (Phase != ActionPhase.Active)
				return false;

			Phase = ActionPhase.Idle;

			return true;
		}

		public bool Update(in TValue input)
		{
			// Input arriving while Idle is dropped and reported with false.
			if (Phase != ActionPhase.Active)
				return false;

			updated?.Invoke(input);
			return true;
		}

		public event Action<TValue> updated;
	}
}
