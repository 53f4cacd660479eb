/*
 * Lets the player choose a squirrel customization item for each of four slots. Enter copies the
 * saved choices from game data into m_aSelections and hands the UI this screen's navigation grid.
 * Each UpdateAndRender frame draws the four slot boxes, steps a slot's choice through ChangeOption
 * when one of its arrows is pressed, and labels the choice through GetItemName and GetIndex.
 * ChangeOption writes every change straight back to game data. The OK button saves and leaves, and
 * Exit takes the grid away again.
 */
using System;
using System.Text;
using TwoDeeXNA;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace LittleAcornsXNA
{
    public class CCustomizationScreen : CUIScreen
    {
	    private CButtonState m_xOKButton;
        private CButtonState[] m_axBackButton;
        private CButtonState[] m_axFwdButton;
        /// <summary>
        /// Per slot, the chosen element index in 0..29, or -1 for no item. It may point at a locked
        /// element so that element can be shown greyed, but game data only ever receives unlocked
        /// choices.
        /// </summary>
        private int[] m_aSelections;
        /// <summary>
        /// Per slot, the number of elements the slot offers: unlocked ones plus locked ones with a
        /// positive iUnlockAt. Enter fills it.
        /// </summary>
        private string[] m_aszUnlockedCounts;
        /// <summary>
        /// Seconds since Enter, fed to the swinging squirrel animation.
        /// </summary>
        private float m_fTimer;
        private CButtonMap[,] m_ButtonGrid;

        public CCustomizationScreen(CUI pUI)
            : base(pUI)
        {
            m_xOKButton = new CButtonState();
            m_axBackButton = new CButtonState[4];
            m_axFwdButton = new CButtonState[4];
            m_aSelections = new int[4];
            m_aszUnlockedCounts = new string[4];

            for (int i = 0; i < 4; i++)
            {
                m_axBackButton[i] = new CButtonState();
                m_axFwdButton[i] = new CButtonState();
            }

            // Navigation layout that mirrors the screen. Columns 0 and 1 hold the back and forward
            // arrows of the left boxes (slot 0 in row 0, slot 2 in row 1). Columns 3 and 4 hold
            // those of the right boxes (slots 1 and 3), and [2,1] holds OK. [2,0] stays null.
            m_ButtonGrid = new CButtonMap[5, 2];

            m_ButtonGrid[2,1] = new CButtonMap();
            m_ButtonGrid[2, 1].buttonState = m_xOKButton;
            m_ButtonGrid[2, 1].bEnabled = true;

            m_ButtonGrid[0, 0] = new CButtonMap();
            m_ButtonGrid[0, 0].buttonState = m_axBackButton[0];
            m_ButtonGrid[0, 0].bEnabled = true;

            m_ButtonGrid[1, 0] = new CButtonMap();
            m_ButtonGrid[1, 0].buttonState = m_axFwdButton[0];
            m_ButtonGrid[1, 0].bEnabled = true;

            m_ButtonGrid[0, 1] = new CButtonMap();
            m_ButtonGrid[0, 1].buttonState = m_axBackButton[2];
            m_ButtonGrid[0, 1].bEnabled = true;

            m_ButtonGrid[1, 1] = new CButtonMap();
            m_ButtonGrid[1, 1].buttonState = m_axFwdButton[2];
            m_ButtonGrid[1, 1].bEnabled = true;

            m_ButtonGrid[3, 0] = new CButtonMap();
            m_ButtonGrid[3, 0].buttonState = m_axBackButton[1];
            m_ButtonGrid[3, 0].bEnabled = true;

            m_ButtonGrid[4, 0] = new CButtonMap();
            m_ButtonGrid[4, 0].buttonState = m_axFwdButton[1];
            m_ButtonGrid[4, 0].bEnabled = true;

            m_ButtonGrid[3, 1] = new CButtonMap();
            m_ButtonGrid[3, 1].buttonState = m_axBackButton[3];
            m_ButtonGrid[3, 1].bEnabled = true;

            m_ButtonGrid[4, 1] = new CButtonMap();
            m_ButtonGrid[4, 1].buttonState = m_axFwdButton[3];
            m_ButtonGrid[4, 1].bEnabled = true;
        }

        public override void Enter()
        { 
	        m_xOKButton.Reset();
            m_fTimer = 0;
            for (int i = 0; i < 4; i++)
            {
                m_axBackButton[i].Reset();
                m_axFwdButton[i].Reset();
                // Slot i is read as (ECustomizeSlot)i, so the array index and the slot enum value
                // are the same number. GetItemName relies on this too.
                m_aSelections[i] = (int)m_pUI.GetGameData().GetCustomizeElement((ECustomizeSlot)i);

                int iTotal = 0;
                // Scans all 30 elements for this slot. Locked elements whose iUnlockAt is 0 or
                // less are left out of the count, which matches the elements ChangeOption skips.
                for (int j = 0; j < 30; j++)
                {
                    if (i == (int)CCustomSquirrel.GetElement((ECustomizeElement)j).eSlot)
                    {
                        bool bNonIAP = CCustomSquirrel.GetElement((ECustomizeElement)j).iUnlockAt <= 0;
                        if (CCustomSquirrel.ElementUnlocked((ECustomizeElement)j))
                        {
                            iTotal++;
                        }
                        else if (!bNonIAP)
                        {
                            iTotal++; // at least we know how many there will be
                        }
                    }
                }

                // Stored as text, for example "4" when the slot has four countable elements.
                m_aszUnlockedCounts[i] = string.Format("{0}", iTotal);
            }

            // Focus starts on OK so that confirming at once leaves the choices unchanged.
            m_pUI.SetButtonGrid(m_ButtonGrid);
            m_pUI.SetCurrentButton(m_xOKButton);
        }

        public override void Exit()
        {
            m_pUI.SetButtonGrid(null);
        }

        /// <summary>
        /// Writes the label for a slot's current selection into szBuf. It returns false only when
        /// that selection is locked, and the caller then draws the label in the greyed colour.
        /// </summary>
        bool GetItemName(ref string szBuf, int iSlot)
        {
	        bool bUnLocked = true;
	        ECustomizeElement e;

	        e = (ECustomizeElement) m_aSelections[iSlot];
	        if (e == ECustomizeElement.None)
	        {
		        bUnLocked = true;

		        // An empty selection is labelled "default" for the rope slot and "none" for every
		        // other slot.
		        if (iSlot == (int)ECustomizeSlot.Rope)
		        {
			        szBuf = CLocaliser.GetString("UI_CUSTOM_DEFAULT");
		        }
		        else
		        {
			        szBuf = CLocaliser.GetString("UI_CUSTOM_NONE");
		        }
		
	        }
	        else if (CCustomSquirrel.ElementUnlocked(e))
	        {
		        CCustomizeElement element;
		        element = CCustomSquirrel.GetElement(e);
		        if (element != null)
		        {
			        bUnLocked = true;
			        // The label is prefixed with the item's position among its slot's items, so
			        // the second head item reads "2: name".
			        szBuf = String.Format("{0}: {1}", GetIndex((ECustomizeSlot)iSlot), element.strName);
		        }
		        else
		        {
			        szBuf =  "NULL";
		        }
	        }
	        else
	        {
		        bUnLocked = false;
                // The label of a locked item shows only its position, formatted into the localised
                // locked text.
                szBuf = String.Format(CLocaliser.GetString("UI_CUSTOM_LOCKED"), GetIndex((ECustomizeSlot)iSlot));
	        }
	        return bUnLocked;
        }

        /// <summary>
        /// Moves a slot's selection by iDelta, stepping through -1..29 with wraparound, until it
        /// lands on -1 or on an element of this slot. Elements that are locked and have iUnlockAt
        /// of 0 or less are passed over. The result is then stored in game data.
        /// </summary>
        void ChangeOption(ECustomizeSlot eSlot, int iDelta)
        {
            bool bDone = false;
            CCustomizeElement e;

            while (!bDone)
            {
                m_aSelections[(int)eSlot] += iDelta;
                // Wraps at both ends: 29 + 1 = 30 becomes -1, and -1 - 1 = -2 becomes 29.
                if (m_aSelections[(int)eSlot] < -1)
                {
                    m_aSelections[(int)eSlot] = 29;
                }
                if (m_aSelections[(int)eSlot] >= 30)
                {
                    m_aSelections[(int)eSlot] = -1;
                }

                // Reaching -1 always ends the loop, so it stops even when the slot has no
                // selectable element.
                if (m_aSelections[(int)eSlot] == -1)
                {
                    bDone = true;
                }
                else
                {
                    e = CCustomSquirrel.GetElement((ECustomizeElement)m_aSelections[(int)eSlot]);
                    bDone = e.eSlot == eSlot;
                    // A locked element with iUnlockAt of 0 or less is skipped, so the player never
                    // sees it listed.
                    if ((e.iUnlockAt <= 0) && (!CCustomSquirrel.ElementUnlocked((ECustomizeElement)m_aSelections[(int)eSlot])))
                    {
                        bDone = false;
                    }
                }
            }


            bool bUnlocked = true;
            if (m_aSelections[(int)eSlot] != -1) // don't bother checking for null option
            {
                bUnlocked = CCustomSquirrel.ElementUnlocked((ECustomizeElement)m_aSelections[(int)eSlot]);
            }

            // A locked choice stays in m_aSelections so it can be shown greyed, but game data
            // records -1 for it, so nothing locked is equipped.
            m_pUI.GetGameData().SetCustomizeElement(eSlot, (ECustomizeElement)(bUnlocked ? m_aSelections[(int)eSlot] : -1));
        }

        /// <summary>
        /// Returns the 1-based position of the slot's current selection among that slot's countable
        /// elements, or 0 when nothing is selected. For example, if head elements are 3, 7 and 12
        /// and 7 is selected, the loop counts 3 and 7 and returns 2.
        /// </summary>
        int GetIndex(ECustomizeSlot eSlot)
        {
            int iRet = 0;
            int iItem = m_aSelections[(int)eSlot];

            if (iItem < 0)
            {
                return 0;
            }

            for (int i = 0; i <= iItem; i++)
            {
                CCustomizeElement ce = CCustomSquirrel.GetElement((ECustomizeElement)i);
                if (ce.eSlot == eSlot)
                {
                    // An element counts when iUnlockAt is positive, or when game data marks it as
                    // unlocked.
                    if (ce.iUnlockAt > 0 || m_pUI.GetGameData().CustomizationElementUnlocked((ECustomizeElement)i)) // if its IAP then we need to know that its been unlocked
                    {
                        iRet++;
                    }
                }
            }

            return iRet;
        }

        public override void UpdateAndRender(float fTimeStep)
	    {
            float x = CRender.Get2DCentreX();
            float fAlpha = 1.0f;
            float fAnimOffset;
            float fSwingingSquirrelSize = 230;
            SVector s = m_pUI.GetColour(EUIColour.PlainText);
            SVector st = m_pUI.GetColour(EUIColour.TitleText);
            SVector sg = m_pUI.GetColour(EUIColour.GreyedText);
            bool bOKPressed;
		
		    // With one item and no spread, TransitionAnim gives 1 minus EaseIn of the fade,
		    // clamped to 0..1. The title and squirrel therefore rise by up to 230 units as the
		    // screen fades out.
		    fAnimOffset = -fSwingingSquirrelSize * TransitionAnim(0, 1, 0);
		    m_pUI.Title(CLocaliser.GetString("UI_CUSTOM_TITLE"),90 + fAnimOffset);
            m_fTimer += fTimeStep;

            SVector2D vSquirrelPos = new SVector2D(x, 90f + fAnimOffset);
            m_pUI.UpdateAndRenderSwingingSquirrel(m_fTimer, vSquirrelPos, fSwingingSquirrelSize * GetFadeValue(), 0.5f, 0.0f, false);

            // the 4 option boxes with their buttons

            CFont pFont;

            pFont = m_pUI.GetFont();
		
		    float fTextScale = m_pUI.GetFontSize(EUIFontSize.Normal);
		    float fEquipedScale = m_pUI.GetFontSize(EUIFontSize.Small);

            string[] strLabels = new string[] {CLocaliser.GetString("UI_CUSTOM_PART1"),
                CLocaliser.GetString("UI_CUSTOM_PART2"), 
                CLocaliser.GetString("UI_CUSTOM_PART3"), 
                CLocaliser.GetString("UI_CUSTOM_PART4") };

            float fButtonW = 70;
            float fButtonH = 80;

            // The same factor pushes the left boxes left and the right boxes right, by up to 450
            // units.
            fAnimOffset = TransitionAnim(0, 1, 0) * 450f;

            for (int i = 0; i < 4; i++)
            {
                // Maps box index i to the slot it edits. Both ChangeOption and GetItemName use
                // this entry.
                ECustomizeSlot[] ecs = {ECustomizeSlot.Head, ECustomizeSlot.Face , default(ECustomizeSlot), ECustomizeSlot.Rope };
                float fX = CRender.GetVirtualWidth() * 0.26f;
                float fY = CRender.Get2DMiddleY() - 30;
                float fYDelta = 85;

                // Bit 0 of i picks the right column and bit 1 picks the lower row. For example, i
                // = 3 gives the lower-right box, 85 units below the middle line.
                float fxPos = (i & 1) > 0 ? x + fX + fAnimOffset : x - fX - fAnimOffset;
                float fyPos = (i & 2) > 0 ? fY + fYDelta : fY - fYDelta;
                pFont.RenderString(strLabels[i], fxPos, fyPos, fTextScale, (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.VCenter, ref st);

                // The arrows sit 135 units either side of the box centre, level with its label.
                bool bLeftPressed = m_pUI.Button(m_axBackButton[i], "<", fxPos - 135f, fyPos, fButtonW, fButtonH, fAlpha, (uint)EUIButtonFlags.NavigateSFX | (uint)EUIButtonFlags.YellowText);
                bool bRightPressed = m_pUI.Button(m_axFwdButton[i], ">", fxPos + 135f, fyPos, fButtonW, fButtonH, fAlpha, (uint)EUIButtonFlags.NavigateSFX | (uint)EUIButtonFlags.YellowText);

                // Handled before the name is built, so the label reflects a press in the same
                // frame.
                if (bRightPressed)
                    ChangeOption(ecs[i], 1);
                if (bLeftPressed)
                    ChangeOption(ecs[i], -1);

                string szTemp = "";
                bool bUnlocked = GetItemName(ref szTemp, (int)ecs[i]);

                if (bUnlocked)
                {
                    pFont.RenderString(szTemp, fxPos, fyPos + 70f, fTextScale, (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.VCenter, ref s);
                }
                else
                {
                    pFont.RenderString(szTemp, fxPos, fyPos + 70f, fTextScale, (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.VCenter, ref sg);
                }
            }

            float fOKButtonW, fButtonY;
            float fButtonHeight;
		    fOKButtonW = 360;
            fButtonY = TwoDeeXNA.CRender.Get2DBottomY() - 90;
		    fButtonHeight = 86;

            // The OK button slides down by up to 230 units. fAlpha takes 1 minus the same factor,
            // so the button also fades as it leaves.
            fAnimOffset = fSwingingSquirrelSize * TransitionAnim(0, 1, 0.0f, false, out fAlpha);

            bOKPressed = m_pUI.Button(m_xOKButton, CLocaliser.GetString("UI_GENERAL_OK"), x, fButtonY + fAnimOffset, fOKButtonW, fButtonHeight, fAlpha, (uint)EUIButtonFlags.BackButton | (uint)EUIButtonFlags.ExtendUDLR);
            bool bBuyButtonPressed = m_pUI.IAPButtonPressed();
            // The shop button is checked first, so if both are pressed in the same frame the shop
            // is pushed and OK is ignored.
            if (bBuyButtonPressed)
            {
                m_pUI.ActivateScreen(EUIScreen.Shop, EUIActivateType.PushScreen);
            }
            else if (bOKPressed)
            {
                // Both paths save game data first. When customizing was opened from the results
                // screen, the UI exits with the progress tree exit code. Otherwise this screen is
                // popped to return to the previous one.
                if (m_pUI.CustomizeFromResultsScreen())
                {
                    m_pUI.GetGameData().Save();
                    m_pUI.SetExitCode(EUIExitCode.ToProgressTree);
                    m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
                }
                else
                {
                    m_pUI.GetGameData().Save();
                    m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.PopScreen);
                }
            }
        }
    }

}
