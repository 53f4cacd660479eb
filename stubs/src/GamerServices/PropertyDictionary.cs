// Stand-in for XNA 4.0's PropertyDictionary (the named columns of a leaderboard entry): the
// stand-in's entries hold one column, "Rank", the zero-based place on the board.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class PropertyDictionary
    {
        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        internal PropertyDictionary()
        {
        }

        public int GetValueInt32(string key)
        {
            return (int)m_Values[key];
        }

        internal void SetValue(string key, int iValue)
        {
            m_Values[key] = iValue;
        }
    }
}
