using System;
using Microsoft.Xna.Framework.Graphics;
using System.Text;
using Microsoft.Xna.Framework.Input;  // For UI
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public class CConfirmationDialogScreen : CUIScreen
    {
        /******** MEMBERS ********/
        String m_szTitle;
        String m_szMessage;
        String m_szDetails;
        CButtonState m_xOKButton;
        CButtonState m_xCancelButton;
        EButtonType m_eButtonType;

        /******** METHODS ********/
        public CConfirmationDialogScreen(CUI pUI)
            : base(pUI)
        {
            m_szTitle = "";
            m_szMessage = "";
            m_szDetails = "";
            m_xOKButton = new CButtonState();
            m_xCancelButton = new CButtonState();
            m_pUI.SetCurrentButton(m_xCancelButton);
        }

        public override void Enter()
        {
            m_xOKButton.Reset();
            m_xCancelButton.Reset();
            switch (m_eButtonType)
            {
                case EButtonType.OkCancel:
                    m_pUI.SetCurrentButton(m_xCancelButton);
                    break;
                case EButtonType.Ok:
                    m_pUI.SetCurrentButton(m_xOKButton);
                    break;
            }
        }

        public void SetupDialog(String szTitle, String szMessage, String szDetails, EButtonType buttonType = EButtonType.OkCancel)
        {
            m_szTitle = String.Copy(szTitle);
            m_szMessage = String.Copy(szMessage);
            m_szDetails = String.Copy(szDetails);
            m_eButtonType = buttonType;
        }

        public override void UpdateAndRender(float fTimeStep)
        {
            float fCentre = CRender.Get2DCentreX();
            float fMiddle = CRender.Get2DMiddleY();

            float fOfs;
            float fAlpha;

            float fSweepDistance = 230.0f;
            SVector vTextColour = m_pUI.GetColour(EUIColour.PlainText);
            SVector vTitleColour = m_pUI.GetColour(EUIColour.TitleText);

            fOfs = -fSweepDistance * TransitionAnim(0, 1, 0.0f, false);
            m_pUI.Title(m_szTitle, 90.0f + fOfs);

            fOfs = 800.0f * TransitionAnim(0, 1, 0.0f, true);
            m_pMainFont.RenderString(m_szMessage, fCentre + fOfs, fMiddle - 20.0f, m_pUI.GetFontSize(EUIFontSize.Normal), (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.VCenter, ref vTitleColour, float.MaxValue);
            m_pMainFont.RenderString(m_szDetails, fCentre - fOfs, fMiddle + 20.0f, m_pUI.GetFontSize(EUIFontSize.Normal), (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.VCenter, ref vTextColour, float.MaxValue);
            float fButtonWidth = 260.0f;
            float fButtonHeight = 86.0f;
            float fSafeArea = CRender.Get2DBottomY() - 90.0f;
            float x1 = fCentre - (fButtonWidth + 10.0f) * (0.5f);
            float x2 = fCentre + (fButtonWidth + 10.0f) * (0.5f);

            fOfs = fSweepDistance * TransitionAnim(0, 1, 0.0f, false, out fAlpha);

            bool bOk = false;
            bool bCancel = false;

            switch (m_eButtonType)
            {
                case EButtonType.OkCancel:
                    bOk = m_pUI.Button(m_xOKButton,
                        CLocaliser.GetString("UI_GENERAL_OK"), x1, fSafeArea + fOfs, fButtonWidth, fButtonHeight, fAlpha, (uint)EUIButtonFlags.ExtendUDL);
                    bCancel = m_pUI.Button(m_xCancelButton,
                        CLocaliser.GetString("UI_GENERAL_CANCEL"), x2, fSafeArea + fOfs, fButtonWidth, fButtonHeight, fAlpha, (uint)EUIButtonFlags.ExtendUDR);
                    break;
                case EButtonType.Ok:
                    bOk = m_pUI.Button(m_xOKButton,
                        CLocaliser.GetString("UI_GENERAL_OK"), fCentre, fSafeArea + fOfs, fButtonWidth, fButtonHeight, fAlpha, (uint)EUIButtonFlags.ExtendUDLR);
                    break;
            }

            if (bOk)
            {
                m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.PopScreen);
                m_pUI.SetDialogResult(EUIDialogResult.OK);
            }
            else if (bCancel)
            {
                m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.PopScreen);
                m_pUI.SetDialogResult(EUIDialogResult.Cancel);
            }
        }

    }
}//namespace
