/*
 * Runs level 1 until its clock is nearly out, checks that the failed screen reports TimeUp, then
 * presses Enter on it and checks that the level restarts with a full clock and a living squirrel
 * near the start.
 */
using LittleAcornsXNA;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static Tests.GameDriver;

namespace Tests
{
    [Collection("Game")]
    public class JobFail
    {
        // The clock runs out, the failed screen shows, and Retry starts the level afresh.
        [Fact]
        public void TimeUpShowsFailedAndRetryRestarts()
        {
            EnterLevel(1);
            float fLimit = Data.GetLevelTimeLimit(1);
            Hold(Keys.Right);
            Frames(20);
            // Passes 0.5 minus the current reading, so a timer at 42.3 gets -41.8 and half a
            // second is left.
            G.GetLevelData().AddTime(0.5f - G.GetLevelData().GetTimer());
            Until(() => On(EUIScreen.Failed) && Settled, "failed screen");
            ReleaseAll();
            Assert.Equal(EFailure.TimeUp, Data.GetFailureType());

            Press(Keys.Enter);
            Until(() => G.GetGameState() == CGame.EGameState.InGame && !G.IsFading() && Player != null, "level restarted");
            Assert.Equal(fLimit, G.GetLevelData().GetTimer(), 1);
            Assert.False(Player.IsDead());
            Assert.True(Player.GetPosition().fX < 200);
        }
    }
}
