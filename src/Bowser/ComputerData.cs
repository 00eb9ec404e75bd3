/*
 * Scene component for the terminal: two buttons, the text field the terminal writes into, and
 * three PUN RPCs that forward to callbacks assigned by ComputerHandler. The catch-up RPC carries
 * the terminal state as an int.
 */
using System;
using Bowser.Legacy;
using Photon.Pun;
using TMPro;
using UnityEngine;

namespace Bowser
{
    public class ComputerData : MonoBehaviour
    {
        public BowserButtonData KeyboardButton;
        public BowserButtonData EnterButton;
        public PhotonView photonView;

        [Header("PasswordState")] 
        public TextMeshProUGUI Input;

        public Action onComputerSelectedRPC;
        public Action onComputerEnterButtonPressedRPC;
        public Action<int> onComputerCatchupRPC;

        [PunRPC]
        public void BowserOnComputerSelectedRPC() => onComputerSelectedRPC?.Invoke();

        [PunRPC]
        public void BowserOnComputerEnterButtonPressedRPC() => onComputerEnterButtonPressedRPC?.Invoke();

        [PunRPC]
        public void BowserOnComputerCatchupRPC(int computerState) => onComputerCatchupRPC?.Invoke(computerState);
    }
}
