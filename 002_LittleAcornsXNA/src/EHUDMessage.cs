/*
 * HUD message kinds: clear notices, power-up notices, time warnings and exit closed.
 */
namespace LittleAcornsXNA
{
    public enum EHUDMessage
    {
        AcornsCleared,
        BabiesCleared,
        FruitCleared,
        HurryUp,
        SuperSpeed,
        SuperJump,
        Invincible,
        ExtraTime,
        TimeWarning,
        ExitClosed,
    };
}
