namespace TwoDeeXNA {
	/// <summary>
	/// 2D affine matrix for row vectors, as CMatrix: a point (x, y) maps to
	/// (x * m00 + y * m10 + m20, x * m01 + y * m11 + m21), so m20 and m21 hold the translation.
	/// </summary>
	public struct SMatrix2D {
		public float m00;
		public float m01;
		public float m10;
		public float m11;
		public float m20;
		public float m21;

		public SVector2D PreTransform( SVector2D xV ) {
			return new SVector2D( xV.fX * m00 + xV.fY * m10 + m20, xV.fX * m01 + xV.fY * m11 + m21 );
		}

		/// <summary>
		/// True for the all-zero matrix of a transform that was never set.
		/// </summary>
		public bool IsEmpty() {
			return m00 == 0f && m01 == 0f && m10 == 0f && m11 == 0f && m20 == 0f && m21 == 0f;
		}

		/// <summary>
		/// This matrix applied first, then xParent.
		/// </summary>
		public SMatrix2D Multiply( ref SMatrix2D xParent ) {
			SMatrix2D xR;
			xR.m00 = m00 * xParent.m00 + m01 * xParent.m10;
			xR.m01 = m00 * xParent.m01 + m01 * xParent.m11;
			xR.m10 = m10 * xParent.m00 + m11 * xParent.m10;
			xR.m11 = m10 * xParent.m01 + m11 * xParent.m11;
			xR.m20 = m20 * xParent.m00 + m21 * xParent.m10 + xParent.m20;
			xR.m21 = m20 * xParent.m01 + m21 * xParent.m11 + xParent.m21;
			return xR;
		}
	}
}
