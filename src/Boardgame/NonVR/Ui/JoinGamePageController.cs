/*
 * Collects a room code of up to five digits from keyboard text input, shows one digit per text
 * field, and moves a blinking cursor to the next empty position. OnEnable finds the JoinGame menu
 * button and starts from an empty code, and Update handles Backspace, Enter and the blink timer.
 * Every change to the code goes through SetRoomCodeString, which raises RoomCodeChanged. The join
 * button starts disabled and is only enabled from outside through EnableJoinButton.
 */
using Boardgame.Ui.LobbyMenu;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui
{
    public class JoinGamePageController : MonoBehaviour
    {
        /// <summary>
        /// One text field per digit position; UpdateRoomCodeDisplay indexes it up to the code
        /// length, so it needs at least five entries.
        /// </summary>
        [SerializeField] private TMP_Text[] roomCodeTmp;
        private string roomCodeString;
        private DesktopMenuButton joinButton;
        private Button joinButtonUi;

        public delegate void RoomCodeChangedDelegate(string roomCode);

        public event RoomCodeChangedDelegate RoomCodeChanged;

        /// <summary>
        /// The JoinGame button is looked up only on the first enable and cached after that, while
        /// the code is cleared on every enable.
        /// </summary>
        private void OnEnable()
        {
            if (joinButton == null)
            {
                var btns = GetComponentsInChildren<DesktopMenuButton>();
                for (int i = 0; i < btns.Length; i++)
                {
                    if (btns[i].buttonId == LobbyMenu.ButtonId.JoinGame)
                    {
                        joinButton = btns[i];
                        joinButtonUi = joinButton.GetComponent<Button>();
                        break;
                    }
                }
            }

            ClearRoomCode();
            // Unsubscribed again in OnDisable, so input only reaches this page while it is
            // enabled.
            NonVrInput.Keyboard.OnTextInput += OnTextInput;
        }

        private void OnDisable()
        {
            NonVrInput.Keyboard.OnTextInput -= OnTextInput;
        }

        private void OnTextInput(char c)
        {
            // if not a number, ignore
            if (!char.IsNumber(c))
                return;

            // if room code is full, ignore
            if (roomCodeString.Length >= 5)
                return;

            // append character to room code
            SetRoomCodeString(roomCodeString + c);
            // The whole display is rewritten from the string after each appended digit, so the
            // fields never fall out of step with roomCodeString.
            UpdateRoomCodeDisplay();
            // Moves the cursor to the new length, for example to position 3 after a third digit,
            // and restarts its blink.
            ResetCursor();
        }

        private void UpdateRoomCodeDisplay()
        {
            for (int i = 0; i < roomCodeString.Length; i++)
            {
                roomCodeTmp[i].text = roomCodeString[i].ToString();
            }

            for (int i = roomCodeString.Length; i < roomCodeTmp.Length; i++)
            {
                roomCodeTmp[i].text = "";
            }
        }

        /// <summary>
        /// Expects OnEnable to have found the JoinGame button, and clicks it only while it is
        /// interactable.
        /// </summary>
        public void SubmitRoomCode()
        {
            if (joinButton.interactable)
            {
                joinButton.CallPointerClick();
            }
        }

        /// <summary>
        /// Disables the join button first, and raises RoomCodeChanged with an empty string through
        /// SetRoomCodeString.
        /// </summary>
        public void ClearRoomCode()
        {
            EnableJoinButton(false);
            SetRoomCodeString("");
            for (int i = roomCodeTmp.Length - 1; i >= 0; i--)
            {
                roomCodeTmp[i].text = "";
            }

            ResetCursor();
        }

        private void SetRoomCodeString(string roomCode)
        {
            roomCodeString = roomCode;
            RoomCodeChanged?.Invoke(roomCode);
        }

        /// <summary>
        /// Sets both the DesktopMenuButton flag and the Unity Button so the two stay in step, and
        /// does nothing if no JoinGame button was found.
        /// </summary>
        public void EnableJoinButton(bool enable)
        {
            if (joinButton != null)
            {
                joinButton.interactable = enable;
                joinButtonUi.interactable = enable;
            }
        }

        /// <summary>
        /// One cursor object per digit position; only the one at cursorIndex is shown, and only
        /// during the visible half of the blink.
        /// </summary>
        public GameObject[] cursors;
        int cursorIndex = 0;
        bool showCursor = false;

        const float cursorOnTime = 1;
        /// <summary>
        /// The cursor is shown for 1 s and hidden for 0.9 s.
        /// </summary>
        const float cursorOffTime = 1 - 0.1f;
        const float cursorWaitBeforeAppear = 0.2f;
        float cursorTimer = 0;

        private void UpdateCursor(int newIndex = -1)
        {
            if (newIndex >= 0)
                cursorIndex = newIndex;

            int cursorCount = cursors.Length;
            for (int i = 0; i < cursorCount; i++)
            {
                cursors[i].SetActive(showCursor && i == cursorIndex);
            }
        }

        private void ResetCursor()
        {
            showCursor = false;
            // Setting the timer to 0.9 - 0.2 = 0.7 makes the cursor appear 0.2 s after input
            // instead of after a full hidden phase.
            cursorTimer = cursorOffTime - cursorWaitBeforeAppear;
            UpdateCursor(roomCodeString.Length);
        }

        private void Update()
        {
            // Backspace clears the whole code here, not just the last digit.
            if (NonVrInput.Keyboard.BackspaceKeyWasPressedThisFrame)
            {
                ClearRoomCode();
            }

            if (joinButton.interactable && NonVrInput.Keyboard.EnterKeyWasPressedThisFrame)
            {
                joinButton.CallPointerClick();
            }

            // Subtracting the phase length instead of resetting to zero keeps the leftover time,
            // so the blink does not drift when frames run long.
            cursorTimer += Time.deltaTime;
            if (showCursor)
            {
                if (cursorTimer >= cursorOnTime)
                {
                    cursorTimer -= cursorOnTime;
                    showCursor = false;
                    UpdateCursor();
                }
            }
            else
            {
                if (cursorTimer >= cursorOffTime)
                {
                    cursorTimer -= cursorOffTime;
                    showCursor = true;
                    UpdateCursor();
                }
            }
        }
    }
}
