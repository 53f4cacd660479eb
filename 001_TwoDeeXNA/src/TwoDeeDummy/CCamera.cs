#if IPHONE || ANDROID || DUMMY
namespace TwoDeeDummy
{
#else
namespace TwoDeeXNA
{
#endif
    public class CCamera
    {
        public CCamera()
        {
            m_fFOV = 0.0f;
            m_fAspect = 0.0f;
            m_fNearZ = 0.0f;
            m_fFarZ = 0.0f;
            m_bRH = false;

            m_xPosition = new SVector(0.0f, 5.0f, -10.0f, 0.0f);
            m_xTarget = new SVector(0.0f, 0.0f, 0.0f, 0.0f);
            m_xUp = new SVector(0.0f, 1.0f, 0.0f, 0.0f);

            m_xMtxProj = new CMatrix(true);
            m_xMtxView = new CMatrix(true);
            m_xMtxViewProj = new CMatrix(true);

            m_xFrustum = new CFrustum();
        }

        public void SetProjection(float fFoV, float fAspect, float fZNear = 0.1f, float fZFar = 1000.0f)
        {
            m_fFOV = fFoV;
            m_fAspect = fAspect;
            m_fNearZ = fZNear;
            m_fFarZ = fZFar;
            UpdateMatrices();
        }

        // 2D application only!
        public void SetMatrices(ref CMatrix mView, ref CMatrix mProj, float fFoV, float fAspect, bool bAxesSwapped)
        {
            m_xMtxView.CopyFrom(ref mView);
            m_xMtxProj.CopyFrom(ref mProj);
            m_xMtxViewProj.MultiplyFrom(ref m_xMtxView, ref m_xMtxProj);
            m_fFOV = fFoV;
            m_fAspect = fAspect;

            m_xFrustum.FromMatrix(ref m_xMtxViewProj);
            m_xFrustum.Calculate2DCullScales(fFoV, fAspect, bAxesSwapped);

            m_xMtxView.ToXNAMatrix( ref m_xMtxViewXNA );
            m_xMtxProj.ToXNAMatrix( ref m_xMtxProjXNA );
        }

        public void SetUpVector(SVector xUp)
        {
            m_xUp = xUp;
            UpdateMatrices();
        }

        public void SetLookAt(SVector xFrom, SVector xAt)
        {
            m_xPosition = xFrom;
            m_xTarget = xAt;
            UpdateMatrices();
        }

        public void SetRightHanded(bool bRH)
        {
            m_bRH = bRH;
        }

        private void UpdateMatrices()
        {
            if (m_bRH)
            {
                m_xMtxView.SetLookAtMatrixRH(m_xPosition, m_xTarget, m_xUp);
                m_xMtxProj.SetPerspectiveMatrixRH(m_fFOV, m_fAspect, m_fNearZ, m_fFarZ);
            }
            else
            {
                m_xMtxView.SetLookAtMatrixLH(m_xPosition, m_xTarget, m_xUp);
                m_xMtxProj.SetPerspectiveMatrixLH(m_fFOV, m_fAspect, m_fNearZ, m_fFarZ);
            }

            m_xMtxViewProj = m_xMtxView * m_xMtxProj;

            m_xFrustum.FromMatrix(ref m_xMtxViewProj);

            m_xMtxView.ToXNAMatrix( ref m_xMtxViewXNA );
            m_xMtxProj.ToXNAMatrix( ref m_xMtxProjXNA );
        }

        public CMatrix GetViewMatrix()
        {
            return m_xMtxView;
        }

        public CMatrix GetProjMatrix()
        {
            return m_xMtxProj;
        }

        public Microsoft.Xna.Framework.Matrix GetViewMatrixXNA()
        {
            return m_xMtxViewXNA;
        }

        public Microsoft.Xna.Framework.Matrix GetProjMatrixXNA()
        {
            return m_xMtxProjXNA;
        }

        public CMatrix GetViewProjMatrix()
        {
            return m_xMtxViewProj;
        }

        public SVector GetPosition()
        {
            return m_xPosition;
        }

        public CFrustum GetFrustum()
        {
            return m_xFrustum;
        }

        private CFrustum m_xFrustum;

        private bool m_bRH;

        private CMatrix m_xMtxView;
        private CMatrix m_xMtxProj;
        private CMatrix m_xMtxViewProj;

        private Microsoft.Xna.Framework.Matrix m_xMtxViewXNA;
        private Microsoft.Xna.Framework.Matrix m_xMtxProjXNA;

        private SVector m_xPosition;
        private SVector m_xTarget;
        private SVector m_xUp;
        private float m_fFOV;
        private float m_fAspect;
        private float m_fNearZ;
        private float m_fFarZ;
    }
}
