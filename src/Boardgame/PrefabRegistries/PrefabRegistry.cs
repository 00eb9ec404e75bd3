/*
 * A scene component that holds inspector-assigned prefabs and configuration assets, reached
 * through a static Instance. Awake registers it and throws if one is already registered; OnDestroy
 * clears the registration. The default spawn holder is kept only as a weak reference to a
 * GameObject.
 */
using UnityEngine;
using Boardgame;
using Fidelity.Singleton;
using System;
using Boardgame.Onboarding;

namespace Boardgame.PrefabRegistries
{
    public class PrefabRegistry : StartupBehaviour
    {
        static PrefabRegistry instance;
        /// <summary>
        /// Read-only property; null before Awake and after OnDestroy.
        /// </summary>
        public static PrefabRegistry Instance { get { return instance; } }

        public GameObject visibleTile;
        
        /// <summary>
        /// Null until DefaultSpawnHolder is assigned.
        /// </summary>
        global::Utils.GameObjectWeakReference defaultSpawnHolder;
        
        void Awake()
        {
            if (instance != null)
            {
                throw new Exception("Duplicated PrefabRegistry found!");
            }
            instance = this;
        }
        void OnDestroy()
        {
            instance = null;
        }
        
        public Transform DefaultSpawnHolder 
        {
            get
            {
                // Returns null when no holder has been set.
                return defaultSpawnHolder?.Transform;
            }
            set
            {
                // Assigning null clears the holder; any other transform is stored through its
                // GameObject.
                defaultSpawnHolder = value == null ? null : new global::Utils.GameObjectWeakReference(value.gameObject);
            }
        }
        
        public GameObject lobbyMenuPrefab;
        public GameObject merchantTradeUIPrefab;
        public GameObject sellswordInteractionUIPrefab;
        
        public GameObject beggarInteractionUIPrefab;
        public GameObject villagerInteractionUIPrefab;
        
        public GameObject loreDispenserInteractionUIPrefab;

        public GameObject EndTurnCameraOverlayPrefab;

        public GameObject characterSelection;

        public GameObject CardShopGUI;
        public GameObject nonVRcardPrefab;

        public GameObject cardHandViewPrefab;
        public GameObject handMenuViewPrefab;

        public InputControllersSettings inputControllersSettings;
        
        public GameObject reconnectMenuPrefab;
        public GameObject desertBossFakeDeathSequenceTimeline;

        public HelpPageGroupConfig helpPageGroupConfig;

        // Onboarding images for help messages
        public OnboardingCompositeImageAsset onboardingImages;
        public GameObject cancelControllerGUI;
        public GameObject nonVRCancelControllerGUI;
        public GameObject handTrackingPrefab;

        /// <summary>
        /// Both startup overrides are empty; this component needs no setup beyond Awake.
        /// </summary>
        public override void InternalSetup()
        {
        }
        public override void Init()
        {
        }
    }
}
