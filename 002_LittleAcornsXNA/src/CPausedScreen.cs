/*
 * Shows the pause menu: the level title and info, a block of level detail strings that grows with
 * the fade, and Exit, Restart and Continue buttons. Continue closes the screen at once with the
 * Resume code. Exit and Restart only record which one was pressed in m_iButtonPressed and open an
 * OK/Cancel popup. The choice is carried out in Enter, which reads the dialog result when the
 * screen is entered again and then resets m_iButtonPressed to -1 so an old choice is not applied
 * twice.
 */
using System;
using Microsoft.Xna.Framework;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    //***************************************************************************************
    public class CPausedScreen : CUIScreen
    {
        private CButtonState m_xResumeButton;
        private CButtonState m_xRetryButton;
        private CButtonState m_xExitButton;
        /// <summary>
        /// -1 means no pending choice, 0 a restart and 1 an exit, each waiting on the popup's
        /// answer.
        /// </summary>
        private int m_iButtonPressed = -1;

        //***************************************************************************************
        public CPausedScreen(CUI pUI) : base (pUI)
        {
            m_xResumeButton        = new CButtonState();
            m_xRetryButton        = new CButtonState();
            m_xExitButton        = new CButtonState();
        }

        //***************************************************************************************
        public override void Enter()
        {
            m_xResumeButton.Reset();
            m_xRetryButton.Reset();
            m_xExitButton.Reset();

            // Resume gets focus first, even on the pass where a confirmed choice then closes the
            // screen.
            m_pUI.SetCurrentButton(m_xResumeButton);

            // Only an OK result acts; any other result falls through and just clears the pending
            // choice.
            if (m_pUI.GetDialogResult() == EUIDialogResult.OK)
            {
                if (m_iButtonPressed == 0)
                {
                    m_pUI.SetExitCode(EUIExitCode.Restart);
                    m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
                    // The restart event is logged only after confirmation, while the quit event is
                    // logged as soon as its popup opens.
                    CAnalytics.LogEventWithParam("PauseRestart", "Level", m_pUI.GetGameData().GetCurrentLevelInfoString());
                }
                else if (m_iButtonPressed == 1)
                {
                    m_pUI.SetExitCode(EUIExitCode.QuitToLevelSelect);
                    m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
                }
            }

            m_iButtonPressed = -1;
        }
        //***************************************************************************************
        public override void Exit()
        {
        }
        //***************************************************************************************
        public override void UpdateAndRender(float fTimeStep)
        {
            float fMiddleX = CRender.Get2DCentreX();
            float fY;
            float fFullOfsY;
            float fOfsY;
            SVector vPlain, vTitle;

            float fSide = 230.0f;

            vPlain = m_pUI.GetColour(EUIColour.PlainText);
            vTitle = m_pUI.GetColour(EUIColour.TitleText);

            // Title
            fFullOfsY = -fSide;
            fOfsY = fFullOfsY * TransitionAnim(0, 1, 0.0f, false);
            m_pUI.Title(CLocaliser.GetString("UI_PAUSED_TITLE"), 90.0f + fOfsY);
            m_pMainFont.RenderString(m_pUI.GetGameData().GetCurrentLevelName(), fMiddleX, fOfsY + 155, m_pUI.GetFontSize(EUIFontSize.Normal), (int)CFont.ERenderFlags.HCenter, ref vTitle, float.MaxValue);
            m_pMainFont.RenderString(m_pUI.GetGameData().GetCurrentLevelInfoString(), fMiddleX, fOfsY + 195, m_pUI.GetFontSize(EUIFontSize.Normal), (int)CFont.ERenderFlags.HCenter, ref vPlain, float.MaxValue);

            float fInfoY = CRender.Get2DMiddleY() + 20.0f;

            String strLevel = "", strMinor = "", strCondition = "";

            m_pUI.GetGameData().GetLevelInfoStrings(m_pUI.GetGameData().GetCurrentLevel(),
                                                ref strLevel, ref strMinor, ref strCondition);

            CXForm2D xFormInfo = new CXForm2D();

            // The info block is scaled by the raw fade value, so it grows from nothing at fade 0
            // to full size at 1.
            float fAlpha = GetUnsmoothedFadeValue();
            xFormInfo.Set(0.0f, fAlpha, fAlpha, fMiddleX, fInfoY);

            // Show then hide
            vPlain.fW = vTitle.fW = CMath.Max(0.0f, GetUnsmoothedFadeValue() * 2.0f - 1.0f);

            // This transform moves the three strings to the block centre, which is why they are
            // drawn at X 0; it is cleared with null afterwards so the buttons are not moved.
            CRender.Set2DXForm(xFormInfo);

            // These strings use the reduced alpha, which stays 0 until the fade passes 0.5 and
            // then rises to 1, so a fade of 0.75 gives 0.5; the title strings above were drawn
            // before the change.
            m_pMainFont.RenderString(strLevel, 0.0f, -30.0f, m_pUI.GetFontSize(EUIFontSize.Normal), (int)CFont.ERenderFlags.HCenter, ref vTitle, float.MaxValue);
            m_pMainFont.RenderString(strMinor, 0.0f, 10.0f, m_pUI.GetFontSize(EUIFontSize.Normal), (int)CFont.ERenderFlags.HCenter, ref vPlain, float.MaxValue);
            m_pMainFont.RenderString(strCondition, 0.0f, 50.0f, m_pUI.GetFontSize(EUIFontSize.Normal), (int)CFont.ERenderFlags.HCenter, ref vPlain, float.MaxValue);

            CRender.Set2DXForm(null);

            float fButtonY = CRender.Get2DBottomY() - 90.0f;
            float fButtonHeight = 86.0f;
            float fButtonWidth = 260.0f;
            float fButtonOfsX = 270.0f;

            fFullOfsY = fSide;
            // fY is the out value from TransitionAnim and is passed to the buttons as their alpha.
            fOfsY = fFullOfsY * TransitionAnim(0, 1, 0.0f, false, out fY);

            // Exit
            if (m_pUI.Button(m_xExitButton, CLocaliser.GetString("UI_GENERAL_EXIT"), fMiddleX - fButtonOfsX, fButtonY + fOfsY, fButtonWidth, fButtonHeight, fY, (uint)EUIButtonFlags.Cross))
            {
                // Records the pending exit and asks for confirmation; nothing leaves until Enter
                // sees OK.
                m_iButtonPressed = 1;
                m_pUI.PopupDialog(CLocaliser.GetString("UI_GENERAL_EXIT").ToUpper(), CLocaliser.GetString("UI_OPTIONS_POPUP_MESSAGE"), CLocaliser.GetString("UI_PAUSE_POPUP_DETAIL"), EButtonType.OkCancel);
                CAnalytics.LogEventWithParam("PauseQuit", "Level", m_pUI.GetGameData().GetCurrentLevelInfoString());
            }

            // Retry
            if (m_pUI.Button(m_xRetryButton, CLocaliser.GetString("UI_GENERAL_RESTART"), fMiddleX, fButtonY + fOfsY, fButtonWidth, fButtonHeight, fY, (uint)EUIButtonFlags.Left))
            {
                m_iButtonPressed = 0;
                m_pUI.PopupDialog(CLocaliser.GetString("UI_GENERAL_RESTART").ToUpper(), CLocaliser.GetString("UI_OPTIONS_POPUP_MESSAGE"), CLocaliser.GetString("UI_PAUSE_POPUP_DETAIL"), EButtonType.OkCancel);
            }

            // Resume
            if (m_pUI.Button(m_xResumeButton, CLocaliser.GetString("UI_GENERAL_CONTINUE"), fMiddleX + fButtonOfsX, fButtonY + fOfsY, fButtonWidth, fButtonHeight, fY, (uint)EUIButtonFlags.Right))
            {
                m_pUI.SetExitCode(EUIExitCode.Resume);
                m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
            }
        }

        //***************************************************************************************
    }
}
