/*
 * An axis-aligned rectangle stored as two corner coordinates. The constructor and Set both take
 * x0, y0, x1, y1 in that order and store them as given, without sorting the corners.
 */
using Microsoft.Xna.Framework;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
	public struct SRect
	{
        //Define a rectangle by coords
        public float fX0, fX1;
        public float fY0, fY1;
        public SRect( float x0, float y0, float x1, float y1 )
        {
            this.fX0 = x0;
            this.fX1 = x1;
            this.fY0 = y0;
            this.fY1 = y1;
        }
        public void Set( float x0, float y0, float x1, float y1 )
        {
            this.fX0 = x0;
            this.fX1 = x1;
            this.fY0 = y0;
            this.fY1 = y1;
        }
	}
}
