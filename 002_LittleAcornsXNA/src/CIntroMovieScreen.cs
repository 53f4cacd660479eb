/*
 * Plays the intro video and, once it has finished, moves on to the intro controls screen. Enter
 * starts playback and works out a skip-button offset from the letterbox margin. UpdateAndRender
 * only watches for the end of the video while the screen is Active. How the controls screen is
 * entered depends on CGame.WasIntroFromOptionsScreen: from the options screen it becomes the new
 * initial screen with a quit-to-title exit code, otherwise it is pushed on top.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public class CIntroMovieScreen : CUIScreen
    {
        private CButtonState    m_xSkipButton;
        private float           m_fButtonOfs;

        //---UI SYSTEM-----------------------
        public CIntroMovieScreen(CUI pUI) : base(pUI)
        {
            m_xSkipButton               = new CButtonState();

            SetFadeSpeeds(2.5f, 2.5f);
        }

        //-----------------------------------
        public override void Enter()
        {
            // Video playback, restricted to a 2:1 area of the screen
            int iWidth      = CRender.GetScreenWidth();
            int iHeight     = CRender.GetScreenHeight();
            int iVideoH     = iWidth / 2;
            int iVideoTop   = (iHeight - iVideoH) / 2;

            // The 2:1 area is capped at 77.5% of the height; on a 1280x720 screen the uncapped 640
            // exceeds 558, so the height becomes 558, the top 81, the width 1116 and the side
            // margin 82.
            float fMaxScale = 0.775f;
            if(iVideoH > iHeight * fMaxScale)
            {
                iVideoH     = (int)(iHeight * fMaxScale);
                iVideoTop   = (iHeight - iVideoH) / 2;

                int iVideoWH    = iVideoH * 2;
                int iMarginX    = (iWidth - iVideoWH) / 2;
                iWidth          = iVideoWH;
            }

            CBase.PlayVideo("intro\\intro.mp4");

            // The same fit is recomputed in virtual coordinates for the button offset; for an
            // 800x480 virtual screen the height 400 is capped to 372, the top is 54 and
            // m_fButtonOfs becomes 27, all with integer division.
            iWidth          = (int)CRender.GetVirtualWidth();
            iHeight         = (int)CRender.GetVirtualHeight();
            iVideoH         = iWidth / 2;
            iVideoTop       = (iHeight - iVideoH) / 2;

            if(iVideoH > iHeight * fMaxScale)
            {
                iVideoH     = (int)(iHeight * fMaxScale);
                iVideoTop   = (iHeight - iVideoH) / 2;
            }

            m_fButtonOfs    = iVideoTop / 2;
            m_xSkipButton.Reset();
        }

        //-----------------------------------
        public override void Exit()
        {
        }

        //-----------------------------------
        public override void UpdateAndRender(float fTimeStep)
        {
            float fCX       = CRender.Get2DCentreX();

            // Basic screen layout parameters
            float fFade;
            float fLeftX, fRightX, fT, fTY, fMarginX, fButtonW;
            SVector VColour, VTitleColour;

            fT              = 0.0f;

            fButtonW        = 230.0f;
            VColour         = m_pUI.GetColour(EUIColour.PlainText);
            VTitleColour    = m_pUI.GetColour(EUIColour.TitleText);

            fFade           = TransitionAnim(0, 1, 0.0f, false);
            float fOfs      = -fButtonW * fFade;

            fTY             = CRender.Get2DBottomY();

            fTY             = TransitionAnim(0, 1, 0.0f, false, out fT);

            bool bEscapeKeyPressed = false;

            bool bVideoFinished = CBase.VideoFinished();
            bool bSelected = false;
            TransitionAnim(0, 1, 0.0f, false, out fT);

            // Reacting only in the Active state keeps the end of the video from triggering a
            // screen change while the screen is in any other state.
            if(GetState() == EUIScreenState.Active)
            {
                if(bVideoFinished)
                {
                    m_pUI.ActivateScreen(EUIScreen.IntroControls, EUIActivateType.PushScreen);
                    bSelected = true;
                }
                else if(bEscapeKeyPressed)
                {
                    bSelected = true;
                }
            }

            // Skipping?
            if(bSelected)
            {
                if(CGame.GetInstance().WasIntroFromOptionsScreen())
                {
                    m_pUI.SetExitCode(EUIExitCode.QuitToTitleScreen);
                    m_pUI.ActivateScreen(EUIScreen.IntroControls, EUIActivateType.InitialScreen);                    
                }
                else
                {
                    m_pUI.ActivateScreen(EUIScreen.IntroControls, EUIActivateType.PushScreen);
                }
            }
        }
    }
}
