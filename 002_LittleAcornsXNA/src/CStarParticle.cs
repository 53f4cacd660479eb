/*
 * Holds one particle's state as public fields: life, decay, position, velocity, rotation, spin,
 * scale, type.
 */
namespace LittleAcornsXNA
{
    using TwoDeeXNA;

    public class CStarParticle
    {
        public float fLife;
        public float fDecay;
        public SVector2D vPos;
        public SVector2D vVel;
        public float fRot;
        public float fRotVel;
        public float fScale;
        public int iType;
    };
};
