/*
 * Declares the abstract MonoBehaviour a non-VR trade card slot must implement, so its owner can
 * set it up, show a requested card, tell it when a valid card starts dragging or none is held,
 * hit-test it at a screen position, and tick it every frame.
 */
using Boardgame.Cards;
using Boardgame.Networking;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace Boardgame.NonVR.Ui
{
    public abstract class INonVrTradeCardSlot : MonoBehaviour
    {
        public abstract void Initialize();
        public abstract void SetRequestedCard(CardUIModel cardUIModel);
        public abstract void OnValidCardStartDragging();

        public abstract void OnNoValidCardHeld(bool preservePreview = false);

        public abstract bool DetectCursorOverSlot(Vector3 screenPosition);

        public abstract void Tick();
    }
}
