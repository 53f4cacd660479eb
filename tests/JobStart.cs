using LittleAcornsXNA;
using TwoDeeXNA;
using Xunit;
using static Tests.GameDriver;

namespace Tests
{
    [Collection("Game")]
    public class JobStart
    {
        // The real game loads and shows its title; Start (Enter) signs in, picks the
        // storage device and opens the menu.
        [Fact]
        public void GameStartsAndReachesTheTitleMenu()
        {
            ToTitleMenu();
            Assert.True(G.InFrontEnd() && On(EUIScreen.Title));
            Assert.NotNull(StorageDeviceManager.DeviceManager.Device);
        }
    }
}
