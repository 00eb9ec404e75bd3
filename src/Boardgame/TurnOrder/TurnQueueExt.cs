/*
 * Lets foreach run directly over any ITurnQueue, yielding each node's piece in TurnList order. It
 * does this through a struct enumerator that wraps List's own, so no enumerator object is
 * allocated.
 */
using System.Collections;
using System.Collections.Generic;

namespace Boardgame.TurnOrder
{
    using System;
    using Data;
    using BoardEntities;

    public static class TurnQueueExt
    {
        public struct Enumerator : IEnumerator<Piece>
        {
            public Enumerator(List<TurnNode>.Enumerator enumerator)
            {
                this.enumerator = enumerator;
            }

            public Piece Current => enumerator.Current?.piece;

			public bool MoveNext() => enumerator.MoveNext();
			Piece IEnumerator<Piece>.Current => Current;
            object IEnumerator.Current => Current;
            bool IEnumerator.MoveNext() => this.MoveNext();
            void IEnumerator.Reset() => throw new NotSupportedException();
            void IDisposable.Dispose() => this.enumerator.Dispose();

            /// <summary>
            /// Not readonly, so MoveNext advances this stored enumerator rather than a temporary
            /// copy.
            /// </summary>
            private List<TurnNode>.Enumerator enumerator;
        }

        public static Enumerator GetEnumerator(this ITurnQueue turnQueue)
        {
            return new Enumerator(turnQueue.TurnList.GetEnumerator());
        }
    }
}
