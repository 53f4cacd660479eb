/*
 * A 2D bounding circle: a centre position and a radius.
 */
namespace TwoDeeXNA
{
    public struct S2DBoundingCircle
    {
        public SVector2D vPos;
        public float fRadius;
    }
}
