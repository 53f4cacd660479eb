/*
 * Pairs an achievement definition with its state and an earned flag.
 */
namespace LittleAcornsXNA
{
    public struct SAchievement
    {
        public CAchievementDef AchievementDef;
        public CAchievementState State;
        public bool bEarned;
    }
}
