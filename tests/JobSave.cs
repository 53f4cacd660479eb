/*
 * Checks what survives a reload. LoadAsANewRun sends the title back through Start, and each test
 * saves a value, changes it in memory, reloads and compares. The first test shows the trial
 * keeping the music volume but not the unlocks, then the full version keeping the unlocks too. The
 * second changes the music volume on the options screen and checks both the song playing and the
 * saved value.
 */
using LittleAcornsXNA;
using Microsoft.Xna.Framework.Input;
using TwoDeeXNA;
using Xunit;
using static Tests.GameDriver;

namespace Tests
{
    [Collection("Game")]
    public class JobSave
    {
        /// <summary>Loads the save again as a new run does: the title goes back to "press
        /// start", and Start loads the save (CTitleScreen.Finish).</summary>
        static void LoadAsANewRun()
        {
            ToTitleMenu();
            CTitleScreen.SetState(ETitleScreenState.WaitForStart);
            ToTitleMenu();
        }

        // A trial game keeps its settings only; the full version keeps its progress too.
        [Fact]
        public void TrialKeepsSettingsAndFullVersionKeepsProgress()
        {
            ToTitleMenu();
            Data.SetMusicVolume(3);
            Data.UnlockAll();
            Data.Save();
            // 8 lives only in memory, so reading 3 after the reload shows the volume came from the
            // save.
            Data.SetMusicVolume(8);
            LoadAsANewRun();
            Assert.Equal(3, Data.GetMusicVolume());
            Assert.False(Data.LevelUnlocked(5));

            try
            {
                SetFullVersion(true);
                Data.UnlockAll();
                Data.Save();
                // Reset(true) leaves level 25 locked in memory, so finding it unlocked after the
                // reload can only come from the file.
                Data.Reset(true);
                Assert.False(Data.LevelUnlocked(25));
                LoadAsANewRun();
                Assert.True(Data.LevelUnlocked(25));
                Assert.Equal(3, Data.GetMusicVolume());
            }
            finally { SetFullVersion(false); }
        }

        // The options screen turns the music down (the song playing follows), and OK keeps it.
        [Fact]
        public void OptionsChangeTheVolumesAndKeepThem()
        {
            ToTitleMenu();
            Data.SetMusicVolume(5);
            Data.SetSFXVolume(5);
            // Applies 5 to the sound playing, so fBefore is taken at a known level.
            Data.UpdateMasterVolumes();
            var title = ScreenOf<CTitleScreen>(EUIScreen.Title);
            NavTo(Field<object>(title, "m_xOptionsButton"), Keys.Down);
            Press(Keys.Enter);
            Until(() => On(EUIScreen.Options) && Settled, "options");
            var options = ScreenOf<COptionsScreen>(EUIScreen.Options);
            var volume = Field<CButtonState[]>(options, "m_axVolumeButtons");
            NavTo(volume[0], Keys.Up);
            float fBefore = SongVolume();
            // Two presses take the music from 5 to 3, one step each; waiting for bPressed to clear
            // keeps them two separate presses.
            Press(Keys.Enter); Until(() => !volume[0].bPressed, "press");
            Press(Keys.Enter); Until(() => !volume[0].bPressed, "press");
            Assert.True(SongVolume() < fBefore, "the music playing did not get quieter");
            NavTo(Field<object>(options, "m_xCancelButton"), Keys.Down);
            NavTo(Field<object>(options, "m_xOKButton"), Keys.Right);
            Press(Keys.Enter);
            Until(() => On(EUIScreen.Title) && Settled, "back to title");
            Assert.Equal(3, Data.GetMusicVolume());
            Data.SetMusicVolume(9);
            LoadAsANewRun();
            Assert.Equal(3, Data.GetMusicVolume());
        }

        static float SongVolume() => Field<CSong>(CSoundSystem.GetMusicPlayer(), "m_Song").Instance.Volume;
    }
}
