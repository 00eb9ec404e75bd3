/*
 * Runs a networked fake password terminal. A button press is first checked against the local state
 * and, if allowed, broadcast as an RPC to all clients. Each client's RPC handler then calls
 * EnterState, which resets the text field and queues text pieces in inputBuffer. Tick must be
 * called every frame and reveals one queued piece per interval as a typing effect. The PhotonView
 * owner sends its current state to each newly joined player, who replays that state's typing from
 * the start.
 */
using System.Collections.Generic;
using Bowser.Legacy;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;

namespace Bowser
{
    public class ComputerHandler
    {
        private enum ComputerState
        {
            Idle,
            KeyboardSelected,
            WrongPasswordFeedBack,
        }
        
        private NetworkManager networkManager;
        private ComputerData computerData;

        private ComputerState computerState;
        
        private Queue<string> inputBuffer;
        float nextInputUpdateTime;
        /// <summary>
        /// This is the number of seconds between revealed pieces. nextInputUpdateTime starts at
        /// zero, so the first Tick that has queued text prints at once.
        /// </summary>
        float inputUpdateInterval = .2f;

        public ComputerHandler(
            BowserButtonHandler buttonHandler,
            ComputerData computerData,
            NetworkManager networkManager)
        {
            inputBuffer = new Queue<string>();
            
            this.computerData = computerData;
            this.networkManager = networkManager;

            computerState = ComputerState.Idle;

            computerData.onComputerSelectedRPC = OnComputerSelectedRPC;
            computerData.onComputerEnterButtonPressedRPC = OnComputerEnterButtonPressedRPC;
            computerData.onComputerCatchupRPC = OnComputerCatchupRPC;

            networkManager.onPlayerEnteredRoom += OnPlayerEnteredRoom;

            buttonHandler.RegisterBowserButton(computerData.EnterButton);
            buttonHandler.RegisterBowserButton(computerData.KeyboardButton);
            
            computerData.KeyboardButton.OnButtonPressed += (_) => OnComputerSelected();
            computerData.EnterButton.OnButtonPressed += (_) => OnComputerEnterButtonPressed();
        }

        void OnPlayerEnteredRoom(Player newPlayer)
        {
            if (computerData.photonView.IsMine)
            {
                computerData.photonView.RPC(nameof(ComputerData.BowserOnComputerCatchupRPC),newPlayer, (int) this.computerState);
            }
        }

        void OnComputerCatchupRPC(int computerState)
        {
            EnterState((ComputerState) computerState);
        }

        void OnComputerSelected()
        {
            // && binds tighter than ||, so selection is allowed from Idle, or from
            // WrongPasswordFeedBack only after the feedback text has finished typing. It is never
            // allowed during KeyboardSelected, so repeated presses do not restart the digits.
            var validSelection = computerState == ComputerState.Idle || computerState == ComputerState.WrongPasswordFeedBack && inputBuffer.Count == 0;
            
            if (validSelection)
            { 
                computerData.photonView.RPC(nameof(ComputerData.BowserOnComputerSelectedRPC),RpcTarget.All);
            }
        }

        void OnComputerSelectedRPC()
        {
            EnterState(ComputerState.KeyboardSelected);
        }
        
        void OnComputerEnterButtonPressed()
        {
            if (computerState == ComputerState.KeyboardSelected)
            {
                computerData.photonView.RPC(nameof(ComputerData.BowserOnComputerEnterButtonPressedRPC),RpcTarget.All);
            }
        }

        void OnComputerEnterButtonPressedRPC()
        {
            EnterState(ComputerState.WrongPasswordFeedBack);
        }

        public void Tick()
        {
            if (Time.time >= nextInputUpdateTime)
            {
                if (inputBuffer.Count > 0)
                {
                    computerData.Input.SetText(computerData.Input.text + inputBuffer.Dequeue(),true);
                }
            
                // The next time advances by a fixed step instead of being reset from Time.time.
                // After a long gap the schedule lags behind, and queued pieces come out on
                // consecutive frames until it catches up.
                nextInputUpdateTime += this.inputUpdateInterval;
            }
        }
        
        private void EnterState(ComputerState newState)
        {
            // Entering the current state again does nothing, so a catch-up that matches the local
            // state or a duplicate RPC does not restart the text.
            if (computerState == newState) return;

            computerState = newState;

            // Idle has no case here, so entering Idle only updates computerState and leaves the
            // text as it is.
            switch (newState)
            {
                case ComputerState.KeyboardSelected:

                    SetDefaultWrongPassword();

                    break;
                case ComputerState.WrongPasswordFeedBack:
                    
                    SetDefaultWrongPasswordFeedback();
                    break;
            }
        }

        void SetDefaultWrongPassword()
        {
            inputBuffer.Clear();

            var inputField = computerData.Input;
            inputField.SetText("PASSWORD: ", true);

            // The digits are queued one per piece. At 0.2 s per step, the line reads PASSWORD:
            // 12345 after about a second.
            AddTextToBuffer("1","2", "3", "4", "5");
        }
        
        void SetDefaultWrongPasswordFeedback()
        {
            inputBuffer.Clear();
            
            var inputField = computerData.Input;
            // The full digit line is written directly, so the feedback starts from the same text
            // even if not all digits had been revealed yet.
            inputField.SetText("PASSWORD: 12345", true);

            AddTextToBuffer("\n", "INCORRECT PASSWORD!", "\n", "DO NOT BE NAUGHTY.", "\n", "\n", "PASSWORD: ");
        }

        void AddTextToBuffer(params string[] text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                inputBuffer.Enqueue(text[i]);
            }
        }

        public void Stop()
        { 
            networkManager.onPlayerEnteredRoom -= OnPlayerEnteredRoom;
        }
    }
}
