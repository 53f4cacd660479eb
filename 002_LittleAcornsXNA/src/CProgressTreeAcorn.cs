/*
 * Holds the mutable state of one acorn as public fields with no methods: an active flag, position
 * and velocity vectors, rotation angle and spin rate, scale, and a flag recording whether it has
 * bounced.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public class CProgressTreeAcorn
    {
        public Boolean m_bActive;
        public SVector2D m_vPos;
        public SVector2D m_vVel;
        public float m_fAngle;
        public float m_fScale;
        public float m_fRotVel;
        public Boolean m_bBounced;
    }
}
