/*
 * Holds an achievement's fixed definition and a player's progress record for it. The two types
 * only store the values their constructors are given and expose them as public fields for other
 * code to read and change.
 */
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public class CAchievementDef
    {
        public CAchievementDef(string szID, string szShortName, string szDescription, string szLockedDesc, int iTargetProgress, int iPoints, bool bHidden, int iIcon = 0)
        {
            this.szID = szID;
            this.szShortName = szShortName;
            this.szDescription = szDescription;
            this.szLockedDesc = szLockedDesc;
            this.iTargetProgress = iTargetProgress;
            this.iPoints = iPoints;
            this.bHidden = bHidden;
            this.iIcon = iIcon;
        }

        public string szID;
        public string szShortName;
        public string szDescription;
        public string szLockedDesc;

        public int iTargetProgress;
        public int iIcon;
        public int iPoints;

        public bool bHidden;
    }

    public class CAchievementState
    {
        public CAchievementState()
        {
            iLocalProgress = 0;
            // A new state starts with no progress and is treated as already in sync.
            bInSync = true;
        }

        public int iLocalProgress;
        public bool bInSync;
    }
}
