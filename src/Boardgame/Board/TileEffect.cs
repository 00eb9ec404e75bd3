/*
 * Effects count up from Gas = 0 after None = -1, so Num is 12, the number of effects above it.
 */
using Boardgame.BoardEntities;
using DataKeys;
using Boardgame.Data;

namespace Boardgame.Board
{
	public enum TileEffect
	{
		None = -1,
		Gas,
		Acid,
		Web,
		Darkness,
		Water,
		Target,
		WizardBossReveal,
		Corruption,
		WizardBossRevealFOW,
		WizardBossBlank,
		LimitArena,
		LimitArenaHint,
		Num
	}
}
