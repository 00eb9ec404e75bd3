/*
 * Kick variants, including bans issued by the master or by another client.
 */
namespace Boardgame.Networking
{
	public enum KickPlayerMode
	{
		Kick,
		KickAndBanByMasterClient,
		NoTeamChosen,
		KickAndBanBySlaveClient,
		JustPop
	}
}
