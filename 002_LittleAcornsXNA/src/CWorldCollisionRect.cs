/*
 * Plain data record for one collision rectangle: its X and Y bounds, jump-through and flag bits,
 * an optional moving platform, a tile index and coordinates, and whether it can break.
 */
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public class CWorldCollisionRect
    {
        public float fX0;
        public float fX1;
        public float fY0;
        public float fY1;
        public bool  bJumpThrough;
        public uint  uFlags;
        public CMovingPlatformEntity movingPlatform;

        public int iTile;
        public int iTX, iTY;
        public bool bCanBreak;

        public CWorldCollisionRect()
        {
            // Every field starts at zero, false or null.
            fX0 = fY0 = fX1 = fY1 =      0.0f;
            bJumpThrough        = false;
            uFlags              = 0;
            movingPlatform      = null;
            iTile               = iTX = iTY = 0;
            bCanBreak           = false;
        }
    }
}
