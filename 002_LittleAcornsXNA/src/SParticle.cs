/*
 * Holds one particle's position, velocity, life and decay, frame, size and scale, rotation and
 * spin, and uint colour.
 */
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public struct SParticle
    {
        public SVector2D vPos;
        public SVector2D vVel;
        public float fLife;
        public float fDecay;
        public int iFrame;
        public float fSize;
        public float fSizeScale;
        public float fRot;
        public float fRotVel;
        public uint uCol;
    };
}
