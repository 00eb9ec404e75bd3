/*
 * Lists the scopes an achievement can be counted over and maps five of them to the event that ends
 * that scope; Event, TrainingArea and Room have no entry, so lookups for them must handle a
 * missing key.
 */
using System.Collections.Generic;
using Boardgame.SerializableEvents;

namespace Boardgame.Achievements
{
	public class AchievementScope
	{
		public enum Scope
		{
			Event=0,
			Action,
			Turn,
			Round,
			Floor,
			Adventure,
			TrainingArea,
			Room
		}
		
		public static readonly Dictionary<Scope, SerializableEvent.Type> scopeToSerializableEventType
			= new Dictionary<Scope, SerializableEvent.Type>
			{
				{ Scope.Action, SerializableEvent.Type.EndAction },
				{ Scope.Turn, SerializableEvent.Type.EndTurn },
				{ Scope.Round, SerializableEvent.Type.EndRound },
				{ Scope.Floor, SerializableEvent.Type.EndLevel },
				{ Scope.Adventure, SerializableEvent.Type.EndGame }
			};
		
	}
}
