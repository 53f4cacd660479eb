/*
 * A credits headline with the first index and size of its item run.
 */
namespace LittleAcornsXNA
{
    public struct SCreditsGroup
    {
        public string szHeadline;
        public int iFirstItem;
        public int iNumItems;
    }
}
