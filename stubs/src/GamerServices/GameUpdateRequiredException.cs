// Stand-in for XNA 4.0's GameUpdateRequiredException (a title update is needed before Xbox LIVE
// can be used). The stand-in never throws it; the game only catches it.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GameUpdateRequiredException : Exception
    {
    }
}
