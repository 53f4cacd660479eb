#if IPHONE || ANDROID || DUMMY
namespace TwoDeeDummy
{
#else
namespace TwoDeeXNA
{
#endif
    public class CFrustum
    {
        public CFrustum()
        {
        }

        // Calculate 2D culling scales to allow our cameras to cull
        // screenspace objects correctly.
        //  90 -> 1.0f ... 15 -> 3.7320508f
        public void Calculate2DCullScales( float fFoV, float fAspectRatio, bool bAxesSwapped )
        {
            if ( bAxesSwapped )
            {
                float f = CMath.Cot( CMath.ToRadians( fFoV ) * 0.5f );
                m_x2DXCullScale = f;

                m_x2DYCullScale = f;
            }
            else
            {
                float f = CMath.Cot( CMath.ToRadians( fFoV ) * 0.5f );
                m_x2DXCullScale = f;

                m_x2DYCullScale = f * fAspectRatio;
            }
        }

        public void FromMatrix(ref CMatrix m)
        {
            m_avPlanes[0] = new SVector(m.m00 + m.m03, m.m10 + m.m13, m.m20 + m.m23, m.m30 + m.m33);
            m_avPlanes[1] = new SVector(-m.m00 + m.m03, -m.m10 + m.m13, -m.m20 + m.m23, -m.m30 + m.m33);
            m_avPlanes[2] = new SVector(m.m01 + m.m03, m.m11 + m.m13, m.m21 + m.m23, m.m31 + m.m33);
            m_avPlanes[3] = new SVector(-m.m01 + m.m03, -m.m11 + m.m13, -m.m21 + m.m23, -m.m31 + m.m33);
            m_avPlanes[4] = new SVector(m.m02, m.m12, m.m22, m.m32);
            m_avPlanes[5] = new SVector(-m.m02 + m.m03, -m.m12 + m.m13, -m.m22 + m.m23, -m.m32 + m.m33);
        }

        public bool SphereInFrustum(SVector xCenter, float fRadius)
        {
            // Returns true if any part of the sphere is within the frustum.
            for (int i = 0; i < FRUSTUM_PLANES; ++i)
            {
                if ((m_avPlanes[i].Dot3(xCenter) + m_avPlanes[i].fW) < -fRadius)
                    return false;
            }
            return true;
        }

        // Public so we can see them.
        public static readonly int FRUSTUM_PLANES = 6;

        public float m_x2DXCullScale; // Ratio across screen.
        public float m_x2DYCullScale; // No semantic meaning; scales to adhere to our aspect ratio...

        public SVector[] m_avPlanes = new SVector[FRUSTUM_PLANES];
    }
}
