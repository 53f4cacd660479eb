/*
 * Progress tree phases: scroll to top, animate stat line, count acorns, idle.
 */
namespace LittleAcornsXNA
{
    public enum EProgTreeState
    {
        ScrollToTop,
        AnimateStatLine,
        CountAcorns,
        Idle
    }
}
