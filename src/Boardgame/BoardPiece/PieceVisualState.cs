using System;
using Boardgame.BoardEntities;

namespace Boardgame.BoardPiece
{
    /// <summary>
    /// A more succint way to describe what a piece needs to sync on network, what it needs to save when a game is reloaded and
    /// other things related to visual state. It might be handy in the future to store this with each tile as a replacement for some state 
    /// variables. Note that while it would be just fine to set all the visual state here while the board is generated (instead of in their
    /// respective components OnAssembled functions), it is not recommended to do this because of short-circuiting missing references.
    /// </summary>
    public struct PieceVisualState
    {
        /// <summary>
        /// Bit flags. Equality and hashing use only this value.
        /// </summary>
        public PieceVisualStateFlag data;

        /// <summary>
        /// No flag set: the state a piece has before anything changes it.
        /// </summary>
        public static readonly PieceVisualState Default = new PieceVisualState(0);

        public PieceVisualState(PieceVisualStateFlag data)
        {
            this.data = data;
        }
        
        public bool HasFlag(PieceVisualStateFlag flag)
        {
            return data.HasFlag(flag);
        }

        public static bool operator ==(PieceVisualState left, PieceVisualState right)
        {
            return left.data == right.data;
        }

        public static bool operator !=(PieceVisualState left, PieceVisualState right)
        {
            return left.data != right.data;
        }

        public override bool Equals(object obj)
        {
            return obj is PieceVisualState state && data == state.data;
        }
        
        public override int GetHashCode()
        {
            return HashCode.Combine(data);
        }
    }

    /// <summary>
    /// Usually MonoBehaviour component which reacts to changes from the visual state given a place to run this code.
    /// There should only be one implementation of this per type of object (like a new interactable etc.) which needs its
    /// visual state separate from the monobehaviour.
    /// </summary>
    public abstract class PieceVisualStateHandler : UnityEngine.MonoBehaviour, IBoardPieceComponent, IPieceVisualStateHandler
    {
        public abstract void OnAssembled(BoardPieceContext context);

        /// <summary>
        /// Implements code that happens when the state changes. It is only called when the state changes.
        /// </summary>
        public abstract void OnStateUpdated(PieceVisualState pieceVisualState);

        /// <summary>
        /// Implements code that will happen every time a piece pops up into sight
        /// </summary>
        public abstract void Sync(PieceVisualState pieceVisualState);
    }
}
