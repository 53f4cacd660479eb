/*
 * Shows a timed credits scroller. The constructor reads a text file into lines, swaps any '%' key
 * for localised text, and sorts the lines into headline groups and titled items. UpdateAndRender
 * then slides each item across the screen on a timer and returns to the title screen when the
 * timer runs out or skip is pressed. Each item starts 3.6 seconds after the previous one and takes
 * 10 seconds to cross the screen. Headline positions are derived from the start times of their
 * group's first and last items. Parsing happens once in the constructor; Enter only resets the
 * skip button and the timer.
 */
using System;
using System.Linq;
using System.Text;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public class CCreditsScreen : CUIScreen
    {
        public const int MAX_CREDITS_LINES = 500;
        public const int MAX_CREDITS_GROUPS = 32;
        public const int MAX_CREDITS_ITEMS = 128;
        // Methods

        private string ByteArrayToString(ref byte[] array,int index)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // Reads bytes from index until the first 0 byte or the end of the array. Each byte is
            // widened to a char directly, so only single-byte characters come through unchanged.
            for (int i = index; i < array.Length; i++)
            {
                // Null terminates the string
                if (array[i] == 0)
                {
                    break;
                }

                sb.Append((char)array[i]);
            }

            return sb.ToString();
        }

        public CCreditsScreen(CUI pUI)
            : base(pUI)
        {
            m_aszCreditsLines = new string[MAX_CREDITS_LINES];
            m_aGroups = new SCreditsGroup[MAX_CREDITS_GROUPS];
            m_aItems = new SCreditsItem[MAX_CREDITS_ITEMS];
            
            m_iNumCreditsLines = 0;


            // Read in the credits text
            CFile pFile = new CFile();
            if (pFile.Open("Content\\credits.txt", EOpenMode.EFileRead))
            {
                int iFileLen = pFile.Length();
                // One extra byte holds a 0 terminator, so ByteArrayToString always stops inside
                // the buffer for the last line.
                m_pszCreditsData = new byte[iFileLen+1];
                m_pszCreditsData[iFileLen] = (byte)0;

                pFile.Read(ref m_pszCreditsData,iFileLen);
                pFile.Close();

                // Break the text out into lines
                int iCurrLineBegin = 0;
                int iCurrLineCount = 0;

                for (int i = 0; i <= iFileLen; i++)
                {
                    char c = '\0';

                    try
                    {
                        c = (char)m_pszCreditsData[i];
                    }
                    catch (Exception) { }

                    if (c == '\n' || c == '\r')
                    {
                        // Replace the newline with a terminator
                        m_pszCreditsData[i] = (byte)0;

                        // Back-to-back '\r' and '\n' give zero-length spans here, which are
                        // skipped, so blank lines never become entries.
                        if (i > iCurrLineBegin)
                        {

                            m_aszCreditsLines[m_iNumCreditsLines] = ByteArrayToString(ref m_pszCreditsData, iCurrLineBegin);

                            if (string.Compare(m_aszCreditsLines[m_iNumCreditsLines], "") != 0)
                            {
                                m_iNumCreditsLines++;
                            }
                        }

                        iCurrLineBegin = i + 1;
                    }
                }
            }

            // Parse the strings and break into groups and items
            m_iNumGroups = 0;
            m_iNumItems = 0;

            for (int i = 0; i < m_iNumCreditsLines; i++)
            {
                bool bParsed = false;
                string pszLine = m_aszCreditsLines[i];

                // Replace keys with strings from localiser
                if (pszLine.Contains("%"))
                {
                    // Everything from the first '%' to the end of the line is replaced by the
                    // localised string whose key is the text after the '%'. For example, "Art by
                    // %ART" becomes "Art by " followed by GetString("ART").
                    int firstPercent = pszLine.IndexOf('%');
                    string szKey = pszLine.Substring(firstPercent, pszLine.Length - firstPercent);
                    string szReplacement = pszLine.Substring(firstPercent + 1);
                    pszLine = pszLine.Replace(szKey, CLocaliser.GetString(szReplacement));
                    m_aszCreditsLines[i] = pszLine;
                }

                if (pszLine.Contains("---"))
                {
                    // A "---" line opens a new group slot only if the current group already has
                    // items, so repeated separators reuse the same empty slot.
                    if (m_aGroups[m_iNumGroups].iNumItems > 0)
                    {
                        m_iNumGroups++;
                    }

                    m_aGroups[m_iNumGroups].iFirstItem = m_iNumItems;
                    bParsed = true;
                }
                // A '$' line sets the current group's headline. A '!' line starts a new item
                // titled by the rest of the line and adds it to the current group's count.
                if (pszLine[0] == '$')
                {
                    m_aGroups[m_iNumGroups].szHeadline = pszLine.Substring(1);
                    bParsed = true;
                }
                if (pszLine[0] == '!')
                {
                    m_aGroups[m_iNumGroups].iNumItems++;
                    m_aItems[m_iNumItems].szTitle = pszLine.Substring(1);
                    m_iNumItems++;
                    bParsed = true;
                }

                // Any other line becomes a body string of the latest item. Lines before the first
                // item are dropped.
                if (bParsed == false && m_iNumItems > 0)
                {
                    // Set first string
                    if (m_aItems[m_iNumItems - 1].iFirstString == 0)
                        m_aItems[m_iNumItems - 1].iFirstString = i;

                    m_aItems[m_iNumItems - 1].iNumStrings++;
                }
            }


            // we leave groups null terminated and actually only use MAX_CREDITS_GROUPS - 1 groups
            m_xSkipButton = new CButtonState();
        }            





        public override void Enter()
        {
            m_xSkipButton.Reset();
            m_fTimer = 0.0f;
        }

        public override void UpdateAndRender(float fTimeStep)
        {
            // Get Credits info

            float fX, fY;
                        
            float colSep = CRender.Get2DCentreX();

            SVector plainColour = m_pUI.GetColour(EUIColour.PlainText);

            float headlineY = CRender.Get2DBottomY();
            
            // Back button            
            float fArrowSize = (CRender.Get2DBottomY() / 1024) * 95.0f;

            // Bring buttons on
            fY = TransitionAnim(0, 1, 0.0f, false, out fX) * 100.0f;

            bool bBackAction = m_pUI.ArrowButton(m_xSkipButton, CRender.Get2DRightX() - fArrowSize, fY + CRender.Get2DBottomY() - fArrowSize, false, false, (int)EUIIcon.SkipVideo);
            bBackAction |= CInput.KeyPressed(EKeys.ActionPause);

            bool bCreditsFinished = false;

            m_fTimer += fTimeStep;

            bool bTouchedDown = false;
            
            if (m_xSkipButton.fPressAnim <= 0.0f && GetState() == EUIScreenState.Active)
            {
                // Only touch 0 is read. A held touch adds twice the frame time, so the credits run
                // at three times normal speed.
                for (int i = 0; i < 1; i++)
                {
                    STouch touch = CInput.GetTouch(i);
                    if (touch.bDown)
                        bTouchedDown = true;
                }
            }
            // Speed up
            if (bTouchedDown)
                m_fTimer += 2.0f * fTimeStep;

            // Display
            float fTiming = 10.0f;      // seconds
            float fItemTimingOffset = 3.6f;

            for (int g = 0; g < m_iNumGroups; g++)
            {
                int iFirstItem = m_aGroups[g].iFirstItem;
                int iLastItem = iFirstItem + m_aGroups[g].iNumItems - 1;

                float fStartTime = ((float)iFirstItem * fItemTimingOffset);
                float fGroupT = (m_fTimer - fStartTime) / fTiming;

                float fEndTime = ((float)iLastItem * fItemTimingOffset);
                float fEndGroupT = (m_fTimer - fEndTime) / fTiming;

                // A headline follows its first item in until fGroupT reaches 0.5 (centred), holds
                // there, and then follows the last item out. For example, items 2 to 4 hold it
                // from 12.2 s until 19.4 s.
                if (fGroupT > 0.5f) {
                    if (fEndGroupT > 0.5f)
                        fGroupT = fEndGroupT;
                    else
                        fGroupT = 0.5f;
                }

                RenderCreditsTitle(g, fGroupT);
            }

            for (int i = 0; i < m_iNumItems; i++)
            {
                float fStartTime = ((float)i * fItemTimingOffset);
                float fT = (m_fTimer - fStartTime) / fTiming;


                // The last item is always drawn, even before its start time. RenderCreditsItem
                // clamps its fT to 0.5, so once it reaches the centre it stays there until the
                // screen exits.
                if ((fT > 0.0f && fT <= 1.0f) || i == (m_iNumItems - 1))
                {
                    RenderCreditsItem(i, fT);
                }

            }

            // Do scroller skip when finished
            bCreditsFinished = m_fTimer > (float)((m_iNumItems - 1) * fItemTimingOffset + fTiming);

            // Go back to main menu if back hit
            if (bBackAction || bCreditsFinished)
            {
                // The screen exits only from the Active state, so the exit request is not repeated
                // while a transition is already running.
                if (GetState() == EUIScreenState.Active)
                {
                    m_pUI.SetExitCode(EUIExitCode.QuitToTitleScreen);
                    m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
                }
            }

        }

        private void RenderCreditsItem(int iItem, float fT)
        {
            CRenderBuffer renderBuffer = CRender.Get2DRenderBuffer();
            float fX = CRender.Get2DCentreX();
            float fY = CRender.Get2DMiddleY();
            SVector plainColour = m_pUI.GetColour(EUIColour.PlainText);
            SVector titleColour = m_pUI.GetColour(EUIColour.TitleText);
            CFont font = m_pUI.GetFont();

            bool bLastItem = (iItem == (m_iNumItems - 1));

            if (bLastItem && fT > 0.5f)
                fT = 0.5f;


            // The horizontal position is linear in fT: fT 0 is 800 units right of centre, 0.5 is
            // centred, and 1 is 800 units left.
            float fLeftX = fX + (0.5f - fT) * 400.0f * 4.0f;
            float fLineY = fY;

            int iFirstString = m_aItems[iItem].iFirstString;
            int iNumStrings = m_aItems[iItem].iNumStrings;
            float fLineSep = 40.0f;

            // transition anim
            float fA = GetFadeValue();

            string szTitle = m_aItems[iItem].szTitle;


            if (!string.IsNullOrEmpty(szTitle))
            {
                // With a title, the stored range is shifted back by one and the count grows by
                // one. Row 0 shows the title instead of that line, and rows 1 and up map to the
                // item's body lines.
                iFirstString--;
                iNumStrings++;
            }

            for (int i = 0; i < iNumStrings; i++)
            {
                // Vertically center

                float fLerp = (float)i;
                float fNumLines = (float)iNumStrings;

                // The rows are centred on fY + 50. For example, 3 rows get offsets -1, 0 and 1,
                // which puts them 40 × fA units apart around that line.
                fLerp = ((fNumLines - 1.0f) * -0.5f + fLerp);
                fLineY = fY + 50.0f + fLerp * fLineSep * fA;

                if (i == 0 && !string.IsNullOrEmpty(szTitle))
                {
                    font.RenderString(szTitle, fLeftX, fLineY, 36.0f * fA, (int)CFont.ERenderFlags.HCenter, ref titleColour, float.MaxValue);
                }
                else
                {
                    font.RenderString(m_aszCreditsLines[iFirstString + i], fLeftX, fLineY, 36.0f * fA, (int)CFont.ERenderFlags.HCenter, ref plainColour, float.MaxValue);
                }

            }

        }

        private void RenderCreditsTitle(int iGroup, float fT)
        {
            CRenderBuffer renderBuffer = CRender.Get2DRenderBuffer();
            float fX = CRender.Get2DCentreX();
            float fY = CRender.Get2DMiddleY();
            SVector plainColour = m_pUI.GetColour(EUIColour.PlainText);
            CFont titleFont = m_pUI.GetTitleFont();

            float fLeftX = fX + (0.5f - fT) * 400.0f * 4.0f;
            float fLineY = fY - 100.0f;

            // transition anim
            float fA = GetFadeValue();

            if (!string.IsNullOrEmpty(m_aGroups[iGroup].szHeadline))
            {
                float size = 75.0f;

                // Headlines use size 75 for en-GB and en-US and 55 for every other language.
                if (CLocaliser.CurrentLang != "en-GB" && CLocaliser.CurrentLang != "en-US")
                    size = 55.0f;

                titleFont.RenderString(m_aGroups[iGroup].szHeadline, fLeftX, fLineY, size * fA, (int)CFont.ERenderFlags.HCenter, ref plainColour, float.MaxValue);
            }
                
        }
        //
        // CData
        //
        private CButtonState m_xSkipButton;
        byte[] m_pszCreditsData;
        private string[] m_aszCreditsLines;
        private int m_iNumCreditsLines;
        private SCreditsGroup[] m_aGroups;
        private int m_iNumGroups;
        private SCreditsItem[] m_aItems;
        private int m_iNumItems;
        private float m_fTimer;
    }


} //namespace
