using LittleAcornsXNA;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static Tests.GameDriver;

namespace Tests
{
    [Collection("Game")]
    public class JobCustomize
    {
        // A level cleared unlocks the first hat; from the results screen the swinging
        // squirrel opens customization, where the hat goes on; OK saves it, and the full
        // version's save brings it back.
        [Fact]
        public void AnItemUnlockedInPlayIsWornAndKept()
        {
            try
            {
                SetFullVersion(true);
                ToTitleMenu();
                Data.Reset(true);
                Assert.False(Data.CustomizationElementUnlocked(ECustomizeElement.Fez));
                EnterLevel(0);
                RunToExit();
                // The level has no fruit, so it is fruit-cleared: one such level unlocks the Fez.
                Assert.Equal(ECustomizeElement.Fez, Data.GetCustomizationUnlocked());
                Assert.True(Data.CustomizationUnlocked());

                Press(Keys.Escape); // the swinging squirrel's skip key
                Until(() => On(EUIScreen.Customization) && Settled, "customization");
                Assert.True(UI.CustomizeFromResultsScreen());
                var custom = ScreenOf<CCustomizationScreen>(EUIScreen.Customization);
                var fwd = Field<CButtonState[]>(custom, "m_axFwdButton");
                Press(Keys.Left);
                NavTo(fwd[0], Keys.Up); // the top-left slot's forward button: the head
                Press(Keys.Enter);
                Until(() => Data.GetCustomizeElement(ECustomizeSlot.Head) == ECustomizeElement.Fez, "hat on");
                Frames(10);

                NavTo(fwd[2], Keys.Down);
                NavTo(Field<object>(custom, "m_xOKButton"), Keys.Right);
                Press(Keys.Enter);
                Until(() => On(EUIScreen.ProgressTree) && Settled, "progress tree");

                Data.SetCustomizeElement(ECustomizeSlot.Head, ECustomizeElement.None);
                ToTitleMenu();
                CTitleScreen.SetState(ETitleScreenState.WaitForStart);
                ToTitleMenu(); // Start loads the save
                Assert.Equal(ECustomizeElement.Fez, Data.GetCustomizeElement(ECustomizeSlot.Head));
                Assert.True(Data.CustomizationElementUnlocked(ECustomizeElement.Fez));

                // From the title, the swinging squirrel opens the screen again, showing the hat.
                Press(Keys.Escape);
                Until(() => On(EUIScreen.Customization) && Settled, "customization from the title");
                Assert.Equal((int)ECustomizeElement.Fez, Field<int[]>(custom, "m_aSelections")[(int)ECustomizeSlot.Head]);
                Press(Keys.Enter);
                Until(() => On(EUIScreen.Title) && Settled, "back to title");
            }
            finally { SetFullVersion(false); }
        }
    }
}
