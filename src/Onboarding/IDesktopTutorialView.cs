/*
 * Declares the desktop tutorial panel: init, visibility, text, image, glyphs for a TutorialAction,
 * portrait and text button choices, the gamepad disconnect popup, the exit callback, skip
 * animation reset and an audio transform.
 */
using UnityEngine;

namespace Onboarding
{
    public interface IDesktopTutorialView
    {
        void Init();
        void ShowGUI( bool flag );
        void SetGlyphsFromAction( TutorialAction tutorialAction );
        void SetText( string text );
        /// <summary>
        /// The button and portrait kinds are types nested in the DesktopTutorialView class, so this
        /// interface depends on that concrete class.
        /// </summary>
        void SetShowTextButton( DesktopTutorialView.TextButtonType buttonType );
        void SetCharacterPortrait( DesktopTutorialView.PortraitType expression );
        void SetImage( Sprite s );
        void SetGamepadDisconnectPopupVisible( bool isVisible );
        Transform GetTransformForAudio();

        void AssignExitButtonCallback( System.Action exitAction );
        void ResetSkipAnimation();
    }
}
