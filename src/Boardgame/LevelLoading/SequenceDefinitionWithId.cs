/*
 * Serializable labelled entry bundling a game type, game config, control type and an array of
 * sequence definitions.
 */
using System;
using UnityEngine;

namespace Boardgame.LevelLoading
{
    [Serializable]
    public struct SequenceDefinitionWithId
    {
        public string label;
        public LevelSequence.GameType gameType;   // GameType holds information about gameplay rules
        public GameConfigType gameConfig;
        public SequenceDefinition[] sequenceDefinitions;
        public LevelSequence.ControlType controlType;
    }
}
