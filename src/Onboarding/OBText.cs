/*
 * Fluent text step builder. It sets a target or tile, text and audio keys, platform overrides, how
 * the box is dismissed, the continue button delay, an image, an action and the expression. Every
 * call returns OBText, so settings chain.
 */
namespace Onboarding
{
    public interface OBText
    {
        OBText Target( States.Text.TextTarget t );
        OBText TargetTile( int x, int y );
        OBText Text( string localizedKey );
        /// <summary>
        /// Both suffixes default to "NonVR"; the VR counterpart below defaults both to empty
        /// strings.
        /// </summary>
        OBText OverrideForNonVrByAppending( string appendToText = "NonVR", string appendToAudio = "NonVR" );
        OBText OverrideForNonVrByReplacing( string textKey, string audioKey );
        OBText OverrideForVRByAppending( string appendToText = "", string appendToAudio = "" );
        OBText DisposeAfterTime( float seconds );
        OBText DisposeWithButtonClick();
        OBText DisposeWhenSpeakingFinished();
        OBText DontDispose();
        /// <summary>
        /// With no argument, the delay is 0 seconds.
        /// </summary>
        OBText ShowContinueButtonAfterSeconds( float afterSeconds = 0f );
        OBText AudioKey( string audioKey );
        OBText Image( OnboardingImageAsset.ImageId image );
        OBText Action( TutorialAction action );
        OBText SetGMExpression( GmExpression expression );
        OBText ForceShowInSidePanelOnDesktop();

        OBText ___WarnOnMissingAudio___();
    }
}
