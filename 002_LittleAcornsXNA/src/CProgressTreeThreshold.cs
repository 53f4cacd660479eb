/*
 * Groups an acorn count, a float progress value and a text string as public fields; nothing here
 * links the three or limits their ranges.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace LittleAcornsXNA
{
    public class CProgressTreeThreshold
    {
        public int iAcornCount;
        public float fReached;
        public string strText;
    }
}
