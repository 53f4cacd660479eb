/*
 * Shows the purchase prompt: a scaled backdrop, a title, four lines of pitch text and two buttons.
 * Enter resets the button states, saves the game data and puts focus on the buy button.
 * UpdateAndRender then draws the screen and reacts to presses in the same pass. Buying from a
 * guest profile raises an error popup and leaves the screen up. Otherwise the screen pops itself
 * and then asks the game data to open the marketplace, while the cancel button just pops back to
 * the previous screen.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public class CBuyScreen : CUIScreen
    {
        private CButtonState    m_xBuyButton;
        private CButtonState    m_xBackButton;
        private CButtonState    m_xExitButton;

        private CMaterial       m_xBackdropMaterial;
        private CSpriteDef      m_xBackdropSprite;


        public CBuyScreen(CUI pUI) : base(pUI)
        {
            m_xBuyButton                = new CButtonState();
            m_xBackButton               = new CButtonState();
            m_xExitButton               = new CButtonState();

            // This screen works on a clone of the UI's upgrade backdrop material, not on the
            // instance the UI hands out.
            m_xBackdropMaterial         = m_pUI.GetMaterial(EUITexture.UpgradeBackdrop).Clone();
            m_xBackdropSprite           = new CSpriteDef();
            m_xBackdropSprite.Init(m_xBackdropMaterial, 0, 1, 1024, 512, 512, 256);
        }

        //-----------------------------------
        public override void Enter()
        {
            // Set-up button states
            m_xBuyButton.Reset();
            m_xBackButton.Reset();
            m_xExitButton.Reset();

            // Game data is saved every time the screen is entered, before either button can be
            // pressed.
            m_pUI.GetGameData().Save();
            m_pUI.SetCurrentButton(m_xBuyButton);
        }

        //-----------------------------------
        public override void UpdateAndRender(float fTimeStep)
        {
            CRenderBuffer RO = CRender.Get2DRenderBuffer();

            // Basic screen layout parameters
            float fCX       = CRender.Get2DCentreX();

            float fButtonW  = 230.0f;
            // The buttons fade with the screen: the alpha comes out, the slide is not used here.
            float fFade;
            TransitionAnim(0, 1, 0.0f, false, out fFade);

            // Backdrop scale maps an 800x480 layout onto the 2D view: a right edge of 1280 and a
            // bottom of 720 give scales of 1.6 and 1.5, and the sprite is drawn centred on the
            // view.
            float fSx = CRender.Get2DRightX() / 800.0f;
            float fSy = CRender.Get2DBottomY() / 480.0f;

            CXForm2D xForm = CXForm2D.GetTempInstance();
            xForm.Set(0, fSx, fSy, CRender.Get2DCentreX(), CRender.Get2DMiddleY(), 0);

            RO.DrawSprite(xForm, m_xBackdropSprite, 0xFFFFFFFF, 25.0f);

            // Basic screen layout parameters
            CFont whichFont = m_pMainFont;
            SVector VTitleColour = m_pUI.GetColour(EUIColour.TitleText);
            SVector VColour = m_pUI.GetColour(EUIColour.PlainText);

            float fFontScale = 1.25f;

            // ---- TITLE ----
            whichFont.RenderString(CLocaliser.GetString("UI_BUY_TITLE"), CRender.Get2DCentreX(), (CRender.Get2DTopY() + 180), 40 * fFontScale, (int)CFont.ERenderFlags.HCenter, ref VTitleColour);

            // Pitch lines start 70 below the title's position at top + 180 and step 36 apart, so
            // the four lines sit at top + 250, 286, 322 and 358.
            float fVOfs = (CRender.Get2DTopY() + 180) + 70.0f;
            float fSy1 = 36.0f;

            whichFont.RenderString(CLocaliser.GetString("UI_BUY_HOOK1A"), CRender.Get2DCentreX(), fVOfs + (fSy1 * 0), 32 * fFontScale, (int)CFont.ERenderFlags.HCenter, ref VColour);
            whichFont.RenderString(CLocaliser.GetString("UI_BUY_HOOK1B"), CRender.Get2DCentreX(), fVOfs + (fSy1 * 1), 32 * fFontScale, (int)CFont.ERenderFlags.HCenter, ref VColour);
            whichFont.RenderString(CLocaliser.GetString("UI_BUY_HOOK1C"), CRender.Get2DCentreX(), fVOfs + (fSy1 * 2), 32 * fFontScale, (int)CFont.ERenderFlags.HCenter, ref VColour);
            whichFont.RenderString(CLocaliser.GetString("UI_BUY_HOOK1D"), CRender.Get2DCentreX(), fVOfs + (fSy1 * 3), 32 * fFontScale, (int)CFont.ERenderFlags.HCenter, ref VColour);

            // Buttons
            float    fButtonH   = 100.0f;
            // The cancel button sits 75 above the bottom edge and the buy button 105 above that;
            // both are 440 wide and centred horizontally on fCX.
            float    fStartY    = CRender.Get2DBottomY() - 75;
            fButtonW = 440.0f;

            bool bBuy = m_pUI.Button(m_xBuyButton,        CLocaliser.GetString("UI_BUY_BUTTON_OK"), fCX,    fStartY - 105, fButtonW, fButtonH, fFade, (uint)(EUIButtonFlags.DefaultButton | EUIButtonFlags.ExtendDown | EUIButtonFlags.AnimBeforePress));
            bool bTitle = false;
            bool bExit = false;
            bTitle = m_pUI.Button(m_xBackButton,       CLocaliser.GetString("UI_BUY_BUTTON_CANCEL1"), fCX,    fStartY , fButtonW, fButtonH, fFade, (uint)(EUIButtonFlags.DefaultButton | EUIButtonFlags.ExtendDown | EUIButtonFlags.AnimBeforePress));

            if(bBuy)
            {
                // The guest check uses the gamer signed in at the active player index; returning
                // straight after the popup skips both the pop and the marketplace request, so this
                // screen stays active.
                if (Gamer.SignedInGamers[CInput.s_ActivePlayerIndex].IsGuest)
                {
                    m_pUI.PopupDialog("ERROR", "Guest profile not supported", "Please sign into a valid profile to continue", EButtonType.Ok);
                    return;
                }
                else
                {
                    m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.PopScreen);
                    m_pUI.GetGameData().ShowMarketplace();
                }
            }
            else if(bTitle)
            {
                m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.PopScreen);                
            }
            else if(bExit)
            {
                CBase.RequestQuit();
            }
        }
    }
}
