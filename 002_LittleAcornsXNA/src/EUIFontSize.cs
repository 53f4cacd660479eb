/*
 * Font sizes from Smaller to Large, six in all, so Count is six.
 */
namespace LittleAcornsXNA
{
    public enum EUIFontSize
    {
        Smaller,
        Small,
        Normal,
        Button,
        Larger,
        Large,

        Count
    }
}
