/*
 * Runs a shared table where players pick a game module by letting go of a grabbable module near
 * the table centre, join a party by putting a hand into a table slot trigger, and are then sent
 * into the chosen destination together. The constructor builds the party, the UI and the group
 * launch controller, re-indexes the modules by module type, and wires grab and trigger events to
 * the handlers below. Each frame, Tick pulls the selected module into its slot and drives hover
 * haptics. The group launch controller and the party call back through the two listener interfaces
 * to select, clear and launch, and to show join progress. The control type is synced over Photon
 * and sets the maximum party size.
 */
using Bowser.Core;
using Bowser.GroupLaunchParty;
using Boardgame.Social;
using Photon.Pun;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bowser.GameIntegration
{
	public class MotherbrainGroupLaunch : IPunObservable, IGroupLaunchListener, IGroupLaunchPartyListener
	{
		/// <summary>
		/// Sentinel for both "no module selected" and an empty player entry in the launch callback.
		/// </summary>
		private const int EMPTY = -1;
		/// <summary>
		/// Max party size when the control type is not OneHero; also the size above which the
		/// TwoHeroes mode button is disabled.
		/// </summary>
		private const int MIN_PARTY_SIZE = 2;
		private const int MAX_PARTY_SIZE = 4;
		/// <summary>
		/// Matched against the entering collider's GameObject name to tell a hand from other
		/// colliders and to pick the left or right controller.
		/// </summary>
		private const string LEFT_COLLIDER = "LeftHand";
		private const string RIGHT_COLLIDER = "RightHand";
		private const string MODULE_SELECTED_ANIM = "Selected";

		private readonly HapticsHelper hapticsHelper;
		/// <summary>
		/// Modules grabbed locally, used for hover haptics and the slot highlight; added on every
		/// grab begin without a duplicate check.
		/// </summary>
		private readonly List<GroupLaunchModuleData> grabbedModules = new List<GroupLaunchModuleData>();
		private readonly Action leaveBowser;
		private readonly LocalPlayer localPlayer;
		private readonly BowserIntegration bowserIntegration;
		private readonly GroupLaunchTableData data;
		private readonly GrabbableHandler grabbableHandler;
		private readonly IGroupLaunch groupLaunch;
		private readonly MotherbrainGroupLaunchUI groupLaunchUI;
		/// <summary>
		/// After construction this array is indexed by the module type value, not by inspector
		/// order.
		/// </summary>
		private readonly GroupLaunchModuleData[] modules;
		private readonly Bowser.GroupLaunchParty.GroupLaunchParty party;
		private readonly GroupLaunchTableVisuals tableVisuals;
		private readonly IMotherbrainGroupLaunchTracking tracking;
		private readonly bool debugSkipGoingToDemeo;
		private readonly int localPlayerActorNumber;
		private readonly int moduleSelectedHash;

		/// <summary>
		/// Set just before leaving after a launch, so later table state changes are shown as a
		/// departure.
		/// </summary>
		private bool leavingBowser = false;
		private int selectedModuleIndex = EMPTY;
		private GroupLaunchModuleData selectedModule;
		/// <summary>
		/// Changed locally through the UI or the host callback, and overwritten from the Photon
		/// stream on other clients.
		/// </summary>
		private Boardgame.LevelSequence.ControlType controlType;

		/// <summary>
		/// Order matters: the party is started before the UI and group launch that take it, and
		/// this object is passed as the launch listener before the modules and triggers are wired.
		/// </summary>
		public MotherbrainGroupLaunch(
			GroupLaunchTableData data,
			GroupLaunchModuleData[] modules,
			GrabbableHandler grabbableHandler,
			BlockManager blockManager,
			PlayerManager playerManager,
			LocalPlayer localPlayer,
			BowserIntegration bowserIntegration,
			IGroupLaunchTriggerHandler triggerHandler,
			MotherbrainBowserTracking tracking,
			Action leaveBowser
		)
		{
			this.data = data;
			this.modules = modules;
			this.localPlayer = localPlayer;
			this.leaveBowser = leaveBowser;
			this.grabbableHandler = grabbableHandler;
			this.tracking = tracking;
			this.bowserIntegration = bowserIntegration;
			hapticsHelper = new HapticsHelper();
			localPlayerActorNumber = playerManager.LocalPlayerActorNumber;
			tableVisuals = new GroupLaunchTableVisuals(data.tableVisualsData, triggerHandler);

			party = new Bowser.GroupLaunchParty.GroupLaunchParty(playerManager, blockManager, data.groupLaunchData.joinConfirmHoldTime, data.groupLaunchData.kickListMaxSize)
				.Start();
			groupLaunchUI = new MotherbrainGroupLaunchUI(data.uiData, party, ChangeMotherbrainControlType)
				.Start();
			groupLaunch = new GroupLaunch(
				groupLaunchUI,
				party,
				data.groupLaunchData,
				playerManager,
				blockManager,
				this
			).Start();

			// Each module is stored at the slot given by its moduleType, so type values must lie
			// in 0..Length-1; two modules with the same type would overwrite one another and leave
			// a null slot.
			var mappedModules = new GroupLaunchModuleData[modules.Length];

			for (int i = 0; i < modules.Length; i++)
			{
				// Copied into a local so each lambda below captures its own module rather than the
				// loop variable.
				var module = modules[i];
				grabbableHandler.RegisterGrabbableInstance(module.grabbable);
				module.grabbable.OnGrabEnd += (velocity) => OnModuleReleased(module);
				module.grabbable.OnGrabBegin += (_, __) => OnModuleGrabbed(module);
				module.grabbable.OnRemoteGrabBegin += (_, __) => OnModuleRemoteGrabbed(module);
				// Remembered so ResetLevelModule can put the module back where it started.
				module.spawnPosition = module.transform.position;
				module.spawnRotation = module.transform.rotation;
				module.glowParticles.Stop();
				mappedModules[(int)module.moduleType] = module;
			}

			this.modules = mappedModules;
			moduleSelectedHash = Animator.StringToHash(MODULE_SELECTED_ANIM);

			data.moduleAttachCollider.onTriggerEnter += OnTableCenterTriggerEnter;
			for (int i = 0; i < data.tableSlotColliders.Length; i++)
			{
				// Per-iteration copy so each trigger lambda reports its own slot index.
				int slotIndex = i;
				data.tableSlotColliders[i].onTriggerEnter += (_, otherCollider) => OnJoinTriggerEnter(slotIndex, otherCollider);
				data.tableSlotColliders[i].onTriggerExit += (_, otherCollider) => OnJoinTriggerExit(slotIndex, otherCollider);
			}

			// Starts with every join collider disabled; OnPartySlotChanged turns a slot on only
			// when the local player can join it.
			SetupTableToWaitForLevelSelection();

			// The proxy forwards Photon serialization to OnPhotonSerializeView, which keeps
			// controlType in sync.
			data.groupLaunchData.observableProxy.AddTarget(this);
			party.AddListener(this);
		}

		/// <summary>
		/// OneHero shows the hand icons for slots 2 and 3 and allows 4 players; any other type
		/// hides them and caps the party at 2.
		/// </summary>
		private void ChangeMotherbrainControlType(Boardgame.LevelSequence.ControlType newControlType)
		{
			controlType = newControlType;
			groupLaunchUI.UpdateNewControlType(controlType);
			for (int i = 2; i < MAX_PARTY_SIZE; i++)
			{
				tableVisuals.SetHandIconActive(i, controlType == Boardgame.LevelSequence.ControlType.OneHero);
			}

			party.SetPartyMaxSize(controlType == Boardgame.LevelSequence.ControlType.OneHero ? MAX_PARTY_SIZE : MIN_PARTY_SIZE);
		}

		public void Stop()
		{
			data.Stop();
			groupLaunch.End();
		}

		/// <summary>
		/// Advances the launch controller first, then moves the selected module into the slot, but
		/// only on the client that owns the module and only while it is not held locally.
		/// </summary>
		public void Tick()
		{
			groupLaunch.Tick();

			if (selectedModule != null && selectedModule.grabbable.photonView.IsMine && !selectedModule.grabbable.IsLocallyGrabbed)
			{
				// forceKinematic doubles as a "switched once" flag, so the rigidbody settings are
				// applied on the first frame only; OnModuleGrabbed resets it.
				if (selectedModule.grabbable.forceKinematic == false)
				{
					selectedModule.grabbable.rigidBody.isKinematic = true;
					selectedModule.grabbable.forceKinematic = true;
					selectedModule.photonRigidbodyView.forceLocalPhysicsOverriden = true;
				}

				// MoveTowards and RotateTowards clamp at the target, so there is no overshoot;
				// with moduleAttachSpeed 2 and deltaTime 0.02 the module moves 0.04 units per
				// frame.
				var tableSelectedModuleTransform = selectedModule.transform;
				float deltaTime = Time.deltaTime;
				tableSelectedModuleTransform.SetPositionAndRotation(
					position: Vector3.MoveTowards(tableSelectedModuleTransform.position, data.moduleSlot.position, deltaTime * data.moduleAttachSpeed),
					rotation: Quaternion.RotateTowards(tableSelectedModuleTransform.rotation, data.moduleSlot.rotation, deltaTime * data.moduleAttachRotationSpeed)
				);
			}
			
			// The centre slot highlight is driven only while no level is selected; otherwise the
			// table visuals keep whatever state they were given.
			if (groupLaunch.GetState().IsGameLevelSelected() == false)
			{
				tableVisuals.UpdateModuleSlotHighlight(grabbedModules.Count > 0);
			}

			TickHaptics();
		}

		/// <summary>
		/// Only in NoGameLevelSelected does a held module within attachDistance of the centre set a
		/// per-hand flag; hapticsHelper.Tick still runs every frame in every state.
		/// </summary>
		private void TickHaptics()
		{
			var state = groupLaunch.GetState();
			switch (state)
			{
				case GroupLaunch.GroupLaunchState.NoGameLevelSelected:
					{
						bool isAnyLeftHolding = false;
						bool isAnyRightHolding = false;
						for (int i = 0; i < grabbedModules.Count; i++)
						{
							var distance = Vector3.Distance(grabbedModules[i].transform.position, data.attachRangeCenterPoint.position);
							if (distance < data.attachDistance)
							{
								bool isLeftHolding = grabbedModules[i].grabbable.IsHeldInLeft;
								isAnyLeftHolding |= isLeftHolding;
								// A grabbed module not held in the left hand counts as right-held.
								isAnyRightHolding |= !isLeftHolding;
							}
						}
						ResolveModuleHoverHaptics(RGXR_Device.LeftController, isAnyLeftHolding);
						ResolveModuleHoverHaptics(RGXR_Device.RightController, isAnyRightHolding);
						break;
					}
				case GroupLaunch.GroupLaunchState.AwaitingStart:
				case GroupLaunch.GroupLaunchState.AwaitingStartCountdown:
				default:
					break;
			}

			hapticsHelper.Tick();
		}

		/// <summary>
		/// Starts or stops only on a change, so a hover haptic is not restarted every frame it
		/// stays in range.
		/// </summary>
		private void ResolveModuleHoverHaptics(RGXR_Device device, bool shouldPlayHaptic)
		{
			var isPlaying = hapticsHelper.IsPlayingHaptics(device);
			if (shouldPlayHaptic && !isPlaying)
				hapticsHelper.StartHaptic(data.hoverHapticAmplitude, device);
			else if (isPlaying && !shouldPlayHaptic)
				hapticsHelper.StopHaptic(device);
		}

		/// <summary>
		/// Covers a module that reaches the centre without being held, for example one that was
		/// thrown, as long as this client owns it.
		/// </summary>
		private void OnTableCenterTriggerEnter(Collider myCollider, Collider otherCollider)
		{
			var module = otherCollider.GetComponent<GroupLaunchModuleData>();
			if (module != null
				&& groupLaunch.GetState() == GroupLaunch.GroupLaunchState.NoGameLevelSelected
				&& module.grabbable.photonView.IsMine
				&& module.grabbable.IsGrabbed == false
			)
			{
				TrySelectingModule(module);
			}
		}

		/// <summary>
		/// Hands the module back to physics. If the client owning the launch view grabs the module
		/// after a level is selected, the launch is cancelled.
		/// </summary>
		private void OnModuleGrabbed(GroupLaunchModuleData module)
		{
			grabbedModules.Add(module);
			module.grabbable.forceKinematic = false;
			module.photonRigidbodyView.forceLocalPhysicsOverriden = false;

			if (data.groupLaunchData.photonView.IsMine && selectedModule == module && groupLaunch.GetState() != GroupLaunch.GroupLaunchState.NoGameLevelSelected)
			{
				RemoveSelectedModule();
			}
		}

		/// <summary>
		/// Letting go within attachDistance of the centre while no level is selected tries to
		/// select that module.
		/// </summary>
		private void OnModuleReleased(GroupLaunchModuleData module)
		{
			if (grabbedModules.Contains(module))
				grabbedModules.Remove(module);
			var distanceToCenter = Vector3.Distance(module.transform.position, data.attachRangeCenterPoint.position);
			if (groupLaunch.GetState() == GroupLaunch.GroupLaunchState.NoGameLevelSelected && distanceToCenter < data.attachDistance)
			{
				TrySelectingModule(module);
			}
		}

		/// <summary>
		/// The slot closest to the local avatar's body becomes the selecting player's slot. Hover
		/// haptics are stopped first because the module is leaving the hand.
		/// </summary>
		private void TrySelectingModule(GroupLaunchModuleData module)
		{
			var slotIndex = GetClosestTableSlot(localPlayer.PlayerData.avatarBody.transform);
			hapticsHelper.StopHaptic(RGXR_Device.LeftController);
			hapticsHelper.StopHaptic(RGXR_Device.RightController);
			// Called before the selection request, so the grabbable handler's pending reset does
			// not pull the module back to its spawn point.
			grabbableHandler.AvoidOngoingReset(module.grabbable);
			groupLaunch.TrySelectingGameLevel((int)module.moduleType, slotIndex);
		}

		/// <summary>
		/// Returns the index of the nearest slot collider. Ties keep the lower index, and with no
		/// colliders the result is 0.
		/// </summary>
		private int GetClosestTableSlot(Transform player)
		{
			var closestSlot = 0;
			var minDistance = float.MaxValue;
			for (int i = 0; i < data.tableSlotColliders.Length; i++)
			{
				var distance = Vector3.Distance(data.tableSlotColliders[i].transform.position, player.position);
				if (distance < minDistance)
				{
					closestSlot = i;
					minDistance = distance;
				}
			}
			return closestSlot;
		}

		/// <summary>
		/// A grab by another client cancels a selected launch in the same way, but does not touch
		/// grabbedModules.
		/// </summary>
		private void OnModuleRemoteGrabbed(GroupLaunchModuleData module)
		{
			if (data.groupLaunchData.photonView.IsMine && selectedModule == module && groupLaunch.GetState() != GroupLaunch.GroupLaunchState.NoGameLevelSelected)
			{
				RemoveSelectedModule();
			}
		}

		/// <summary>
		/// Only the party leader can grab the selected module locally; everyone else sees it locked
		/// in the slot.
		/// </summary>
		private void SelectModule(int moduleIndex, bool isPartyLeaderLocalPlayer)
		{
			selectedModuleIndex = moduleIndex;
			selectedModule = modules[selectedModuleIndex];
			selectedModule.grabbable.localGrabbingEnabled = isPartyLeaderLocalPlayer;
			StartModuleSelectedFeedback(selectedModule);
			groupLaunch.SetSelectedGameTitle(selectedModule.localizedModuleTitleId);
		}

		/// <summary>
		/// Cancels only when a module is selected, a level is selected and this client owns the
		/// launch view; the module state itself is cleared later through OnNewState.
		/// </summary>
		private void RemoveSelectedModule()
		{
			if (selectedModuleIndex != EMPTY
				&& groupLaunch.GetState().IsGameLevelSelected()
				&& data.groupLaunchData.photonView.IsMine
			)
			{
				groupLaunch.CancelGroupLaunch();
			}
		}

		/// <summary>
		/// Snaps the module back to its recorded spawn pose and re-enables grabbing and rigidbody
		/// sync.
		/// </summary>
		private void ResetLevelModule(int moduleIndex)
		{
			var module = modules[moduleIndex];
			module.transform.position = module.spawnPosition;
			module.transform.rotation = module.spawnRotation;
			module.grabbable.localGrabbingEnabled = true;
			module.photonRigidbodyView.forceLocalPhysicsOverriden = false;
		}

		/// <summary>
		/// The actor number comes from the PhotonView on the hand's root object, and the device
		/// from which hand collider entered.
		/// </summary>
		private void OnJoinTriggerEnter(int tableSlotIndex, Collider other)
		{
			string name = other.gameObject.name;

			if (name == LEFT_COLLIDER || name == RIGHT_COLLIDER)
			{
				var actorNumber = other.transform.root.GetComponent<PhotonView>().OwnerActorNr;
				RGXR_Device device = name == LEFT_COLLIDER ? RGXR_Device.LeftController : RGXR_Device.RightController;
				groupLaunch.StartJoining(tableSlotIndex, actorNumber, device);
			}
		}

		private void OnJoinTriggerExit(int tableSlotIndex, Collider other)
		{
			string name = other.gameObject.name;

			if (name == LEFT_COLLIDER || name == RIGHT_COLLIDER)
			{
				var actorNumber = other.transform.root.GetComponent<PhotonView>().OwnerActorNr;
				RGXR_Device device = name == LEFT_COLLIDER ? RGXR_Device.LeftController : RGXR_Device.RightController;
				groupLaunch.StopJoining(tableSlotIndex, actorNumber, device);
			}
		}

		/// <summary>
		/// Runs at construction and whenever the state returns to NoGameLevelSelected: join
		/// colliders are switched off and any selection is undone.
		/// </summary>
		private void SetupTableToWaitForLevelSelection()
		{
			foreach (var collider in data.tableSlotColliders)
			{
				collider.gameObject.SetActive(false);
			}
			if (selectedModule != null)
			{
				ClearSelectedLevelSelectedState();
			}
		}

		private void StartModuleSelectedFeedback(GroupLaunchModuleData module)
		{
			module.animator.SetBool(moduleSelectedHash, true);
			module.glowParticles.Play();
		}

		private void StopModuleSelectedFeedback(GroupLaunchModuleData module)
		{
			module.animator.SetBool(moduleSelectedHash, false);
			module.glowParticles.Stop();
		}

		/// <summary>
		/// Clears the selection, then resets every module to its spawn pose, not only the one that
		/// was selected.
		/// </summary>
		private void ClearSelectedLevelSelectedState()
		{
			selectedModuleIndex = EMPTY;
			selectedModule.photonRigidbodyView.forceLocalPhysicsOverriden = false;
			selectedModule.grabbable.localGrabbingEnabled = true;
			StopModuleSelectedFeedback(selectedModule);
			selectedModule = null;
			for (int i = 0; i < modules.Length; i++)
			{
				ResetLevelModule(i);
			}
		}

		/// <summary>
		/// The writer sends the enum as an int. The reader applies a value only when it differs, so
		/// the UI and party size are not updated on every serialization.
		/// </summary>
		public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
		{
			if (stream.IsWriting)
			{
				stream.SendNext((int)controlType);
			}
			else
			{
				var newControlType = (Boardgame.LevelSequence.ControlType)stream.ReceiveNext();
				if (newControlType != controlType)
				{
					ChangeMotherbrainControlType(newControlType);
				}
			}
		}

		/// <summary>
		/// Accepts a selection only on the client owning the launch view, with no level selected
		/// and the module not held. Setting selectedModule here lets Tick start pulling it into the
		/// slot before SelectModule records the index.
		/// </summary>
		bool IGroupLaunchListener.ConfirmSelectingLevel(int moduleIndex)
		{
			if (data.groupLaunchData.photonView.IsMine && groupLaunch.GetState() == GroupLaunch.GroupLaunchState.NoGameLevelSelected)
			{
				if (!modules[moduleIndex].grabbable.IsGrabbed)
				{
					selectedModule = modules[moduleIndex];
					return true;
				}
			}

			return false;
		}

		void IGroupLaunchListener.OnSelectLevelCallback(int moduleIndex, bool isPartyLeaderLocalPlayer)
		{
			SelectModule(moduleIndex, isPartyLeaderLocalPlayer);
		}

		void IGroupLaunchListener.OnJoinRequestCallback(int tableSlotIndex)
		{
			tableVisuals.PlayJoinEffects(tableSlotIndex);
		}

		/// <summary>
		/// The owner cancels the selection and reports the number of filled player entries, so {5,
		/// 7, -1, -1} reports 2. A local player found among the four entries builds a join payload
		/// and leaves.
		/// </summary>
		void IGroupLaunchListener.OnStartGroupLaunchCallback(int player1, int player2, int player3, int player4, string groupId, int selectedModuleType, bool publicGame)
		{
			if (data.groupLaunchData.photonView.IsMine)
			{
				RemoveSelectedModule();
			}

			BowserMotherbrainTriggerHandler.OnGroupLaunchComplete(data.attachRangeCenterPoint.transform.position);

			if (debugSkipGoingToDemeo)
			{
				return;
			}

			var players = new int[] { player1, player2, player3, player4 };

			if (data.groupLaunchData.photonView.IsMine)
			{
				int numPlayers = 0;

				for (int i = 0; i < players.Length; i++)
				{
					numPlayers += players[i] == EMPTY ? 0 : 1;
				}

				tracking.TrackGroupLaunchStarted(
					numPlayers: numPlayers,
					groupId: groupId,
					gameTitle: ((GroupLaunchModuleData.ModuleType)selectedModuleType).ToString()
				);
			}

			for (int i = 0; i < players.Length; i++)
			{
				if (players[i] == localPlayerActorNumber)
				{
					var payload = new SendOnJoinStruct
					{
						groupId = groupId,
						destination = PlayWithFriendsController.Destination.TheBlackSarcophagus.ToString(),
						publicGame = publicGame,
						controlType = controlType,
					};
					var moduleType = (GroupLaunchModuleData.ModuleType)selectedModuleType;
					// Random.Range with ints excludes the upper bound, so a value from 1 to the
					// number of module types minus one is drawn, and type 0 is never picked.
					if (moduleType == GroupLaunchModuleData.ModuleType.Random)
						moduleType = (GroupLaunchModuleData.ModuleType)UnityEngine.Random.Range(1, Enum.GetValues(typeof(GroupLaunchModuleData.ModuleType)).Length);
					switch (moduleType)
					{
						case GroupLaunchModuleData.ModuleType.ElvenQueen:
							payload.destination = PlayWithFriendsController.Destination.TheBlackSarcophagus.ToString();
							break;
						case GroupLaunchModuleData.ModuleType.RatKing:
							payload.destination = PlayWithFriendsController.Destination.RealmOfTheRatKing.ToString();
							break;
						case GroupLaunchModuleData.ModuleType.RootsOfEvil:
							payload.destination = PlayWithFriendsController.Destination.RootsOfEvil.ToString();
							break;
						case GroupLaunchModuleData.ModuleType.SerpentLord:
							payload.destination = PlayWithFriendsController.Destination.Desert.ToString();
							break;
						case GroupLaunchModuleData.ModuleType.MadElvenKing:
							payload.destination = PlayWithFriendsController.Destination.ReignOfMadness.ToString();
							break;
						// An unmatched type only logs an error, so the payload keeps the
						// destination it was created with.
						default:
							Debug.LogError($"[GroupLaunchTable] unrecognized module type {moduleType}!");
							break;
					}
					bowserIntegration.SetPayloadToHostGameFromBowser(payload);
					leavingBowser = true;
					leaveBowser();
					// Returns after leaving, so the loop stops at the first entry matching the
					// local actor.
					return;
				}
			}
		}

		/// <summary>
		/// Table visuals get both states on every change; returning to NoGameLevelSelected also
		/// resets the table for a new selection.
		/// </summary>
		void IGroupLaunchListener.OnNewState(GroupLaunch.GroupLaunchState oldState, GroupLaunch.GroupLaunchState newState)
		{
			tableVisuals.OnNewTableState(newState, oldState, newState.IsGameLevelSelected(), leavingBowser);
			if (newState == GroupLaunch.GroupLaunchState.NoGameLevelSelected)
			{
				SetupTableToWaitForLevelSelection();
			}
		}

		/// <summary>
		/// Feedback on the current module is stopped first. A different non-EMPTY index selects
		/// that module, while EMPTY asks for a cancel.
		/// </summary>
		void IGroupLaunchListener.OnSelectedLevelChangedFromNetwork(bool isPartyLeaderLocalPlayer, int moduleIndex)
		{
			if (selectedModule != null)
			{
				StopModuleSelectedFeedback(selectedModule);
			}

			if (selectedModuleIndex != moduleIndex)
			{
				if (moduleIndex != EMPTY)
				{
					SelectModule(moduleIndex, isPartyLeaderLocalPlayer);
				}
				else
				{
					RemoveSelectedModule();
				}
			}
		}

		/// <summary>
		/// Each time a host is set, the control type goes back to OneHero, which also restores the
		/// 4-player cap.
		/// </summary>
		void IGroupLaunchListener.OnGroupLaunchHostSet()
		{
			ChangeMotherbrainControlType(Boardgame.LevelSequence.ControlType.OneHero);
		}

		void IGroupLaunchPartyListener.OnLocalPlayerStartJoinIntent(RGXR_Device device)
		{
			// The join haptic runs for joinConfirmHoldTime, matching how long the hand must stay
			// in the slot.
			hapticsHelper.StartHaptic(data.joinHapticAmplitude, device, data.joinConfirmHoldTime);
			BowserMotherbrainTriggerHandler.OnGroupLaunchLocalJoinProcessStarted(BowserXR.GetDeviceVector3(device, RGXR_Vector3.CenterEyePosition));
		}

		void IGroupLaunchPartyListener.OnLocalPlayerCancelJoinIntent(RGXR_Device device)
		{
			hapticsHelper.StopHaptic(device);
			BowserMotherbrainTriggerHandler.OnGroupLaunchLocalJoinProcessCancelled(BowserXR.GetDeviceVector3(device, RGXR_Vector3.CenterEyePosition));
		}

		void IGroupLaunchPartyListener.OnDisplayJoinVisuals(bool isVisible, int slotIndex)
		{
			tableVisuals.ShowJoinProgressBar(isVisible, slotIndex);
		}

		/// <summary>
		/// A slot's join collider is active only when the local player may join that slot.
		/// </summary>
		void IGroupLaunchPartyListener.OnPartySlotChanged(int slotIndex, bool isSlotEmpty, bool canLocalPlayerJoinSlot, int playerActorNumber, int partyLeaderActorNumber)
		{
			data.tableSlotColliders[slotIndex].gameObject.SetActive(canLocalPlayerJoinSlot);
			tableVisuals.OnPartySlotChanged(slotIndex, canLocalPlayerJoinSlot);
		}

		void IGroupLaunchPartyListener.OnPartyStateUpdated(bool isLocalPlayerInParty, bool isLocalPlayerPartyLeader, int newPartySize)
		{
			tableVisuals.OnPartySizeUpdate(newPartySize);

			// The TwoHeroes button is disabled once the party is bigger than 2; for example, a
			// size of 3 disables it and a size of 2 enables it.
			groupLaunchUI.DisableModeButton(Boardgame.LevelSequence.ControlType.TwoHeroes, newPartySize > MIN_PARTY_SIZE);
		}

		void IGroupLaunchPartyListener.OnPlayerJoinRequestProgressUpdated(float joinConfirmTime, int slotIndex)
		{
			// The elapsed hold time is passed together with the full hold time, so the bar can
			// show progress toward joinConfirmHoldTime.
			tableVisuals.UpdateJoinProgressBar(joinConfirmTime, data.joinConfirmHoldTime, slotIndex);
		}

		/// <summary>
		/// A finished join request only hides that slot's progress bar; membership changes arrive
		/// through OnPartySlotChanged.
		/// </summary>
		void IGroupLaunchPartyListener.OnPlayerJoinRequestReady(int playerActorNumber, int slotIndex)
		{
			tableVisuals.ShowJoinProgressBar(false, slotIndex);
		}

		public void AddDebugging(string creatorId, DebugMenu debugMenu)
		{
			groupLaunch.AddDebugging(creatorId, debugMenu);
		}
	}
}
