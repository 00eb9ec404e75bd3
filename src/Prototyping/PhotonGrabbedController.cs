using Boardgame;
using Boardgame.BoardEntities;
using UnityEngine;
using UnityEngine.Serialization;

namespace Prototyping {
    public class PhotonGrabbedController : MonoBehaviour {
        public static PhotonGrabbedController Instance;

        [SerializeField]
        private PhotonGrabbedSerializeView[] photonGrabbedSerializeViews;

        [SerializeField]
        private PhotonDiceView photonDiceView;

        public PhotonGrabbedSerializeView GetPhotonGrabbedSerializeView(int playerSlot, HandId handId) {
            // Players slot is -1 if spectating
            if (playerSlot == -1) {
                // A spectator (slot -1) always shares the first view, which is also player 0's
                // left-hand view.
                return photonGrabbedSerializeViews[0];
            }

            // Check left hand first
            if (handId.HandType == HandType.LaserLeft || handId.HandType == HandType.Left) {
                // Views are laid out two per player slot, left hand at slot*2 and right hand at
                // slot*2+1; slot 1 left hand is index 2.
                return photonGrabbedSerializeViews[playerSlot * 2];
            }

            // Check right hand next
            if (handId.HandType == HandType.LaserRight || handId.HandType == HandType.Right) {
                return photonGrabbedSerializeViews[playerSlot * 2 + 1];
            }

            // Something went wrong, all non-editor builds will have either a laser/normal hand
            return photonGrabbedSerializeViews[playerSlot * 2];
        }

        public PhotonDiceView GetPhotonDiceView() {
            return photonDiceView;
        }

        public void Awake() {
            // The first instance to wake keeps the static slot; later ones leave it alone.
            if (Instance != null) return;
            Instance = this;
        }

        public void OnDestroy() {
            // Clears the static slot only when this object is the registered instance.
            if (Instance == this) Instance = null;
        }
    }
}
