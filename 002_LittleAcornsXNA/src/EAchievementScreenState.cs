/*
 * Achievement screen states: init, waiting for Live, display and error.
 */
namespace LittleAcornsXNA
{
    internal enum EAchievementScreenState
    {
        Init,
        WaitingForLive,
        Display,
        Error
    }
}
