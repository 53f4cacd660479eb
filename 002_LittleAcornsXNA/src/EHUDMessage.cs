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
