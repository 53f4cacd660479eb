namespace TwoDeeXNA
{
	/// <summary>
	/// Holds six clip planes taken from a combined transform, plus the scales CircleInFrustum
	/// applies to its horizontal and vertical distances.
	/// </summary>
	public class CFrustum
	{
		public float m_fXCullScale;
		public float m_fYCullScale;

		/// <summary>
		/// Scales all four components by the length of the xyz normal, so a Dot4 with a point gives
		/// a signed distance in world units. A zero-length normal gives infinities or NaN rather
		/// than an exception.
		/// </summary>
		private static void NormalizePlane(ref SVector plane)
		{
			float	a = CMath.Sqrt((plane.fX * plane.fX) + (plane.fY * plane.fY) + (plane.fZ * plane.fZ));
			plane.fX = plane.fX / a;
			plane.fY = plane.fY / a;
			plane.fZ = plane.fZ / a;
			plane.fW = plane.fW / a;
		}

		/// <summary>
		/// Plane order is w+x, w-x, w-y, w+y, z, w-z. CircleInFrustum relies on 0/1 being the x
		/// pair and 2/3 the y pair.
		/// </summary>
		public void FromMatrix(ref CMatrix mtx)
		{
			m_aPlanes[0].fX = mtx[0][3] + mtx[0][0];
			m_aPlanes[0].fY = mtx[1][3] + mtx[1][0];
			m_aPlanes[0].fZ = mtx[2][3] + mtx[2][0];
			m_aPlanes[0].fW = mtx[3][3] + mtx[3][0];

			m_aPlanes[1].fX = mtx[0][3] - mtx[0][0];
			m_aPlanes[1].fY = mtx[1][3] - mtx[1][0];
			m_aPlanes[1].fZ = mtx[2][3] - mtx[2][0];
			m_aPlanes[1].fW = mtx[3][3] - mtx[3][0];

			m_aPlanes[2].fX = mtx[0][3] - mtx[0][1];
			m_aPlanes[2].fY = mtx[1][3] - mtx[1][1];
			m_aPlanes[2].fZ = mtx[2][3] - mtx[2][1];
			m_aPlanes[2].fW = mtx[3][3] - mtx[3][1];

			m_aPlanes[3].fX = mtx[0][3] + mtx[0][1];
			m_aPlanes[3].fY = mtx[1][3] + mtx[1][1];
			m_aPlanes[3].fZ = mtx[2][3] + mtx[2][1];
			m_aPlanes[3].fW = mtx[3][3] + mtx[3][1];

			// The near plane is column 2 alone, which matches clip depth running from 0 to w.
			m_aPlanes[4].fX = mtx[0][2];
			m_aPlanes[4].fY = mtx[1][2];
			m_aPlanes[4].fZ = mtx[2][2];
			m_aPlanes[4].fW = mtx[3][2];

			m_aPlanes[5].fX = mtx[0][3] - mtx[0][2];
			m_aPlanes[5].fY = mtx[1][3] - mtx[1][2];
			m_aPlanes[5].fZ = mtx[2][3] - mtx[2][2];
			m_aPlanes[5].fW = mtx[3][3] - mtx[3][2];

			// Distances must be normalized before they can be compared with a radius.
			for (int p = 0; p < 6; ++p)
			{
				NormalizePlane(ref m_aPlanes[p]);
			}
		}

		/// <summary>
		/// Rejects only a sphere that lies wholly outside one plane, so a sphere near a corner can
		/// pass while still outside. Before FromMatrix every plane is zero, so every sphere with a
		/// non-negative radius passes.
		/// </summary>
		public bool SphereInFrustum(ref SVector vPos, float fRad)
		{
			for (int p = 0; p < 6; p++)
			{
				if (m_aPlanes[p].fX * vPos.fX + m_aPlanes[p].fY * vPos.fY + m_aPlanes[p].fZ * vPos.fZ + m_aPlanes[p].fW < -fRad)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Example: with fFOV of pi/2 and fAspect of 1, both half-angles are pi/4, so both scales
		/// are 1/cos(pi/4), about 1.414.
		/// </summary>
		public void Calculate2DCullScales(float fFOV, float fAspect, bool bAxesSwapped)
		{
			float fT;
			float fAngle;
			float fV;

			/*
			 * Need to work out two cull scales: one for the top and bottom planes, and one for the left and right planes.
			 * The cull scale is the reciprocal of (cos (theta/2)), where theta is the angle between the edge of the cube where the frustum cuts it corners
			 * and the edge of the cube passing through the center of the faces.
			 */

			if (bAxesSwapped)
			{
				// Rotated 90 degrees around the z axis, so the y angle is passed through the aspect ratio, and the x angle is just the fov
				fT = CMath.Tan(fFOV * 0.5f);
				fAngle = 2 * CMath.ATan(fT * fAspect); // y angle
				fV = fAngle * 0.5f;
				m_fYCullScale = 1.0f / CMath.Cos(fV);

				fV = fFOV * 0.5f;
				m_fXCullScale = 1.0f / CMath.Cos(fV);
			}
			else
			{
				// x angle is passed through the aspect ratio, y angle is just the fov
				fT = CMath.Tan(fFOV * 0.5f);
				fAngle = 2 * CMath.ATan(fT / fAspect); // x angle
				fV = fFOV * 0.5f;
				m_fYCullScale = 1.0f / CMath.Cos(fV);

				fV = fAngle * 0.5f;
				m_fXCullScale = 1.0f / CMath.Cos(fV);
			}
		}

		/// <summary>
		/// Tests only planes 0 to 3, so near and far are ignored. FromMatrix and
		/// Calculate2DCullScales must have been called first.
		/// </summary>
		public bool CircleInFrustum(ref S2DBoundingCircle rCircle, ref CXForm2D rXForm)
		{
			SMatrix2D	mtx = rXForm.m_mtxWorld;
			SVector     vec;
			vec = new SVector();
			// Row-vector convention: m20 and m21 carry the translation.
			vec.fX = mtx.m00 * rCircle.vPos.fX + mtx.m10 * rCircle.vPos.fY + mtx.m20;
			vec.fY = mtx.m01 * rCircle.vPos.fX + mtx.m11 * rCircle.vPos.fY + mtx.m21;
			vec.fZ = rXForm.m_fWorldZ;
			// A w of 1 lets each plane's fW offset apply.
			vec.fW = 1.0f;

			/* 
			 * Check horizontal and vertical distances separately, as they can scale differently (rectangular screen etc).
			 */
			float	fPlane0Dist;
			float	fPlane1Dist;
			float	fPlane2Dist;
			float	fPlane3Dist;

			float	d;
			float	fScale;
			float	fWorldVRadius;
			float	fWorldHRadius;

			fPlane0Dist = m_aPlanes[0].Dot4(vec);
			fPlane1Dist = m_aPlanes[1].Dot4(vec);
			fPlane2Dist = m_aPlanes[2].Dot4(vec);
			fPlane3Dist = m_aPlanes[3].Dot4(vec);

			// Keeps the nearer plane of each pair, stretched by that axis's cull scale.
			fWorldHRadius = CMath.Min(fPlane0Dist, fPlane1Dist) * m_fXCullScale;
			fWorldVRadius = CMath.Min(fPlane2Dist, fPlane3Dist) * m_fYCullScale;

			// Closest approach to any of the four planes (negated)
			d = -CMath.Min(fWorldHRadius, fWorldVRadius);
			// Negative only when all four scaled distances are positive.
			if (d < 0f)
			{
				// Sphere center is inside frustum
				return true;
			}

			/* 
			 * Max vertical and horizontal stretch of bounding sphere from scaling by the world transform.
			 * Store the larger one of these in fScale. The scale along specific axes of the final model can then be obtained by scaling
			 * the unit scaling by the radius.
			 */
			fScale = CMath.Max(CMath.FAbs(mtx.m00) + CMath.FAbs(mtx.m10), CMath.FAbs(mtx.m01) + CMath.FAbs(mtx.m11));
			// The sum of absolute entries is never smaller than the true stretch, so exceeding it
			// is a certain miss. For scale 2 rotated 45 degrees, this bound is about 2.83.
			if (d > (fScale * rCircle.fRadius))
			{
				// Sphere doesn't overlap this plane
				return false;
			}

			/* 
			 * Get max stretch of sphere in any axis (found by taking the square root of the larger sum of squares of the
			 * matrix axis components).
			 */
			fScale = CMath.Sqrt(CMath.Max((mtx.m00 * mtx.m00 + mtx.m10 * mtx.m10 ), (mtx.m01 * mtx.m01 + mtx.m11 * mtx.m11)));
			// The tighter bound: 2.0 for that same matrix, so it rejects circles the first test
			// let through.
			if (d > (fScale * rCircle.fRadius))
			{
				// Sphere doesn't overlap this plane
				return false;
			}

			// Anything not rejected counts as visible.
			return true;
		}

		/// <summary>
		/// An array of structs, all zero until FromMatrix fills it.
		/// </summary>
		public SVector[] m_aPlanes = new SVector[6];
	}
}
