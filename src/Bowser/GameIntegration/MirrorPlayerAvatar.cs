/*
 * Builds a local, unnetworked clone of the player's avatar inside the mirrored room, then on each
 * Tick copies the head and hand poses and the chest customization onto it. The clone's root is
 * placed once, by taking the avatar's position and rotation relative to the room and applying them
 * under the mirrored room; afterwards only the head and hands follow. Destroy removes the clone.
 */
using Bowser.Core;
using Fidelity.UnityMisc;
using UnityEngine;

namespace Bowser.GameIntegration
{
    public class MirrorPlayerAvatar
    {
        PlayerData mirrorPlayerData;
        
        readonly PlayerData avatarToMirror;

        public MirrorPlayerAvatar(Transform room, Transform roomMirrored, PlayerData avatarToMirror)
        {
            this.avatarToMirror = avatarToMirror;

            // The clone copies the whole avatar object, so the steps below switch off its
            // networking, voice recording, name plate and colliders.
            var mirrorClone = Object.Instantiate(avatarToMirror.gameObject);

            // The clone's PlayerData, looked up on the cloned object.
            mirrorPlayerData = Find.ComponentOnGameObject<PlayerData>(this, mirrorClone);

            mirrorPlayerData.isNetworked = false;
            mirrorPlayerData.recorder.StopRecording();

            var brivedorVisualsData = (BowserMotherbrainAvatarVisualsData) mirrorPlayerData.visualsData;
            brivedorVisualsData.namePlateParent.SetActive(false);

            foreach (var collider in mirrorPlayerData.GetComponentsInChildren<Collider>())
            {
                collider.enabled = false;
            }

            var clonedAvatarTransform = mirrorPlayerData.transform;
            clonedAvatarTransform.SetParent(roomMirrored, true);
            clonedAvatarTransform.localScale = Vector3.one;
            // Example: an avatar 2 units along the room's forward axis puts the clone 2 units
            // along the mirrored room's forward axis.
            clonedAvatarTransform.localPosition = room.InverseTransformPoint(avatarToMirror.transform.position);
            // Rotation relative to the room, reapplied under the mirrored room.
            clonedAvatarTransform.localRotation = Quaternion.Inverse(room.rotation) * avatarToMirror.transform.rotation;

            // A fresh visuals instance built on the clone's visuals data; Tick casts
            // visualsInstance back to this type.
            var materialCustomizationInstance = new BowserMotherbrainAvatarVisuals(brivedorVisualsData, null, false);
            materialCustomizationInstance.EnableHeadRenderingOnLocalCamera();
            mirrorPlayerData.visualsInstance = materialCustomizationInstance;
        }

        public void Tick()
        {
            // Local positions and rotations are copied, so head and hands match relative to the
            // avatar root; the clone's root itself is not moved.
            mirrorPlayerData.rightHandReferences.transform.localPosition = avatarToMirror.rightHandReferences.transform.localPosition;
            mirrorPlayerData.leftHandReferences.transform.localPosition = avatarToMirror.leftHandReferences.transform.localPosition;
            mirrorPlayerData.avatarHead.localPosition = avatarToMirror.avatarHead.localPosition;
            
            mirrorPlayerData.rightHandReferences.transform.localRotation = avatarToMirror.rightHandReferences.transform.localRotation;
            mirrorPlayerData.leftHandReferences.transform.localRotation = avatarToMirror.leftHandReferences.transform.localRotation;
            mirrorPlayerData.avatarHead.localRotation = avatarToMirror.avatarHead.localRotation;

            var avatarCustomization = (BowserMotherbrainAvatarVisualsData) avatarToMirror.visualsData;
            var mirrorCustomization = (BowserMotherbrainAvatarVisuals) mirrorPlayerData.visualsInstance;
            
            // Copied every tick, so body, colour and material picks made during the visit show up
            // on the clone.
            mirrorCustomization.UpdateBodyVisuals(avatarCustomization.chestCustomizationBody);
            mirrorCustomization.UpdateColorVisuals(avatarCustomization.chestCustomizationColor);
            mirrorCustomization.UpdateMaterialVisuals(avatarCustomization.chestCustomizationMaterial);
            mirrorCustomization.Tick();
        }
        
        public void Destroy()
        {
            Object.Destroy(mirrorPlayerData.gameObject);
        }
    }
}
