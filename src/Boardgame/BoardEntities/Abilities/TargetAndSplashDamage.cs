/*
 * Pairs damage dealt to the main target with splash damage.
 */
namespace Boardgame.BoardEntities.Abilities
{
	public struct TargetAndSplashDamage
	{
		public int targetDamage;
		public int splashDamage;
	}
}
