/*
 * Plain container for font data: a height, page name strings, and arrays of FontChar and
 * FontKerning entries, with no behaviour.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace TwoDeeXNA
{
    public class FontData
    {
        public float fHeight;
        public string[] pages;
        public FontChar[] chars;
        public FontKerning[] kernings;
    }
}
