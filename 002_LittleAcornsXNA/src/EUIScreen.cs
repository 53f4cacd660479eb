/*
 * UI screens numbered from 0, Paused through Shop. None is -1, outside that run, and Count equals
 * eighteen.
 */
namespace LittleAcornsXNA
{
    public enum EUIScreen
    {
        None = -1,

        Paused,
        Results,
        Failed,
        Title,
        Options,
        Credits,
        Customization,
        LevelSelect,
        ConfirmationDialog,
        ProgressTree,
        Signpost,
        IntroMovie,
        IntroControls,
        Achievements,
        Leaderboards,
        Buy,
        About,
        Shop,

        Count
    }
}
