/*
 * Abstract view contract that BeggarController drives for the beggar trade panel, implemented by a
 * non-VR HUD panel and by a VR component.
 */
using UnityEngine;
using System;
using Fidelity.Localization;
using Utils;

namespace Boardgame {
    public abstract class BeggarInteractionUIBase : MonoBehaviour, INPCView {
        public abstract void Init(GameContext gameContext, Action cancelInteraction, Action finalizeInteraction);
        public abstract void OnInteractionStarted(Beggar beggar, PlayerId currentTradingPlayerId, int textVariant);
        public abstract void OnInteractionProgress(PlayerId currentTradingPlayerId, DataKeys.AbilityKey reward, string[] stringID, bool tradeAccepted);
        public abstract void Hide(bool playAnimation = true);
        public abstract Transform GetCardTradeTransform();
        public abstract void OnVRCameraTilted(float tiltAngle);
        /// <summary>
        /// These default implementations do nothing; the accept and close attempts report false.
        /// </summary>
        public virtual bool TryAccept() { return false; }
        public virtual bool TryClose() { return false; }
        public virtual void SetAcceptButtonHighlight(bool isHighlighted) { }
    }
}
