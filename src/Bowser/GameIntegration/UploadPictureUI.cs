/*
 * Drives the in-world panel of one photo camera, which lets the holder upload a picture they have
 * taken to a Discord channel. Start subscribes to the shared PhotoCameraHandler events and parents
 * the panel to the camera's root; most handlers ignore any camera index other than myCameraIndex.
 * Taking a picture puts the panel into a preview state, and the Yes button starts an upload and
 * switches to Uploading. Tick, called each frame, polls the upload on the holder's client and then
 * shows the result. SetCameraUIState keeps the current and previous states on the UIData, and Stop
 * removes the event subscriptions.
 */
using Bowser.Discord;
using Bowser.Interaction;
using Bowser.PhotoCamera;
using Fidelity.Localization;
using System;
using TMPro;
using UnityEngine;

namespace Bowser.GameIntegration
{
    public class UploadPictureUI
    {
        private UploadPictureUIData data;
        private PhotoCameraHandler photoCameraHandler;
        private readonly BowserDiscord discordHandler;
        private readonly Locale locale = Fidelity.Singleton.Singleton<Locale>.Instance;
        /// <summary>
        /// Chooses between the production and development channel names in the text shown on the
        /// panel.
        /// </summary>
        private bool isProduction;
        private string playerName;
        private readonly IPhotoCameraTracking tracking;

        // This is the index of the camera this ui belongs to. This is required
        // because the call back has no way to scope itself down to a single camera.
        private int myCameraIndex;

        // Track who is holding the camera locally, so we know whether to upload as preview or remote
        private bool isLocalGrabbed;

        public UploadPictureUI(UploadPictureUIData data, int cameraIndex, PhotoCameraHandler photoCameraHandler, BowserDiscord discordHandler, IPhotoCameraTracking tracking
                                , string playerName, bool isProduction)
        {
            this.data = data;
            this.myCameraIndex = cameraIndex;
            this.photoCameraHandler = photoCameraHandler;
            this.discordHandler = discordHandler;
            this.tracking = tracking;
            this.isProduction = isProduction;
            this.playerName = playerName;
            this.isLocalGrabbed = false;
        }

        /// <summary>
        /// Returns this so that construction and Start can be chained.
        /// </summary>
        public UploadPictureUI Start()
        {
            this.photoCameraHandler.onCameraSetup += OnSetupUIButtons;
            this.photoCameraHandler.onCameraGrabBegin += OnCameraGrabBegin;
            this.photoCameraHandler.onCameraGrabEnd += OnCameraGrabEnd;
            this.photoCameraHandler.onTakePicture += OnTakePicture;
            this.photoCameraHandler.onCameraReset += OnCameraReset;

            var gameData = this.photoCameraHandler.GetPhotoCameraData(this.myCameraIndex);

            // Parenting the panel to the camera root makes it move with the camera, posed by the
            // UIData's local position and Euler rotation.
            this.data.transform.parent = gameData.cameraRootTransform.transform;
            this.data.transform.SetLocalPositionAndRotation(this.data.localPosition, Quaternion.Euler(this.data.localRotationEulers));

            return this;
        }

        private void OnSetupUIButtons(int cameraIndex)
        {
            var buttons = this.data.buttons;
            for (int i = 0; i < buttons.Length; i++)
            {
                int index = cameraIndex; // Avoid closure issue
                int buttonIndex = i; // Avoid closure issue

                // The setup event is not filtered by camera index, so OnUIButtonPress drops
                // presses meant for other cameras.
                buttons[buttonIndex].button.OnClicked += (_) => OnUIButtonPress(index, buttons[buttonIndex]);
            }
        }

        private void OnCameraGrabBegin(int cameraIndex, bool isLocal)
        {
            if (cameraIndex != this.myCameraIndex) return;

            // The client of the local grabber gets the local picture renderer and is the one that
            // later polls the upload; other clients get the remote renderer.
            if (isLocal)
            {
                this.isLocalGrabbed = true;

                var localRenderer = this.data.localPictureRoot.GetComponent<MeshRenderer>();
                this.photoCameraHandler.SetLocalPictureRenderer(cameraIndex, localRenderer);
            }
            else
            {
                var remoteRenderer = this.data.remotePictureRoot.GetComponent<MeshRenderer>();
                this.photoCameraHandler.SetRemotePictureRenderer(cameraIndex, remoteRenderer);
            }
        }

        private void OnCameraGrabEnd(int cameraIndex, bool isLocal)
        {
            if (cameraIndex != this.myCameraIndex) return;

            if (isLocal)
            {
                this.isLocalGrabbed = false;
            }
        }

        /// <summary>
        /// There is no index check here because SetCameraUIState ignores other cameras. The
        /// photographer's client shows the preview UI, and other clients show the remote picture.
        /// </summary>
        private void OnTakePicture(int cameraIndex, bool localPictureTaken)
        {
            if (localPictureTaken)
            {
                SetCameraUIState(cameraIndex, CameraUIState.WaitForInput, this.data.previewUI);
            }
            else
            {
                SetCameraUIState(cameraIndex, CameraUIState.RemotePreview, this.data.remotePictureRoot);
            }
        }

        private void OnCameraReset(int cameraIndex)
        {
            if (cameraIndex != this.myCameraIndex) return;

            // Records the previous state as well, so a later WaitForInput coming from Hidden shows
            // the upload prompt.
            this.data.prevCameraUIState = this.data.cameraUIState;
            this.data.cameraUIState = CameraUIState.Hidden;

            this.data.gameObject.SetActive(false);
            this.data.localPictureRoot.SetActive(false);
            this.data.remotePictureRoot.SetActive(false);
        }

        private void OnUIButtonPress(int cameraIndex, CameraUIButtonData button)
        {
            if (cameraIndex != this.myCameraIndex) return;

            PhotoCameraData gameData = this.photoCameraHandler.GetPhotoCameraData(cameraIndex);

            switch (button.buttonType)
            {
                case CameraUIButtonData.ButtonType.Yes:
                    // Production mode is read from the application here, not from the isProduction
                    // field that is used for the channel-name text.
                    var productionMode = BowserApplication.IsProduction();

                    discordHandler.UploadPicture(gameData.localPicture, playerName, data.uploadMessage, productionMode);
                    SetCameraUIState(cameraIndex, CameraUIState.Uploading, this.data.loadingUI);

                    // Marks the camera as busy until Tick sees that the upload has finished.
                    gameData.uiBusy = true;
                    break;

                case CameraUIButtonData.ButtonType.No:
                    // No and Return both reset the camera UI on every client through an RPC, not
                    // only on this one.
                    gameData.photonView.RPC(nameof(PhotoCameraHandler.BowserResetCameraUIRPC), Photon.Pun.RpcTarget.All);
                    break;
                case CameraUIButtonData.ButtonType.Return:
                    gameData.photonView.RPC(nameof(PhotoCameraHandler.BowserResetCameraUIRPC), Photon.Pun.RpcTarget.All);
                    break;
            }
        }

        /// <summary>
        /// Ignored for other cameras. The previous state is recorded before switching because
        /// WaitForInput uses it to choose its text.
        /// </summary>
        private void SetCameraUIState(int cameraIndex, CameraUIState state, GameObject nextUI)
        {
            if (cameraIndex != this.myCameraIndex) return;

            PhotoCameraData gameData = this.photoCameraHandler.GetPhotoCameraData(cameraIndex);

            // Track camera change
            this.data.prevCameraUIState = this.data.cameraUIState;
            this.data.cameraUIState = state;

            if (state == CameraUIState.Hidden)
            {
                // Hide everything
                this.data.gameObject.SetActive(false);
                this.data.localPictureRoot.SetActive(false);
                this.data.remotePictureRoot.SetActive(false);
                return;
            }
            if (state == CameraUIState.WaitForInput)
            {
                // Coming from Hidden means a new picture, so the upload prompt is shown. Coming
                // back from Uploading shows the prompt on success and the failure text otherwise.
                // Any other previous state leaves both texts as they were.
                if (this.data.prevCameraUIState == CameraUIState.Hidden)
                {
                    this.data.uploadFailedText.SetActive(false);
                    this.data.uploadText.SetActive(true);
                }
                else if (this.data.prevCameraUIState == CameraUIState.Uploading)
                {
                    if (this.data.success)
                    {
                        this.data.uploadFailedText.SetActive(false);
                        this.data.uploadText.SetActive(true);
                    }
                    else
                    {
                        this.data.uploadText.SetActive(false);
                        this.data.uploadFailedText.SetActive(true);
                    }
                }
            }

            // Dictate what state we're in for this camera
            bool productionMode = this.isProduction;
            // A root is shown only if its ui is the requested nextUI and the camera's PhotonView
            // belongs to this client; every other root is hidden, and on a non-owner client all
            // roots are hidden.
            foreach (var currentState in this.data.cameraUIRoots)
            {
                bool activateUI = nextUI == currentState.ui;

                // Only set active for owning photo camera object
                activateUI &= gameData.photonView.IsMine;

                if (activateUI)
                {
                    this.data.localPictureRoot.SetActive(currentState.showPicture);

                    if (currentState.includeChannel)
                    {
                        var discordChannelName = productionMode ? this.data.channelName : this.data.devChannelName;
                        // The {0} placeholder in the localized string is replaced with the
                        // production or development channel name.
                        currentState.textToChange.text = this.locale.GetString(currentState.stringID).Replace("{0}", discordChannelName);
                    }
                }

                currentState.ui.SetActive(activateUI);
                this.data.gameObject.SetActive(true);
            }
            // Non-owners see the remote copy of the picture instead of any root.
            if (!gameData.photonView.IsMine)
            {
                this.data.remotePictureRoot.SetActive(true);
            }
        }

        /// <summary>
        /// Polls only while the state is Uploading and only on the client that grabbed the camera
        /// locally.
        /// </summary>
        public void Tick()
        {
            if (this.data.cameraUIState == CameraUIState.Uploading)
            {
                // Only local grabbed cameras should process teh response
                if (this.isLocalGrabbed)
                {
                    UploadStatus status = discordHandler.GetUploadStatus();
                    if (status == UploadStatus.Uploading)
                    {
                        // Spins the wheel around its local Z axis using unscaled time, so it keeps
                        // turning even when the time scale is zero.
                        this.data.spinningWheel.transform.Rotate(-1 * new Vector3(0, 0, this.data.spinningWheelSpeed * Time.unscaledDeltaTime), Space.Self);
                    }
                    else
                    {
                        // Any status other than Done counts as a failure.
                        this.data.success = (status == UploadStatus.Done) ? true : false;

                        tracking.TrackUploadPhoto(this.data.success);

                        // Success shows the uploaded UI and failure goes back to the preview UI.
                        // Because the previous state is now Uploading, the failure text is shown
                        // in that case.
                        GameObject ui = this.data.success ? this.data.uploadedUI : this.data.previewUI;

                        SetCameraUIState(this.myCameraIndex, CameraUIState.WaitForInput, ui);

                        // Clears the busy flag that was set when Yes was pressed.
                        this.photoCameraHandler.GetPhotoCameraData(this.myCameraIndex).uiBusy = false;
                    }
                }
            }
        }

        public void Stop()
        {
            this.photoCameraHandler.onCameraSetup -= OnSetupUIButtons;
            this.photoCameraHandler.onCameraGrabBegin -= OnCameraGrabBegin;
            this.photoCameraHandler.onCameraGrabEnd -= OnCameraGrabEnd;
            this.photoCameraHandler.onTakePicture -= OnTakePicture;
            this.photoCameraHandler.onCameraReset -= OnCameraReset;
        }
    }
}
