/*
 * Holds camera values as public fields with no methods, so callers read and write them directly,
 * without validation or defaults.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public class CCameraData
    {
        public SVector2D m_vCameraTarget;
        public SVector2D m_vCameraPos;
        public float     m_fCameraZoom;
        public float     m_fZoom;
        public float     m_fCamLockY;
        public float     m_fAvgVelMag;
    }
}
