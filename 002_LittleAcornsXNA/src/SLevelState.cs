/*
 * Per-level progress: unlock flags, fruit and acorn clears, and best time.
 */
namespace LittleAcornsXNA
{

    public struct SLevelState
    {
        public bool bUnlocked;
        public bool bRecentlyUnlocked;
        public bool bFruitCleared;
        public bool bAcornsCleared;
        public float fBestTime;
    }
}
