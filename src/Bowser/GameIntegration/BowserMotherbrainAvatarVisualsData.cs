/*
 * Inspector-assigned references and settings for a networked avatar's visuals, plus three runtime
 * chest indices that BowserMotherbrainAvatarVisuals reads and writes.
 */
using System;
using Bowser.Core;
using Bowser.Menus;
using TMPro;
using UnityEngine;
using Photon.Pun;

namespace Bowser.GameIntegration
{
    public class BowserMotherbrainAvatarVisualsData : BowserAvatarVisualsData
    {
        [Header("Networking")]
        public PhotonObservableProxy observableProxy;

        [Header("Name Tag")]
        public FaceLocalPlayer nameTagToRotate;

        /// <summary>
        /// The photo-camera name and rank tags receive the same text as the main tags.
        /// </summary>
        public GameObject nameTagPhotoCameraParent;
        public TextMeshPro nameTagPhotoCamera;
        public TextMeshPro rankTagPhotoCamera;
        public Transform[] emoteHandRoots;

        [Header("Gloves")]
        public SkinnedMeshRenderer leftGloveRenderer;

        public SkinnedMeshRenderer rightGloveRenderer;

        [Header("Hand Gestures")]
        public BowserMotherbrainHandGesture bowserHandGestureLeft;

        public BowserMotherbrainHandGesture bowserHandGestureRight;

        [Header("Avatar symbols")]
        public SpriteRenderer mutedIcon;

        public SpriteRenderer talkingIcon;

        [Header("Mask")]
        public MeshRenderer maskRenderer;
        public MeshFilter maskMeshFilter;
        public Transform headTransform;
        /// <summary>
        /// Supplies head and name-plate offsets for each mask cosmetic.
        /// </summary>
        public MaskCosmeticOffsetConfig maskCosmeticOffsetConfig;

        [Header("Chest")]
        public MeshFilter chestMeshFilter;

        public Renderer chestRenderer;
        
        public ChestCustomizationOptions customizationOptions;
        /// <summary>
        /// Not serialized, so each instance starts at -1, meaning nothing applied. The Update
        /// methods treat any other value as the current choice, and the owner sends these values
        /// over the network.
        /// </summary>
        [NonSerialized] public int chestCustomizationBody = -1;
        [NonSerialized] public int chestCustomizationColor = -1;
        [NonSerialized] public int chestCustomizationMaterial = -1;
    }
}
