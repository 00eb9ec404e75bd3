/*
 * Serializable list of sequence definitions keyed by game type, each entry also carrying the game
 * config type that goes with it.
 */
using System;
using UnityEngine;

namespace Boardgame.LevelLoading
{
	[Serializable]
	public class SequenceDefinitionList
	{
		[SerializeField] public SequenceDefinitionWithId[] sequenceDefinitionById;
		/// <summary>
		/// Linear search returning the first entry whose game type matches; with no match,
		/// gameConfig is set to None and an exception is thrown.
		/// </summary>
		public SequenceDefinition[] GetSequenceFromId(LevelSequence.GameType gameType, out GameConfigType gameConfig)
		{
			for (int i = 0; i < sequenceDefinitionById.Length; i++)
			{
				if (sequenceDefinitionById[i].gameType == gameType)
				{
					gameConfig = sequenceDefinitionById[i].gameConfig;
					return sequenceDefinitionById[i].sequenceDefinitions;
				}
			}
			gameConfig = GameConfigType.None;
			throw new System.Exception("Could not find sequence definition for type " + gameType);
		}
	}
}
