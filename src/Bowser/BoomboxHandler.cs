/*
 * Runs a networked cassette boombox. Grabbing a cassette, dropping one near the hatch and pressing
 * play or eject each send a sync-point RPC through the server to all clients. Every client, the
 * sender included, applies the change in OnSyncPointRPC. That method checks the state and cassette
 * pair, hands the old cassette back to physics and freezes the new one. It then enters the new
 * state, which switches between the boombox playlist and the default one. Tick animates the hatch
 * and starts the track once it closes, LateTick pins the cassette to its slot, and the owner sends
 * its playback state to anyone who joins.
 */
using Bowser.Core;
using Bowser.Legacy;
using DarkTonic.MasterAudio;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace Bowser {
    public class BoomboxHandler {
        private readonly BoomboxData boomboxData;
        private readonly BowserButtonHandler buttonHandler;
        private readonly GrabbableHandler grabbableHandler;
        private readonly LocalPlayer localPlayer;
        private readonly MasterAudio.Playlist defaultPlaylist;
        private readonly NetworkManager networkManager;
        private readonly IBoomboxTracking tracking;

        public const int NO_CASSETTE = -1;

        public BoomboxHandler(BoomboxData boomboxData, BowserButtonHandler buttonHandler, GrabbableHandler grabbableHandler, NetworkManager networkManager, IBoomboxTracking tracking, LocalPlayer localPlayer) {
            this.boomboxData = boomboxData;
            this.buttonHandler = buttonHandler;
            this.networkManager = networkManager;
            this.grabbableHandler = grabbableHandler;
            this.localPlayer = localPlayer;
            this.tracking = tracking;

            //Register cassette handlers
            for(int i = 0; i < boomboxData.activeCassettes.Count; i++) {
                CassetteData cassette = boomboxData.activeCassettes[i];
                cassette.track = i;

                grabbableHandler.RegisterGrabbableInstance(cassette.grabbableData);
                cassette.grabbableData.OnGrabBegin += (_, _) => { OnCassetteGrabbed(cassette); };
                cassette.grabbableData.OnGrabEnd += (_) => { OnCassetteReleased(cassette); };
            }

            //Register button handlers
            buttonHandler.RegisterBowserButton(boomboxData.ejectButton);
            buttonHandler.RegisterBowserButton(boomboxData.playButton);
            boomboxData.ejectButton.OnButtonPressed += (_) => { OnBoomboxButtonPressed(boomboxData.ejectButton); };
            boomboxData.playButton.OnButtonPressed += (_) => { OnBoomboxButtonPressed(boomboxData.playButton); };

            //Register sync handlers
            boomboxData.onSyncPointRPC = OnSyncPointRPC;
            boomboxData.onBoomboxCatchupRPC = OnBoomboxCatchupRPC;

            // A song change is where a catch-up offset gets applied.
            boomboxData.playlistController.SongChanged += OnSongChanged;
            networkManager.onPlayerEnteredRoom += OnPlayerEnteredRoom;

            // The playlist restored whenever the boombox stops playing.
            defaultPlaylist = MasterAudio.GrabPlaylist(boomboxData.defaultPlaylistName, true);

            //Init state
            EnterBoomboxState(BoomboxData.BoomboxState.OpenNoCassette);
        }

        private void OnSongChanged(string newSongName, MusicSetting song) {
            // Seeks once and then clears the offset, so later songs start from the beginning.
            if(boomboxData.startSongAt > 0) {
                boomboxData.playlistController.ActiveAudioSource.timeSamples = boomboxData.startSongAt;
                boomboxData.startSongAt = 0;
            }
        }

        private void SendSyncPointRPC(BoomboxData.BoomBoxSyncPoint syncPoint, BoomboxData.BoomboxState newState, int casetteId) {
            // AllViaServer also returns the message to the sender. The sender therefore applies
            // its own change here, in the same server order as everyone else.
            boomboxData.photonView.RPC(nameof(BoomboxData.BoomBoxSyncPointRPC), RpcTarget.AllViaServer, syncPoint, newState, casetteId);
        }

        private void OnSyncPointRPC(BoomboxData.BoomBoxSyncPoint syncPoint, BoomboxData.BoomboxState newState, int newCassetteIndex) {
            // Guards network input. Unknown states, out-of-range indices and -1 with any state but
            // OpenNoCassette are dropped, and an unchanged state and cassette is a no-op.
            if (!System.Enum.IsDefined(typeof(BoomboxData.BoomboxState), newState)) {
                return;
            }

            if (newCassetteIndex != NO_CASSETTE && (newCassetteIndex < 0 || newCassetteIndex >= boomboxData.activeCassettes.Count)) {
                return;
            }

            if (newCassetteIndex == NO_CASSETTE && newState != BoomboxData.BoomboxState.OpenNoCassette) {
                return;
            }

            if (newCassetteIndex == boomboxData.currentCassetteIndex && newState == boomboxData.state) {
                return;
            }

            // Any accepted sync point clears the local pending request, which allows inserts and
            // button presses again.
            boomboxData.localSyncPointPending = false;
            boomboxData.pendingLocalCasette = null;

            var oldCassetteIndex = boomboxData.currentCassetteIndex;
            boomboxData.currentCassetteIndex = newCassetteIndex;

            // Playing only sets a flag here; Tick starts the sound once the hatch has closed.
            if (newState == BoomboxData.BoomboxState.Playing) {
                boomboxData.shouldStartTrack = true;
            }

            // A replaced cassette becomes grabbable and synced again. It stays kinematic while
            // someone still holds it.
            if (newCassetteIndex != oldCassetteIndex && oldCassetteIndex != NO_CASSETTE) {
                CassetteData oldCassette = boomboxData.activeCassettes[oldCassetteIndex];
                oldCassette.grabbableData.localGrabbingEnabled = true;

                if (!oldCassette.grabbableData.IsGrabbed) {
                    oldCassette.grabbableData.rigidBody.isKinematic = false;
                }

                oldCassette.rigidbodyView.enabled = true;
            }

            if (newCassetteIndex != NO_CASSETTE) {
                CassetteData newCassette = boomboxData.activeCassettes[newCassetteIndex];
                GrabbableData grabbable = newCassette.grabbableData;

                boomboxData.currentCassetteIndex = newCassette.track;

                // Takes the new cassette out of the local hand, freezes it and stops its rigidbody
                // sync, because LateTick positions it from now on.
                if (grabbable.IsLocallyGrabbed) {
                    localPlayer.DropGrabbable(grabbable);
                }

                grabbable.rigidBody.isKinematic = true;
                newCassette.rigidbodyView.enabled = false;

                if (grabbable.photonView.IsMine) {
                    grabbableHandler.AvoidOngoingReset(grabbable);
                }
            }

            // Mirrors the press on the matching button object.
            if (syncPoint == BoomboxData.BoomBoxSyncPoint.PlayButtonPressed) {
                buttonHandler.TryToPressFromRemote(boomboxData.playButton);
            } else if (syncPoint == BoomboxData.BoomBoxSyncPoint.StopButtonPressed) {
                buttonHandler.TryToPressFromRemote(boomboxData.ejectButton);
            }

            // Entered last, because entering a state reads CurrentCassette, which was updated
            // above.
            EnterBoomboxState(newState);
        }

        /// <summary>
        /// OpenWithCassette and Playing dereference CurrentCassette, so they need a valid index.
        /// The sync checks guarantee one for network input, and the constructor enters only
        /// OpenNoCassette.
        /// </summary>
        private void EnterBoomboxState(BoomboxData.BoomboxState newState) {
            boomboxData.state = newState;

            switch (newState) {
                case BoomboxData.BoomboxState.OpenNoCassette:
                    StopPlaying();
                    break;
                case BoomboxData.BoomboxState.OpenWithCassette:
                    boomboxData.CurrentCassette.grabbableData.localGrabbingEnabled = true;
                    StopPlaying();
                    break;
                case BoomboxData.BoomboxState.Playing:
                    boomboxData.CurrentCassette.grabbableData.localGrabbingEnabled = false;
                    break;
            }
        }

        public void Tick() {
            TickHatch();

            if(boomboxData.state == BoomboxData.BoomboxState.Playing) {
                if(boomboxData.shouldStartTrack && IsHatchClosed()) {
                    Play();
                    boomboxData.shouldStartTrack = false;
                }

                //Moving between cassettes (e.g. when one ends)
                if(boomboxData.shouldTriggerStopPlaylistAfterCurrentSong && boomboxData.playlistController.PlaylistState == PlaylistController.PlaylistStates.Playing) {
                    boomboxData.playlistController.StopPlaylistAfterCurrentSong();
                    boomboxData.shouldTriggerStopPlaylistAfterCurrentSong = false;
                }

                // When the song ends, each client returns to OpenWithCassette on its own, without
                // an RPC.
                if(boomboxData.playlistController.PlaylistState == PlaylistController.PlaylistStates.Stopped) {
                    tracking.TrackBoomboxCassettePlayedToTheEnd(boomboxData.CurrentCassette.song.name);
                    StopPlaying();
                    EnterBoomboxState(BoomboxData.BoomboxState.OpenWithCassette);
                }
            }
        }

        public void LateTick() {
            // The current cassette takes precedence over a pending one. The chosen cassette is
            // forced kinematic and snapped into the slot every frame.
            CassetteData cassette = boomboxData.pendingLocalCasette;

            if(boomboxData.currentCassetteIndex != NO_CASSETTE) {
                cassette = boomboxData.activeCassettes[boomboxData.currentCassetteIndex];
            }

            if(cassette != null) {
                GrabbableData grabbable = cassette.grabbableData;

                if (!grabbable.rigidBody.isKinematic) {
                    grabbable.rigidBody.isKinematic = true;
                }

                Transform target = boomboxData.cassetteInsideTransform;
                cassette.transform.SetPositionAndRotation(target.position, target.rotation);
            }
        }

        private void TickHatch() {
            bool open = boomboxData.state != BoomboxData.BoomboxState.Playing;
            Transform hatch = boomboxData.boomboxHatch;
            Vector3 currentEulers = hatch.localRotation.eulerAngles;
            // Moves hatchSpeed degrees per second toward the open angle or 0. With the defaults of
            // 27 and 1, a full swing takes 27 seconds.
            float angle = Mathf.MoveTowards(currentEulers.x, open ? boomboxData.openedHatchRotationAngle : 0.0f, boomboxData.hatchSpeed * Time.deltaTime);
            hatch.localRotation = Quaternion.Euler(new Vector3(angle, currentEulers.y, currentEulers.z));
        }

        private bool IsHatchClosed() {
            return Mathf.Approximately(boomboxData.boomboxHatch.localRotation.x, 0f);
        }

        private void OnCassetteGrabbed(CassetteData cassetteData) {
            tracking.TrackBoomboxCassetteGrabbed(cassetteData.song.name);

            // Lifting the inserted cassette empties the boombox. Any other grab resends the
            // current state, which receivers drop as unchanged.
            if (boomboxData.state == BoomboxData.BoomboxState.OpenWithCassette && cassetteData.track == boomboxData.currentCassetteIndex) {
                SendSyncPointRPC(BoomboxData.BoomBoxSyncPoint.CasetteGrabbed, BoomboxData.BoomboxState.OpenNoCassette, NO_CASSETTE);
            } else {
                SendSyncPointRPC(BoomboxData.BoomBoxSyncPoint.CasetteGrabbed, boomboxData.state, boomboxData.currentCassetteIndex);
            }
        }

        private void OnCassetteReleased(CassetteData cassetteData) {
            // Inserts only when the slot is empty, no request is pending and the drop is near the
            // hatch. Until the RPC confirms, the cassette can't be grabbed and LateTick holds it
            // in place.
            if(boomboxData.state == BoomboxData.BoomboxState.OpenNoCassette && !boomboxData.localSyncPointPending && Vector3.Distance(cassetteData.transform.position, boomboxData.boomboxHatch.position) < boomboxData.maxDropCassetteDistance) {
                var cassetteIndex = cassetteData.track;

                boomboxData.pendingLocalCasette = cassetteData;

                cassetteData.grabbableData.localGrabbingEnabled = false;

                boomboxData.localSyncPointPending = true;
                SendSyncPointRPC(BoomboxData.BoomBoxSyncPoint.CasetteInserted, BoomboxData.BoomboxState.OpenWithCassette, cassetteIndex);

                tracking.TrackBoomboxCassetteInserted(cassetteData.song.name);
            }
        }

        private void OnBoomboxButtonPressed(BowserButtonData button) {
            // Play is accepted only with a cassette in an open boombox, and eject only while
            // playing. The pending flag blocks repeat sends until the sync point comes back.
            if (button == boomboxData.playButton && boomboxData.state == BoomboxData.BoomboxState.OpenWithCassette && !boomboxData.localSyncPointPending) {
                boomboxData.localSyncPointPending = true;
                SendSyncPointRPC(BoomboxData.BoomBoxSyncPoint.PlayButtonPressed, BoomboxData.BoomboxState.Playing, boomboxData.currentCassetteIndex);
                tracking.TrackBoomboxCassettePlayed(boomboxData.activeCassettes[boomboxData.currentCassetteIndex].song.name);
            } else if (button == boomboxData.ejectButton && boomboxData.state == BoomboxData.BoomboxState.Playing && !boomboxData.localSyncPointPending) {
                boomboxData.localSyncPointPending = true;
                SendSyncPointRPC(BoomboxData.BoomBoxSyncPoint.StopButtonPressed, BoomboxData.BoomboxState.OpenWithCassette, boomboxData.currentCassetteIndex);
                // Fraction of the clip already played; for example, 30 s into a 120 s clip gives
                // 0.25.
                var percentage = boomboxData.playlistController.ActiveAudioSource.time / boomboxData.playlistController.CurrentPlaylistClip.length;
                tracking.TrackBoomboxCassetteEjected(boomboxData.activeCassettes[boomboxData.currentCassetteIndex].song.name, percentage);
            }
        }

        private void OnPlayerEnteredRoom(Player newPlayer) {
            // Only the owner answers, and it sends to the newcomer alone. If there is no active
            // source, the offset is 0.
            if (boomboxData.photonView.IsMine) {
                int timeSamples = 0;

                var audioSource = boomboxData.playlistController.ActiveAudioSource;
                if (audioSource != null) {
                    timeSamples = audioSource.timeSamples;
                }

                boomboxData.photonView.RPC(nameof(boomboxData.BowserBoomboxCatchupRPC), newPlayer, boomboxData.state, boomboxData.currentCassetteIndex, timeSamples);
            }
        }

        private void OnBoomboxCatchupRPC(int boomboxState, int cassette, int timeSamples) {
            BowserLog.Log($"RPC: Received catchup state {boomboxState}, track id = {cassette} and timeSamples = {timeSamples}", this);
            // The offset is kept only when the state is Playing; then the normal sync path is
            // reused. OnSongChanged seeks to the offset once Play triggers the clip.
            boomboxData.startSongAt = boomboxState == (int)BoomboxData.BoomboxState.Playing ? timeSamples : 0;
            OnSyncPointRPC(BoomboxData.BoomBoxSyncPoint.Catchup, (BoomboxData.BoomboxState)boomboxState, cassette);
        }

        private void Play() {
            PlaylistController pc = boomboxData.playlistController;
            pc.ChangePlaylist("Boombox", false);
            pc.TriggerPlaylistClip(boomboxData.CurrentCassette.song.name);
            // Tells Tick to request a stop after this song once the playlist reports it is
            // playing.
            boomboxData.shouldTriggerStopPlaylistAfterCurrentSong = true;
            boomboxData.playlistController.isShuffle = false;
            BowserLog.Log("Boombox Play '" + boomboxData.CurrentCassette.song.name + "'", this);
        }

        private void StopPlaying() {
            PlaylistController pc = boomboxData.playlistController;
            // Returns early when already on the default playlist, so it isn't restarted.
            if (pc.CurrentPlaylist.playlistName == defaultPlaylist.playlistName)
                return;
            pc.isShuffle = true;
            pc.isAutoAdvance = true;
            pc.ChangePlaylist(defaultPlaylist.playlistName, true);
            boomboxData.startSongAt = 0;
            BowserLog.Log("Boombox StopPlaying", this);
        }

        public void Stop() {
            // Unsubscribes the two external events hooked in the constructor; the null checks
            // allow partial teardown.
            if (networkManager != null) {
                networkManager.onPlayerEnteredRoom -= OnPlayerEnteredRoom;
            }

            if(boomboxData.playlistController != null) {
                boomboxData.playlistController.SongChanged -= OnSongChanged;
            }
        }
    }
}
