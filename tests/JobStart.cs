using LittleAcornsXNA;
using Xunit;
using static Tests.GameDriver;

namespace Tests
{
    [Collection("Game")]
    public class JobStart
    {
        [Fact]
        public void GameStartsAndReachesTheTitleScreen()
        {
            Until(() => G != null && G.InFrontEnd() && On(EUIScreen.Title), "title screen");
        }
    }
}
