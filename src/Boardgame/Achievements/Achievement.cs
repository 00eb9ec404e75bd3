/*
 * Runtime state of one achievement: its fixed definition, the scope it is counted over, an
 * optional obtainability lock scope, current progress and whether it is achieved. It also carries
 * the event types that trigger it and one handler per event type. Each handler takes the bundled
 * parameters struct and returns a HandlerAction.
 */
using System;
using System.Collections.Generic;
using Boardgame.Data;
using Boardgame.SerializableEvents;
using UnityEngine;


namespace Boardgame.Achievements
{
	public class Achievement
	{
		public readonly AchievementDefinition Definition;
		public readonly AchievementScope.Scope scope;
		public readonly AchievementScope.Scope? obtainabilityLockScope;
		public int currentProgress { get; private set; }
		public bool achieved { get; private set; }
		
		public List<SerializableEvent.Type> triggerSerializableEvents { get; }
		public Dictionary<SerializableEvent.Type, SerializableEventHandler> serializableEventHandler { get; }
		


		public Achievement(
			AchievementDefinition definition,
			AchievementScope.Scope scope,
			AchievementScope.Scope? obtainabilityLockScope,
			List<SerializableEvent.Type> triggerSerializableEvents,
			Dictionary<SerializableEvent.Type, SerializableEventHandler> serializableEventHandler
		)
		{
			Definition = definition;

			this.scope = scope;
			this.obtainabilityLockScope = obtainabilityLockScope;
		
			this.triggerSerializableEvents = triggerSerializableEvents;
			this.serializableEventHandler = serializableEventHandler;
		}


		public void AddProgress(int amount)
		{
			// Progress is capped at the target: with a target of 10, progress 8 plus 5 gives 10.
			// Negative amounts are not blocked and lower the progress.
			currentProgress = Math.Min(currentProgress + amount, Definition.TargetProgress);
		}

		public void SetProgress(int progress)
		{
			// Sets progress directly, without the cap; the Steam module uses this to sync stored
			// stats.
			currentProgress = progress;
		}

		public void SetAchieved(bool achieved)
		{
			if (this.achieved == achieved)
			{
				return;
			}

			this.achieved = achieved;
		}

		public override string ToString()
		{
			return Definition.ToString();
		}
		
		public struct SerializableEventHandlerParameters
		{
			public AchievementContext context;
			public Achievement achievement;
			public SerializableEvent serializableEvent;
			public AchievementState achievementState;

			public SerializableEventHandlerParameters(
				AchievementContext context,
				Achievement achievement,
				SerializableEvent serializableEvent,
				AchievementState achievementState)
			{
				this.context = context;
				this.achievement = achievement;
				this.serializableEvent = serializableEvent;
				this.achievementState = achievementState;
			}
		}

		

		public delegate HandlerAction SerializableEventHandler(SerializableEventHandlerParameters parameters);
		
	}
}
