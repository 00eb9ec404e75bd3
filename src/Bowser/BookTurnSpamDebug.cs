/*
 * Inspector settings for a debug component (a ping-pong flag, a TurnSyncMode choice, a list of
 * BookData and an open flag), plus the BookHandler passed to Setup.
 */
using Bowser.Core;
using UnityEngine;

namespace Bowser
{
    public class BookTurnSpamDebug : MonoBehaviour
    {
        public bool pingPong = false;
        public TurnSyncMode bookTurnInSync;
        public BookData[] bookDataList;

        public bool booksOpen = true;

        BookHandler bookHandler = null;
        /// <summary>
        /// bookHandler stays null until Setup is called.
        /// </summary>
        public void Setup(BookHandler bookHandler)
        {
            this.bookHandler = bookHandler;
        }

        public void Tick()
        {
        }

        public enum TurnSyncMode
        {
            InSync,
            OffsetByBookCount,
            Offset1FrameByBookId,
            OffsetNegative1FrameByBookId
        }
    }
}
