/*
 * Per-level data: whether it exists, acorn count, time limit, par time and name.
 */
namespace LittleAcornsXNA
{
    public struct SLevelInfo
    {
        public bool bExists;
        public int iNumAcorns;
        public float fTimeLimit;
        public float fParTime;
        public string strName;
    }
}
