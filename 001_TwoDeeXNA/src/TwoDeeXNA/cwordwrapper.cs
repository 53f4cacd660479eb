/*
 * Breaks a string into at most MAX_WORDWRAP_LINES lines that fit a given width for a font and text
 * size, then draws them stacked. Init must supply the font before Wrap, since Wrap measures
 * candidate lines with CFont.GetStringLength. Wrap fills m_aLines and the line and paragraph
 * counts. Render reads them to size and place the block, adding extra space after lines ended by a
 * hard break.
 */
using System;

namespace TwoDeeXNA
{
    public class CWordWrapper {
        public const int MAX_WORDWRAP_LINES = 32;
        protected CFont m_pFont;
        protected float m_fWidth;
        protected float m_fTextSize;
        protected float m_fExtraSpacing;
        protected float m_fParaSpacing;
        protected int m_iNumLines;
        protected int m_iNumParagraphs;
        /// <summary>
        /// Working copy of the text; Wrap replaces it and writes '\0' into it to cut lines out.
        /// </summary>
        protected char[] m_szText = new char[1024];
        /// <summary>
        /// Lines beyond this count are dropped by Wrap.
        /// </summary>
        protected SWordWrapLine[] m_aLines = new SWordWrapLine[MAX_WORDWRAP_LINES];

        public int NumLines() { return m_iNumLines; }

        public CWordWrapper() {
            Init(null, 0.0f, 1.0f, 0.0f, 0.25f);
        }
        public void Dispose() {
        }

        public void Init(CFont pFont, float fWidth, float fTextSize, float fExtraSpacing=0.0f, float fParaSpacing=0.25f) {
            m_pFont = pFont;
            m_fWidth = fWidth;
            m_fTextSize = fTextSize;
            m_fExtraSpacing = fExtraSpacing;
            m_fParaSpacing = fParaSpacing;
            m_iNumParagraphs = 0;
            m_iNumLines = 0;
        }

        /// <summary>
        /// Returns the text before the first '\0', or the whole string if there is none.
        /// </summary>
        private string NullString(string str) {
            int pos=str.Length;
            for(int i=0; i<str.Length; i++)
                if(str[i] == '\0') { pos = i; break; }
            return str.Substring(0, pos);
        }

        public void Wrap(ref string szText) {
            m_szText = szText.ToCharArray();
            Array.Resize<char>(ref m_szText, m_szText.Length + 1);
            m_szText[m_szText.Length-1] = '\0'; // mark end of new string-to-be-cut

            int strLen = szText.Length;
            int bgnLine_i=0, prevLineEnd_i=0, j;

            m_iNumParagraphs = 0;
            m_iNumLines = 0;

            // Index strLen is visited too, so the end of the text acts as a final break point.
            for(int i=0; i<=strLen; i++) { // iterate through the string
                char cChar = '\0'; // set to \0 if past end of string...dirty but works
                try { cChar = szText[i]; } // ...until here
                catch (Exception e) { }                
                if(cChar == '\0' || cChar == ' ' || cChar == '#' || cChar == '\n' || cChar == '\r') { // this indiciates we should advance to the next line              
                    // The text from the current line start up to this break is measured by ending
                    // it here temporarily.
                    m_szText[i] = '\0';
                    string s = new string(m_szText, bgnLine_i, m_szText.Length - bgnLine_i);
                    
                    bool bTooMuchText = (m_pFont.GetStringLength(NullString(s), m_fTextSize) > m_fWidth);
                    m_szText[i] = cChar; // restore what we clobbered
                    // A hard cut looks at the previous break, so a '#' or newline closes its line
                    // only when the next break point is reached. For "ab#cd ef" with ample width:
                    // at the space, the previous break is '#', so "ab" is stored as a paragraph
                    // line and the next line starts at "cd". The end then captures "cd ef".
                    bool bHardCut = (m_szText[prevLineEnd_i] == '#' || m_szText[prevLineEnd_i] == '\n'); // cut at a #

                    // While both indices are still 0, overflow alone does not cut, so an overlong
                    // first word stays on the first line.
                    if((bTooMuchText && (prevLineEnd_i > 0 || bgnLine_i > 0)) || bHardCut) {
                        // okay, we managed to write enough that we can start a line
                        m_szText[prevLineEnd_i] = '\0'; // finish off the previous line

                        s = new string(m_szText, bgnLine_i, m_szText.Length - bgnLine_i);
                        if(m_iNumLines < MAX_WORDWRAP_LINES) {
                            m_aLines[m_iNumLines].szText = NullString(s);
                            m_aLines[m_iNumLines].bParagraph = bHardCut;
                            if(m_aLines[m_iNumLines].bParagraph)
                                m_iNumParagraphs++; // count a new paragraph
                            m_iNumLines++;
                        }
                        // The next line starts just after the break character, which is dropped
                        // from both lines.
                        bgnLine_i = prevLineEnd_i + 1;
                    }
                    if(i == strLen) { // Capture last unfinished line
                        if(m_iNumLines < MAX_WORDWRAP_LINES) {
                            s = new string(m_szText, bgnLine_i, m_szText.Length - bgnLine_i);
                            m_aLines[m_iNumLines].szText = NullString(s);
                            m_aLines[m_iNumLines].bParagraph = false;
                            m_iNumLines++;
                        }
                    }
                    prevLineEnd_i = i; // new prev line end
                }
            }

        }

        public void Render(float fX, float fY, uint eAlign, ref SVector vCol, ref SVector vFirstLineCol) {
            float fLineSpacing = m_fParaSpacing * m_fTextSize;
            float fSpacing = m_fExtraSpacing * m_fTextSize;
            // Block height counts every line plus the paragraph gaps. For example, 3 lines at size
            // 20 with no extra spacing and 1 paragraph at 0.25 give 60 + 5 = 65, and VCenter then
            // raises fY by 32.5.
            float fHeight = (((float)m_iNumLines) * (fSpacing + m_fTextSize)) + (((float)m_iNumParagraphs) * fLineSpacing);
            if((eAlign & (uint)CFont.ERenderFlags.VCenter) > 0) fY -= fHeight * 0.5f;
            if((eAlign & (uint)CFont.ERenderFlags.Bottom) > 0) fY -= fHeight;

            // render each line
            for(int i=0; i<m_iNumLines; i++) {
                // Only the first line uses vFirstLineCol.
                SVector col = (i == 0 ? vFirstLineCol : vCol);
                // eAlign is passed to each line, so horizontal alignment applies line by line
                // around fX.
                m_pFont.RenderString(m_aLines[i].szText, fX, fY, m_fTextSize, (int)eAlign, ref col);
                fY += m_fTextSize + fSpacing;
                if(m_aLines[i].bParagraph)
                    fY += fLineSpacing;
            }
        }

    };
}
