/*
 * Runs the in-app purchase screen as a small state machine. Enter resets the buttons, loads one
 * banner sprite per purchase slot and sets the state to StartQuery. Each UpdateAndRender call
 * first advances that state through UpdateStates and then draws what the state needs. The two
 * slots live in m_aPurchases: m_iNumPurchasesAvailable says how many of them are valid, and
 * m_iCurrentPurchase picks the slot whose text, banner and button are shown. When billing is
 * unavailable the slots are filled locally and marked purchased, so the screen offers Activate,
 * which unlocks content, saves, and rebuilds the screen stack with a new shop on top.
 */
namespace LittleAcornsXNA
{
    using Microsoft.Xna.Framework.GamerServices;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Text;
    using TwoDeeXNA;
    
    /// <summary>
    /// The shop screen.
    /// </summary>
    public class CShopScreen : CUIScreen
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CShopScreen"/> class.
        /// </summary>
        /// <param name="pUI">UI.</param>
        public CShopScreen(CUI pUI)
            : base(pUI)
        {
            this.m_xBackButton = new CButtonState();
            this.m_xBuyButton = new CButtonState();
            this.m_xLeftArrow = new CButtonState();
            this.m_xRightArrow = new CButtonState();
            // Left false here, so the first update takes the local path in UpdateStates that fills
            // both slots without a store query.
            this.m_bBillingAvailable = false;
            // Array elements start out null, and UpdateStates writes into these two objects in
            // place, so they are created once here and reused on each visit.
            for (int i = 0; i < 2; i++)
            {
                this.m_aPurchases[i] = new CPurchaseInfo();
            }

            this.xWrapper = new CWordWrapper();
        }

        /// <summary>
        /// Enter this instance.
        /// </summary>
        public override void Enter()
        {
            // Resets each button's state from any earlier visit to the screen.
            this.m_xBackButton.Reset();
            this.m_xBuyButton.Reset();
            this.m_xLeftArrow.Reset();
            this.m_xRightArrow.Reset();
            // StartQuery makes the next UpdateStates call begin filling the slots, and that call
            // runs before anything is drawn in that frame.
            this.m_ePurchaseState = EPurchaseScreenState.StartQuery;
            this.m_fTimer = 0.0f;
            // With zero slots available, the display code draws no banner, arrows or buy button
            // until the slots are filled.
            this.m_iNumPurchasesAvailable = 0;
            this.m_iCurrentPurchase = 0;
            for (int i = 0; i < 2; i++)
            {
                this.m_aBannerMaterials[i] = new CMaterial();
                // Banners go into the FrontEndTemp asset group, which Exit flushes, so they are
                // reloaded on every Enter.
                this.m_aBannerMaterials[i].m_Texture = CTexture.LoadTexture(EAssetGroup.FrontEndTemp, s_aszPurchaseBanners[i], true);
                this.m_aBannerMaterials[i].m_eBlendMode = EBlendMode.Standard;
                SSpriteFrame x = new SSpriteFrame(0, 0, 256, 128, 128, 64);
                this.m_aBannerSprites[i] = new CSpriteDef();
                this.m_aBannerSprites[i].Init(this.m_aBannerMaterials[i], x);
            }
        }

        /// <summary>
        /// Exit this instance.
        /// </summary>
        public override void Exit()
        {
            // Frees the banner textures loaded in Enter, along with anything else in the FrontEndTemp
            // group.
            CAssetManager.FlushGroup(EAssetGroup.FrontEndTemp);
        }

        /// <summary>
        /// Updates the and render.
        /// </summary>
        /// <param name="fTimeStep">F time step.</param>
        public override void UpdateAndRender(float fTimeStep)
        {
            float fX = CRender.Get2DCentreX();
            float fBaseY;
            // Slide distance for the transition: the title moves up by this much, and the buttons
            // and arrows move by it as the screen animates.
            float num = 230.0f;
            SVector rCol = this.m_pUI.GetColour(EUIColour.PlainText);
            SVector rCol2 = this.m_pUI.GetColour(EUIColour.TitleText);
            fBaseY = base.GetFadeValue();
            rCol2.fW = base.GetFadeValue();
            rCol.fW = base.GetFadeValue();
            // The offset is negative, so the title slides upward; at a TransitionAnim result of
            // 0.5 the title is drawn at 85 - 115 = -30.
            float num2 = -num * this.TransitionAnim(0, 1, 0f, false);
            this.m_pUI.Title(CLocaliser.GetString("UI_IAP_TITLE"), 85.0f + num2);
            // The buttons share one row 90 units above the bottom, and num4 and num5 give their
            // size. num6 is the spacing between centres, so with both buttons shown, Back sits at
            // fX - 135 and Buy at fX + 135.
            float fBaseY2 = CRender.Get2DBottomY() - 90.0f;
            float num3 = CRender.Get2DMiddleY();
            float num4 = 86.0f;
            float num5 = 260.0f;
            float num6 = 270.0f;
            bool flag = false;
            // num2 is reused with the opposite sign for the buttons and arrows. The out parameter
            // replaces fBaseY, which then serves as the fade for the buttons and the banner
            // brightness.
            num2 = num * this.TransitionAnim(0, 1, 0f, false, out fBaseY);
            this.m_fTimer += fTimeStep;
            // State advances before drawing, so on the first frame after Enter the StartQuery step
            // already shows its result.
            this.UpdateStates(fTimeStep);
            bool bGreyed = false;
            // bGreyed says whether the shown slot's unlock is already in effect, checked by index:
            // slot 0 against the cheat flag and slot 1 against the costume flag. It picks the
            // Active label and greys Activate.
            if (this.m_iCurrentPurchase == 0)
            {
                bGreyed = this.m_pUI.GetGameData().BigFatCheatActive();
            }

            if (this.m_iCurrentPurchase == 1)
            {
                bGreyed = this.m_pUI.GetGameData().AllCostumesUnlocked();
            }

            for (int i = 0; i < this.m_iNumPurchasesAvailable; i++)
            {
                // Status messages fade by a third of the time step each frame and are clamped at
                // zero, so a timer of 1.0 clears once about 3 units of fTimeStep have passed.
                this.m_aPurchases[i].fMessageTimer = CMath.Max(0.0f, this.m_aPurchases[i].fMessageTimer - (fTimeStep * 0.33f));
            }

            CPurchaseInfo cPurchaseInfo;
            switch (this.m_ePurchaseState)
            {
                case EPurchaseScreenState.Offline:
                    {
                        string localisedText = CLocaliser.GetString("UI_IAP_NOCONNECTION");
                        // The offline notice is wrapped to 800 units wide and drawn just above the
                        // screen middle.
                        this.xWrapper.Init(this.m_pMainFont, 800.0f, this.m_pUI.GetFontSize(EUIFontSize.Normal), -0.1f, 0.2f);
                        this.xWrapper.Wrap(ref localisedText);
                        this.xWrapper.Render(fX, num3 - 20.0f, 17u, ref rCol2, ref rCol2);
                        break;
                    }

                case EPurchaseScreenState.StartQuery:
                case EPurchaseScreenState.Querying:
                    this.m_pMainFont.RenderString(CLocaliser.GetString("UI_IAP_RETRIEVINGPRODUCTS"), fX, num3 + 45.0f, this.m_pUI.GetFontSize(EUIFontSize.Normal), 17, ref rCol2, 3.40282347E+38f);
                    // flag turns on the spinning dots drawn after the switch.
                    flag = true;
                    break;
                case EPurchaseScreenState.Purchasing:
                    flag = true;
                    break;
                case EPurchaseScreenState.DisplayPurchases:
                    if (this.m_iNumPurchasesAvailable > 0)
                    {
                        cPurchaseInfo = this.m_aPurchases[this.m_iCurrentPurchase];
                        this.m_pMainFont.RenderString(cPurchaseInfo.szTitle, fX, 150.0f, this.m_pUI.GetFontSize(EUIFontSize.Normal), 17, ref rCol2, 3.40282347E+38f);
                        // Below the title one line is shown, in this order of priority: an
                        // unexpired status message, then the purchased or active label, then the
                        // price.
                        if (cPurchaseInfo.fMessageTimer > 0.0f)
                        {
                            this.m_pMainFont.RenderString(cPurchaseInfo.szMessage, fX, 190.0f, this.m_pUI.GetFontSize(EUIFontSize.Normal), 17, ref rCol, 3.40282347E+38f);
                        }
                        else if (cPurchaseInfo.bPurchased)
                        {
                            SVector rCol3 = this.m_pUI.GetColour(EUIColour.HUDText_Fruit);
                            rCol3.fW = rCol.fW;
                            if (bGreyed)
                            {
                                this.m_pMainFont.RenderString(CLocaliser.GetString("UI_IAP_STATE_ACTIVE"), fX, 190.0f, this.m_pUI.GetFontSize(EUIFontSize.Normal), 17, ref rCol3, 3.40282347E+38f);
                            }
                            else
                            {
                                this.m_pMainFont.RenderString(CLocaliser.GetString("UI_IAP_STATE_PURCHASED"), fX, 190.0f, this.m_pUI.GetFontSize(EUIFontSize.Normal), 17, ref rCol3, 3.40282347E+38f);
                            }
                        }
                        else
                        {
                            this.m_pMainFont.RenderString(cPurchaseInfo.szPrice, fX, 190.0f, this.m_pUI.GetFontSize(EUIFontSize.Normal), 17, ref rCol, 3.40282347E+38f);
                        }

                        this.xWrapper.Init(this.m_pMainFont, 800.0f, this.m_pUI.GetFontSize(EUIFontSize.Normal), -0.1f, 0.2f);
                        // The description is passed by ref, so whatever Wrap does to the string
                        // stays in the slot's stored text.
                        this.xWrapper.Wrap(ref cPurchaseInfo.szDesc);
                        this.xWrapper.Render(fX, 445.0f, 17u, ref rCol, ref rCol2);
                        bool bGreyed2 = this.m_ePurchaseState == EPurchaseScreenState.Querying;
                        // The arrows sit 355 units either side of centre and slide with num2. Each
                        // is greyed at its end of the range: left at slot 0, and right at the last
                        // valid slot.
                        bool flag2 = this.m_pUI.ArrowButton(this.m_xLeftArrow, CRender.Get2DCentreX() - 355f - num2, 165f, true, bGreyed2 || this.m_iCurrentPurchase <= 0, 16);
                        bool flag3 = this.m_pUI.ArrowButton(this.m_xRightArrow, CRender.Get2DCentreX() + 355f + num2, 165f, false, bGreyed2 || this.m_iCurrentPurchase >= this.m_iNumPurchasesAvailable - 1, 16);
                        // The index changes after this slot's text was drawn, so the banner and
                        // buttons below already use the new slot while the text follows on the
                        // next frame.
                        if (flag2)
                        {
                            this.m_iCurrentPurchase--;
                        }

                        if (flag3)
                        {
                            this.m_iCurrentPurchase++;
                        }
                    }
                    else
                    {
                        // Reached when DisplayPurchases has no valid slots.
                        this.m_pMainFont.RenderString(CLocaliser.GetString("UI_IAP_NONEAVAILABLE"), fX, num3 - 20.0f, this.m_pUI.GetFontSize(EUIFontSize.Normal), 17, ref rCol2, 3.40282347E+38f);
                    }

                    break;
            }

            if (flag)
            {
                // Spinner of seven dots spaced a quarter of pi apart on a circle of radius 24,
                // centred 30 units above the middle, which leaves one of eight positions empty.
                // The ring turns at 3.5 radians per unit of m_fTimer; at m_fTimer 0, dot 2 has
                // angle pi/2, so it is drawn 24 to the right at the centre's height.
                for (int j = 0; j < 7; j++)
                {
                    float num7 = (-3.5f * this.m_fTimer) + (j * 3.14159274f / 4f);
                    float num8 = CMath.Sin(num7) * 24f;
                    float num9 = CMath.Cos(num7) * 24f;
                    // Dot 0 uses the title colour, so the leading dot stands out.
                    SVector rCol4 = j == 0 ? rCol2 : rCol;
                    this.m_pMainFont.RenderString(".", fX + num8, num3 + num9 - 30f, this.m_pUI.GetFontSize(EUIFontSize.Normal), 17, ref rCol4, 3.40282347E+38f);
                }
            }

            if (this.m_ePurchaseState == EPurchaseScreenState.DisplayPurchases || this.m_ePurchaseState == EPurchaseScreenState.Purchasing)
            {
                if (this.m_iNumPurchasesAvailable > 0)
                {
                    // While the spinner runs the banner is dimmed to a fifth, so a fade of 1.0
                    // gives 0.2 on every channel.
                    float num10 = flag ? (0.2f * fBaseY) : fBaseY;
                    CRenderBuffer rB = CRender.Get2DRenderBuffer();
                    CXForm2D temp = CXForm2D.GetTempInstance();
                    temp.Set(0f, 1f, 1f, fX, num3 - 35f, 0f);
                    rB.DrawSprite(temp, this.m_aBannerSprites[this.m_iCurrentPurchase], CRender.RGBA(num10, num10, num10, num10));
                }
            }

            // flag4 records whether a Buy or Activate button is drawn, which moves Back from the
            // centre to the left position.
            bool flag4 = false;
            bool flag5 = this.m_ePurchaseState == EPurchaseScreenState.DisplayPurchases;
            if (flag5 || this.m_ePurchaseState == EPurchaseScreenState.Purchasing)
            {
                if (this.m_iNumPurchasesAvailable > 0)
                {
                    // Buy is greyed while Purchasing and its sound override is cleared; the
                    // purchased branch below replaces both settings.
                    this.m_xBuyButton.bGreyed = !flag5;
                    this.m_xBuyButton.iOverrideSFX = -1;
                    flag4 = true;
                    if (this.m_aPurchases[this.m_iCurrentPurchase].bPurchased)
                    {
                        // Activate is greyed when the unlock is already in effect.
                        this.m_xBuyButton.bGreyed = bGreyed;
                        this.m_xBuyButton.iOverrideSFX = 30;
                        bool flag6 = this.m_pUI.Button(this.m_xBuyButton, CLocaliser.GetString("UI_IAP_ACTIVATE"), fX + num6 / 2f, fBaseY2 + num2, num5, num4, fBaseY, 0x2C2u);
                        if (flag6)
                        {
                            CGameSounds.Play(EGameSound.Select);
                            CGameSounds.DuckMusic(2.5f, 0.0f);
                            // ActivatePurchase rebuilds the screen stack, so a fresh shop replaces
                            // this screen on top.
                            this.ActivatePurchase(this.m_aPurchases[this.m_iCurrentPurchase].eID);
                        }
                    }
                    else
                    {
                        bool flag7 = this.m_pUI.Button(this.m_xBuyButton, CLocaliser.GetString("UI_IAP_BUY"), fX + num6 / 2f, fBaseY2 + num2, num5, num4, fBaseY, 738u);
                        if (flag7)
                        {
                            this.BeginPurchase();
                        }
                    }
                }
            }

            // Back is greyed only while Purchasing.
            this.m_xBackButton.bGreyed = this.m_ePurchaseState == EPurchaseScreenState.Purchasing;
            bool flag8 = this.m_pUI.Button(this.m_xBackButton, CLocaliser.GetString("UI_GENERAL_BACK"), flag4 ? (fX - num6 / 2f) : fX, fBaseY2 + num2, num5, num4, fBaseY, 2240u);
            if (flag8)
            {
                // Pops the shop off the screen stack.
                this.m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.PopScreen);
            }
        }

        /// <summary>
        /// Updates the states.
        /// </summary>
        /// <param name="fTimeStep">F time step.</param>
        private void UpdateStates(float fTimeStep)
        {
            switch (this.m_ePurchaseState)
            {
                case EPurchaseScreenState.StartQuery:
                    // Moves to Querying first; if billing is available nothing else happens this
                    // frame, and the Querying case runs on the next update.
                    this.m_ePurchaseState = EPurchaseScreenState.Querying;
                    if (!this.m_bBillingAvailable)
                    {
                        // Without billing, both slots are filled locally: slot 0 as the cheat and
                        // slot 1 as the costumes, matching the banner order and the bGreyed checks
                        // in UpdateAndRender. Both are marked purchased, so Activate is offered
                        // instead of Buy.
                        this.m_ePurchaseState = EPurchaseScreenState.DisplayPurchases;
                        this.m_aPurchases[0].eID = EPeskyPurchase.BigDirtyCheat;
                        this.m_aPurchases[0].bPurchased = true;
                        this.m_aPurchases[0].szDesc = CLocaliser.GetString("IAP_CHEAT_DESC");
                        this.m_aPurchases[0].szTitle = CLocaliser.GetString("IAP_CHEAT_NAME");
                        this.m_aPurchases[0].szPrice = "£999.99";
                        this.m_aPurchases[1].eID = EPeskyPurchase.Costumes;
                        this.m_aPurchases[1].bPurchased = true;
                        this.m_aPurchases[1].szDesc = CLocaliser.GetString("IAP_COSTUMES_DESC");
                        this.m_aPurchases[1].szTitle = CLocaliser.GetString("IAP_COSTUMES_NAME");
                        this.m_aPurchases[1].szPrice = "£123.45";
                        this.m_iCurrentPurchase = 0;
                        this.m_iNumPurchasesAvailable = 2;
                        return;
                    }

                    return;
                
                case EPurchaseScreenState.Querying:
                    // On the next update, Querying moves to Offline through FlagAsOffline.
                    this.FlagAsOffline();
                    break;
            }
        }

        /// <summary>
        /// Begins the purchase.
        /// </summary>
        private void BeginPurchase()
        {
        }

        /// <summary>
        /// Flags as offline.
        /// </summary>
        private void FlagAsOffline()
        {
            // Acts only in Querying and does nothing in any other state; clearing the count hides
            // all slot content.
            if (this.m_ePurchaseState == EPurchaseScreenState.Querying)
            {
                this.m_ePurchaseState = EPurchaseScreenState.Offline;
                this.m_iNumPurchasesAvailable = 0;
            }
        }

        /// <summary>
        /// Products the info finished.
        /// </summary>
        private void ProductInfoFinished()
        {
            // Resets the selection even when the state is not Querying, but only Querying advances
            // to DisplayPurchases.
            this.m_iCurrentPurchase = 0;
            if (this.m_ePurchaseState == EPurchaseScreenState.Querying)
            {
                this.m_ePurchaseState = EPurchaseScreenState.DisplayPurchases;
            }
        }

        /// <summary>
        /// Determines whether this instance is purchased the specified id.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <returns>true if this instance is purchased the specified id; otherwise, false.</returns>
        private bool IsPurchased(EPeskyPurchase id)
        {
            return false;
        }

        /// <summary>
        /// Purchases the history changed.
        /// </summary>
        private void PurchaseHistoryChanged()
        {
        }

        /// <summary>
        /// Activates the purchase.
        /// </summary>
        /// <param name="ePurchase">E purchase.</param>
        private void ActivatePurchase(EPeskyPurchase ePurchase)
        {
            // The unlock is saved before the UI is touched. The stack is then rebuilt from the
            // bottom up: Title, then LevelSelect, then a new shop pushed and activated on top, so
            // Back leads to LevelSelect.
            if (ePurchase == EPeskyPurchase.BigDirtyCheat)
            {
                this.m_pUI.GetGameData().UnlockBigFatCheat();
                this.m_pUI.GetGameData().Save();
                this.m_pUI.FlushScreenStack();
                this.m_pUI.ActivateScreen(EUIScreen.Title, EUIActivateType.PushWithoutActivate);
                this.m_pUI.ActivateScreen(EUIScreen.LevelSelect, EUIActivateType.PushWithoutActivate);
                this.m_pUI.ActivateScreen(EUIScreen.Shop, EUIActivateType.PushScreen);
            }

            if (ePurchase == EPeskyPurchase.Costumes)
            {
                // Same sequence as the cheat, with Customization beneath the shop.
                this.m_pUI.GetGameData().UnlockAllCustomizations();
                this.m_pUI.GetGameData().Save();
                this.m_pUI.FlushScreenStack();
                this.m_pUI.ActivateScreen(EUIScreen.Title, EUIActivateType.PushWithoutActivate);
                this.m_pUI.ActivateScreen(EUIScreen.Customization, EUIActivateType.PushWithoutActivate);
                this.m_pUI.ActivateScreen(EUIScreen.Shop, EUIActivateType.PushScreen);
            }
        }

        /// <summary>
        /// The purchase IDs.
        /// </summary>
        public static readonly Guid[] PurchaseIDs = new Guid[]
        {
            new Guid("{c1a66c00-0000-4000-8000-000045411392}"),
            new Guid("{45735000-0000-4000-8000-000045411392}")
        };

        /// <summary>
        /// The x back button.
        /// </summary>
        private CButtonState m_xBackButton;

        /// <summary>
        /// The x buy button.
        /// </summary>
        private CButtonState m_xBuyButton;

        /// <summary>
        /// The x left arrow.
        /// </summary>
        private CButtonState m_xLeftArrow;

        /// <summary>
        /// The x right arrow.
        /// </summary>
        private CButtonState m_xRightArrow;

        /// <summary>
        /// The x wrapper.
        /// </summary>
        private CWordWrapper xWrapper;

        /// <summary>
        /// The m_ a purchases.
        /// </summary>
        private CPurchaseInfo[] m_aPurchases = new CPurchaseInfo[2];

        /// <summary>
        /// The m_ b billing available.
        /// </summary>
        private bool m_bBillingAvailable;

        /// <summary>
        /// The m_ i current purchase.
        /// </summary>
        private int m_iCurrentPurchase;

        /// <summary>
        /// The m_ i purchases available.
        /// </summary>
        private int m_iNumPurchasesAvailable;

        /// <summary>
        /// The m_ e purchase state.
        /// </summary>
        private EPurchaseScreenState m_ePurchaseState;

        /// <summary>
        /// The m_ a banner materials.
        /// </summary>
        private CMaterial[] m_aBannerMaterials = new CMaterial[2];

        /// <summary>
        /// The m_ a banner sprites.
        /// </summary>
        private CSpriteDef[] m_aBannerSprites = new CSpriteDef[2];

        /// <summary>
        /// The m_ f timer.
        /// </summary>
        private float m_fTimer;

        /// <summary>
        /// The s purchase banners.
        /// </summary>
        private static string[] s_aszPurchaseBanners = new string[]
        {
            "ui\\purchases\\bigfatcheat",
            "ui\\purchases\\costumes"
        };
    }
}
