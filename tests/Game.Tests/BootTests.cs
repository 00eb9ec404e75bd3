/*
 * Checks the shared desktop session twice: first that booting ends in the lobby menu state, then
 * that typing a partial console command runs the command it begins, with the result read back from
 * the Suggestions text.
 */
using System.Linq;
using Player;
using Xunit;

namespace Game.Tests
{
    [Collection("Player")]
    public class BootTests
    {
        readonly GameSession m_Session;

        public BootTests(GameSession session) => m_Session = session;

        [Fact]
        public void DesktopBootReachesTheLobbyMenu()
        {
            Assert.Equal("MenuState", m_Session.BootState);
        }

        /// <summary>A partial command name in the console runs the command it begins: "li" lists the commands.</summary>
        [Fact]
        public void ConsoleRunsListFromItsFirstLetters()
        {
            m_Session.Ready();
            // Returns the first TMP text named Suggestions, or an empty string when there is none,
            // so the wait condition never throws on null.
            string Result() => UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Text>().FirstOrDefault(t => t.name == "Suggestions")?.text ?? "";
            GamePlayer.Input.Type("li");
            GamePlayer.RunUntil(() => Result().Contains("endGame"), 60 * 5);
            string result = Result();
            // Escape is typed only after the text is captured, so the asserts below test the
            // captured copy.
            GamePlayer.Input.Type("!key Escape");
            GamePlayer.RunUntil(null, 10);
            // Commands are listed one per line, so help must be followed directly by list.
            Assert.Contains("help\nlist\n", result);
            Assert.Contains("endGame", result);
        }
    }
}
