/*
 * Declares the tutorial text box controller. It shows a localized text key with timing, image,
 * action and goal options, and it can close or suspend the box. It also places the box in front of
 * the avatar, over a board tile or in the player's view, and sets the expression.
 */
using System;
using Boardgame.Data;
using UnityEngine;

namespace Onboarding
{
    public interface ITutorialGUIController
    {
        void Tick();

        bool CanShowSkipInfo( bool allow );

        void ResetSkipAnimation();

        /// <summary>
        /// timeUntilAutoClose and timeUntilButtonIsShown are float times next to the showButton
        /// flag; onCloseCallback defaults to null, so callers may leave it out.
        /// </summary>
        void ShowText( string textKey, float timeUntilAutoClose, bool showButton,
            float timeUntilButtonIsShown, Sprite img,
            TutorialAction action, bool isPersistentGoal, Action onCloseCallback = null );

        void TempSuspendTextbox( bool suspend );
        void CloseTextBox();
        void MoveInFrontOfAvatar( float dist, float yOffset );
        void MoveTo( IntPoint2D tile, float height, bool showPointer );
        /// <summary>
        /// When a call goes through this interface, the defaults 20 and -7 come from this
        /// declaration, whatever defaults the implementing method declares.
        /// </summary>
        void MoveInPlayersFace( float dist = 20f, float yOffset = -7f );
        bool IsShowingText { get; }
        void SetGmExpression( GmExpression expression );
        Transform GetAudioTransform();
        void DestroyOnboarding();
    }
}
