/*
 * Button that only stores a click callback; enabling and disabling interaction have no effect.
 */
namespace Boardgame
{
    using System;

    public class MyCustomButton : IBasicButton, IClickCallback
    {
        public Action clickCallback { get; set; }

        /// <summary>
        /// Replaces any earlier callback.
        /// </summary>
        public void AssignClickCallback(Action callBack)
        {
            clickCallback = callBack;
        }

        public void DisableInteraction()
        {
        }

        public void EnableInteraction()
        {
        }
    }
}
