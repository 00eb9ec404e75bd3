/*
 * Lists outline rendering modes, choosing outline, silhouette or both, and for which parts.
 */
namespace Boardgame.NonVR.Effects
{
	public enum NonVROutlineMode
	{
		OutlineAll,
		OutlineVisible,
		OutlineHidden,
		OutlineAndSilhouette,
		SilhouetteOnly,
	}
}
