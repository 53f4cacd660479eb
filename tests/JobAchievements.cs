using System.Collections.Generic;
using System.Reflection;
using LittleAcornsXNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using TwoDeeXNA;
using Xunit;
using static Tests.GameDriver;

namespace Tests
{
    [Collection("Game")]
    public class JobAchievements
    {
        const int iLastLevel = 5;

        static object Static(string name) => typeof(CAchievements).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>Whether the "achievement completed" popup queue holds it.</summary>
        static bool Announced(EAchievement e) =>
            System.Array.IndexOf((int[])Static("s_asPopupQueue"), (int)e, 0, (int)Static("s_iNumQueuedPopups")) >= 0;

        /// <summary>From fresh progress, every year-1 level but one is already cleared; that one
        /// is then played to its exit.</summary>
        static void ClearYearOneInPlay()
        {
            Data.Reset(true); // before any frame, so nothing earned earlier is left to post
            Data.UnlockAll();
            var levels = Field<SLevelState[]>(Data, "m_aLevelState");
            for (int i = 0; i < CGameData.NumSeasons * CGameData.NumStages; i++)
                levels[i].bAcornsCleared = i != iLastLevel;
            EnterLevel(iLastLevel);
            RunToExit();
        }

        // Clearing the last level of year 1 earns "Year1". The trial posts nothing; the
        // full version announces it, posts it, and the achievements screen shows it earned.
        [Fact]
        public void YearOneEarnedInPlayIsPostedAndShownInTheFullVersion()
        {
            CAchievements.Init(Data); CLeaderboards.Init(Data); // other tests' CGameData rebind these statics
            var awarded = Field<List<string>>(Gamer.SignedInGamers[PlayerIndex.One], "m_AwardedKeys");
            Assert.DoesNotContain("Year1", awarded);
            ToTitleMenu();

            ClearYearOneInPlay();
            var state = Data.GetAchievementState(EAchievement.EAchi_Year1);
            Assert.Equal(20, state.iLocalProgress);
            Assert.False(Announced(EAchievement.EAchi_Year1));
            ToTitleMenu();
            Frames(60);
            Assert.DoesNotContain("Year1", awarded);

            try
            {
                SetFullVersion(true);
                ClearYearOneInPlay();
                state = Data.GetAchievementState(EAchievement.EAchi_Year1);
                Assert.Equal(20, state.iLocalProgress);
                Assert.True(Announced(EAchievement.EAchi_Year1), "no popup announced it");
                ToTitleMenu();
                Until(() => state.bInSync && awarded.Contains("Year1"), "Year1 posted");

                var title = ScreenOf<CTitleScreen>(EUIScreen.Title);
                // The title's key grid leaves this button out: select it, and press it.
                UI.SetCurrentButton(Field<CButtonState>(title, "m_xAchievementsButton"));
                Press(Keys.Enter);
                var screen = ScreenOf<CAchievementScreen>(EUIScreen.Achievements);
                Until(() => On(EUIScreen.Achievements) &&
                    Field<EAchievementScreenState>(screen, "m_ScreenState") == EAchievementScreenState.Display, "achievements listed");
                Frames(10);
                var list = Field<List<SAchievement>>(screen, "m_AchievementList");
                Assert.Contains(list, a => a.AchievementDef.szID == "Year1" && a.bEarned);
                Assert.DoesNotContain(list, a => a.AchievementDef.szID == "Year2" && a.bEarned);
                UI.ActivateScreen(EUIScreen.None, EUIActivateType.PopScreen); // as its arrow does
                Until(() => On(EUIScreen.Title) && Settled, "back to title");
            }
            finally { SetFullVersion(false); }
        }
    }
}
