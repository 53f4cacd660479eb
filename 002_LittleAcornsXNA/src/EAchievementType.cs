/*
 * Medal tier of an achievement: Bronze is 0, Silver 1 and Gold 2.
 */
using TwoDeeXNA;
using Microsoft.Xna.Framework; // Vector2D/3D//Color
using Microsoft.Xna.Framework.Graphics; // SpriteBatch
using Microsoft.Xna.Framework.Input;    //keyboard/mouse/pad
using Microsoft.Xna.Framework.GamerServices; // xbox live awards

namespace LittleAcornsXNA
{
    public enum EAchievementType
    {
        Bronze,
        Silver,
        Gold,
    }
}
