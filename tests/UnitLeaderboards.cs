/*
 * Posts a fixed Year4Time score of 4321 through CLeaderboards, first with the trial flag on and
 * then with it off. After each post it reads the board's top ten back through CStats. The
 * leaderboard state's score and sync flag, and the trial flag, are saved first and put back in a
 * finally block.
 */
using System.Collections.Generic;
using LittleAcornsXNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using TwoDeeXNA;
using Xunit;
using static Tests.GameDriver;

namespace Tests
{
    // The full version posts leaderboard scores that a read returns; the trial posts none.
    [Collection("Game")]
    public class UnitLeaderboards
    {
        const string Board = "Year4Time";
        const int Score = 4321; // hundredths of a second

        static List<CBoardEntry> Read()
        {
            CStats.RequestLeaderboardEntries(Board, 0, 10);
            Assert.True(CStats.IsBusy()); // the read completes on a later dispatcher update
            GamerServicesDispatcher.Update();
            Assert.False(CStats.IsBusy());
            Assert.True(CStats.LastOperationSucceeded());
            return (List<CBoardEntry>)CStats.GetLastRequestData();
        }

        static void SetTrial(bool bTrial)
        {
            Guide.IsTrialMode = bTrial;
            // CheckTrial makes the game pick up the new Guide flag.
            Main.s_MainGameShared.CheckTrial();
        }

        static void Post()
        {
            for (int i = 0; i < 3; i++) CLeaderboards.Update(20f, true);
        }

        [Fact]
        public void FullVersionPostsAScoreThatAReadReturnsAndTrialPostsNothing()
        {
            // The read below is matched against the signed-in gamer's tag, so the test waits for
            // CStats to report sign-in.
            Until(() => G != null && G.GetUI() != null && CStats.IsAuthenticated(), "signed in");
            CLeaderboardState st = G.GetGameData().GetLeaderboardState(ELeaderboard.Year4Time);
            int iOldScore = st.iLocalScore;
            bool bOldSync = st.bInSync, bWasTrial = Guide.IsTrialMode;
            try
            {
                st.iLocalScore = Score;
                // Clearing bInSync marks the score as not yet posted; the full-version post sets
                // it again.
                st.bInSync = false;

                SetTrial(true);
                Post();
                Assert.False(st.bInSync);
                Assert.DoesNotContain(Read(), e => e.Value == Score);

                SetTrial(false);
                Post();
                Assert.True(st.bInSync);
                string szMe = Gamer.SignedInGamers[PlayerIndex.One].Gamertag;
                // The entry must carry the signed-in gamer's tag as well as the score.
                Assert.Contains(Read(), e => e.Value == Score && e.ID == szMe);
            }
            finally
            {
                SetTrial(bWasTrial);
                st.iLocalScore = iOldScore;
                st.bInSync = bOldSync;
            }
        }
    }
}
