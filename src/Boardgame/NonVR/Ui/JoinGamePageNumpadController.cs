/*
 * Builds a room code of up to five digits from on-screen numpad buttons or from keyboard text,
 * with the same display and blinking cursor as the keyboard-only page. A back button and Backspace
 * remove one digit at a time, and Enter clicks the JoinGame button while it is interactable. The
 * page also follows NonVrInput's navigation style: it resets or clears the selected UI element
 * when told to, and sets a default selection on enable when the style needs one. Every change to
 * the code goes through SetRoomCodeString, which raises RoomCodeChanged.
 */
using Boardgame.Ui.LobbyMenu;
using Fidelity.Singleton;
using TMPro;
using UnityEngine;

namespace Boardgame.NonVR.Ui
{
    public class JoinGamePageNumpadController : MonoBehaviour
    {
        public delegate void RoomCodeChangedDelegate(string roomCode);

        public event RoomCodeChangedDelegate RoomCodeChanged;

        [SerializeField] private TMP_Text[] roomCodeTmp;
        private string roomCodeString;
        private DesktopMenuButton joinButton;

        [SerializeField] private NonVrButton[] numpadButtons;
        [SerializeField] private NonVrButton backButton;
        private DefaultSelection defaultSelection;

        private void Awake()
        {
            // The buttons are mapped by array position: for indices 0 to 9, index | 48 equals
            // index + 48, so index 7 becomes 55, the character '7'.
            for (int i = 0; i < numpadButtons.Length; i++)
            {
                NonVrButton numButton = numpadButtons[i];
                // Copied into a new variable because all iterations share the loop variable i, and
                // every lambda would otherwise see its final value.
                int index = i;
                numButton.clickCallback += () => OnTextInput((char)(index | 48));
            }

            defaultSelection = GetComponent<DefaultSelection>();
            // Plain assignment replaces any click callbacks already on the back button, unlike the
            // += used for the numpad buttons.
            backButton.clickCallback = () => TryDeleteLastRoomCodeNumber();
        }

        /// <summary>
        /// The JoinGame button is found once and cached, the code is cleared on every enable, and
        /// each subscription made here is removed again in OnDisable.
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
                        break;
                    }
                }
            }


            ClearRoomCode();

            // A starting selection is applied only for navigation styles that need one, such as
            // moving focus with directions instead of pointing.
            if (NonVrInput.Instance.CurrentNavigationStyleRequiresInitializedSelection())
            {
                ResetSelection();
            }

            NonVrInput.Keyboard.OnTextInput += OnTextInput;
            NonVrInput.Instance.NavigationStyleResetsSelection += ResetSelection;
            NonVrInput.Instance.NavigationStyleClearsSelection += ClearSelection;
        }

        private void OnDisable()
        {
            NonVrInput.Keyboard.OnTextInput -= OnTextInput;
            NonVrInput.Instance.NavigationStyleResetsSelection -= ResetSelection;
            NonVrInput.Instance.NavigationStyleClearsSelection -= ClearSelection;
        }

        private void ResetSelection()
        {
            // The navigation-style events can fire while the page is inactive, and without this
            // guard a hidden page would take the selection.
            if (isActiveAndEnabled)
            {
                defaultSelection.ApplyDefaultSelectable(false);
            }
        }

        private void ClearSelection()
        {
            NonVrUiUtils.ClearCurrentSelectedObjectIfViewActive(this);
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
            UpdateRoomCodeDisplay();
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
        /// Unlike the keyboard-only page, clearing the code here leaves the join button's state
        /// unchanged.
        /// </summary>
        public void ClearRoomCode()
        {
            SetRoomCodeString("");
            for (int i = roomCodeTmp.Length - 1; i >= 0; i--)
            {
                roomCodeTmp[i].text = "";
            }
            ResetCursor();
        }

        /// <summary>
        /// Returns false and changes nothing on an empty code; otherwise, for "123", it blanks
        /// field 2, shortens the code to "12", raises RoomCodeChanged and moves the cursor back to
        /// position 2.
        /// </summary>
        public bool TryDeleteLastRoomCodeNumber()
        {
            if (roomCodeString.Length == 0)
            {
                return false;   
            }
            
            roomCodeTmp[roomCodeString.Length - 1].text = "";

            roomCodeString = roomCodeString.Substring(0, roomCodeString.Length - 1);
            SetRoomCodeString(roomCodeString);

            ResetCursor();
            return true;
            }
            
        private void SetRoomCodeString(string roomCode)
        {
            roomCodeString = roomCode;
            RoomCodeChanged?.Invoke(roomCode);
        }

        /// <summary>
        /// Also toggles isSelectable, so the join button can be skipped by navigation while it
        /// cannot be used.
        /// </summary>
        public void EnableJoinButton(bool enable)
        {
            if (joinButton != null)
            {
                joinButton.interactable = enable;
                joinButton.isSelectable = enable;
            }
        }

        public GameObject[] cursors;
        int cursorIndex = 0;
        bool showCursor = false;

        const float cursorOnTime = 1;
        /// <summary>
        /// The cursor is shown for 1 s and hidden for 0.9 s, and ResetCursor starts the timer at
        /// 0.7 so the cursor appears 0.2 s after each change.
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
            cursorTimer = cursorOffTime - cursorWaitBeforeAppear;
            UpdateCursor(roomCodeString.Length);
        }

        private void Update()
        {
            // Keys are ignored while the page is not active and enabled, but the cursor blink
            // keeps running.
            if (isActiveAndEnabled)
            {
                if (NonVrInput.Keyboard.BackspaceKeyWasPressedThisFrame)
                {
                    TryDeleteLastRoomCodeNumber();
                }

                if (joinButton.interactable && NonVrInput.Keyboard.EnterKeyWasPressedThisFrame)
                {
                    joinButton.CallPointerClick();
                }
            }

            // Subtracting the phase length keeps the leftover time, so the blink period stays
            // steady even when frames vary in length.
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
