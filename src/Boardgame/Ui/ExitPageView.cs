/*
 * Holds two inspector-assigned button references for other code to wire up and has no behavior of
 * its own.
 */
using Prototyping.Gui;
using UnityEngine;

namespace Boardgame.Ui
{
    public class ExitPageView : MonoBehaviour
    {
        public ClickableButton acceptExitButton;
        public ClickableButton rejectExitButton;
    }
}
