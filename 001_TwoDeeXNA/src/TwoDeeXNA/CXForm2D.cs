namespace TwoDeeXNA {
	/// <summary>
	/// A 2D transform: scale along its own axes, then rotation, then translation, composed under an
	/// optional parent.
	/// The rotation is in degrees, positive clockwise on screen (y down): a point (x, y) turns to
	/// (x cos - y sin, x sin + y cos). m_mtxWorld and m_fWorldZ are the results that the renderers
	/// read.
	/// </summary>
	public class CXForm2D {
		public float m_fRot;
		public float m_fXScale = 1.0f;
		public float m_fYScale = 1.0f;
		public float m_fX;
		public float m_fY;
		public float m_fZ;

		public SMatrix2D m_mtxWorld;
		public float m_fWorldZ;

		private const int TEMP_INSTANCES = 64;
		private static CXForm2D[] s_aTempInstances;
		private static int s_iNextTemp = 0;

		public CXForm2D() {
			Set( 0.0f, 1.0f, 1.0f, 0.0f, 0.0f );
		}

		/// <summary>
		/// A transform from a small ring of shared instances, for use within one draw: it is handed
		/// out again after TEMP_INSTANCES more calls.
		/// </summary>
		public static CXForm2D GetTempInstance() {
			if ( s_aTempInstances == null ) {
				s_aTempInstances = new CXForm2D[ TEMP_INSTANCES ];
				for ( int i = 0; i < TEMP_INSTANCES; i++ ) {
					s_aTempInstances[ i ] = new CXForm2D();
				}
			}
			CXForm2D xXForm = s_aTempInstances[ s_iNextTemp ];
			s_iNextTemp = ( s_iNextTemp + 1 ) % TEMP_INSTANCES;
			return xXForm;
		}

		public void Set( float fRot, float fXScale, float fYScale, float fX, float fY, float fZ = 0.0f, CXForm2D pParent = null ) {
			m_fRot = fRot;
			m_fXScale = fXScale;
			m_fYScale = fYScale;
			m_fX = fX;
			m_fY = fY;
			m_fZ = fZ;

			float fRadians = CMath.DegToRad( fRot );
			float s = CMath.Sin( fRadians );
			float c = CMath.Cos( fRadians );
			SMatrix2D xLocal;
			xLocal.m00 = c * fXScale;
			xLocal.m01 = s * fXScale;
			xLocal.m10 = -s * fYScale;
			xLocal.m11 = c * fYScale;
			xLocal.m20 = fX;
			xLocal.m21 = fY;

			if ( pParent != null ) {
				m_mtxWorld = xLocal.Multiply( ref pParent.m_mtxWorld );
				m_fWorldZ = fZ + pParent.m_fWorldZ;
			} else {
				m_mtxWorld = xLocal;
				m_fWorldZ = fZ;
			}
		}

		public void CopyFrom( CXForm2D xXForm ) {
			m_fRot = xXForm.m_fRot;
			m_fXScale = xXForm.m_fXScale;
			m_fYScale = xXForm.m_fYScale;
			m_fX = xXForm.m_fX;
			m_fY = xXForm.m_fY;
			m_fZ = xXForm.m_fZ;
			m_mtxWorld = xXForm.m_mtxWorld;
			m_fWorldZ = xXForm.m_fWorldZ;
		}
	}
}
