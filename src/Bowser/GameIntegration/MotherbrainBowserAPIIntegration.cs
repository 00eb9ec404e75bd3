/*
 * Runs the lobby screen that talks to the Bowser service. Start brings up XR, builds the game
 * properties and calls Setup on a new BowserAPI with this object as listener. It then wires every
 * button, shows any failure left on bowserIntegration, and either reloads scene 0 for a
 * SendOnJoinStruct payload or clears the payloads. Update ticks the API each frame while it
 * exists, and listener callbacks drive the loading panel, the public room buttons and the error
 * text. OnDestroy stops XR and the API.
 */
using Bowser;
using Bowser.Core;
using InspectorToolkit;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Bowser.GameIntegration
{
    public class MotherbrainBowserAPIIntegration : MonoBehaviour, IBowserAPIListener, IBowserAPIIntegrationUI
    {
        public SceneSettings sceneSettings;
        [Header("Public rooms")]
        public GameObject joinPublicRoomLabel;
        public Button createPublicRoomButton;
        public Button[] joinPublicRoomButtons;

        [Header("Private rooms")]
        public TextMeshProUGUI joinPrivateRoomLabel;
        public Button createPrivateRoomButton;
        public Button joinPrivateRoomButton;
        public Button clearRoomCodeButton;
        public Button[] addNumberToRoomCodeButtons;

        [Header("Error message")]
        public TextMeshProUGUI errorMessage;
        public GameObject errorMessageParent;

        [Header("Loading")]
        public int spinningVelocity;
        public GameObject loadingSpinner;
        public GameObject loadingPanel;

        [Header("Bowser integration data")]
        public BowserIntegration bowserIntegration;

        [Header("Deeplink testing")]
        public DeepLinkData deepLink = new DeepLinkData("Lobby_DebsDungeon", "1000", "matchId");

        private IBowserAPI bowserAPI;
        private XRPluginManager xrPluginManager;
        private string privateRoomCode;
        private bool isLoading;
        private bool isQuitting = false;

        /// <summary>
        /// Invoking onClick runs the listeners that SetupButton added, so the error message is
        /// cleared exactly as on a real press.
        /// </summary>
        void IBowserAPIIntegrationUI.CreatePublicRoom()
        {
            createPublicRoomButton.onClick.Invoke();
        }

        void IBowserAPIIntegrationUI.CreatePrivateRoom()
        {
            createPrivateRoomButton.onClick.Invoke();
        }

        bool IBowserAPIIntegrationUI.IsLoading { get { return isLoading; } }

        private void Start()
        {
            xrPluginManager = new XRPluginManager();
            xrPluginManager.InitializeXRSynchronously(false);

            BowserGameProperties bowserGameProperties = new MotherbrainBowserGameProperties(sceneSettings.integration.Name);

            bowserAPI = new BowserAPI();
            // The button lambdas read bowserAPI at click time, so they use whatever instance the
            // field holds then.
            bowserAPI.Setup(bowserIntegration, bowserGameProperties, this);

            SetupUIActions();

            // A failure stored on bowserIntegration is shown once on entry; any reason other than
            // the three listed shows nothing.
            if (bowserIntegration.HasFailureReason())
            {
                var failureReason = bowserIntegration.GetFailureReason();
                switch (failureReason)
                {
                    case IBowserAPI.FailureReason.ConnectionLost:
                        ShowErrorMessage("Lost connection!");
                        break;
                    case IBowserAPI.FailureReason.FailedToJoinRoom:
                        ShowErrorMessage("Failed to join room!");
                        break;
                    case IBowserAPI.FailureReason.RoomIsFull:
                        ShowErrorMessage("Failed to join room, room is full!");
                        break;
                    default:
                        break;
                }
            }
            // A group launched in the lounge boots the host game, which takes the launch's payload (SocialProviderParea).
            foreach (var payload in bowserIntegration.GetPayloadsForHostGame())
            {
                // The first SendOnJoinStruct payload sets BootFromParea and loads scene index 0.
                // The return skips ClearPayloadsForHostGame, so the payloads are not cleared on
                // that path.
                if (payload is SendOnJoinStruct)
                {
                    MotherbrainGlobalVars.BootFromParea = true;
                    UnityEngine.SceneManagement.SceneManager.LoadScene(0);
                    return;
                }
            }

            // Reached only when no payload was a SendOnJoinStruct.
            bowserIntegration.ClearPayloadsForHostGame();
        }

        private void Update()
        {
            // The null check skips ticking before Start has run and after OnServiceStopped sets
            // bowserAPI to null.
            bowserAPI?.Tick();
        }

        /// <summary>
        /// Shows or hides loadingPanel and records the state for IsLoading. Each call with true
        /// turns the spinner about z by spinningVelocity times the frame time in degrees; for
        /// example, 180 at 0.02 s gives 3.6 degrees.
        /// </summary>
        private void SetLoading(bool loading)
        {
            if (loading)
            {
                loadingPanel.SetActive(true);
                loadingSpinner.transform.Rotate(0, 0, spinningVelocity * Time.deltaTime);
            }
            else
            {
                loadingPanel.SetActive(false);
            }
            isLoading = loading;
        }

        /// <summary>
        /// Every join button is hidden first so rooms from an older list vanish, and the label
        /// shows only for a non-empty list. Rooms beyond the button count are logged and dropped: 5
        /// rooms with 3 buttons show rooms 0 to 2 and log 'Showing 3 out of 5 rooms'.
        /// </summary>
        private void SetupPublicRoomListUI(List<RoomDisplayInfo> roomDisplayInfos)
        {
            foreach (var joinPublicRoomButton in joinPublicRoomButtons)
                joinPublicRoomButton.gameObject.SetActive(false);

            var roomInfo = roomDisplayInfos;
            joinPublicRoomLabel.SetActive(roomInfo.Count > 0);

            for (int i = 0; i < roomInfo.Count; i += 1)
            {
                if (i < joinPublicRoomButtons.Length)
                {
                    Button button = joinPublicRoomButtons[i];
                    RoomDisplayInfo room = roomInfo[i];
                    // Old listeners are removed so a reused button joins only the room it now
                    // shows. room is a per-iteration local, so each lambda keeps its own
                    // roomNumber, which also becomes the label.
                    button.onClick.RemoveAllListeners();
                    SetupButton(button, () =>
                    {
                        bowserAPI.CreateOrJoinPublicRoom(room.roomNumber);
                    }, room.roomNumber);
                    button.gameObject.SetActive(true);
                }
                else
                {
                    Debug.Log($"Room limit for UI reached. Showing {joinPublicRoomButtons.Length} out of {roomInfo.Count} rooms");
                    break;
                }
            }
        }

        private void SetupUIActions()
        {
            ClearErrorMessage();
            // An empty list hides all join buttons and the label until the first OnRoomListUpdate.
            SetupPublicRoomListUI(new List<RoomDisplayInfo>());

            SetupButton(createPublicRoomButton, () =>
            {
                bowserAPI.CreateAndJoinPublicRoom();
            });

            SetupButton(createPrivateRoomButton, () =>
            {
                bowserAPI.CreateAndJoinPrivateRoom(1);
            });

            SetupButton(clearRoomCodeButton, () =>
            {
                privateRoomCode = string.Empty;
                UpdatePrivateRoomCodeLabel();
            });

            SetupButton(joinPrivateRoomButton, () =>
            {
                // privateRoomCode is null until a digit or clear is pressed, and it is sent as it
                // stands.
                bowserAPI.JoinPrivateRoom(privateRoomCode);
            });

            // Digit buttons 0 to 9 each append their own digit, because copiedIndex gives each
            // lambda its own value. Pressing 4 then 2 makes the code '42' and the label 'Join:
            // 42', and a null code plus '4' is '4'. The array needs at least ten buttons or the
            // indexing throws.
            for (int i = 0; i < 10; i++)
            {
                var copiedIndex = i;
                SetupButton(addNumberToRoomCodeButtons[copiedIndex], () =>
                {
                    privateRoomCode += copiedIndex.ToString();
                    UpdatePrivateRoomCodeLabel();
                }, copiedIndex.ToString());
            }

            errorMessageParent.SetActive(false);
        }

        private void ClearErrorMessage()
        {
            errorMessageParent.SetActive(false);
        }

        private void UpdatePrivateRoomCodeLabel()
        {
            joinPrivateRoomLabel.text = "Join: " + privateRoomCode;
        }

        /// <summary>
        /// A non-null label replaces the text of the first TextMeshProUGUI under the button. The
        /// added listener clears any error before running the action, so each press hides the
        /// previous message.
        /// </summary>
        private void SetupButton(Button button, UnityAction onButtonPressed, string label = null)
        {
            if (label != null)
                button.GetComponentInChildren<TextMeshProUGUI>().text = label;

            button.onClick.AddListener(() =>
            {
                ClearErrorMessage();
                onButtonPressed();
            });
        }

        private void ShowErrorMessage(string message)
        {
            errorMessageParent.SetActive(true);
            errorMessage.text = message;
        }

        private void OnApplicationQuit()
        {
            // Unity calls OnApplicationQuit before OnDestroy when the app exits. Stop therefore
            // receives true on exit and false when the object is destroyed otherwise, such as on a
            // scene load.
            isQuitting = true;
        }

        private void OnDestroy()
        {
            xrPluginManager.Stop(isQuitting);
            bowserAPI?.Stop();
        }

        void IBowserAPIListener.OnConnecting()
        {
            BowserLog.Log("OnConnecting", this);
            // The loading panel stays up from OnConnecting until OnConnectionReady.
            SetLoading(true);
        }

        void IBowserAPIListener.OnConnectionReady()
        {
            BowserLog.Log("OnConnectionReady", this);
            SetLoading(false);
        }

        void IBowserAPIListener.OnConnectionLost()
        {
            ShowErrorMessage("Connection lost");
        }

        void IBowserAPIListener.OnRoomListUpdate(List<RoomDisplayInfo> roomDisplayInfos)
        {
            SetupPublicRoomListUI(roomDisplayInfos);
        }

        void IBowserAPIListener.OnRoomRequestError(IBowserAPI.FailureReason failureReason)
        {
            // The enum name is appended, e.g. 'Error! RoomIsFull'.
            ShowErrorMessage("Error! " + failureReason);
        }

        void IBowserAPIListener.OnWillStartTransition()
        {
        }

        public void OnServiceStopped()
        {
            // Once the service stops, a later deep link call hits a null reference.
            bowserAPI = null;
        }

        /// <summary>
        /// Inspector button that sends deepLink through the current bowserAPI.
        /// </summary>
        [ButtonMethod(PlayModeVisibility.NotPlaying, ButtonMethodDrawOrder.AfterInspector)]
        public void DeeplinkIntoBowser()
        {
            bowserAPI.DeepLinkIntoBowser(deepLink);
        }
    }
}
