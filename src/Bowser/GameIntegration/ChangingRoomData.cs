/*
 * Scene component holding the references ChangingRoom reads: three selectable groups, the exit
 * button, spawn point, room and mirrored room transforms, mirror-verse trigger and the placeholder
 * shown while that trigger is occupied.
 */
using Bowser.Interaction;
using UnityEngine;

namespace Bowser.GameIntegration
{
    public class ChangingRoomData : MonoBehaviour
    {
        public ChangingRoomSelectablesData clothingMaterialSelectables;
        public ChangingRoomSelectablesData clothingColorSelectables;
        public ChangingRoomSelectablesData bodyShapeSelectables;
        public Selectable3D exitChangingRoomSelectable;
        public Transform changingRoomSpawnPoint;
        public Transform changingRoom;
        public Transform changingRoomMirrored;
        public ColliderProxy mirrorVerseCollider;
        public GameObject mirrorPlaceholder;
    }
}
