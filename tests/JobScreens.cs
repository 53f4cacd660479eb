using System;
using LittleAcornsXNA;
using Microsoft.Xna.Framework.Input;
using TwoDeeXNA;
using Xunit;
using static Tests.GameDriver;

namespace Tests
{
    [Collection("Game")]
    public class JobScreens
    {
        static object TitleButton(string name) => Field<object>(ScreenOf<CTitleScreen>(EUIScreen.Title), name);

        // The progress tree, credits, about and intro controls open as the game opens
        // them, show for a while, and close by their own way back to the title menu. Where no
        // key reaches a button (arrows answer only a tap), the test makes the button's own call.
        [Fact]
        public void ProgressTreeCreditsAboutAndIntroControlsOpenAndClose()
        {
            var cases = new (EUIScreen eScreen, Action open, Action close)[]
            {
                (EUIScreen.ProgressTree, () => { NavTo(TitleButton("m_xAcornsButton"), Keys.Right); Press(Keys.Enter); },
                    () => Press(Keys.Enter)),
                (EUIScreen.Credits, () =>
                    {
                        NavTo(TitleButton("m_xOptionsButton"), Keys.Down);
                        NavTo(TitleButton("m_xCreditsButton"), Keys.Right);
                        Press(Keys.Enter);
                    },
                    () => Press(Keys.Escape)),
                (EUIScreen.About, () => UI.ActivateScreen(EUIScreen.About, EUIActivateType.PushScreen),
                    () => UI.ActivateScreen(EUIScreen.None, EUIActivateType.PopScreen)),
                (EUIScreen.IntroControls, () =>
                    {
                        NavTo(TitleButton("m_xOptionsButton"), Keys.Down);
                        Press(Keys.Enter);
                        Until(() => On(EUIScreen.Options) && Settled, "options");
                        // What the options' replay button does (a row drawn on the console only).
                        UI.SetExitCode(EUIExitCode.StartIntroFromOptions);
                        UI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
                    },
                    () =>
                    {
                        Assert.True(G.WasIntroFromOptionsScreen());
                        UI.SetExitCode(EUIExitCode.QuitToTitleScreen);
                        UI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
                    }),
            };
            foreach (var c in cases)
            {
                ToTitleMenu();
                c.open();
                Until(() => On(c.eScreen) && Settled, c.eScreen.ToString());
                Frames(30);
                Assert.Same(ScreenOf<CUISystemScreen>(c.eScreen), Screen);
                c.close();
                Until(() => G.InFrontEnd() && On(EUIScreen.Title) && Settled, "title after " + c.eScreen);
            }
        }
    }
}
