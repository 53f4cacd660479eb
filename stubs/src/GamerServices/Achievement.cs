// Stand-in for XNA 4.0's Achievement (one Xbox LIVE achievement of a gamer): its key, whether it
// is earned, and its gamer points.
namespace Microsoft.Xna.Framework.GamerServices
{
    public class Achievement
    {
        private readonly string m_szKey;
        private readonly bool m_bIsEarned;
        private readonly int m_iGamerScore;

        internal Achievement(string szKey, bool bIsEarned, int iGamerScore)
        {
            m_szKey = szKey;
            m_bIsEarned = bIsEarned;
            m_iGamerScore = iGamerScore;
        }

        public string Key { get { return m_szKey; } }
        public bool IsEarned { get { return m_bIsEarned; } }
        public int GamerScore { get { return m_iGamerScore; } }
    }
}
