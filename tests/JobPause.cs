/*
 * Drives one level through all three pause choices in turn. Pause waits out any fade and opens the
 * pause screen, and ConfirmOk moves the focus to OK on the confirmation dialog and presses it. The
 * test checks Continue, Restart and Exit in that order, each starting from where the one before
 * left the game.
 */
using LittleAcornsXNA;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static Tests.GameDriver;

namespace Tests
{
    [Collection("Game")]
    public class JobPause
    {
        static CPausedScreen Paused => ScreenOf<CPausedScreen>(EUIScreen.Paused);

        static void Pause()
        {
            Until(() => !G.IsFading(), "no fade");
            Press(Keys.Escape);
            Until(() => On(EUIScreen.Paused) && Settled, "pause screen");
        }

        /// <summary>Restart and Exit ask first: the confirmation dialog opens, OK closes it.</summary>
        static void ConfirmOk()
        {
            Until(() => On(EUIScreen.ConfirmationDialog) && Settled, "confirmation dialog");
            object ok = Field<object>(ScreenOf<CConfirmationDialogScreen>(EUIScreen.ConfirmationDialog), "m_xOKButton");
            // Up to two Left presses, then up to two Right, each loop stopping once OK has focus,
            // so OK is reached on either side within two steps.
            for (int i = 0; i < 2 && CurrentButton != ok; i++) Press(Keys.Left);
            for (int i = 0; i < 2 && CurrentButton != ok; i++) Press(Keys.Right);
            Assert.Same(ok, CurrentButton);
            Press(Keys.Enter);
        }

        // Escape pauses; Continue resumes where the squirrel was, Restart starts the
        // level again, Exit goes back to level select.
        [Fact]
        public void PauseResumeRetryAndQuit()
        {
            EnterLevel(2);
            Hold(Keys.Right);
            Until(() => Player.GetPosition().fX > 250, "ran right");
            ReleaseAll();
            Pause();
            float fX = Player.GetPosition().fX;
            float fTime = G.GetLevelData().GetTimer();
            Press(Keys.Enter);
            Until(() => G.GetGameState() == CGame.EGameState.InGame && !G.IsFading(), "resumed");
            // The window allows a little movement after resuming but fails if the squirrel was
            // sent back to the spawn point.
            Assert.InRange(Player.GetPosition().fX, fX - 1, fX + 30);
            Assert.True(fX > 200);

            Pause();
            NavTo(Field<object>(Paused, "m_xRetryButton"), Keys.Left);
            Press(Keys.Enter);
            ConfirmOk();
            Until(() => G.GetGameState() == CGame.EGameState.InGame && !G.IsFading(), "restarted");
            Assert.True(Player.GetPosition().fX < 200);
            // The clock counts down, so a restart that refills it reads more than it did at the
            // pause.
            Assert.True(G.GetLevelData().GetTimer() > fTime);

            Pause();
            NavTo(Field<object>(Paused, "m_xExitButton"), Keys.Left);
            Press(Keys.Enter);
            ConfirmOk();
            Until(() => G.InFrontEnd() && On(EUIScreen.LevelSelect), "level select");
        }
    }
}
