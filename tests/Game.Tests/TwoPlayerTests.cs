/*
 * Runs a room server and two desktop players as child processes, and checks joining by room code
 * and kicking with a ban through each process's log. HostPrivateGame clicks through hosting and
 * takes the room code from the server's created line, and Join types that code on the numpad. The
 * guest is started before the host, and all three are disposed by using at the end of each test.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    /// <summary>Two players (child processes) against the room server (a child process) on this machine.</summary>
    public class TwoPlayerTests
    {
        const int Boot = 180, Step = 120;

        static ChildPlayer HostPrivateGame(ChildPlayer server, string address, out string code)
        {
            var host = ChildPlayer.Desktop(address, 1, "Host");
            host.Type("!click HostGameButton", "!click HostNextButton", "!click overlayButton", "!click StartPrivateHostButton", "!click HeroGuardian", "!click selectButton");
            // Group 1 is the digits between the quotes after room; room '57' would give 57.
            code = Regex.Match(server.WaitFor("created", Step), @"room '(\d+)'").Groups[1].Value;
            return host;
        }

        static string[] Digits(string code) => code.Select(d => "!click Numpad" + d).ToArray();

        static void Join(ChildPlayer guest, string code)
        {
            guest.Type("!click JoinGameButton");
            guest.Type(Digits(code));
            guest.Type("!click JoinButton");
        }

        [Fact]
        public void JoinByRoomCodePutsTheSecondPlayerIntoTheHostsGame()
        {
            using var server = ChildPlayer.RoomServer(out var address);
            using var guest = ChildPlayer.Desktop(address, 2, "Guest");
            using var host = HostPrivateGame(server, address, out var code);
            // 99 is used below as a wrong code, so the real code must differ from it.
            Assert.NotEqual("99", code);

            // A join with 99 is tried and fails first; then the guest backs out of the error page
            // and joins with the real code.
            guest.Type("!click JoinGameButton", "!click Numpad9", "!click Numpad9", "!click JoinButton");
            guest.WaitFor("Could not join the game with room code 99.", Step);
            guest.Type("!click ErrorBackButton", "!click JoinGameButton");
            guest.Type(Digits(code));
            guest.Type("!click JoinButton", "!click HeroSorcerer", "!click selectButton");
            host.WaitFor("Player joined: PlayerId{ 2 }", Step);
            host.WaitFor("DoInstantiate HeroSorcerer", Step);

            // The host's hero walks; the guest's game moves it too.
            host.Type("move 1 1 3 1");
            // The guest's log shows the host's move from (1,1) to (3,1), so the move reached the
            // other player.
            guest.WaitFor("HeroGuardian, pos:  [IntPoint2D[x=1, y=1]] , spawnCounter: 1 to pos -> [IntPoint2D[x=3, y=1]]", Step);
        }

        [Fact]
        public void AKickedAndBannedPlayerIsKickedAgainWhenRejoining()
        {
            using var server = ChildPlayer.RoomServer(out var address);
            using var guest = ChildPlayer.Desktop(address, 2, "Guest");
            using var host = HostPrivateGame(server, address, out var code);
            Join(guest, code);
            guest.Type("!click HeroSorcerer", "!click selectButton");
            host.WaitFor("DoInstantiate HeroSorcerer", Step);

            // The guest's portrait in the party frames opens its popup; its kick button opens the kick dialog.
            host.Type("!click GroupFrame2/muteToggleButton", "!click popupElements/kickButton", "!click dialogMainView/kickAndBanButton");
            guest.WaitFor("You were removed from the game.", Step);

            // The second join is refused on the host's side, whose log reports the player as
            // banned.
            Join(guest, code);
            host.WaitFor("Joining player is on banned list! Kick!", Step);
        }
    }
}
