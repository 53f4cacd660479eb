// Stand-in for XNA 4.0's SignedOutEventArgs (data of SignedInGamer.SignedOut): the gamer who
// signed out. The stand-in never raises SignedOut; the game only handles it.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class SignedOutEventArgs : EventArgs
    {
        private readonly SignedInGamer m_Gamer;

        public SignedOutEventArgs(SignedInGamer gamer)
        {
            m_Gamer = gamer;
        }

        public SignedInGamer Gamer { get { return m_Gamer; } }
    }
}
