/*
 * Groups the wizard boss tile effects: the reveal check matches both reveal variants, and the
 * related check also matches the blank effect.
 */
namespace Boardgame.Board
{
	public static class TileEffectExtensions
	{
		public static bool IsWizardBossReveal(this TileEffect e)
		{
			return e == TileEffect.WizardBossReveal || e == TileEffect.WizardBossRevealFOW;
		}

		public static bool IsWizardBossRelated(this TileEffect e)
		{
			return e == TileEffect.WizardBossReveal || e == TileEffect.WizardBossRevealFOW || e == TileEffect.WizardBossBlank;
		}
	}
}
