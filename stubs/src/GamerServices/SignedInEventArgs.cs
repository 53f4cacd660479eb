// Stand-in for XNA 4.0's SignedInEventArgs (data of SignedInGamer.SignedIn): the gamer who signed in.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class SignedInEventArgs : EventArgs
    {
        private readonly SignedInGamer m_Gamer;

        public SignedInEventArgs(SignedInGamer gamer)
        {
            m_Gamer = gamer;
        }

        public SignedInGamer Gamer { get { return m_Gamer; } }
    }
}
