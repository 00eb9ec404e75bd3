using System;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Cards;
using Boardgame.Data;
using UnityEngine;

namespace Boardgame.Cards
{
    /// <summary>
    /// Shared state for draggable cards; the owner supplies the zone checks, the trashable test,
    /// cardInHand and gameContext before a drag.
    /// </summary>
    public abstract class GrabbableActionableCardBase : MonoBehaviour
    {
        public Func<bool> isInPutBackRange;
        public Func<bool> isInSellRange;
        public Func<bool> isInTradeRange;
        public Func<bool> isInTrashRange;
        public Func<Card, bool> isTrashable;

        public Card cardInHand;
        public GameContext gameContext;

        /// <summary>
        /// Starts enabled; cleared by DisableInteractionIndication.
        /// </summary>
        protected bool interactionIndicatorsEnabled = true;
        protected bool isGrabbing;

        public OnCardReleasedDelegate OnCardReleasedCallback;

        // Subclasses can choose to destroy themselves, and are responsible for
        // doing so. However, we still need to be alerted when this happens
        // so we can react appropriately
        public bool IsDestroyed { get; protected set; } = false;
        public bool IsActive {
            get; set;
        } = false;

        /// <summary>
        /// Shuts off indication of interaction. This means that outlines, effect prefabs, etc will
        /// no longer be displayed to show what is possible to interact with
        /// </summary>
        public virtual void DisableInteractionIndication()
        {
            interactionIndicatorsEnabled = false;
        }

        /// <summary>
        /// Enables indication of interaction. This means that outlines, effect prefabs, etc will
        /// now be displayed to show what is possible to interact with
        /// </summary>
        public virtual void EnableInteractionIndication()
        {
            interactionIndicatorsEnabled = true;
        }

        public bool IsGrabbing() {
            return isGrabbing;
        }

        // Want to make a delegate that returns some info from a card that was dragged somewhere
        // for actionPoints
        public delegate void OnCardReleasedDelegate(DropCardInfo info);

        /// <summary>
        /// toInteractFrom is the piece's footprint the ability acts from; targetTile is the hovered
        /// tile, read even when the drop is invalid.
        /// </summary>
        public struct DropCardInfo
        {
            public TileRect toInteractFrom;
            public IntPoint2D targetTile;
            public bool validDrop;
        }

        public abstract void PrepareGrabbing(int pieceId, Ability ability);
    }
}
