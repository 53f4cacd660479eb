/*
 * Shows the About screen: localised legal lines that slide in above and below the middle, three
 * buttons that each open a legal web page, and an arrow button that pops the screen off the UI
 * stack. Enter resets the four button states at the start of each visit. UpdateAndRender then
 * draws and polls everything once per frame, so a press is acted on in the same frame that the UI
 * reports it.
 */
using Microsoft.Xna.Framework;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    // About screen
    public class CAboutScreen : CUIScreen
    {
        // Constructor
        public CAboutScreen(CUI pUI) : base(pUI)
        {
            // Each button keeps its own state object, which m_pUI.Button and ArrowButton read and
            // update from one frame to the next.
            m_xOKButton = new CButtonState();
            m_xEULAButton = new CButtonState();
            m_xTOSButton = new CButtonState();
            m_xPPButton = new CButtonState();
        }
        public override void Enter()
        {
            m_xOKButton.Reset();
            m_xTOSButton.Reset();
            m_xEULAButton.Reset();
            m_xPPButton.Reset();
        }

        // Update and render
        public override void UpdateAndRender(float fTimeStep)
        {
            CRenderBuffer pRB = CRender.Get2DRenderBuffer();

            float fRX = CRender.Get2DCentreX();
            float fAnim, fScrollAnim;
            float fTitleOffset = 230.0f;

            SVector xBasicColour = (m_pUI.GetColour(EUIColour.PlainText));
            SVector xHighlightColour = m_pUI.GetColour(EUIColour.TitleText);

            // The title and the first two lines add -230 times the transition value, while lines
            // three to five subtract it. During the transition the top text and the bottom text
            // therefore move in opposite directions.
            fScrollAnim = -fTitleOffset * TransitionAnim(0, 1, 0.0f);
            m_pUI.Title(CLocaliser.GetString("UI_ABOUT_TITLE"), 70.0f + fScrollAnim);

            string[] CopyRightLines = new string[] 
            { 
                CLocaliser.GetString("UI_ABOUT_LEGAL1"), 
                CLocaliser.GetString("UI_ABOUT_LEGAL2"), 
                CLocaliser.GetString("UI_ABOUT_LEGAL3"), 
                CLocaliser.GetString("UI_ABOUT_LEGAL4"), 
                CLocaliser.GetString("UI_ABOUT_LEGAL5") 
            };

            m_pMainFont.RenderString(CopyRightLines[0], fRX, 140.0f + fScrollAnim, m_pUI.GetFontSize(EUIFontSize.Small), (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.VCenter, ref xBasicColour);
            m_pMainFont.RenderString(CopyRightLines[1], fRX, 175.0f + fScrollAnim, m_pUI.GetFontSize(EUIFontSize.Small), (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.VCenter, ref xBasicColour);

            m_pMainFont.RenderString(CopyRightLines[2], fRX, 510.0f - fScrollAnim, m_pUI.GetFontSize(EUIFontSize.Small), (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.VCenter, ref xBasicColour);
            m_pMainFont.RenderString(CopyRightLines[3], fRX, 545.0f - fScrollAnim, m_pUI.GetFontSize(EUIFontSize.Small), (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.VCenter, ref xBasicColour);
            m_pMainFont.RenderString(CopyRightLines[4], fRX, 580.0f - fScrollAnim, m_pUI.GetFontSize(EUIFontSize.Small), (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.VCenter, ref xBasicColour);

            // Buttons are stacked 85 apart around a point 20 below the screen middle: EULA at -85,
            // privacy in the centre and terms at +85.
            float fButtonY = CRender.Get2DMiddleY() + 20.0f;
            float fButtonYSpace = 85.0f;
            float fButtonWidth = 500.0f;
            float fButtonHeight = 75.0f;
            float fA = GetFadeValue();

            bool bEULAPress = m_pUI.Button(m_xEULAButton, CLocaliser.GetString("UI_ABOUT_EULA"), fRX, fButtonY - fButtonYSpace, fButtonWidth, fButtonHeight, fA);
            bool bPressPolicy = m_pUI.Button(m_xPPButton, CLocaliser.GetString("UI_ABOUT_PP"), fRX, fButtonY, fButtonWidth, fButtonHeight, fA);
            bool bTOSPress = m_pUI.Button(m_xTOSButton, CLocaliser.GetString("UI_ABOUT_TOS"), fRX, fButtonY + fButtonYSpace, fButtonWidth, fButtonHeight, fA);
            // Only the part of the current language before the first hyphen goes into the page
            // path, and the region is fixed. For example, fr-FR gives fr. A language with no
            // hyphen is used whole.
            if (bEULAPress || bPressPolicy || bTOSPress)
            {
                string szLangFull = CLocaliser.CurrentLang;
                char[] val = new char[] { '-' };
                string[] szLang = szLangFull.Split(val);

                string szRegion = "US";

                // The three checks are independent, so if more than one button reports a press in
                // the same frame, each matching page is opened.
                if (bEULAPress)
                {
                    CBase.OpenUrl("http://legal.example/legalapp/mobileeula/" + szRegion + "/" + szLang[0] + "/GM/");
                }
                if (bPressPolicy)
                {
                    CBase.OpenUrl("http://legal.example/legalapp/WEBPRIVACY/" + szRegion + "/" + szLang[0] + "/PC/");            
                }
                if (bTOSPress)
                {
                    CBase.OpenUrl("http://legal.example/legalapp/WEBTERMS/" + szRegion + "/" + szLang[0] + "/PC/");
                }
            }

            // anim
            float fBottomButtonOffset = 260.0f;
            float fBottomH = CRender.Get2DBottomY();
            // The arrow button is placed its 80-pixel size in from the bottom-right corner and
            // slides by +230 times this second transition value.
            fScrollAnim = fTitleOffset * TransitionAnim(0, 1, 0.0f, false, out fAnim);

            float fButtonXYSize = 80.0f;
            bool bButtonCommit = m_pUI.ArrowButton(m_xOKButton, CRender.Get2DRightX() - fButtonXYSize, CRender.Get2DBottomY() - fButtonXYSize + fScrollAnim, false, false);

            if (bButtonCommit)
            {

                // Pressing the arrow pops this screen, passing EUIScreen.None with the pop type.
                m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.PopScreen);
            }
        }

        // Data
        private CButtonState m_xOKButton;
        private CButtonState m_xEULAButton;
        private CButtonState m_xTOSButton;
        private CButtonState m_xPPButton;
    }
}
