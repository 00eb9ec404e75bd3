/*
 * Whether a player joins a game for the first time or rejoins.
 */
namespace Boardgame.Networking
{
	public enum JoinGameMode
	{
		NewJoin,
		Rejoin
	}
}
