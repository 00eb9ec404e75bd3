/*
 * Reasons for a camera highlight.
 */
namespace Boardgame.NonVR
{
	public enum CameraHighlightType
	{
		Action,
		HeroMove,
		HeroFocus,
		EndGameKey,
		CardPreview,
		InteractWithDoor,
		InteractWithExit,
		InteractableDiscovered,
        KeyDiscovered,
		EnemiesTurnStarted,
        HeroesTurnStarted,
        HeroFocusRestoreCamera,
        FirstVisibleEnemyTurnStarted,
        ExternalAnimation,
        GamepadHeroMove,
        /// <summary>
        /// None is pinned to 999, so new members added before it keep counting up from 15.
        /// </summary>
        None = 999
	}


}
