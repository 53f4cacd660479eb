using System.Collections.Generic;
using LittleAcornsXNA;
using TwoDeeXNA;
using Xunit;
using static Tests.GameDriver;

namespace Tests
{
    [Collection("Game")]
    public class JobStats
    {
        // The full version finishes a level; its acorn total is posted, and the
        // leaderboard screen (opened as the title's button does) shows it.
        [Fact]
        public void FullVersionBestScoreShowsOnTheLeaderboard()
        {
            try
            {
                SetFullVersion(true);
                CAchievements.Init(Data); CLeaderboards.Init(Data); // other tests' CGameData rebind these statics
                EnterLevel(4);
                RunToExit();
                int iScore = Data.GetLeaderboardState(ELeaderboard.TotalAcorns).iLocalScore;
                Assert.True(iScore >= 3);
                ToTitleMenu();
                Until(() => Data.GetLeaderboardState(ELeaderboard.TotalAcorns).bInSync, "score posted");
                UI.ActivateScreen(EUIScreen.Leaderboards, EUIActivateType.PushScreen);
                var board = ScreenOf<CLeaderboardScreen>(EUIScreen.Leaderboards);
                Until(() => On(EUIScreen.Leaderboards) && Field<List<CBoardEntry>>(board, "m_EntryList") != null, "entries");
                Assert.Contains(Field<List<CBoardEntry>>(board, "m_EntryList"), e => e.Value == iScore);
            }
            finally { SetFullVersion(false); }
        }
    }
}
