/*
 * A click-callback contract, extended by a button contract that can switch its interaction on and
 * off.
 */
using System;

namespace Boardgame
{
    public interface IClickCallback
    {
        Action clickCallback { get; set; }
        void AssignClickCallback(Action action);
    }

    public interface IBasicButton : IClickCallback
    {
        void EnableInteraction();
        void DisableInteraction();
    }
}
