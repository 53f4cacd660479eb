/*
 * A credits title with the first index and count of its strings.
 */
namespace LittleAcornsXNA
{
    public struct SCreditsItem
    {
        public string szTitle;
        public int iFirstString;
        public int iNumStrings;
    }
}
