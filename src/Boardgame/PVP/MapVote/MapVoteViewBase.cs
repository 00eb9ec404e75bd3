/*
 * Contract between MapVoteController and a platform view: the controller assigns the two callbacks
 * and calls the four abstract methods.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Boardgame.PVP.MapVote
{
    /// <summary>
    /// A base class for the map vote view.
    /// </summary>
    public abstract class MapVoteViewBase : MonoBehaviour
    {
        /// <summary>
        /// Views invoke this with the clicked level; the random option uses onRandomChosen instead.
        /// </summary>
        public Action<LevelDefinition> onLevelChosen;
        public Action onRandomChosen;

        public abstract void Show(List<LevelDefinition> levels);
        public abstract void Hide();
        public abstract void ShowVoteProgress(List<(PlayerId, LevelDefinition?)> playersMapChoices);
        public abstract void ShowVoteResult(PlayerId voteWinner, LevelDefinition level, bool wasRandom);
    }
}
