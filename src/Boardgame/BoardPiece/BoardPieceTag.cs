using UnityEngine;

namespace Boardgame.BoardPiece {
public class BoardPieceTag : MonoBehaviour
    {
        public Tags tag;
        
        public enum Tags
        {
            CharacterHeightMarker,
            IndicatorPlaceholder,
            WobbleAnimator,
            AttackAnimator,
            /// <summary>
            /// Explicit values leave 4 and 12 to 14 unused; each following member counts up, so
            /// HandTrackingCollider is 25. Unity serializes enum fields by number, so shifting
            /// these values retags existing assets.
            /// </summary>
            ParticleSystemAttack = 5,
            ParticleSystemCrit,
            BodyRenderer,
            InteractableAnimator,
            InteractableConsumable,
            CharacterMidMarker,
            CharacterShootMarker,
            RightHand = 15,
            LeftHand,
            Head,
            HeroFigure,
            Baseplate,
            Trail,
            DisableOnGrabCopy,
            TeamColoredMaterial,
            Weapon,
            DisableOnGhostVisuals,
            HandTrackingCollider,
        }
    }
}
