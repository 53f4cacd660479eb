/*
 * Numbers the achievements: four per-year awards, four full-clear awards and twelve others.
 * NUM_ACHIEVEMENTS, placed last, therefore equals 20.
 */
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public enum EAchievement
    {
        EAchi_Year1,
        EAchi_Year2,
        EAchi_Year3,
        EAchi_Year4,

        EAchi_Year1FullClear,
        EAchi_Year2FullClear,
        EAchi_Year3FullClear,
        EAchi_Year4FullClear,

        EAchi_Perfectionist,
        EAchi_HourPlayed,

        EAchi_GrappleCombo,
        EAchi_GrappleMaster,
        EAchi_JollyJumper,
        EAchi_FruitFrenzy,

        EAchi_ComboKill,
        EAchi_MultiKill,
        EAchi_Pinball,
        EAchi_Elevators,
        EAchi_SparkleMotion,
        EAchi_NiceCatch,

        NUM_ACHIEVEMENTS
    };
}
