// Stand-in for XNA 4.0's AchievementCollection (the achievements read for a gamer): counted and
// enumerable.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class AchievementCollection : ReadOnlyCollection<Achievement>
    {
        internal AchievementCollection(IList<Achievement> list)
            : base(list)
        {
        }
    }
}
