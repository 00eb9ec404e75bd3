/*
 * A NonVrButton for a card, with a flag marking whether it can be grabbed.
 */
using UnityEngine;

namespace Boardgame.NonVR.Ui
{
    public class NonVRCardInteraction : NonVrButton
    {
        public bool isGrabbable = true;
    }
}
