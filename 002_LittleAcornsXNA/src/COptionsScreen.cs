/*
 * Lets the player adjust music and SFX volume, replay the intro or reset all game data, then keep
 * or discard the edits. Enter reads the stored settings into local fields and installs a
 * controller grid. UpdateAndRender draws the rows each frame and applies slider changes to the
 * live master volumes at once, but only OK, or leaving to replay the intro, writes them back to
 * the game data and saves. Cancel reapplies the stored volumes. The reset row only raises an
 * OK/Cancel popup; the reset itself is done by Enter when it sees an OK dialog result.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public class COptionsScreen : CUIScreen
    {
        private CButtonState    m_xOKButton;
        private CButtonState    m_xCancelButton;
        private CButtonState    m_xResetButton;
        private CButtonState    m_xScreenFormatButton;
        private CButtonState    m_xDebugButton;
        private CButtonState    m_xUnlockButton;
        private CButtonState    m_xAcckButton;
        private CButtonState    m_xLangButton;
        private CButtonState    m_xViewIntroButton;     // Allow intro movie replaying
        /// <summary>
        /// Four slider buttons in row order: index 0 and 1 are music down and up, 2 and 3 are SFX
        /// down and up, matching the i * 2 and i * 2 + 1 lookups in UpdateAndRender.
        /// </summary>
        private CButtonState[]  m_axVolumeButtons;
        /// <summary>
        /// The slider code keeps both volumes in the range 0 to 10, and 0 is shown as the localised
        /// off text rather than a number.
        /// </summary>
        private int             m_iMusicVolume;
        private int             m_iSFXVolume;
        private bool            m_bLetterboxed;

        /// <summary>
        /// Vertical shift applied alike to the title, the option rows and the OK/Cancel row.
        /// </summary>
        private float           m_fYOffset;

        /// <summary>
        /// Grid is indexed [column, row]: column 0 holds the left-hand buttons and columns 1 and 2
        /// the right-hand ones, with one row each for music, SFX, reset and the OK/Cancel pair.
        /// </summary>
        private CButtonMap[,]   m_ButtonGrid;               // Cached button grid

        public COptionsScreen(CUI pUI) : base(pUI)
        {
            m_xOKButton                 = new CButtonState();
            m_xCancelButton             = new CButtonState();
            m_xResetButton              = new CButtonState();
            m_xScreenFormatButton       = new CButtonState();
            m_xDebugButton              = new CButtonState();
            m_xUnlockButton             = new CButtonState();
            m_xAcckButton               = new CButtonState();
            m_xLangButton               = new CButtonState();
            m_xViewIntroButton          = new CButtonState();
            m_axVolumeButtons           = new CButtonState[4];
            for (int i = 0; i < m_axVolumeButtons.Length; i++)
            {
                m_axVolumeButtons[i]    = new CButtonState();
            }

            m_fYOffset                  = 40.0f;

            // Build controller -> button map
            m_ButtonGrid                = new CButtonMap[3, 4];

            // MUSIC VOLUME
            m_ButtonGrid[0, 0]          = new CButtonMap();
            m_ButtonGrid[0, 0].buttonState = m_axVolumeButtons[0];
            m_ButtonGrid[0, 0].bEnabled = true;

            m_ButtonGrid[1, 0]          = new CButtonMap();
            m_ButtonGrid[1, 0].buttonState = m_axVolumeButtons[1];
            m_ButtonGrid[1, 0].bEnabled = true;

            m_ButtonGrid[2, 0]          = new CButtonMap();
            m_ButtonGrid[2, 0].buttonState = m_axVolumeButtons[1];
            m_ButtonGrid[2, 0].bEnabled = true;

            // SFX VOLUME
            m_ButtonGrid[0, 1]          = new CButtonMap();
            m_ButtonGrid[0, 1].buttonState = m_axVolumeButtons[2];
            m_ButtonGrid[0, 1].bEnabled = true;

            m_ButtonGrid[1, 1]          = new CButtonMap();
            m_ButtonGrid[1, 1].buttonState = m_axVolumeButtons[3];
            m_ButtonGrid[1, 1].bEnabled = true;

            m_ButtonGrid[2, 1]          = new CButtonMap();
            m_ButtonGrid[2, 1].buttonState = m_axVolumeButtons[3];
            m_ButtonGrid[2, 1].bEnabled = true;

            // RESET
            m_ButtonGrid[0, 2]          = new CButtonMap();
            m_ButtonGrid[0, 2].buttonState = m_xResetButton;
            m_ButtonGrid[0, 2].bEnabled = true;

            m_ButtonGrid[1, 2]          = new CButtonMap();
            m_ButtonGrid[1, 2].buttonState = m_xResetButton;
            m_ButtonGrid[1, 2].bEnabled = true;

            m_ButtonGrid[2, 2]          = new CButtonMap();
            m_ButtonGrid[2, 2].buttonState = m_xResetButton;
            m_ButtonGrid[2, 2].bEnabled = true;

            // OK
            m_ButtonGrid[1, 3]          = new CButtonMap();
            m_ButtonGrid[1, 3].buttonState = m_xOKButton;
            m_ButtonGrid[1, 3].bEnabled = true;

            m_ButtonGrid[2, 3]          = new CButtonMap();
            m_ButtonGrid[2, 3].buttonState = m_xOKButton;
            m_ButtonGrid[2, 3].bEnabled = true;

            // CANCEL
            m_ButtonGrid[0, 3]          = new CButtonMap();
            m_ButtonGrid[0, 3].buttonState = m_xCancelButton;
            m_ButtonGrid[0, 3].bEnabled = true;
        }

        //-----------------------------------
        public override void Enter()
        {
            m_xOKButton.Reset();
            m_xCancelButton.Reset();
            m_xResetButton.Reset();
            m_xDebugButton.Reset();
            m_xUnlockButton.Reset();
            m_xAcckButton.Reset();
            m_xLangButton.Reset();
            m_xScreenFormatButton.Reset();
            m_xViewIntroButton.Reset();

            for (int i = 0; i < 4; i++)
            {
                m_axVolumeButtons[i].Reset();
            }

            // Check for return code from dialog (not cancel) => reset
            EUIDialogResult iDlgResult = m_pUI.GetDialogResult();
            // Only an OK result triggers the reset; achievements are cleared as well only when
            // debug output is on, and afterwards the reset data's volumes are made live and saved.
            if (iDlgResult == EUIDialogResult.OK)
            {
                CAnalytics.LogEvent("Game Data Reset");

                if (CBase.ShowDebugOutput())
                {
                    CStats.ResetAchievements();
                }

                // Reset game data
                m_pUI.GetGameData().Reset(true);

                // Update volumes
                m_pUI.GetGameData().UpdateMasterVolumes();     

                // Save data to apply volumes
                m_pUI.GetGameData().Save();
            }

            // Read back current settings
            if (m_pUI.GetDialogResult() != EUIDialogResult.Cancel)
            {
                // A Cancel result skips this read-back, so the volumes and letterbox choice edited
                // before the reset popup opened are kept instead of being replaced by the stored
                // values.
                m_iMusicVolume  = m_pUI.GetGameData().GetMusicVolume();
                m_iSFXVolume    = m_pUI.GetGameData().GetSFXVolume();
                m_bLetterboxed  = m_pUI.GetGameData().IsLetterboxed();
            }
            
            // Set button mapper and cancel button selection
            m_pUI.SetButtonGrid(m_ButtonGrid);
            m_pUI.SetCurrentButton(m_xCancelButton);
        }

        //-----------------------------------
        public override void Exit()
        {
            // Clear button mapper
            m_pUI.SetButtonGrid(null);
        }

        //-----------------------------------
        public override void UpdateAndRender(float fTimeStep)
        {
            CRenderBuffer RO = CRender.Get2DRenderBuffer();

            // Basic screen layout parameters
            float fCX       = CRender.Get2DCentreX();
            float fFade;
            float fLeftX, fRightX, fT, fTY, fMarginX;
            SVector VColour, VTitleColour;

            fT              = 0.0f;

            float fButtonW  = 230.0f;

            VColour         = m_pUI.GetColour(EUIColour.PlainText);
            VTitleColour    = m_pUI.GetColour(EUIColour.TitleText);

            // The transition value scales a 230-pixel offset on the title; at a value of 0 the
            // offset vanishes and the title is placed at 70 + m_fYOffset = 110.
            fFade           = TransitionAnim(0, 1, 0.0f, false);
            float fOfs      = -fButtonW * fFade;
            m_pUI.Title(CLocaliser.GetString("UI_OPTIONS_TITLE"), 70.0f + m_fYOffset + fOfs);

            int iNumOptions = 4;
            bool bRightStickFromLeft = false;

            // Off an Xbox console the row count drops to three, which removes the replay row. With
            // four rows the order is music, SFX, replay, reset; with three it is music, SFX,
            // reset, because index 1, the only index the replay test could match, is taken by the
            // SFX row.
            if (!CBase.FeatureSupported(EDeviceFeature.Xbox_Console))
                iNumOptions--;

            float fSy       = 78.0f;
            // Centres the rows on the middle of the screen, then raises them by 10 + m_fYOffset;
            // with four rows 78 apart the first row is 1.5 * 78 = 117 above the middle before that
            // 50-pixel raise, and with three rows it is 78 above.
            fTY             = CRender.Get2DMiddleY() - fSy * (((float)iNumOptions * 0.5f) - 0.5f) - (10.0f + m_fYOffset);
            fLeftX          = CRender.Get2DCentreX();

            float fValueW   = 250.0f;
            // fCX is moved 250 right of centre to become the value column; the OK and Cancel
            // buttons further down are placed around this shifted value, not the screen centre.
            fCX             = fLeftX + fValueW;
            SVector VLabel  = VColour;
            float fSliderW  = 80.0f;
            // Each slider's arrow buttons sit 85 pixels either side of the value text (half the
            // 80-pixel button width plus 45), and the row labels are right-aligned 225 pixels left
            // of centre.
            float fLeftSide = fCX - fSliderW * 0.5f - 45.0f;
            float fRightSide= fCX + fSliderW * 0.5f + 45.0f;
            float fSliderH  = 70.0f;
            // The transition's out value becomes the label alpha and is copied into the value text
            // colour, which otherwise takes the title colour.
            fFade           = TransitionAnim(0, 1, 0.0f, false, out VLabel.fW);
            SVector VSlide  = VTitleColour;
            VSlide.fW       = VLabel.fW;

            for (int i = 0; i < iNumOptions; i++)
            {
                if(i < 2)
                {
                        int iVol = (i == 0) ? m_iMusicVolume :
                                    (i == 1) ? m_iSFXVolume : 0;

                        string szVoltmp = "";
                        fFade           = fButtonW * TransitionAnim(0, 1, 0.0f, false, out fT);

                        bool bLeft      = m_pUI.Button(m_axVolumeButtons[i * 2], "<", fLeftSide, fTY, fSliderW, fSliderH, fT, (uint)(EUIButtonFlags.ExtendRight | EUIButtonFlags.AnimBeforePress));
                        bool bRight     = m_pUI.Button(m_axVolumeButtons[i * 2 + 1], ">", fRightSide, fTY, fSliderW, fSliderH, fT, (uint)(EUIButtonFlags.ExtendRight | EUIButtonFlags.AnimBeforePress));

                        if(iVol > 0)
                        {
                            szVoltmp = string.Format("{0}", iVol);
                        }
                        else
                        {
                            szVoltmp = CLocaliser.GetString("UI_OPTIONS_VOL_OFF");
                        }

                        m_pMainFont.RenderString(szVoltmp, fCX, fTY, m_pUI.GetFontSize(EUIFontSize.Normal),
                                        (int)CFont.ERenderFlags.VCenter | (int)CFont.ERenderFlags.HCenter, ref VSlide);

                        if(i == 0)
                        {
                            m_pMainFont.RenderString(CLocaliser.GetString("UI_OPTIONS_MUSIC_VOL"),
                                                    fLeftX - fValueW + 25, fTY, 
                                                    m_pUI.GetFontSize(EUIFontSize.Normal), 
                                                    (int)CFont.ERenderFlags.VCenter | (int)CFont.ERenderFlags.Right, ref VLabel);
                            // Each step is pushed to the live master volumes straight away but is
                            // only stored by OK; at 10 a right press and at 0 a left press do
                            // nothing.
                            if(bRight && (m_iMusicVolume < 10))
                            {
                                m_iMusicVolume++;
                                CGameSounds.SetMasterVolumes(m_iMusicVolume, m_iSFXVolume);
                            }

                            if(bLeft && (m_iMusicVolume > 0))
                            {
                                m_iMusicVolume--;
                                CGameSounds.SetMasterVolumes(m_iMusicVolume, m_iSFXVolume);
                            }
                        }
                        else
                        {
                            m_pMainFont.RenderString(CLocaliser.GetString("UI_OPTIONS_SFX_VOL"),
                                                    fLeftX - fValueW + 25, fTY, 
                                                    m_pUI.GetFontSize(EUIFontSize.Normal), 
                                                    (int)CFont.ERenderFlags.VCenter | (int)CFont.ERenderFlags.Right, ref VLabel);

                            // SFX follows the same 0 to 10 rule; both volumes are passed each time
                            // because SetMasterVolumes takes the pair.
                            if(bRight && (m_iSFXVolume < 10))
                            {
                                m_iSFXVolume++;
                                CGameSounds.SetMasterVolumes(m_iMusicVolume, m_iSFXVolume);
                            }

                            if(bLeft && (m_iSFXVolume > 0))
                            {
                                m_iSFXVolume--;
                                CGameSounds.SetMasterVolumes(m_iMusicVolume, m_iSFXVolume);
                            }
                        }
                }
                else if(i == iNumOptions - 1)
                {
                    // Reset button
                    m_pMainFont.RenderString(CLocaliser.GetString("UI_OPTIONS_RESET"), fLeftX - fValueW + 25, fTY, 
                                    m_pUI.GetFontSize(EUIFontSize.Normal), 
                                    (int)CFont.ERenderFlags.VCenter | (int)CFont.ERenderFlags.Right, ref VLabel);

                    // fT here is the alpha left over from the last TransitionAnim call made by the
                    // slider rows.
                    bool bClicked = m_pUI.Button(m_xResetButton,  CLocaliser.GetString("UI_OPTIONS_RESET_BUTTON"),  fCX, fTY, fValueW, fSliderH, fT, (uint)(EUIButtonFlags.ExtendRight | EUIButtonFlags.AnimBeforePress));
                    if(bClicked)
                    {
                        // Pre-prompt
                        m_pUI.PopupDialog(CLocaliser.GetString("UI_OPTIONS_POPUP_TITLE"), 
                        CLocaliser.GetString("UI_OPTIONS_POPUP_MESSAGE"), 
                                            CLocaliser.GetString("UI_OPTIONS_POPUP_DETAIL"),
                                            EButtonType.OkCancel);
                        
                    }
                }
                else if((i == iNumOptions - 2) && (bRightStickFromLeft == false))
                {
                    // Intro movie playback button
                    m_pMainFont.RenderString(CLocaliser.GetString("UI_OPTIONS_REPLAY"), fLeftX - fValueW + 25, fTY, 
                                    m_pUI.GetFontSize(EUIFontSize.Normal), 
                                    (int)CFont.ERenderFlags.VCenter | (int)CFont.ERenderFlags.Right, ref VLabel);

                    bool bClicked = m_pUI.Button(m_xViewIntroButton, CLocaliser.GetString("UI_OPTIONS_REPLAY_BUTTON"), fCX, fTY, fValueW, fSliderH, fT, (uint)(EUIButtonFlags.ExtendRight | EUIButtonFlags.AnimBeforePress));

                    if(bClicked)
                    {
                        // Replaying the intro stores and saves the current edits exactly as OK
                        // does, then sets StartIntroFromOptions as the exit code and exits the UI
                        // instead of popping.
                        m_pUI.GetGameData().SetMusicVolume(m_iMusicVolume);
                        m_pUI.GetGameData().SetSFXVolume(m_iSFXVolume);
                        m_pUI.GetGameData().UpdateMasterVolumes();
                        m_pUI.GetGameData().SetLetterboxed(m_bLetterboxed);
                        m_pUI.GetGameData().Save();

                        m_pUI.SetExitCode(EUIExitCode.StartIntroFromOptions);
                        m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
                    }                
                }
                else
                {
                    // Screen size selector
                    m_pMainFont.RenderString("Screen Format", fLeftX - fValueW + 25, fTY, 
                                    m_pUI.GetFontSize(EUIFontSize.Normal), 
                                    (int)CFont.ERenderFlags.VCenter | (int)CFont.ERenderFlags.Right, ref VLabel);

                    // The label follows the locally edited letterbox flag, which reaches the game
                    // data only through OK or the replay path.
                    string szFormatButtonLabel = (m_bLetterboxed) ? "Letterbox" : "Full";
                    bool bClicked = m_pUI.Button(m_xScreenFormatButton, szFormatButtonLabel,  fCX, fTY, fValueW, fSliderH, fT, (uint)(EUIButtonFlags.ExtendRight | EUIButtonFlags.AnimBeforePress));
                }

                fTY += fSy;
            }

            // Cancel/OK
            float    fButtonH   = 80.0f;
            // The OK/Cancel row sits 110 pixels above the bottom edge (70 + m_fYOffset) and slides
            // vertically by 260 times the transition value.
            float    fStartY    = CRender.Get2DBottomY() - (70.0f + m_fYOffset);
            float    fStartX;
            float    fEndX;
            fButtonW = 260.0f;
            fT = 0;
            fFade = fButtonW * TransitionAnim(0, 1, 0.0f, false, out fT);
            // The two 260-wide buttons are centred 135 either side of fCX, leaving a 10-pixel gap,
            // with Cancel on the left and OK on the right.
            fStartX = fCX - (fButtonW + 10) * 0.5f;
            fEndX   = fCX + (fButtonW + 10) * 0.5f;
            bool bOK     = m_pUI.Button(m_xOKButton,        CLocaliser.GetString("UI_GENERAL_OK"), fEndX,    fStartY + fFade, fButtonW, fButtonH, fT, (uint)(EUIButtonFlags.ExtendLeft | EUIButtonFlags.ExtendUp | EUIButtonFlags.AnimBeforePress));
            bool bCancel = m_pUI.Button(m_xCancelButton,    CLocaliser.GetString("UI_GENERAL_CANCEL"), fStartX,   fStartY + fFade, fButtonW, fButtonH, fT, (uint)(EUIButtonFlags.ExtendRight | EUIButtonFlags.ExtendDown | EUIButtonFlags.AnimBeforePress));

            if(bOK)
            {
                m_pUI.GetGameData().SetMusicVolume(m_iMusicVolume);
                m_pUI.GetGameData().SetSFXVolume(m_iSFXVolume);
                m_pUI.GetGameData().UpdateMasterVolumes();
                m_pUI.GetGameData().SetLetterboxed(m_bLetterboxed);
                m_pUI.GetGameData().Save();

                m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.PopScreen);
            }
            else if(bCancel)
            {
                // Restore music & SFX volumes
                m_pUI.GetGameData().UpdateMasterVolumes();
                
                m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.PopScreen);
            }
        }
    }
}
