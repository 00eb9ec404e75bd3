/*
 * Whether a newly created game is public or private.
 */
namespace Boardgame.Networking
{
	public enum CreateGameMode
	{
		Public,
		Private
	}
}
