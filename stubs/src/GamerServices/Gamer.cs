// Stand-in for XNA 4.0's Gamer (an Xbox LIVE profile): a gamertag, and the list of profiles
// signed in on this machine, which holds the local profile of player one
// once GamerServicesDispatcher.Initialize has run, and those that Guide.ShowSignIn signs in.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        private static readonly List<SignedInGamer> s_SignedInList = new List<SignedInGamer>();
        private static readonly SignedInGamerCollection s_SignedInGamers = new SignedInGamerCollection(s_SignedInList);

        private readonly string m_szGamertag;

        internal Gamer(string szGamertag)
        {
            m_szGamertag = szGamertag;
        }

        public string Gamertag { get { return m_szGamertag; } }

        public static SignedInGamerCollection SignedInGamers { get { return s_SignedInGamers; } }

        internal static void AddSignedIn(SignedInGamer gamer)
        {
            s_SignedInList.Add(gamer);
        }
    }
}
