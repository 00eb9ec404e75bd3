using System;
using System.Collections.Generic;
using Boardgame.BoardEntities;

namespace Boardgame.Testing.Impl
{

	/// <summary>
	/// Will only contain TestCommands, and if present, execute them
	/// </summary>
	public class PieceQueue
	{
		/// <summary>
		/// Tag of the piece the commands act on; it is passed to PrepareNewTest before every
		/// command.
		/// </summary>
		public TestTag.Tag piece;
		private List<PieceTestCommand> commands = new List<PieceTestCommand>();
		private TestTag.Tag executeUntilTag;
		
		public PieceQueue(TestTag.Tag piece)
		{
			this.piece = piece;
		}


		public void AddCommand(PieceTestCommand cmd)
		{
			commands.Add(cmd);
		}


		public void SetExecuteUntilTag(TestTag.Tag tag)
		{
			executeUntilTag = tag;
		}

		public bool HasCommands()
		{
			return commands.Count > 0;
		}

		public void ExecuteTest(TestCaseContext context)
		{
			// Runs only the front command; callers must check HasCommands first or this throws on
			// an empty list.
			var nextCommand = commands[0];

			try
			{
				// Set prefab, flip the active bool if necessary
				context.PrepareNewTest(piece);
				
				nextCommand.Invoke(context.GetTestContext());
				if (AbortIfCriticalErrors(context))
					return;
                
				// A command that asks to be kept stays at the front and runs again on the next
				// call.
				if (!context.ShouldKeepTest())
				{
					commands.RemoveAt(0);
				}
			}
			catch (Exception e)
			{
				if (!AbortIfCriticalErrors(context))
				{
					// Always just remove the test if it's failing on an exception
					commands.RemoveAt(0);
				}

				if (!context.TestHadCriticalErrors())
				{
					context.GetTestContext().CriticalError(e.ToString());
				}
				
			}
		}

		
		/// <summary>
		/// Clearing every command on a critical error makes HasCommands false, so the remaining
		/// steps never run.
		/// </summary>
		private bool AbortIfCriticalErrors(TestCaseContext context)
		{
			if (context.TestHadCriticalErrors())
			{
				commands.Clear();
				return true;
			}
			return false;
		}

	}



}
