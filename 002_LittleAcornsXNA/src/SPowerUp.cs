/*
 * Plain value struct holding one power-up's timer and visibility, plus a discard timer, flip value
 * and position.
 */
using TwoDeeXNA;
using Vector2D = TwoDeeXNA.SVector2D;

namespace LittleAcornsXNA
{
    public struct SPowerUp
    {
        public float fTimer;
        public bool bVisible;
        public float fDiscardTimer;
        public float fDiscardFlip;
        public Vector2D vDiscardPos; 
    }
}
