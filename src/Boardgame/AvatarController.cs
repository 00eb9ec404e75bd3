/*
 * Builds and manages the 3D avatar rigs for each player slot and for the separate lobby avatar,
 * including head, hands, camera holder, tilt pivot, team-chat widgets and Photon views.
 * InternalSetup resolves every rig's child objects by name once, and Init then wires the rigs to
 * game services and subscribes to turn changes. When players join, leave, change turn or switch VR
 * mode, the controller reactivates rigs, reassigns Photon ownership, recolours hands and picks the
 * hand-tracking module the local player uses. Table tilting rotates a per-slot tilt pivot in fixed
 * steps and reparents the basement and bounds to it while tilted. Every tenth Update it fades
 * other players' masks in or out based on where the camera sits relative to their heads.
 */
using System;
using System.Collections.Generic;
using Fidelity;
using Fidelity.UnityMisc;
using Fidelity.VectorExtensions;
using Photon.Pun;
using Prototyping;
using Prototyping.Internals;
using UnityEngine;
using UnityEngine.XR;
using static Fidelity.UnityMisc.Find;
using Debug = UnityEngine.Debug;
using Team = Boardgame.BoardEntities.Team;

namespace Boardgame
{
    /// <summary>
    /// Slot numbers index the avatars array directly, and the lobby slot index is mapped to the
    /// separate lobby rig by GetAvatar; members that read avatars[slot] without going through
    /// GetAvatar only accept real player slots.
    /// </summary>
    public class AvatarController : StartupSingleInstanceBehaviour<AvatarController>
    {
        private const string LOG_TAG = nameof(AvatarController);

        /// <summary>
        /// Per-rig bundle of cached references and state, filled in by SetupAvatarReferences; lobby
        /// rigs leave the hidden-hand, team-chat, anchor, colour-renderer and networked-tracking
        /// fields unset.
        /// </summary>
        [Serializable]
        protected class Avatar
        {
            /// <summary>
            /// Gathered with inactive children included, so views on disabled sub-objects are owned
            /// together with the rest of the rig.
            /// </summary>
            public PhotonView[] photonViews;

            public GameObject root;
            public Transform tiltHolder;
            public GameObject headContainer;
            public GameObject headGfx;
            public GameObject handsHolder;
            public GameObject handLeft;
            public GameObject handRight;

            public GameObject handVisualsLeft;
            public GameObject handVisibleLeft;
            public GameObject handHiddenLeft;
            public GameObject handVisualsRight;
            public GameObject handVisibleRight;
            public GameObject handHiddenRight;

            public Transform lineDrawingLeft;
            public Transform lineDrawingRight;
            public Transform debugMenuHolderLeft;
            public Transform wristWatchHolder;
            public Transform cameraHolder;
            public BoundsCollision boundsCollision;

            public Renderer leftHandColorRenderer;
            public Renderer rightHandColorRenderer;

            public HandTurnIndicator handTurnIndicator;
            public WristTeamChatInfo wristTeamChatInfo;
            public AvatarTeamChatInfo avatarTeamChatInfo;
            public AvatarHUDTeamChatInfo avatarHUDTeamChatInfo;
            public ControllerTooltip[] tooltips;

            public AvatarPlayerColorTag[] avatarPlayerColors;
            public AvatarMaskRankAndName avatarMaskRankAndName;
            public AnchorsWhenMoving moveAnchorLeft;
            public AnchorsWhenMoving moveAnchorRight;

            public VRHandInstance leftVrHandInstance;
            public VRHandInstance rightVrHandInstance;

            public NetworkedHandTracking networkedHandTracking;

            /// <summary>
            /// Position, local rotation and local scale snapshotted at setup; reset paths restore
            /// the rig from these values.
            /// </summary>
            public Vector3 rootPos;
            public Quaternion rootRotation;
            public Vector3 rootScale;

            /// <summary>
            /// Set by UpdateHandVisibilityForAllPlayers: true for the local player, non-VR players
            /// and whoever holds the current turn.
            /// </summary>
            public bool handsAreVisible = true;

            /// <summary>
            /// Number of tilt steps, kept between 0 and MAX_TILT_STEPS; the pivot angle is this
            /// times TILT_STEP_DEGREES.
            /// </summary>
            public int tiltValue;

            public FaceCamera faceCameraRankAndName;

            public AvatarSkinSwapper avatarSkinSwapper;
            
            /// <summary>
            /// Platform of the player in this slot, written by UpdateAvatarPlatform; ShowHands
            /// reads it to force hands on for non-VR players.
            /// </summary>
            public MotherbrainPlatform platform;
            
            /// <summary>
            /// Calls PUN's TransferOwnership on each view in turn, which sends an ownership change
            /// over the network rather than only altering local state.
            /// </summary>
            public void TransferOwnership(int playerId)
            {
                for (var i = 0; i < photonViews.Length; i++)
                {
                    photonViews[i].TransferOwnership(playerId);
                }
            }
            
            /// <summary>
            /// Writes ControllerActorNr on each view directly, without the network call used by
            /// TransferOwnership; OnLeftRoom passes PlayerId(0) to leave the views without a
            /// controller.
            /// </summary>
            public void SetPhotonOwnerLocally(PlayerId playerId)
            {
                for (var i = 0; i < photonViews.Length; i++)
                {
                    photonViews[i].ControllerActorNr = playerId.Value;
                }
            }
        }

        /// <summary>
        /// Separate rig used while not seated in a slot; created from the "PlayerLobby" child in
        /// InternalSetup.
        /// </summary>
        protected Avatar lobbyAvatar;
        /// <summary>
        /// Replaced in InternalSetup by a fresh array of GameStateMachine.MAX_PLAYERS rigs built
        /// from the "Player{i}" children.
        /// </summary>
        [SerializeField]
        protected Avatar[] avatars;
        protected NonVrAvatarsSetup nonVrAvatars;

        public event PlayerAvatarAssignedDelegate PlayerAvatarAssigned;

        /// <summary>
        /// Frame counter for Update; the mask visibility pass runs when it reaches 10 and then
        /// starts again from 0.
        /// </summary>
        private int checkAvatarsMaskVisibility;
        //Needed to restore position and rotation when leaving AR mode.
        private int myLastPlayerSlot;

        /// <summary>
        /// 12 steps of 15 degrees, so tilting ranges from 0 to 180 degrees.
        /// </summary>
        private const int   MAX_TILT_STEPS = 12;
        private const float TILT_STEP_DEGREES = 15.0f;

        private VRHandTrackingModule controllerTrackingModule;
        private VRHandTrackingModule handTrackingModule;
        
        /// <summary>
        /// Lobby index returns the lobby rig; any other value indexes the avatars array, so a value
        /// outside both throws IndexOutOfRangeException.
        /// </summary>
        private Avatar GetAvatar(int slot)
        {
            return slot == PlayerHub.LOBBY_SLOT_INDEX ? lobbyAvatar : avatars[slot];
        }

        public bool GetHandsAreVisible(int slot) => GetAvatar(slot).handsAreVisible;

        /// <summary>
        /// Receives the active camera's world position and rotation right after it is parented to a
        /// rig.
        /// </summary>
        public delegate void PlayerAvatarAssignedDelegate(Vector3 position, Quaternion rotation);

        #region DebugStuff
        /// <summary>
        /// Builds a multi-line string with world position, local scale and forward for root, head
        /// and camera holder of the rig in the given slot.
        /// </summary>
        private string DebugAvatarPos(int index)
        {
            Avatar a = GetAvatar(index);

            return "Debug avatar with index: " + index + "\n"
                + DebugTransform(a.root.transform, "Root")
                + DebugTransform(a.headContainer.transform, "Head")
                + DebugTransform(a.cameraHolder, "CameraTransform");
        }
        private string DebugTransform(Transform t, string name)
        {
            return "   " + name + " pos: " + DebugVec3(t.position) + ", scale: " + DebugVec3(t.localScale) + "\n" +
                "   " + name + " FWD: " + DebugVec3(t.forward) + "\n";
        }

        /// <summary>
        /// Rounds each component to one decimal: 1.26 becomes 12.6, rounds to 13, and divides back
        /// to 1.3.
        /// </summary>
        private string DebugVec3(Vector3 v3)
        {
            return "(x: " + (Mathf.Round(v3.x * 10)/10) + ", y: " + (Mathf.Round(v3.y * 10)/10) + ", z: " + (Mathf.Round(v3.z * 10)/10) + ")";
        }

        #endregion

        /// <summary>
        /// Each "Player{i}" child is resolved into a rig and hidden at once; rigs are only shown
        /// again when a player joins or the local player gets a slot.
        /// </summary>
        public override void InternalSetup()
        {
            base.InternalSetup();

            avatars = new Avatar[GameStateMachine.MAX_PLAYERS];
            for (var i = 0; i < GameStateMachine.MAX_PLAYERS; i++)
            {
                GameObject playerObject = ChildByName(this, "Player" + i);
                avatars[i] = SetupAvatarReferences(playerObject, i);
                avatars[i].root.SetActive(false);

            }

            lobbyAvatar = SetupAvatarReferences(ChildByName(this, "PlayerLobby"), PlayerHub.LOBBY_SLOT_INDEX);

            // Found anywhere under this object, so it may be null when no such component exists in
            // the hierarchy.
            nonVrAvatars = GetComponentInChildren<NonVrAvatarsSetup>();
            
            // These subscriptions route VR mode switches to SetHandTracking and hand controller
            // detection to UpdateControllerTrackingType via the shared tracking type.
            RG.OnVrModeChanged += OnVrModeChanged;
            InputTracking.trackingAcquired += OnTrackingAcquired;
            // Starting from Unknown means the first UpdateControllerTrackingType that sees a known
            // global type applies it.
            localControllerTrackingType = ControllerTrackingType.Unknown;
        }

        /// <summary>
        /// Runs after InternalSetup, since it relies on the rigs and their hidden-hand objects
        /// already existing.
        /// </summary>
        public override void Init()
        {
            ResetAvatar();

            for (var i = 0; i < avatars.Length; i++)
            {
                // Each slot's "HiddenHand" placeholder image takes that slot's player colour, so a
                // hidden hand still shows whose it is.
                Color c = gameContext.commonRegistry.colorConfigs.GetColorForPlayerSlot(i);

                ComponentOnChild<UnityEngine.UI.Image>(this, avatars[i].handHiddenLeft, "Image").color = c;
                ComponentOnChild<UnityEngine.UI.Image>(this, avatars[i].handHiddenRight, "Image").color = c;
            }

            // The lobby rig never has move anchors assigned during setup, so these checks keep
            // Init from dereferencing null there.
            if (lobbyAvatar.moveAnchorLeft != null)
            {
                lobbyAvatar.moveAnchorLeft.boardModel = gameContext.boardModel;
            }
            if (lobbyAvatar.moveAnchorRight != null)
            {
                lobbyAvatar.moveAnchorRight.boardModel = gameContext.boardModel;
            }

            foreach (Avatar avatar in avatars)
            {
                // Only player-slot rigs are initialised here; the lobby rig's turn indicator and
                // hand instances stay uninitialised.
                avatar.handTurnIndicator.Init(gameContext.endTurnView, gameContext.pieceAndTurnController, gameContext.npcController);

                avatar.leftVrHandInstance.Init(gameContext.handTrackingController, gameContext.commonRegistry.laserPointerConfig.laserPointerConfigData);
                avatar.rightVrHandInstance.Init(gameContext.handTrackingController, gameContext.commonRegistry.laserPointerConfig.laserPointerConfigData);
            }

            PieceAndTurnController.OnNewTurn += OnNewTurn;
        }

        /// <summary>
        /// The new piece id is ignored; any turn change re-runs the visibility pass over all
        /// occupied slots.
        /// </summary>
        private void OnNewTurn(int pieceId)
        {
            UpdateHandVisibilityForAllPlayers();
        }

        /// <summary>
        /// On non-VR platforms the camera is detached from every rig; otherwise it is parented
        /// under the local slot's camera holder with its local scale reset to one.
        /// </summary>
        protected virtual void ResetAvatar()
        {
            if(MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                RG.ActiveCamera.transform.SetParent(null);
            }
            else
            {
                RG.ActiveCamera.transform.SetParent(gameContext.avatarController.GetCameraParent());
            }
            RG.ActiveCamera.transform.localScale = Vector3.one;
            // Recentring the XR tracking origin happens before hands are rebound, so the lobby rig
            // starts from a fresh reference pose.
            InputTracking.Recenter();
            //If the game is in VRMode by any chance should replace the tracking of the hand with VRModules.
            SetHandTracking(RG.VrMode, PlayerHub.LOBBY_SLOT_INDEX);
            // Listeners get the camera pose only after it has been reparented and rescaled, so the
            // values reflect the new rig.
            PlayerAvatarAssigned?.Invoke(RG.ActiveCamera.transform.position, RG.ActiveCamera.transform.rotation);
        }

        /// <summary>
        /// Resolves all references by fixed child paths under the rig's "Tilt" object; a missing
        /// path is handled by the Find helpers, and later lines assume each lookup succeeded.
        /// </summary>
        private Avatar SetupAvatarReferences(GameObject root, int slot)
        {
            bool isLobbySlot = slot == PlayerHub.LOBBY_SLOT_INDEX;
            Avatar avatar = new Avatar();

            // Head, hands and camera holder all hang under this pivot, which is why rotating it
            // tilts the whole view.
            GameObject tiltHolder = ChildByName(this, root, "Tilt");

            avatar.root = root;
            avatar.tiltHolder = tiltHolder.transform;
            avatar.headContainer = ChildByName(this, tiltHolder, "Head");
            avatar.headGfx = ChildByName(this, tiltHolder, "Head/Gfx");
            avatar.avatarMaskRankAndName = avatar.root.GetComponentInChildren<AvatarMaskRankAndName>();
            avatar.faceCameraRankAndName = avatar.root.GetComponentInChildren<FaceCamera>();
            avatar.handsHolder = ChildByName(this, tiltHolder, "Hands");
            avatar.handLeft = ChildByName(this, tiltHolder, "Hands/HandLeft");
            avatar.handRight = ChildByName(this, tiltHolder, "Hands/HandRight");
            avatar.wristWatchHolder = ChildByName(this, avatar.handLeft, "WristWatch").transform;
            avatar.cameraHolder = ChildTransformByName(this, tiltHolder.transform, "CameraHolder");
            avatar.boundsCollision = ChildTransformByName(this, avatar.headContainer.transform, "ColliderHolder").GetComponent<BoundsCollision>();

            avatar.lineDrawingLeft = ChildTransformByName(this, avatar.handLeft.transform, "LineDrawing");
            avatar.lineDrawingRight = ChildTransformByName(this, avatar.handRight.transform, "LineDrawing");
            avatar.debugMenuHolderLeft = ChildTransformByName(this, avatar.handLeft.transform, "DebugMenuHolder");
            avatar.avatarSkinSwapper = root.GetComponent<AvatarSkinSwapper>();
            // The true argument includes inactive children, matching how ownership must cover the
            // whole rig.
            avatar.photonViews = root.GetComponentsInChildren<PhotonView>(true);

            // Only player-slot rigs have glove renderers, move anchors, hidden-hand placeholders,
            // team-chat widgets and networked hand tracking.
            if (!isLobbySlot)
            {
                avatar.leftHandColorRenderer = ComponentOnChild<Renderer>(this, tiltHolder, "Hands/HandLeft/Left Hand/LeftMaleHand");
                avatar.rightHandColorRenderer = ComponentOnChild<Renderer>(this, tiltHolder, "Hands/HandRight/Right Hand/RightMaleHand");

                avatar.moveAnchorLeft = ComponentOnChild<AnchorsWhenMoving>(this, tiltHolder, "Hands/HandLeft/HandVisuals/MoveAnchorLeft");
                avatar.moveAnchorRight = ComponentOnChild<AnchorsWhenMoving>(this, tiltHolder, "Hands/HandRight/HandVisuals/MoveAnchorRight");
                // Anchors start hidden and are shown only through ShowHandAnchor.
                avatar.moveAnchorLeft.Show(false);
                avatar.moveAnchorRight.Show(false);

                avatar.handVisualsLeft = ChildByName(this, avatar.handLeft, "HandVisuals");
                avatar.handVisibleLeft = ChildByName(this, avatar.handLeft, "HandVisuals/GloveLeft");
                avatar.handHiddenLeft = ChildByName(this, avatar.handLeft, "HandVisuals/HiddenHand");

                avatar.handVisualsRight = ChildByName(this, avatar.handRight, "HandVisuals");
                avatar.handVisibleRight = ChildByName(this, avatar.handRight, "HandVisuals/GloveRight");
                avatar.handHiddenRight = ChildByName(this, avatar.handRight, "HandVisuals/HiddenHand");

                avatar.wristTeamChatInfo = ChildByName(this, avatar.handLeft, "TeamChatInfo").GetComponent<WristTeamChatInfo>();
                avatar.avatarTeamChatInfo = ChildByName(this, avatar.headContainer, "TeamChatInfo").GetComponent<AvatarTeamChatInfo>();
                avatar.avatarHUDTeamChatInfo = ChildByName(this, avatar.headContainer, "HUDTeamChatInfo").GetComponent<AvatarHUDTeamChatInfo>();

                // Team-chat widgets and hidden-hand placeholders start disabled until visibility
                // or chat logic turns them on.
                avatar.wristTeamChatInfo.gameObject.SetActive(false);
                avatar.avatarTeamChatInfo.gameObject.SetActive(false);
                avatar.avatarHUDTeamChatInfo.gameObject.SetActive(false);

                avatar.handHiddenLeft.SetActive(false);
                avatar.handHiddenRight.SetActive(false);

                avatar.networkedHandTracking = ChildByName(this, tiltHolder, "NetworkedHandTracking").GetComponent<NetworkedHandTracking>();
                
                // On non-VR hosts each glove gets a NonVRGlovesVisibility component once; the null
                // check avoids adding a second copy if one is already on the prefab.
                if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
                {
                    if (avatar.handVisibleLeft.GetComponent<NonVRGlovesVisibility>() == null)
                    {
                        avatar.handVisibleLeft.AddComponent<NonVRGlovesVisibility>();
                    }
                    if (avatar.handVisibleRight.GetComponent<NonVRGlovesVisibility>() == null)
                    {
                        avatar.handVisibleRight.AddComponent<NonVRGlovesVisibility>();
                    }
                }
            }

            // The lobby rig's gloves sit directly under each hand rather than under "HandVisuals",
            // hence the different paths.
            if (isLobbySlot)
            {
                avatar.handVisibleLeft = ChildByName(this, avatar.handLeft, "GloveLeft");
                avatar.handVisibleRight = ChildByName(this, avatar.handRight, "GloveRight");
            }

            // Root pose is captured once here and later used as the reset target; position is
            // stored in world space while rotation and scale are local.
            avatar.rootPos = root.transform.position;
            avatar.rootRotation = root.transform.localRotation;
            avatar.rootScale = root.transform.localScale;
            avatar.tooltips = root.GetComponentsInChildren<ControllerTooltip>(true);

            avatar.handTurnIndicator = root.GetComponentInChildren<HandTurnIndicator>();

            avatar.leftVrHandInstance = ComponentOnGameObject<VRHandInstance>(this, avatar.handLeft);
            avatar.rightVrHandInstance = ComponentOnGameObject<VRHandInstance>(this, avatar.handRight);

            // Every colour tag inside the rig learns its slot, including the lobby rig with the
            // lobby index.
            var colorTags = root.GetComponentsInChildren<AvatarPlayerColorTag>();
            foreach (var tag in colorTags)
            {
                tag.SetPlayerSlot(slot);
            }

            return avatar;
        }

        /// <summary>
        /// Direction is a step delta, normally +1 or -1; for example, at tiltValue 12 a +1 gives
        /// 13, which is above MAX_TILT_STEPS and returns false.
        /// </summary>
        public bool CanTiltInDirection(int slot,int direction)
        {
            // Tilting is refused in the lobby, when the setting is off, when the player is out of
            // bounds, when AR is placed on a plane, or while in the shopping state.
            if( slot == PlayerHub.LOBBY_SLOT_INDEX ||
                !gameContext.userSettingsController.TiltTable ||
                !gameContext.outOfBoundsController.IsWithinBounds ||
                BaseARController.shared.IsAREnabledAndOnPlane() ||
                /* Disallow camera tilting when inspecting cards */ gameContext.gameStateMachine.GetCurrentGameState() == GameStates.ShoppingState)
            {
                return false;
            }

            int newTiltValue = avatars[slot].tiltValue + direction;
            return 0 <= newTiltValue && newTiltValue <= MAX_TILT_STEPS;
        }

        public Vector3 GetUpVectorForAvatar(int slot)
        {
            // The lobby rig is never tilted, so world up is returned for it.
            if (slot == PlayerHub.LOBBY_SLOT_INDEX) return Vector3.up;

            return avatars[slot].tiltHolder.up;
        }

        /// <summary>
        /// Unlike CanTiltInDirection this only clamps, so a call at the limit leaves the value
        /// unchanged rather than failing; 11 plus 1 gives 12 steps, that is 180 degrees.
        /// </summary>
        public void Tilt(int slot, int direction)
        {
            if (slot == PlayerHub.LOBBY_SLOT_INDEX) return;

            int oldTiltValue = avatars[slot].tiltValue;
            int newTiltValue = Math.Max(0, Math.Min(MAX_TILT_STEPS, oldTiltValue + direction));
            float tiltDegrees = TILT_STEP_DEGREES * newTiltValue;

            avatars[slot].tiltValue = newTiltValue;

            // A zero step count gives zero degrees and counts as not tilted, which runs the untilt
            // path that restores the saved root pose and basement.
            bool tilted = IsTilted(tiltDegrees);
            // Bounds handling runs before the pivot is rotated, so on the first tilt the basement
            // is already parented to the pivot and is carried along by the new rotation.
            HandleTiltBounds(tilted, slot);

            avatars[slot].tiltHolder.localRotation = Quaternion.Euler(tiltDegrees, 0, 0);

            // The basement background is shown only when the user setting allows it and AR is off.
            gameContext.ShowBasementBackground(gameContext.userSettingsController.ShowBasement && !gameContext.arController.IsAREnabled());

            // NPC logic gets the tilt in degrees, not steps.
            gameContext.npcController.OnVRCameraTilted(tiltDegrees);
        }

        /// <summary>
        /// Always uses the local player's pivot, whatever slot triggered the tilt; unparenting
        /// restores both basement and bounds to the scene root.
        /// </summary>
        public void ToggleTiltedBasementParent(bool tilted)
        {
            if (tilted)
            {
                Transform tiltBasementParentTransform = avatars[PlayerHub.MyPlayerSlot].tiltHolder;
                gameContext.basement.transform.SetParent(tiltBasementParentTransform);
                gameContext.outOfBoundsController.SetBoundsParent(tiltBasementParentTransform);
            }
            else
            {
                gameContext.basement.transform.SetParent(null);
                gameContext.outOfBoundsController.SetBoundsParent(null);
            }
        }

        /// <summary>
        /// When tilted, setup only happens if the basement is still unparented, so it runs on the
        /// first step away from level and later steps skip it.
        /// </summary>
        private void HandleTiltBounds(bool tilted, int slot)
        {
            Avatar avatar = GetAvatar(slot);

            if (tilted)
            {
                if (gameContext.basement.transform.parent == null)
                {
                    // Root scale and position return to their snapshot before reparenting, so the
                    // basement attaches to the rig at its original pose.
                    avatar.root.transform.localScale = avatar.rootScale;
                    avatar.root.transform.position = avatar.rootPos;
                    
                    ToggleTiltedBasementParent(true);
                    gameContext.tableLegs.SetActive(false);

                    gameContext.outOfBoundsController.ToggleTiltCollision(true);
                }
            }
            else
            {
                // Untilting restores root position and rotation but leaves root scale as it is.
                avatar.tiltHolder.localRotation = Quaternion.identity;

                // Reset avatar position and rotation to where they were before table was tilted.
                avatar.root.transform.position = avatar.rootPos;
                avatar.root.transform.localRotation = avatar.rootRotation;

                //To avoid previous camera basement parent and tables move with with player avatar after falling over bounds.

                ToggleTiltedBasementParent(false);
                // After detaching, the basement is moved back to its stored original pose, as it
                // may have been carried around while parented.
                gameContext.basement.transform.SetPositionAndRotation(gameContext.originalBasementPosition, gameContext.originalBasementRotation);
                gameContext.tableLegs.SetActive(true);

                //Reset collider
                avatar.boundsCollision.intersecting = false;
                // The lobby rig's flag is cleared too, so no out-of-bounds state lingers if the
                // player returns to the lobby.
                lobbyAvatar.boundsCollision.intersecting = false;

                gameContext.outOfBoundsController.ToggleTiltCollision(false);
            }
        }

        private Vector3 GetClosestAlignedAxis(Vector3 vectorToAlign, int numberOfAxis)
        {
            var angleIncrement = Quaternion.Euler(0, 360.0f / numberOfAxis, 0);
            Vector3 dirToOriginAlignment = Vector3.forward;
            Vector3 closestAxis = dirToOriginAlignment;
            float maxDot = Vector3.Angle(vectorToAlign, dirToOriginAlignment);

            for (int i = 0; i < numberOfAxis; i++)
            {
                dirToOriginAlignment = (angleIncrement * dirToOriginAlignment);
                var newDot = Vector3.Angle(vectorToAlign, dirToOriginAlignment);
                if (newDot < maxDot)
                {
                    maxDot = newDot;
                    closestAxis = dirToOriginAlignment;
                }
            }

            return closestAxis;
        }

        /// <summary>
        /// Any angle above 0.005 counts as tilted; with whole steps of 15 degrees this means any
        /// step count of one or more.
        /// </summary>
        private bool IsTilted(float tiltDegrees)
        {
            return tiltDegrees > 0.005f;
        }

        /// <summary>
        /// Passes the raw step count, so any positive step count reports tilted; the lobby slot
        /// always reports false.
        /// </summary>
        public bool IsMyAvatarTilted()
        {
            int slot = PlayerHub.MyPlayerSlot;
            if (slot == PlayerHub.LOBBY_SLOT_INDEX) return false;

            int tiltValue = avatars[slot].tiltValue;
            return IsTilted(tiltValue);
        }

        /// <summary>
        /// Converts steps to degrees, for example 4 steps gives 60 degrees; the lobby slot reports
        /// 0.
        /// </summary>
        public float GetAvatarTiltAngle(int playerSlot)
        {
            if (playerSlot == PlayerHub.LOBBY_SLOT_INDEX) return 0.0f;
            return avatars[playerSlot].tiltValue * TILT_STEP_DEGREES;
        }
        
        /// <summary>
        /// Reads the collision flag on the local rig, which may be the lobby rig when no slot is
        /// held.
        /// </summary>
        public bool IsMyAvatarOutOfBounds()
        {
            int slot = PlayerHub.MyPlayerSlot;
            Avatar avatar = GetAvatar(slot);

            return avatar.boundsCollision.intersecting;
        }

        public Transform GetAvatarRoot(int slot)
        {
            return GetAvatar(slot).root.transform;
        }

        /// <summary>
        /// With hand tracking active the pinch position from the tracking controller is returned
        /// and the slot is ignored.
        /// </summary>
        public Vector3 GetLeftLinedrawingPosition(int slot)
        {
            if (MotherbrainGlobalVars.IsUsingHandTracking())
            {
                return gameContext.handTrackingController.GetPinchPositionLeft();
            }

            return GetAvatar(slot).lineDrawingLeft.position;
        }

        /// <summary>
        /// Same rule as the left side: pinch position under hand tracking, otherwise the rig's
        /// right line-drawing point.
        /// </summary>
        public Vector3 GetRightLinedrawingPosition(int slot)
        {
            if (MotherbrainGlobalVars.IsUsingHandTracking())
            {
                return gameContext.handTrackingController.GetPinchPositionRight();
            }

            return GetAvatar(slot).lineDrawingRight.position;
        }

        public Transform GetLeftDebugMenuHolder(int slot)
        {
            return GetAvatar(slot).debugMenuHolderLeft;
        }

        public Transform GetAvatarWristWatchHolder(int slot)
        {
            return GetAvatar(slot).wristWatchHolder;
        }

        /// <summary>
        /// To be used when a player leaves the room.
        /// </summary>
        public void ResetAvatarPositionRotationScaleTilt(int slot, bool checkForOffset = false)
        {
            // Tilt is reset first because the untilt path also restores the root pose; the lines
            // after then also restore scale.
            Avatar avatar = GetAvatar(slot);

            ResetTilt(slot);
            avatar.root.transform.position = avatar.rootPos;
            avatar.root.transform.localRotation = avatar.rootRotation;
            avatar.root.transform.localScale = avatar.rootScale;

            // Offset hands and camera holder a bit when connected to Quest 2.
            if (checkForOffset && MotherbrainGlobalVars.IsRunningOnQuest && MotherbrainGlobalVars.connectedInputController == InputControllerType.OculusQuestTouch)
            {
                // Shifts the pivot by the negative of the tracked centre-eye position, so the
                // headset's current offset is cancelled and the view sits at the rig origin.
                avatar.tiltHolder.localPosition = -InputTracking.GetLocalPosition(XRNode.CenterEye);
            }
        }

        /// <summary>
        /// On non-VR platforms the bounds handling is skipped, so basement parenting and table legs
        /// are left as they are and only the pivot is reset.
        /// </summary>
        public void ResetTilt(int slot)
        {
            Avatar avatar = GetAvatar(slot);

            if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                HandleTiltBounds(false, slot);
            }

            avatar.tiltValue = 0;
            // Clears any offset on the pivot as well as its rotation, which undoes the Quest
            // offset applied on reset.
            avatar.tiltHolder.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);

            gameContext.ShowBasementBackground(gameContext.userSettingsController.ShowBasement && !gameContext.arController.IsAREnabled());

            gameContext.npcController.OnVRCameraTilted(0);
        }

        /// <summary>
        /// Copies local position, rotation and scale from one rig to another, then sets the target
        /// to level with a zeroed pivot.
        /// </summary>
        public void CopyAvatarPositionRotationScaleExceptTilt(int fromSlot, int toSlot)
        {
            Avatar fromAvatar = GetAvatar(fromSlot);
            Avatar toAvatar = GetAvatar(toSlot);

            toAvatar.root.transform.SetLocalPositionAndRotation(fromAvatar.root.transform.localPosition, fromAvatar.root.transform.localRotation);
            toAvatar.root.transform.localScale = fromAvatar.root.transform.localScale;

            toAvatar.tiltValue = 0;
            toAvatar.tiltHolder.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);

            gameContext.ShowBasementBackground(gameContext.userSettingsController.ShowBasement && !gameContext.arController.IsAREnabled());

            gameContext.npcController.OnVRCameraTilted(toAvatar.tiltValue);

            if (MotherbrainGlobalVars.IsRunningOnQuest && MotherbrainGlobalVars.connectedInputController == InputControllerType.OculusQuestTouch)
            {
                // On Quest with touch controllers the source pivot's offset is carried over so the
                // headset correction is kept.
                toAvatar.tiltHolder.localPosition = fromAvatar.tiltHolder.localPosition;
            }
        }

        /// <summary>
        /// avatarRotY is the yaw of the direction from the rig's saved root position toward the
        /// world origin, and camRotY the same for the camera position.
        /// </summary>
        public void RotateBoardToFacePlayerKeepingTheRelativePosition(int slot)
        {
            Avatar avatar = GetAvatar(slot);

            float avatarRotY = Quaternion.LookRotation(-avatar.rootPos.SwizzleX0Z()).eulerAngles.y;
            Transform parentTransform = avatar.root.transform;


            float camRotY = Quaternion.LookRotation(-RG.ActiveCamera.transform.position.SwizzleX0Z()).eulerAngles.y;
            // Camera yaw is snapped to a multiple of 90 and negated; for example a yaw of 100
            // rounds to 1 quarter turn and gives -90.
            float angleToRotateAround = -90 * Mathf.Round(camRotY / 90);
            // The rig root is then orbited about the world origin on the vertical axis by that
            // snapped angle plus the rig's own yaw, keeping its distance from the centre.
            parentTransform.RotateAround(Vector3.zero, Vector3.up, angleToRotateAround + avatarRotY);
        }
        
        /// <summary>
        /// The first PVPAvatarPosition whose team matches wins; if none match, the rig is left
        /// where it is.
        /// </summary>
        public void MoveAvatarToTeamPosition(Team team, int slot)
        {
            Avatar avatar = GetAvatar(slot);

            PVPAvatarPosition[] avatarPositions = UnityEngine.Object.FindObjectsOfType<PVPAvatarPosition>();
            Debug.Log("My team is : " + team.ToString() + " my slot is: " + slot);
            for (int i = 0; i < avatarPositions.Length; i++)
            {
                if (avatarPositions[i].team == team)
                {
                    Debug.Log("Found my spot! rotating the player");
                    avatar.root.transform.position =  avatarPositions[i].transform.position;
                    // The marker's world rotation is assigned to the root's local rotation, and
                    // scale goes back to the setup snapshot.
                    avatar.root.transform.localRotation = avatarPositions[i].transform.rotation;
                    avatar.root.transform.localScale = avatar.rootScale;
                    break;
                }
            }
        }

        public Transform GetTiltHolder(int slot)
        {
            return GetAvatar(slot).tiltHolder;
        }

        public Transform GetLeftHand(int slot)
        {
            return GetAvatar(slot).handLeft.transform;
        }

        public Transform GetRightHand(int slot)
        {
            return GetAvatar(slot).handRight.transform;
        }

        /// <summary>
        /// Negative slots return silently; otherwise the slot indexes avatars directly, and rigs
        /// without anchors, such as the lobby one, are skipped by the null check.
        /// </summary>
        public void ShowHandAnchor(int slot, HandType hand, bool doShow)
        {
            if(slot < 0)
            {
                return;
            }

            AnchorsWhenMoving anchor = hand == HandType.Left ? avatars[slot].moveAnchorLeft : avatars[slot].moveAnchorRight;
            if (anchor == null)
            {
                return;
            }

            anchor.Show(doShow);
        }

        /// <summary>
        /// Non-VR players always keep their hand visuals on, whatever is requested.
        /// </summary>
        public void ShowHands(int slot, bool show)
        {
            Avatar avatar = avatars[slot];
            if (MotherbrainGlobalVars.IsNonVRPlatform(avatar.platform))
            {
                show = true;
            }
            avatar.handVisualsLeft.SetActive(show);
            avatar.handVisualsRight.SetActive(show);
        }

        /// <summary>
        /// Same rule as the per-slot overload, applied to every player-slot rig; the lobby rig is
        /// untouched.
        /// </summary>
        public void ShowHands(bool show)
        {
            foreach (Avatar avatar in avatars)
            {
                bool showAvatarHands = show;
                if (MotherbrainGlobalVars.IsNonVRPlatform(avatar.platform))
                {
                    showAvatarHands = true;
                }

                avatar.handVisualsLeft.SetActive(showAvatarHands);
                avatar.handVisualsRight.SetActive(showAvatarHands);
            }
        }

        public NetworkedHandTracking GetNetworkedHandTracking(int playerSlot)
        {
            return avatars[playerSlot].networkedHandTracking;
        }

        /// <summary>
        /// Example: a VR opponent whose turn it is not gets handsAreVisible false, so their gloves
        /// turn off and the slot-coloured hidden-hand placeholder turns on.
        /// </summary>
        public void UpdateHandVisibilityForAllPlayers()
        {
            PlayerId currentPlayer = gameContext.pieceAndTurnController.GetCurrentPlayer();

            for (int i = 0; i < avatars.Length; i++)
            {
                // Empty slots are skipped, so their rigs keep whatever visibility they last had.
                if (!PlayerHub.SlotHasPlayer(i)) continue;
                
                Avatar avatar = avatars[i];
                PlayerId player = PlayerHub.GetPlayerFromSlot(i);
                bool handsAreVisible = PlayerHub.MyPlayerSlot == i || MotherbrainGlobalVars.IsNonVRPlatform(PlayerHub.GetPlayerPlatform(player)) || player == currentPlayer;

                avatar.handsAreVisible = handsAreVisible;

                // For the local slot the tracking mode comes from the global setting; for others
                // it comes from the networked flag on that rig.
                bool isPlayerUsingHandTracking = PlayerHub.MyPlayerSlot == i ? MotherbrainGlobalVars.IsUsingHandTracking() : avatar.networkedHandTracking.isUsingHandTracking;
               
                // An unmuted hand-tracking player has gloves turned off even when hands should be
                // visible; muted players fall back to the visibility rule.
                if (!IsMuted(i) && isPlayerUsingHandTracking)
                {
                    avatar.handVisibleLeft.SetActive(false);
                    avatar.handVisibleRight.SetActive(false);
                }
                else
                {
                    avatar.handVisibleLeft.SetActive(handsAreVisible);
                    avatar.handVisibleRight.SetActive(handsAreVisible);
                }

                // Placeholders are driven only by handsAreVisible, independent of the glove branch
                // above.
                avatar.handHiddenLeft.SetActive(!handsAreVisible);
                avatar.handHiddenRight.SetActive(!handsAreVisible);
            }
        }

        private bool IsMuted(int slot)
        {
            return MotherbrainAudio.GetVoiceMutedForSlot(slot);
        }

        /// <summary>
        /// Unhooks the VR mode and new-turn handlers added in InternalSetup and Init.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            RG.OnVrModeChanged -= OnVrModeChanged;
            PieceAndTurnController.OnNewTurn -= OnNewTurn;
        }

        /// <summary>
        /// Rebinds hands for the local slot under the new mode; that may be the lobby rig when no
        /// slot is held.
        /// </summary>
        private void OnVrModeChanged()
        {
            SetHandTracking(RG.VrMode, PlayerHub.MyPlayerSlot);

            // Make sure no anchor is being shown after a vrMode change.
            ShowHandAnchor(PlayerHub.MyPlayerSlot, HandType.Left, false);
            ShowHandAnchor(PlayerHub.MyPlayerSlot, HandType.Right, false);
        }
        /// <summary>
        /// With AR on a plane, the lobby rig copies the last seated rig's pose and faces the board;
        /// otherwise it resets to its snapshot with the Quest headset offset.
        /// </summary>
        public void OnLeftRoom()
        {
            if (BaseARController.shared.IsAREnabledAndOnPlane())
            {
                //Move avatar back to where it was before entering AR mode.
                CopyAvatarPositionRotationScaleExceptTilt(myLastPlayerSlot, PlayerHub.LOBBY_SLOT_INDEX);
                RotateBoardToFacePlayerKeepingTheRelativePosition(PlayerHub.LOBBY_SLOT_INDEX);
            }
            else
            {
                ResetAvatarPositionRotationScaleTilt(PlayerHub.LOBBY_SLOT_INDEX, true);
            }
            // Every player-slot rig is reset, stripped of a controlling actor, hidden and marked
            // as not local, whether or not it was occupied.
            for (int i = 0; i < avatars.Length; i++)
            {
                ResetAvatarPositionRotationScaleTilt(i);

                avatars[i].SetPhotonOwnerLocally(new PlayerId(0));
                avatars[i].root.SetActive(false);

                avatars[i].leftVrHandInstance.SetIsItMe(false);
                avatars[i].rightVrHandInstance.SetIsItMe(false);

                avatars[i].networkedHandTracking.DisableHands();
            }

            // Camera movement, rotation and scaling are unlocked and re-rooted on the lobby rig
            // before it is shown.
            CameraMoveAndScaleControl.instance.LockRotation(false);
            CameraMoveAndScaleControl.instance.LockScaling(false);
            CameraMoveAndScaleControl.instance.LockMovement(false);
            CameraMoveAndScaleControl.instance.SetAvatarRoot(PlayerHub.LOBBY_SLOT_INDEX);

            lobbyAvatar.root.SetActive(true);

            // Runs last so the camera is attached and the lobby hands rebound after the lobby rig
            // is active again.
            ResetAvatar();
        }


        /// <summary>
        /// The local player's own head graphics stay hidden, so the camera is not inside a visible
        /// mask.
        /// </summary>
        public virtual void SetupAvatarsForNewPlayer(PlayerId playerId, int slot)
        {
            bool isMe = playerId == PlayerHub.MyPlayerID;
            RG.Log("Network", "Player joined: " + playerId + ", slot: " + slot + " Was it me that joined: " + isMe);

            avatars[slot].root.SetActive(true);
            avatars[slot].headGfx.SetActive(!isMe);
            avatars[slot].handLeft.SetActive(true);
            avatars[slot].handRight.SetActive(true);
            SetMaskShader(avatars[slot].avatarSkinSwapper, false);

            // Clears any earlier suspended state so the joining slot's hands show.
            TempSuspendAvatar(slot, false);

            // Ownership and local-player flags are refreshed for every slot, with empty slots set
            // to PlayerId(0).
            for (int i = 0; i < GameStateMachine.MAX_PLAYERS; i++)
            {
                avatars[i].leftVrHandInstance.SetIsItMe(PlayerHub.MyPlayerSlot == i);
                avatars[i].rightVrHandInstance.SetIsItMe(PlayerHub.MyPlayerSlot == i);

                PlayerId playerIdFromSlot = PlayerHub.SlotHasPlayer(i) ? PlayerHub.GetPlayerFromSlot(i) : new PlayerId(0);
                avatars[i].SetPhotonOwnerLocally(playerIdFromSlot);
            }

            // The local seat is taken only after ownership is set up, since OnPlayerSlotRecieved
            // transfers head ownership and rebinds the camera.
            if (isMe)
            {
                OnPlayerSlotRecieved();
            }
            
            for (int i = 0; i < GameStateMachine.MAX_PLAYERS; i++)
            {
                if(PlayerHub.SlotHasPlayer(i))
                {
                    bool isSlotMe = i == PlayerHub.MyPlayerSlot;

                    Color c = CommonRegistry.Instance.colorConfigs.GetColorForPlayerSlot(i);

                    // Preserve current alpha value of hands.
                    float handAlpha = avatars[i].leftHandColorRenderer.material.color.a;
                    c.a = handAlpha;

                    // Distance fading needs to take scale into account if it's 3rd person.
                    float affectedByDistanceFloat = isSlotMe ? 0 : 1;

                    avatars[i].leftHandColorRenderer.material.color = c;
                    avatars[i].rightHandColorRenderer.material.color = c;

                    avatars[i].leftHandColorRenderer.material.SetFloat("_AffectedByDistance", affectedByDistanceFloat);
                    avatars[i].rightHandColorRenderer.material.SetFloat("_AffectedByDistance", affectedByDistanceFloat);

                    UpdateAvatarPlatform(i);
                    UpdateAvatarMaskAndHandsOrientation(i);

                    var playerCosmetics =
                        PlayerHub.GetPlayerCosmeticsForPlayer(PlayerHub.GetPlayerFromSlot(i));
                    CosmeticHandler.ChangeMaskCosmetic(playerCosmetics.maskCosmetic, avatars[i].root);
                    // Glove cosmetics are applied only to other players' rigs; masks are applied
                    // to all occupied rigs.
                    if (!isSlotMe)
                    {
                        CosmeticHandler.ChangeGloveCosmetic(playerCosmetics.gloveCosmetic,
                            avatars[i].root, isSlotMe);
                    }
                    
                    SetRankAndNameForPlayerSlot(i);
                }
            }
            
            // Line drawing is told about the joining slot after all rigs are refreshed.
            gameContext.lineDrawingModule.OnPlayerJoined(slot);
        }

        /// <summary>
        /// Suspension hides the whole hands holder; passing false shows it again.
        /// </summary>
        public void TempSuspendAvatar(int slot, bool showAsSuspended)
        {
            bool status = !showAsSuspended;
            Debug.Log(String.Format("[{0}] Suspend avatar temporarily: {1}, status: {2}", LOG_TAG, slot, status));
            GetAvatar(slot).handsHolder.SetActive(status);
        }

        /// <summary>
        /// Only occupied slots get the migrated owner; empty slots keep their previous controller
        /// value.
        /// </summary>
        public void UpdateOwnershipAfterHostMigration()
        {
            for (int i = 0; i < GameStateMachine.MAX_PLAYERS; i++)
            {
                if (PlayerHub.SlotHasPlayer(i))
                {
                    avatars[i].SetPhotonOwnerLocally(PlayerHub.GetPlayerFromSlot(i));
                }
            }
        }

        /// <summary>
        /// Hides the rig and turns off its hands, then tells line drawing the slot is gone; pose
        /// and tilt are not reset here.
        /// </summary>
        public virtual void DeactivateAvatar(int slot)
        {
            avatars[slot].root.SetActive(false);

            avatars[slot].leftVrHandInstance.SetIsItMe(false);
            avatars[slot].rightVrHandInstance.SetIsItMe(false);

            avatars[slot].networkedHandTracking.DisableHands();
            
            gameContext.lineDrawingModule.OnPlayerLeft(slot);
        }

        public GameObject GetAvatarForPlayer(int slot)
        {
            return avatars[slot].root;
        }

        public Vector3 GetAvatarRootScale(int slot)
        {
            return GetAvatar(slot).rootScale;
        }

        /// <summary>
        /// Uses the local slot, which resolves to the lobby rig's holder when no slot is held.
        /// </summary>
        public Transform GetCameraParent()
        {
            return GetAvatar(PlayerHub.MyPlayerSlot).cameraHolder;
        }

        /// <summary>
        /// Only runs when the local slot index is above the lobby index; otherwise nothing changes.
        /// </summary>
        public virtual void OnPlayerSlotRecieved()
        {
            int slot = PlayerHub.MyPlayerSlot;
            var id = PlayerHub.MyPlayerID;
            if (slot > PlayerHub.LOBBY_SLOT_INDEX)
            {
                lobbyAvatar.root.SetActive(false);
                for (int i = 0; i < GameStateMachine.MAX_PLAYERS; i++)
                {
                    GameObject avatarRoot = avatars[i].root;
                    // The local slot counts as occupied even if PlayerHub does not list it yet.
                    bool slotHasPlayer = PlayerHub.SlotHasPlayer(i) || i == slot;
                    bool isMe = i == slot;

                    avatarRoot.SetActive(slotHasPlayer);
                    avatars[i].headGfx.SetActive(slotHasPlayer && !isMe);

                    // Pointer and face components are removed from every head and re-added only to
                    // the local head below, so only one rig carries them.
                    UnityEngine.Object.Destroy(avatars[i].headContainer.GetComponent<NetworkFace>());
                    UnityEngine.Object.Destroy(avatars[i].headContainer.GetComponent<VRHandAvatarPointer>());
                    if (isMe)
                    {
                        // The seated rig starts from the lobby rig's pose, then is orbited to face
                        // the board from the player's side.
                        CopyAvatarPositionRotationScaleExceptTilt(PlayerHub.LOBBY_SLOT_INDEX, i);
                        RotateBoardToFacePlayerKeepingTheRelativePosition(i);

                        myLastPlayerSlot = i;

                        // Attach camera to head for third person mode
                        if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
                        {
                            RG.ActiveCamera.transform.SetParent(null);
                        }
                        else
                        {
                            RG.ActiveCamera.transform.SetParent(GetCameraParent(), false);
                        }
                        RG.ActiveCamera.transform.localScale = Vector3.one;

                        // Hands are rebound after the camera moves, so the new tracking module
                        // uses this slot's hands.
                        SetHandTracking(RG.VrMode, slot);

                        // Head view ownership moves to the local player before NetworkFace is
                        // added.
                        ComponentOnGameObject<PhotonView>(this, avatars[i].headContainer).TransferOwnership(id.Value);
                        avatars[i].headContainer.AddComponent<NetworkFace>();

                        avatars[i].faceCameraRankAndName.enabled = true;

                        var headGfxTransforms = new List<Transform>();
                        var avatarMaskRankAndNames = new List<AvatarMaskRankAndName>();
                        // Every slot's head and name tag is passed to the pointer, including the
                        // local player's.
                        for (int j = 0; j < GameStateMachine.MAX_PLAYERS; j++)
                        {
                            headGfxTransforms.Add(avatars[j].headGfx.transform);
                            avatarMaskRankAndNames.Add(avatars[j].avatarMaskRankAndName);
                        }
                        avatars[i].headContainer.AddComponent<VRHandAvatarPointer>().Initialize(headGfxTransforms.ToArray(),
                            avatarMaskRankAndNames.ToArray(), new[]{ChildTransformByName(avatars[i].leftVrHandInstance, "Pointer"), ChildTransformByName(avatars[i].rightVrHandInstance, "Pointer") });
                        
                        // Listeners get the camera pose after it sits in the new holder.
                        PlayerAvatarAssigned?.Invoke(RG.ActiveCamera.transform.position, RG.ActiveCamera.transform.rotation);
                    }
                }
            }
        }

        public void SetRankAndNameForPlayerSlot(int slot)
        {
            var rankAndNameTextObject = avatars[slot].avatarMaskRankAndName;
            var playerId = PlayerHub.GetPlayerFromSlot(slot);
            
            rankAndNameTextObject.rankText.text = PlayerHub.GetRankForPlayer(playerId).ToString() ?? "";
            rankAndNameTextObject.nameText.text = PlayerHub.GetFilteredPlayerNickName(playerId);
            rankAndNameTextObject.nameText.color =
                CommonRegistry.Instance.colorConfigs.GetColorForPlayerSlot(slot);
            // Text and colour are filled in but the rank-and-name object is left hidden.
            rankAndNameTextObject.rankAndName.SetActive(false);
        }

        private void SetHandTracking(bool vrMode, int playerSlot)
        {
            RG.Log(LOG_TAG, $"VrMode: {vrMode}, PlayerSlot: {playerSlot}");

            if (playerSlot == PlayerHub.LOBBY_SLOT_INDEX)
            {
                RG.Log(LOG_TAG, "Using lobbyAvatar");
            }
            else
            {
                RG.Log(LOG_TAG, $"Using avatar in slot {playerSlot}.");
            }

            // Hands come from the given slot's rig; the lobby index uses the lobby rig's hands.
            IHandInstance handLeft = GetLeftHand(playerSlot).GetComponent<IHandInstance>();
            IHandInstance handRight = GetRightHand(playerSlot).GetComponent<IHandInstance>();

            // Three cases: VR binds both rig hands to a VR module, non-VR hosts use
            // NonVRHandInput, and anything else disables rig hands and uses a desktop laser.
            if (vrMode)
            {
                RG.Log(LOG_TAG, $"HandLeft: {handLeft?.HandType}, HandRight: {handRight?.HandType}. " +
                                   $"Invoking SetActive on both hands.");
                handLeft.SetActive(true);
                handRight.SetActive(true);
                RG.SetHandTrackingModule(new VRHandTrackingModule(handLeft, handRight, gameContext.userSettingsController, gameContext.commonRegistry.laserPointerConfig.laserPointerConfigData, gameContext.handInterfaceManager, gameContext.handTrackingController));
                // The local controller-type check is forced only when binding the local slot in
                // VR.
                if (playerSlot == PlayerHub.MyPlayerSlot)
                {
                    UpdateControllerTrackingType(true);
                }
            }
            else if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                RG.SetHandTrackingModule(new NonVR.NonVRHandInput());
            }
            else
            {
                handLeft.SetActive(false);
                handRight.SetActive(false);
                RG.SetHandTrackingModule(new DesktopHand(gameContext.commonRegistry.laserPointerConfig.laserPointerConfigData));
            }
            UpdateAvatarMaskAndHandsOrientation(playerSlot);
            
            // The hands offset is refreshed only when some input controller is connected.
            if (MotherbrainGlobalVars.connectedInputController != InputControllerType.None)
            {
                InputControllersDetection.Instance.UpdateHandsOffset();
            }
        }

        /// <summary>
        /// Returns the first tooltip of the given type on the local rig, or null in the lobby or
        /// when none matches.
        /// </summary>
        public ControllerTooltip GetControllerTooltip(ControllerTooltip.ControllerTooltipType type)
        {
            int slot = PlayerHub.MyPlayerSlot;
            if (slot > PlayerHub.LOBBY_SLOT_INDEX)
            {
                ControllerTooltip[] tooltips = avatars[slot].tooltips;
                foreach (ControllerTooltip t in tooltips)
                {
                    if (t.type == type)
                    {
                        return t;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Null while in the lobby; otherwise the local rig's indicator.
        /// </summary>
        public HandTurnIndicator GetHandTurnIndicator()
        {
            int slot = PlayerHub.MyPlayerSlot;
            if (slot > PlayerHub.LOBBY_SLOT_INDEX)
            {
                return avatars[slot].handTurnIndicator;
            }

            return null;
        }

        /// <summary>
        /// Slots at or below the lobby index return null; higher values index avatars.
        /// </summary>
        public WristTeamChatInfo GetWristTeamChatInfo(int slot)
        {
            if (slot > PlayerHub.LOBBY_SLOT_INDEX)
            {
                return avatars[slot].wristTeamChatInfo;
            }

            return null;
        }

        public AvatarTeamChatInfo GetAvatarTeamChatInfo(int slot)
        {
            if (slot > PlayerHub.LOBBY_SLOT_INDEX)
            {
                return avatars[slot].avatarTeamChatInfo;
            }

            return null;
        }

        public AvatarHUDTeamChatInfo GetAvatarHUDTeamChatInfo(int slot)
        {
            if (slot > PlayerHub.LOBBY_SLOT_INDEX)
            {
                return avatars[slot].avatarHUDTeamChatInfo;
            }

            return null;
        }

        /// <summary>
        /// The local host's non-VR status, not the slot player's, decides whether the glove
        /// visibility components get updated.
        /// </summary>
        public virtual void UpdateAvatarPlatform(int slot)
        {
            avatars[slot].platform = PlayerHub.GetPlayerPlatform(PlayerHub.GetPlayerFromSlot(slot));
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                // Only rigs that got the component during setup on a non-VR host are updated.
                if (avatars[slot].handVisibleLeft.TryGetComponent(out NonVRGlovesVisibility visibility))
                {
                    visibility.platform = avatars[slot].platform;
                }

                if (avatars[slot].handVisibleRight.TryGetComponent(out visibility))
                {
                    visibility.platform = avatars[slot].platform;
                }
            }
        }

        /// <summary>
        /// Last type applied to the local gloves, compared against the global value each Update
        /// tick.
        /// </summary>
        private ControllerTrackingType localControllerTrackingType;
        /// <summary>
        /// Without force it exits when nothing changed, so gloves are only toggled on a transition.
        /// </summary>
        public void UpdateControllerTrackingType(bool force = false)
        {
            if (!force && localControllerTrackingType == MotherbrainGlobalVars.ControllerTrackingType) return;
            RG.Log($"[AvatarController::UpdateControllerTrackingType] Set controller tracking type from {localControllerTrackingType} to {MotherbrainGlobalVars.ControllerTrackingType}");
            localControllerTrackingType = MotherbrainGlobalVars.ControllerTrackingType;

            Avatar localAvatar = GetAvatar(PlayerHub.MyPlayerSlot);

            // Unknown and hand tracking both hide the local gloves; only controllers show them.
            if (localControllerTrackingType == ControllerTrackingType.Unknown)
            {
                localAvatar.handVisibleLeft.SetActive(false);
                localAvatar.handVisibleRight.SetActive(false);
            }
            else if (localControllerTrackingType == ControllerTrackingType.Controllers)
            {
                localAvatar.handVisibleLeft.SetActive(true);
                localAvatar.handVisibleRight.SetActive(true);
            }
            else if (localControllerTrackingType == ControllerTrackingType.Hands)
            {
                localAvatar.handVisibleLeft.SetActive(false);
                localAvatar.handVisibleRight.SetActive(false);
            }
        }

        /// <summary>
        /// Any left or right hand node gaining tracking sets the global type to controllers; the
        /// next Update tick applies it to the gloves.
        /// </summary>
        private void OnTrackingAcquired(XRNodeState node)
        {
            var type = node.nodeType;
            if (type == XRNode.LeftHand || type == XRNode.RightHand) {
                if (MotherbrainGlobalVars.ControllerTrackingType != ControllerTrackingType.Controllers) {
                    MotherbrainGlobalVars.ControllerTrackingType = ControllerTrackingType.Controllers;
                }
            }
        }
        
        /// <summary>
        /// Exits until InternalSetup has built the rigs, then does its work once every 10 frames.
        /// </summary>
        protected virtual void Update()
        {
            checkAvatarsMaskVisibility++;
            if (avatars == null || checkAvatarsMaskVisibility < 10) return;

            checkAvatarsMaskVisibility = 0;
            for(int i = 0; i < GameStateMachine.MAX_PLAYERS; i++)
            {
                // Skips the local slot and any inactive rig; animation is turned off on Android.
                if(i != PlayerHub.MyPlayerSlot && avatars[i].root.activeInHierarchy)
                {
                    //If android platform is being used, avoid animation.
                    EnableMask(avatars[i], i, ShowMaskCheck(avatars[i]), 
                        !MotherbrainGlobalVars.IsRunningOnAndroidPlatform);
                }
            }
            // Controller-type checks share the 10-frame cadence, so a change can take up to that
            // long to show.
            UpdateControllerTrackingType();
        }
        
        /// <summary>
        /// Last applied mask state per slot, starting true; EnableMask returns early when asked for
        /// the state already stored.
        /// </summary>
        private bool[] avatarsMasksState = new bool[]{true,true,true,true};
        /// <summary>
        /// The rank-and-name tag's first child follows the mask state at once; the head either
        /// toggles directly or fades.
        /// </summary>
        private void EnableMask(Avatar avatar, int slot, bool enable, bool animate = false)
        {
            if (avatarsMasksState[slot] == enable) return;
            
            avatarsMasksState[slot] = enable;
            var head = avatar.headGfx;
            avatar.avatarMaskRankAndName.transform.GetChild(0).gameObject.SetActive(enable);
            
            // Without animation the head toggles at once; with animation nothing happens when the
            // head is already in the requested state.
            if (!animate)
            {
                head.SetActive(enable);
            }
            else if (head.activeInHierarchy != enable)
            {
                // Fading in goes from transparent white to white and fading out the reverse.
                var start = enable ?   new Color(1,1,1,0) : Color.white;
                var end = enable ? Color.white : new Color(1,1,1,0);

                // The head is activated before a fade-in so the fade is visible, while on fade-out
                // it stays active until the tween completes.
                if (enable)
                {
                    head.SetActive(true);
                }

                var animationMaterial = avatar.avatarSkinSwapper?.maskMeshRenderer?.material;

                // If there is no mask material the head just toggles and logs an error.
                if (animationMaterial == null)
                {
                    Debug.LogError($"[{nameof(AvatarController)}] " + avatar.avatarMaskRankAndName.name + " is missing material");
                    head.SetActive(enable);
                    return;
                }

                animationMaterial.color = start;
                // The animation shader stays on only for the fade and is swapped back to the
                // default on completion.
                SetMaskShader(avatar.avatarSkinSwapper, true);
                // Cancelling tweens on the head first stops an earlier fade from overwriting this
                // one.
                LeanTween.cancel(head);
                
                // A 0.2 second linear fade drives the material colour; the update callback stops
                // the tween if the material is gone.
                LeanTween.value(head, start, end, 0.2f)
                    .setOnUpdate(color =>
                    {
                        if (animationMaterial != null)
                        {
                            animationMaterial.color = color;
                        }
                        else
                        {
                            LeanTween.cancel(head);
                        }
                    }).setEase(LeanTweenType.linear)
                    .setOnComplete(() =>
                    {
                        // On completion the head takes its final state and the colour returns to
                        // opaque white for the default shader.
                        head.SetActive(enable);
                        if (animationMaterial != null)
                        {
                            animationMaterial.color = Color.white;
                        }
                        SetMaskShader(avatar.avatarSkinSwapper, false);
                    });
            }
        }
        
        /// <summary>
        /// The mask shows only when the camera lies more than 0.05 units in front of the head along
        /// the head's local forward axis.
        /// </summary>
        protected virtual bool ShowMaskCheck(Avatar avatar)
        {
            return avatar.headContainer.transform.InverseTransformPoint(RG.ActiveCamera.transform.position)
                .z > 0.05f;
        }

        /// <summary>
        /// Picks the animation or default mask shader from the cosmetics registry.
        /// </summary>
        protected virtual void SetMaskShader(AvatarSkinSwapper skinSwapper, bool animationState)
        {
            skinSwapper.maskMeshRenderer.material.shader = animationState
                ? CosmeticsRegistry.Instance.maskShaders.animationState
                : CosmeticsRegistry.Instance.maskShaders.defaultState;
        }

        /// <summary>
        /// The base version does nothing; it is called after hand tracking is rebound and for each
        /// occupied slot when a player joins.
        /// </summary>
        protected virtual void UpdateAvatarMaskAndHandsOrientation(int slot)
        {
        }
    }
}
