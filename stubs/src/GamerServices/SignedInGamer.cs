// Stand-in for XNA 4.0's SignedInGamer (a profile signed in on this machine): a local
// profile. Its achievements awarded are held for the run and come back as earned; its leaderboard
// writer posts to the stand-in's boards. Asynchronous calls complete on a later
// GamerServicesDispatcher.Update. No one signs out, so SignedOut is never raised.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class SignedInGamer : Gamer
    {
        private readonly PlayerIndex m_ePlayerIndex;
        private readonly List<string> m_AwardedKeys = new List<string>();
        private readonly LeaderboardWriter m_LeaderboardWriter;

        public static event EventHandler<SignedInEventArgs> SignedIn;

        /// <summary>
        /// No one signs out, so handlers are not kept.
        /// </summary>
        public static event EventHandler<SignedOutEventArgs> SignedOut
        {
            add { }
            remove { }
        }

        internal SignedInGamer(string szGamertag, PlayerIndex ePlayerIndex)
            : base(szGamertag)
        {
            m_ePlayerIndex = ePlayerIndex;
            m_LeaderboardWriter = new LeaderboardWriter(this);
        }

        public PlayerIndex PlayerIndex { get { return m_ePlayerIndex; } }

        /// <summary>
        /// The local profile is never a guest.
        /// </summary>
        public bool IsGuest { get { return false; } }

        public LeaderboardWriter LeaderboardWriter { get { return m_LeaderboardWriter; } }

        public IAsyncResult BeginAwardAchievement(string achievementKey, AsyncCallback callback, object state)
        {
            return GamerServicesDispatcher.BeginOnUpdate(() =>
            {
                if (!m_AwardedKeys.Contains(achievementKey))
                {
                    m_AwardedKeys.Add(achievementKey);
                }
                return null;
            }, callback, state);
        }

        public void EndAwardAchievement(IAsyncResult result)
        {
            CAsyncResult.End(result);
        }

        /// <summary>
        /// Lists the achievements awarded so far in this run, all earned. The stand-in does not
        /// know their gamer points, so GamerScore is 0.
        /// </summary>
        public IAsyncResult BeginGetAchievements(AsyncCallback callback, object state)
        {
            return GamerServicesDispatcher.BeginOnUpdate(() =>
            {
                List<Achievement> list = new List<Achievement>();
                foreach (string szKey in m_AwardedKeys)
                {
                    list.Add(new Achievement(szKey, true, 0));
                }
                return new AchievementCollection(list);
            }, callback, state);
        }

        public AchievementCollection EndGetAchievements(IAsyncResult result)
        {
            return (AchievementCollection)CAsyncResult.End(result);
        }

        internal static void SignIn(SignedInGamer gamer)
        {
            AddSignedIn(gamer);
            if (SignedIn != null)
            {
                SignedIn(null, new SignedInEventArgs(gamer));
            }
        }
    }
}
