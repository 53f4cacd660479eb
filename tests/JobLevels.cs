/*
 * Two tests on progress. The first drives level select with everything unlocked and checks that
 * the trial refuses a step the full version takes. The second plays level 3 through RunToExit and
 * reads back what CGameData recorded. The trial flag is put back in a finally block, so later
 * tests start as a trial.
 */
using LittleAcornsXNA;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static Tests.GameDriver;

namespace Tests
{
    [Collection("Game")]
    public class JobLevels
    {
        // Level select moves only onto levels the version may open, and opens the chosen one.
        [Fact]
        public void LevelSelectOpensALevelAndTrialStopsAtItsLimit()
        {
            try
            {
                ToTitleMenu();
                Data.UnlockAll();
                Data.SetTargetLevel(-1);
                // One Down press moves five levels on, here from TrialLimit - 5 to TrialLimit; the
                // trial stays put and the full version gets there.
                Data.SetCurrentLevel(CGameData.TrialLimit - 5);
                Press(Keys.Enter);
                Until(() => On(EUIScreen.LevelSelect) && Settled, "level select");
                Press(Keys.Down);
                Assert.Equal(CGameData.TrialLimit - 5, Data.GetCurrentLevel());

                SetFullVersion(true);
                Press(Keys.Down);
                Assert.Equal(CGameData.TrialLimit, Data.GetCurrentLevel());
                Press(Keys.Space);
                Until(() => G.GetGameState() == CGame.EGameState.InGame && Player != null, "level started");
                Assert.Equal(CGameData.TrialLimit, Data.GetCurrentLevel());
            }
            finally { SetFullVersion(false); }
        }

        // The squirrel runs and jumps, takes the acorns, reaches the exit, and the
        // results screen stands on the level's result in the progress.
        [Fact]
        public void PlayingALevelRecordsItsResult()
        {
            const int iLevel = 3;
            EnterLevel(iLevel);
            float fStartX = Player.GetPosition().fX, fGroundY = Player.GetPosition().fY;
            Assert.False(Data.LevelCleared(iLevel));

            float fTopY = RunToExit();

            // Y grows downward, so fTopY more than 20 below fGroundY means the squirrel rose over
            // 20 units.
            Assert.True(fTopY < fGroundY - 20, "the squirrel never left the ground");
            Assert.Equal(3, G.GetLevelData().GetCollectedAcorns());
            Assert.True(Data.LevelCleared(iLevel), "not cleared");
            Assert.True(Data.GetLevelState(iLevel).fBestTime > 0, "no best time");
            Assert.True(Data.LevelUnlocked(iLevel + 1), "next level locked");
            Assert.Equal(iLevel, Data.GetPrevLevel());
            Assert.True(fStartX < 400, "did not start at the spawn point");
        }
    }
}
