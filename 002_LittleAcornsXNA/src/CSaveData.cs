using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework.Storage;

namespace LittleAcornsXNA
{
    public class CSaveData
    {
        // Core attributes
        public uint uVersion;
        public uint uChecksum;
        // EXCLUDE FROM CHECKSUM:
        // Abstract settings (values must NOT be pointers, and be sure to bookend with semantic padding)
        public SSavedSettings xSettings;
        // All level states
        public SLevelState[] aLevelState = new SLevelState[80];
        // All achievement states
        public CAchievementState[] aAchievementState = new CAchievementState[20];
        // All leaderboard states
        public CLeaderboardState[] aLeaderboardState = new CLeaderboardState[5];
        // Customize State...
        public ECustomizeElement[] aCustomization = new ECustomizeElement[4];
        public bool[] abCustomizationUnlocked = new bool[30];
        // IAP purchase state...(DON'T PUBLISH THIS!)
        public bool bBigFatCheat = false;
        public int iCurrentChapter = 0;
        public int iCurrentLevel;
        public bool[] abPurchases = new bool[2];
        public float fTotalPlayTime = 0.0f;
        public int iTargetLevel = 0;
        public bool[] abBuyScreensDisplayed = new bool[1]; // PERSIST THIS EVEN IF NEW GAME!
    } // class CSaveData
} // namespace
