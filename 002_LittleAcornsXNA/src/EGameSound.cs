/*
 * Names the game's sound effects, forty in all from Acorn to SpiderBounce. Count, placed last,
 * equals forty.
 */
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public enum EGameSound
    {
        Acorn,
        Fruit,
        Jump,
        Grapple,
        Land,
        Select,
        Navigate,
        Hurt,
        Wobble,
        EnemyPop,
        ExitOpen,
        ExitShut,
        LevelCompleted,
        Kerching,
        Tick,
        Tock,
        TimeWarning,
        Alarm,
        AddTime,
        PowerUp,
        PowerDown,
        /// <summary>
        /// Congrats0 to Congrats2 hold consecutive values, 21 to 23.
        /// </summary>
        Congrats0,
        Congrats1,
        Congrats2,
        Failure,
        Splash,
        SmallSplash,
        Peashooter,
        Bee,
        BabyGet,
        Achievement,
        EggThrow,
        ProjectileSplat,
        DestructableBlock,
        ToggleBlock,
        ProgTreeScoreInc,
        BatFlap,
        Bird,
        SpiderDrop,
        SpiderBounce,

        Count
    };
}
