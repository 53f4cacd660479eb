/*
 * Exit codes for UI screens, fifteen values from None (0) to BuyScreen (14).
 */
namespace LittleAcornsXNA
{
    public enum EUIExitCode
    {
        None,
        StartLevel,
        Resume,
        Restart,
        QuitToLevelSelect,
        QuitToTitleScreen,
        LevelComplete,
        ToProgressTree,
        HelpScreen,
        StartIntro,
        StartIntroFromOptions,
        ToCustomizeScreen,
        ToEndSequence,
        CreditsScreen,
        BuyScreen,
    }
}
