/*
 * Drives a networked avatar's look: name and rank tags, mask and glove cosmetics from the player's
 * host-game customizations, chest body, color and material, speaking icons, visibility, and the
 * two hand-gesture components. Chest choices flow from the Set methods, which clamp and save to
 * PlayerPrefs, into the Update methods, which store the applied index in the shared data object.
 * OnPhotonSerializeView sends those stored indices from the owner and feeds received ones through
 * the same Update methods, followed by each hand's gesture data. The constructor registers with
 * the observable proxy, and Stop removes that registration.
 */
using System;
using Bowser.Core;
using Bowser.Menus;
using Photon.Pun;
using Photon.Voice.PUN;
using Photon.Voice.Unity;
using UnityEngine;

namespace Bowser.GameIntegration
{
    public class BowserMotherbrainAvatarVisuals : IBowserAvatarVisuals, ITalkingPlayerIconDisplay, IHideable, MotherbrainPhotoCamera.PhotoCameraEnabledAvatar, IPunObservable
    {
        private BowserMotherbrainAvatarVisualsData data = null;
        private PlayerManager playerManager = null;
        private MaterialPropertyBlock materialPropertyBlock = null;

        /// <summary>
        /// Cached shader property ID, so the tint color is set without a string lookup each time.
        /// </summary>
        private static readonly int materialColor = Shader.PropertyToID("_TintColor");

        const string HIDDEN_FROM_LOCAL_CAMERA_LAYER = "Water";
        const string VISIBLE_FROM_LOCAL_CAMERA_LAYER = "Default";

        // PlayerPrefs keys for persisted customization options
        private const string AVATAR_BODY_CUSTOMIZATION_KEY = "BowserCustomBodyOption";
        private const string AVATAR_COLOR_CUSTOMIZATION_KEY = "BowserCustomColorOption";
        private const string AVATAR_MATERIAL_CUSTOMIZATION_KEY = "BowserCustomMaterialOption";

        public BowserMotherbrainAvatarVisuals(BowserMotherbrainAvatarVisualsData data, PlayerManager playerManager, bool networked)
        {
            this.data = data;
            this.playerManager = playerManager;
            // The left hand is set up with isLeft true and the right with false. This picks which
            // controller each hand reads locally.
            data.bowserHandGestureLeft.Setup(true, networked);
            data.bowserHandGestureRight.Setup(false, networked);
            materialPropertyBlock = new MaterialPropertyBlock();
            data.observableProxy.AddTarget(this);
        }

        public void OnAvatarInstantiated()
        {
            // The owner's actor number selects the name, rank and host-game cosmetics. Each tag
            // and its photo-camera copy get the same text.
            int ownerActorNr = data.photonView.OwnerActorNr;
            data.nameTag.text = data.nameTagPhotoCamera.text = playerManager.GetPlayerName(ownerActorNr);
            data.rankTag.text = data.rankTagPhotoCamera.text = playerManager.GetPlayerRank(ownerActorNr).ToString();
            SetHostGameAvatarCustomizationOptions(playerManager.GetPlayerCustomizations(ownerActorNr));

            // The following behaviours are only needed when visualizing the avatar of a remote player in-game.
            // i.e. we don't want to spawn a new name tag for ourselves, for example.
            var isLocalPlayer = IsLocalPlayer();
            // The local player, or any avatar when offline (see IsLocalPlayer), puts the mask on
            // the layer named as hidden from the local camera and hides its name plate. Remote
            // avatars get the visible layer and a name plate.
            if (isLocalPlayer)
            {
                data.maskRenderer.gameObject.layer = LayerMask.NameToLayer(HIDDEN_FROM_LOCAL_CAMERA_LAYER);
            }
            else
            {
                data.maskRenderer.gameObject.layer = LayerMask.NameToLayer(VISIBLE_FROM_LOCAL_CAMERA_LAYER);
            }
            data.namePlateParent.SetActive(!isLocalPlayer);

            // Applies the chest choices stored in this device's PlayerPrefs. Each Set call clamps,
            // re-saves and applies, so a randomly drawn default color or material becomes
            // persisted here.
            SetPlayerBodyCustomization(GetPlayerBodyCustomization());
            SetPlayerColorCustomization(GetPlayerColorCustomization());
            SetPlayerMaterialCustomization(GetPlayerMaterialCustomization());
        }

        public void OnAvatarReturnedToPool()
        {
        }

        public int GetPlayerBodyCustomization()
        {
            // Falls back to the configured start body when nothing is saved.
            return PlayerPrefs.GetInt(AVATAR_BODY_CUSTOMIZATION_KEY, data.customizationOptions.startBodyIndex);
        }
        
        public int GetPlayerColorCustomization()
        {
            // With no saved key, a new random index in [0, colors.Length) is drawn on every call,
            // so repeated calls can differ until SetPlayerColorCustomization stores one.
            return PlayerPrefs.GetInt(AVATAR_COLOR_CUSTOMIZATION_KEY, UnityEngine.Random.Range(0, data.customizationOptions.colors.Length));
        }
        
        public int GetPlayerMaterialCustomization()
        {
            return PlayerPrefs.GetInt(AVATAR_MATERIAL_CUSTOMIZATION_KEY, UnityEngine.Random.Range(0, data.customizationOptions.materials.Length));
        }

        public void SetPlayerBodyCustomization(int optionIndex)
        {
            // Clamping keeps the saved value in range. With 3 bodies, 5 becomes 2 and -1 becomes
            // 0.
            optionIndex = Mathf.Clamp(optionIndex, 0, data.customizationOptions.bodies.Length - 1);
            PlayerPrefs.SetInt(AVATAR_BODY_CUSTOMIZATION_KEY, optionIndex);
            // this could be called from settings, so save it now.
            PlayerPrefs.Save(); 
            UpdateBodyVisuals(optionIndex);
        }

        // call when the customization is set so we all see it
        public void SetPlayerColorCustomization(int optionIndex)
        {
            optionIndex = Mathf.Clamp(optionIndex, 0, data.customizationOptions.colors.Length - 1);
            PlayerPrefs.SetInt(AVATAR_COLOR_CUSTOMIZATION_KEY, optionIndex);
            // this could be called from settings, so save it now.
            PlayerPrefs.Save(); 
            UpdateColorVisuals(optionIndex);
        }

        public void SetPlayerMaterialCustomization(int optionIndex)
        {
            optionIndex = Mathf.Clamp(optionIndex, 0, data.customizationOptions.materials.Length - 1);
            PlayerPrefs.SetInt(AVATAR_MATERIAL_CUSTOMIZATION_KEY, optionIndex);
            // this could be called from settings, so save it now.
            PlayerPrefs.Save(); 
            UpdateMaterialVisuals(optionIndex);
        }

        /// <summary>
        /// Element 0 is the mask and element 1 the glove, and any missing entry defaults to index
        /// 0. A null or empty array gives mask 0 and glove 0; a one-element array sets only the
        /// mask.
        /// </summary>
        private void SetHostGameAvatarCustomizationOptions(int[] hostGameAvatarCustomization)
        {
            int bowserMask = 0;
            int bowserGlove = 0;

            if (hostGameAvatarCustomization != null)
            {
                if (hostGameAvatarCustomization.Length >= 1)
                    bowserMask = hostGameAvatarCustomization[0];
                if (hostGameAvatarCustomization.Length >= 2)
                    bowserGlove = hostGameAvatarCustomization[1];
            }

            SetMaskCustomization((DataKeys.MaskCosmetic)bowserMask);
            SetGloveCosmetic((DataKeys.GloveCosmetic)bowserGlove);
        }

        public void SetMaskCustomization(DataKeys.MaskCosmetic selectedMask)
        {
            // Offsets are applied before the skin lookup, so they change even when no registry
            // entry matches the mask.
            data.headTransform.localPosition = data.maskCosmeticOffsetConfig.GetMaskOffset(selectedMask);

            // also set name plate and photo camera offsets
            Vector3 nameOffsetDueToMask = data.maskCosmeticOffsetConfig.GetNameOffsetDueToMask(selectedMask);
            data.namePlateParent.transform.localPosition = nameOffsetDueToMask;
            data.nameTagPhotoCameraParent.transform.localPosition = nameOffsetDueToMask;

            // The first registry entry with a matching ID wins. With no match, the mask's material
            // and mesh keep their current values.
            foreach (var skin in CosmeticsRegistry.Instance.maskSkinMap)
            {
                if (skin.cosmeticID == selectedMask)
                {
                    MaskSkinSwap maskSkinSwap = skin.maskPrefab.GetComponent<MaskSkinSwap>();
                    data.maskRenderer.sharedMaterial = maskSkinSwap.maskMaterial;
                    data.maskMeshFilter.mesh = maskSkinSwap.renderReferences.maskMeshFilterLOD0.sharedMesh;
                    return;
                }
            }
            return;
        }

        public void SetGloveCosmetic(DataKeys.GloveCosmetic gloveCosmeticID)
        {
            // Uses the same first-match search as the mask. Each glove takes its material and LOD0
            // mesh from its own prefab's GloveSkinSwap, and with no match both stay unchanged.
            foreach (var skin in CosmeticsRegistry.Instance.gloveSkinMap)
            {
                if (skin.cosmeticID == gloveCosmeticID)
                {
                    GloveSkinSwap leftGloveSkin = skin.leftGlovePrefab.GetComponent<GloveSkinSwap>();
                    data.leftGloveRenderer.sharedMaterial = leftGloveSkin.gloveMaterial;
                    data.leftGloveRenderer.sharedMesh = leftGloveSkin.gloveLOD0;
                    
                    GloveSkinSwap rightGloveSkin = skin.rightGlovePrefab.GetComponent<GloveSkinSwap>();
                    data.rightGloveRenderer.sharedMaterial = rightGloveSkin.gloveMaterial;
                    data.rightGloveRenderer.sharedMesh = rightGloveSkin.gloveLOD0;
                    return;
                }
            }
            return;
        }

        public void Tick()
        {
            data.bowserHandGestureLeft.Tick();
            data.bowserHandGestureRight.Tick();
        }

        private bool IsLocalPlayer()
        {
            // With no current room (offline), the avatar counts as local. Otherwise, ownership of
            // the photon view decides.
            return PhotonNetwork.CurrentRoom == null || data.photonView.IsMine;
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            // Writing and reading must keep the same order: body, color and material as ints, then
            // the left hand's and the right hand's gesture data.
            if (stream.IsWriting)
            {
                // These are the indices last applied by the Update methods, so an owner that never
                // applied one sends -1.
                stream.SendNext(data.chestCustomizationBody);
                stream.SendNext(data.chestCustomizationColor);
                stream.SendNext(data.chestCustomizationMaterial);
            }
            else
            {
                // Received values go through the Update methods. Those drop out-of-range indices
                // such as -1 and skip work when the index is unchanged.
                int bodyCustomization = (int)stream.ReceiveNext();
                UpdateBodyVisuals(bodyCustomization);
                int colorCustomization = (int)stream.ReceiveNext();
                UpdateColorVisuals(colorCustomization);
                int materialCustomization = (int)stream.ReceiveNext();
                UpdateMaterialVisuals(materialCustomization);
            }

            data.bowserHandGestureLeft.OnPhotonSerializeView(stream);
            data.bowserHandGestureRight.OnPhotonSerializeView(stream);
        }

        public void UpdateBodyVisuals(int chestCustomizationIndex)
        {
            // Out-of-range indices are ignored, and the mesh is only reassigned when the index
            // changes. The first call with 0 applies because the field starts at -1.
            if (chestCustomizationIndex < 0 || chestCustomizationIndex >= data.customizationOptions.bodies.Length)
                return;
            if (chestCustomizationIndex != data.chestCustomizationBody)
            {
                data.chestCustomizationBody = chestCustomizationIndex;
                data.chestMeshFilter.mesh = data.customizationOptions.bodies[chestCustomizationIndex];
            }
        }

        public void UpdateColorVisuals(int colorCustomizationIndex)
        {
            if (colorCustomizationIndex < 0 || colorCustomizationIndex >= data.customizationOptions.colors.Length)
                return;
            if (colorCustomizationIndex != data.chestCustomizationColor)
            {
                data.chestCustomizationColor = colorCustomizationIndex;

                var chestColor = data.customizationOptions.colors[colorCustomizationIndex];
                // Reading the block first keeps any other properties already set on the renderer,
                // and only the tint is overwritten. One block is reused per instance.
                data.chestRenderer.GetPropertyBlock(materialPropertyBlock);
                materialPropertyBlock.SetColor(materialColor, chestColor);
                data.chestRenderer.SetPropertyBlock(materialPropertyBlock);
            }
        }

        public void UpdateMaterialVisuals(int materialCustomizationIndex)
        {
            if (materialCustomizationIndex < 0 || materialCustomizationIndex >= data.customizationOptions.materials.Length)
                return;
            if (materialCustomizationIndex != data.chestCustomizationMaterial)
            {
                data.chestCustomizationMaterial = materialCustomizationIndex;

                var chestColorMaterial = data.customizationOptions.materials[materialCustomizationIndex];
                // Swaps the shared material asset. The tint from UpdateColorVisuals is held in the
                // renderer's property block, not in the material.
                data.chestRenderer.sharedMaterial = chestColorMaterial;
            }
        }
        public void SetMutedIconActive(bool muted)
        {
            data.mutedIcon.enabled = muted;
        }

        public void SetTitle(string title, bool titleVisible)
        {
        }

        public void SetTalkingIconActive(bool isTalking)
        {
            data.talkingIcon.enabled = isTalking;
        }

        public void SetHandPose(bool isLeft, HandPoseDefinition handPose)
        {
	        if (isLeft)
                data.bowserHandGestureLeft.SetHandPose(handPose);
	        else
		        data.bowserHandGestureRight.SetHandPose(handPose);
        }

        public void SetBlendHandPose(bool isLeft, HandPoseDefinition handPose, float value)
        {
	        if (isLeft)
                data.bowserHandGestureLeft.SetBlendHandPose(handPose, value);
	        else
		        data.bowserHandGestureRight.SetBlendHandPose(handPose, value);
        }

        public void EnableHeadRenderingOnLocalCamera()
        {
            // Moves the mask to the layer named as visible, undoing the hidden layer the local
            // player gets in OnAvatarInstantiated.
            data.maskRenderer.gameObject.layer = LayerMask.NameToLayer(VISIBLE_FROM_LOCAL_CAMERA_LAYER);
        }

        public static void DebugSwapBody(PlayerData playerData)
        {
            var visuals = ((BowserMotherbrainAvatarVisuals)playerData.visualsInstance);
            var data = visuals.data;
            // The body index wraps around. With 3 bodies, index 2 goes to 0, and -1 (never
            // applied) also goes to 0.
            int newBodyIndex = (data.chestCustomizationBody + 1) % data.customizationOptions.bodies.Length;
            visuals.SetPlayerBodyCustomization(newBodyIndex);
            visuals.UpdateBodyVisuals(newBodyIndex);
        }

        public FaceLocalPlayer GetNameTagToRotate()
        {
            return data.nameTagToRotate;
        }

        public void SetTitle(string title)
        {
        }

        public void Stop()
        {
            // In editor if quitting, host parent was destroyed (it's skipped in shutdown). 
            if (data?.observableProxy != null)
            {
                data.observableProxy.RemoveTarget(this);
            }
        }
        /// <summary>
        /// Reports the hand's pinch value as finger bend: the trigger reading locally, or the
        /// smoothed received value remotely.
        /// </summary>
        float MotherbrainPhotoCamera.PhotoCameraEnabledAvatar.GetAvatarIndexFingerBend(bool isLeft)
        {
            if (!isLeft)
            {
                return data.bowserHandGestureRight.PinchValue;
            }

            return data.bowserHandGestureLeft.PinchValue;
        }

        public void Hide(bool hide)
        {
            // Renderers and colliders follow the flag together. The name plate only comes back for
            // remote avatars, so the local player's plate stays hidden either way.
            bool show = !hide;
            for (int i = 0; i < data.avatarRenderers.Length; i++)
            {
                data.avatarRenderers[i].enabled = show;
            }

            for (int i = 0; i < data.avatarColliders.Length; i++)
            {
                data.avatarColliders[i].enabled = show;
            }

            data.namePlateParent.SetActive(show && !IsLocalPlayer());
        }
    }
}
