/*
 * Holds the scene and asset references for the hobby shop game state, grouped under Inspector
 * headers by feature: networking and voice, player interaction, rooms and doors, archery, books,
 * camera sharing, the group launch table, NPCs, the retro game box, cosmetics, performance and
 * debug tools. The class has no logic of its own. It extends GameStateData and only exposes these
 * fields so that other code can reach the shop's components through one object.
 */
using Bowser.Core;
using UnityEngine;
using InspectorToolkit;
using Bowser.Voice;

namespace Bowser.GameIntegration
{
    public class GameStateHobbyShopData : GameStateData
    {
        public Transform spawnPoint;

        [Header("Data References")]
        public BowserPhotonPrefabPoolData prefabPoolData;
        public BowserParticlePoolData particlePoolData;
        public Photon.Voice.PUN.PhotonVoiceNetwork photonVoiceNetwork;
        public VoiceRecorderInitializer voiceRecorderInitializer;

        /// <summary>
        /// One entry per object whose visibility is controlled; the Hauntlet game's visibility is
        /// held separately below.
        /// </summary>
        public ObjectVisibilityData[] objectVisibilityData;

        public NetworkHeartbeatManagerData networkHeartbeatManagerData;
        public ComputerData computerData;
        public BoomboxData boomboxData;
        public OutOfBoundsData outOfBoundsData;

        [Header("Player & Interaction")]
        public AvatarHandlerData avatarHandlerData;
        public GrabbablePropHandlerData grabbablePropHandlerData;
        public WristMenuTriggerData leftWristMenuPrefab;
        public WristMenuTriggerData rightWristMenuPrefab;
        public MotherbrainWristMenuTutorialData wristMenuTutorialPrefab;
        public MotherbrainWristMenuTutorialData wristMenuEmoteTutorialPrefab;
        public MotherbrainPlayerMenuData playerMenuPrefab;
        public EmoteWheel.EmoteMenuData emoteMenuPrefab;
        public EmoteWheel.EmoteSpawnerData emoteSpawnerData;

        /// <summary>
        /// AutoFind comes from InspectorToolkit and marks this field, like uiInputModule below, for
        /// that toolkit's handling rather than plain manual assignment.
        /// </summary>
        [AutoFind]
        public Interaction.PointerCollectionData pointerCollectionData;
        public BlockManagerData blockManagerData;
        [AutoFind]
        public Bowser.Interaction.BowserInteractionUIInputModule uiInputModule;

        [Header("Rooms & Doors")]
        public RoomSignData roomSignData;
        public PaintingRoom.PaintingRoomData paintingRoomData;
        public ChangingRoomData changingRoomData;
        public DoorTriggerData hobbyShopExitData;
        public DoorTriggerData hobbyShopChangeRoomData;

        /// <summary>
        /// Archery, books, photo cameras, upload panels, launch modules and NPCs use arrays, one
        /// element per instance placed in the shop.
        /// </summary>
        [Header("Archery")]
        public BowData[] bowData;
        public ArrowHandlerData arrowHandlerData;
        public ArcheryMinigameData archeryMinigameData;

        [Header("Books")]
        public BookData[] booksData;
        public BookContentData bookContentData;

        [Header("Discord & Camera")]
        public Discord.BowserDiscordData discordData;
        public PhotoCamera.PhotoCameraData[] photoCameraData;
        public MotherbrainPhotoCameraData motherbrainPhotoCameraData;
        public UploadPictureUIData[] uploadPictureUIData;

        [Header("Group Launch Table")]
        public GroupLaunchTableData groupLaunchTableData;
        public GroupLaunchModuleData[] groupLaunchModules;

        [Header("NPCs")]
        public NpcData[] npcData;
        public DebIdleSyncerData debIdleSyncerData;

        [Header("Retrobox")]
        public NeoRetroBox.GameData hauntletGameData;
        public ObjectVisibilityData hauntletGameVisibility;
        public RetroBox.RetroBoxJoystickData retroBoxJoystickData;

        /// <summary>
        /// Separate registry objects for Android and PC builds; choosing between them happens
        /// outside this class.
        /// </summary>
        [Header("Demeo Cosmetics")]
        public GameObject androidCosmeticsRegistry;
        public GameObject pcCosmeticsRegistry;

        [Header("Performance")]
        public PerformanceManagerData performanceData;

        /// <summary>
        /// References used only for debugging and testing, such as spawning fake avatars and
        /// stress-testing grabbing and page turning.
        /// </summary>
        [Header("Debug")]
        public Transform fakeAvatarSpawnPoint;
        public GrabSpamDebug grabSpamDebug;
        public BookTurnSpamDebug bookTurnSpamDebug;
    }
}
