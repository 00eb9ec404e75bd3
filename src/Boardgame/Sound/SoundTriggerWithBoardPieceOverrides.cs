/*
 * Chooses the sound trigger for a board piece. GetSoundTrigger scans the override array in order,
 * returns the trigger of the first entry with a matching piece id and otherwise returns the
 * default trigger. Both values are serialized fields that the constructor can also set.
 */
using DataKeys;
using System;
using UnityEngine;

namespace Boardgame.Sound
{
    [Serializable]
    public class SoundTriggerWithBoardPieceOverrides
    {
        [SerializeField]
        private SoundTriggerCollection defaultSoundTrigger;
        [SerializeField]
        private BoardPieceIdSoundTrigger[] overrides;
        public SoundTriggerWithBoardPieceOverrides() { }
        public SoundTriggerWithBoardPieceOverrides(SoundTriggerCollection defaultSoundTrigger, BoardPieceIdSoundTrigger[] overrides = null)
        {
            this.defaultSoundTrigger = defaultSoundTrigger;
            // A null overrides argument leaves the field unassigned, and GetSoundTrigger treats a
            // null array as having no overrides.
            if(overrides != null)
            {
                this.overrides = overrides;
            }
        }

        /// <summary>
        /// When one piece id appears twice, the earlier entry wins.
        /// </summary>
        public SoundTriggerCollection GetSoundTrigger(BoardPieceId boardPieceId)
        {
            if(overrides == null)
            {
                return defaultSoundTrigger;
            }
            foreach(BoardPieceIdSoundTrigger boardPieceIdSoundTrigger in overrides)
            {
                if(boardPieceIdSoundTrigger.pieceId == boardPieceId)
                {
                    return boardPieceIdSoundTrigger.soundTrigger;
                }
            }
            return defaultSoundTrigger;
        }
    }

    [Serializable]
    public class BoardPieceIdSoundTrigger
    {
        public BoardPieceId pieceId;
        public SoundTriggerCollection soundTrigger;

    }
}
