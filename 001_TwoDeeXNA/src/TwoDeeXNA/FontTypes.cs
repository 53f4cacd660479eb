/*
 * Records for bitmap font data: public entries for each glyph and kerning pair, internal forms
 * that hold texture coordinates for each glyph and a range of kern pairs, and one line of
 * word-wrapped text.
 */
namespace TwoDeeXNA
{
    public struct FontChar
    {
        public int id;
        public float fX;
        public float fY;
        public float fWidth;
        public float fHeight;
        public float fXOfs;
        public float fYOfs;
        public float fXAdvance;
    }

    public struct FontKerning
    {
        public int iFirst;
        public int iSecond;
        public float fKern;
    }

    internal struct SFontChar
    {
        public bool bExists;
        public float[] afU;
        public float[] afV;
        public float fWidth;
        public float fHeight;
        public float fXOfs;
        public float fYOfs;
        public float fXAdvance;
        public int iFirstKernPair;
        public int iNumKernPairs;
    }

    internal struct SFontKernPair
    {
        public int iNextChar;
        public float fKern;
    }

    public struct SWordWrapLine
    {
        public string szText;
        public bool bParagraph;
    }
}
