/*
 * Describes an effect state: its type, name, maximum and remaining turns.
 */
namespace Boardgame.BoardEntities
{
	public struct EffectStateDescr
	{
		public DataKeys.EffectStateType type;
		public int maxTurns;
		public int turnsLeft;
		public string name;
	}
}
