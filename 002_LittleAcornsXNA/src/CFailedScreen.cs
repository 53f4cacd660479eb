/*
 * Shows the level-failed screen: a title chosen from the failure reason, the level info and name,
 * a fading picture, and Exit and Retry buttons. Enter resets the buttons and the sound flag and
 * focuses Retry. After that, UpdateAndRender is called each frame to draw everything and act on
 * presses. The top text slides in from 230 above and the buttons from 230 below, both scaled by
 * TransitionAnim, and either button sets an exit code and closes the screen.
 */
using Microsoft.Xna.Framework;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    //***************************************************************************************
    public class CFailedScreen : CUIScreen
    {
        private CButtonState m_xReplayButton;
        private CButtonState m_xExitButton;
        private bool m_bSoundPlayed;

        //***************************************************************************************
        public CFailedScreen(CUI pUI) : base (pUI)
        {
            m_xReplayButton        = new CButtonState();
            m_xExitButton        = new CButtonState();
        }

        //***************************************************************************************
        public override void Enter()
        {
            m_xReplayButton.Reset();
            m_xExitButton.Reset();
            // Cleared here so the failure sound plays once per visit.
            m_bSoundPlayed = false;

            m_pUI.SetCurrentButton(m_xReplayButton);
        }

        //***************************************************************************************
        public override void UpdateAndRender(float fTimeStep)
        {
            float fMiddleX = CRender.Get2DCentreX();
            float fAlpha;
            float fFullOfsY;
            float fOfsY;
            SVector vPlain, vTitle;

            float fSide = 230.0f;

            vPlain = m_pUI.GetColour(EUIColour.PlainText);
            vTitle = m_pUI.GetColour(EUIColour.TitleText);

            // Title
            fFullOfsY = -fSide;
            fOfsY = fFullOfsY * TransitionAnim(0, 1, 0.0f, false);

            // Explicit failure types are checked first; otherwise a boss level shows the too-slow
            // title and any other level the time-up title.
            if (m_pUI.GetGameData().GetFailureType() == EFailure.Dead)
            {
                m_pUI.Title(CLocaliser.GetString("UI_FAILED_POISON"), 120.0f + fOfsY);
            }
            else if (m_pUI.GetGameData().GetFailureType() == EFailure.Drowned)
            {
                m_pUI.Title(CLocaliser.GetString("UI_FAILED_DROWNED"), 120.0f + fOfsY);
            }
            else if (m_pUI.GetGameData().GetFailureType() == EFailure.BossWon)
            {
                m_pUI.Title(CLocaliser.GetString("UI_FAILED_BOSSWON"), 120.0f + fOfsY);
            }
            else if (m_pUI.GetGameData().CurrentLevelIsBoss())
            {
                m_pUI.Title(CLocaliser.GetString("UI_FAILED_TOOSLOW"), 120.0f + fOfsY);
            }
            else
            {
                m_pUI.Title(CLocaliser.GetString("UI_FAILED_TIMEUP"), 120.0f + fOfsY);
            }

            // Waits until the fade has fully finished before playing, and the flag stops it
            // repeating on later frames.
            if (!m_bSoundPlayed && m_fLinearFade >= 1.0f)
            {
                m_bSoundPlayed = true;
                CGameSounds.Play(EGameSound.Failure);
            }

            m_pMainFont.RenderString(m_pUI.GetGameData().GetCurrentLevelInfoString(), fMiddleX, fOfsY + 177, m_pUI.GetFontSize(EUIFontSize.Normal), (int)CFont.ERenderFlags.HCenter, ref vTitle, float.MaxValue);
            m_pMainFont.RenderString(m_pUI.GetGameData().GetCurrentLevelName(), fMiddleX, fOfsY + 215, m_pUI.GetFontSize(EUIFontSize.Normal), (int)CFont.ERenderFlags.HCenter, ref vPlain, float.MaxValue);

            float fButtonY = CRender.Get2DBottomY() - 110.0f;
            float fButtonHeight = 86.0f;
            float fButtonWidth = 260.0f;
            float fButtonOfsX = 135.0f;
            
            fFullOfsY = fSide;
            // The out alpha from the same transition fades the buttons along with their slide.
            fOfsY = fFullOfsY * TransitionAnim(0, 1, 0.0f, false, out fAlpha);

            // Exit
            bool bExit = m_pUI.Button(m_xExitButton, CLocaliser.GetString("UI_GENERAL_EXIT"), fMiddleX - fButtonOfsX, fButtonY + fOfsY, fButtonWidth, fButtonHeight, fAlpha, (uint)EUIButtonFlags.Cross);

            // Retry
            bool bRetry = m_pUI.Button(m_xReplayButton, CLocaliser.GetString("UI_GENERAL_RETRY"), fMiddleX + fButtonOfsX, fButtonY + fOfsY, fButtonWidth, fButtonHeight, fAlpha, (uint)EUIButtonFlags.Left);

            CXForm2D xFormPic = new CXForm2D();
            CRenderBuffer prb = CRender.Get2DRenderBuffer();

            xFormPic.Set(0.0f, 1.0f, 1.0f, CRender.Get2DCentreX(), CRender.Get2DMiddleY() + 40.0f);

            CSpriteDef spSadface = new CSpriteDef(m_pUI.GetMaterial(EUITexture.SadFamily), 0.0f, 0.0f, 512.0f, 256.0f, 256.0f, 128.0f);

            // The picture's colour and alpha both follow m_fLinearFade, so it goes from
            // transparent black to full brightness as the screen fades in.
            float fGreyVal = m_fLinearFade;

            uint uCol = CRender.RGBA(fGreyVal, fGreyVal, fGreyVal, fGreyVal);
            prb.DrawSprite(xFormPic, spSadface, uCol, 0.0f);

            // Retry asks for a restart and Exit leaves with LevelComplete; if both report a press
            // in one frame, Exit's code is set last and wins.
            if (bRetry)
            {
                m_pUI.SetExitCode(EUIExitCode.Restart);
                m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
            }

            if (bExit)
            {
                m_pUI.SetExitCode(EUIExitCode.LevelComplete);
                m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
            }
        }
    }
}
