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
    }
}
