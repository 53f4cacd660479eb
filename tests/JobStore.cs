using LittleAcornsXNA;
using Microsoft.Xna.Framework.Input;
using TwoDeeXNA;
using Xunit;
using static Tests.GameDriver;

namespace Tests
{
    [Collection("Game")]
    public class JobStore
    {
        // A trial title offers Buy; the marketplace changes nothing, so it stays a trial.
        [Fact]
        public void TrialOffersTheUpgradeAndStaysATrial()
        {
            ToTitleMenu();
            var title = ScreenOf<CTitleScreen>(EUIScreen.Title);
            NavTo(Field<object>(title, "m_xBuyButton"), Keys.Down);
            Press(Keys.Enter);
            Until(() => On(EUIScreen.Buy) && Settled, "buy screen");
            Press(Keys.Enter);
            Until(() => On(EUIScreen.Title) && Settled, "back to title");
            SetActive(false); SetActive(true);
            Assert.False(Data.IsFullVersion());
        }

        // The shop has no billing: nothing is offered for sale, and Back closes it.
        [Fact]
        public void ShopAnswersThatPurchasesAreUnavailable()
        {
            ToTitleMenu();
            UI.ActivateScreen(EUIScreen.Shop, EUIActivateType.PushScreen);
            Until(() => On(EUIScreen.Shop) && Settled, "shop");
            var shop = ScreenOf<CShopScreen>(EUIScreen.Shop);
            Frames(5);
            Assert.False(Field<bool>(shop, "m_bBillingAvailable"));
            Assert.Equal(EPurchaseScreenState.DisplayPurchases, Field<EPurchaseScreenState>(shop, "m_ePurchaseState"));
            foreach (var p in Field<CPurchaseInfo[]>(shop, "m_aPurchases")) Assert.True(p.bPurchased);
            UI.ActivateScreen(EUIScreen.None, EUIActivateType.PopScreen); // as its Back button does
            Until(() => On(EUIScreen.Title) && Settled, "back to title");
        }
    }
}
