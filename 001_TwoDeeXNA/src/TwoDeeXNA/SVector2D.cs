/*
 * A mutable two-float vector struct with arithmetic operators, distance, dot product, length,
 * normalization, interpolation and angle conversion. Operators return new values, while Normalize,
 * CopyFrom and CatmullRom change the vector in place. Since it is a struct, those in-place changes
 * persist only on a variable, not on a returned copy. Multiplying by an SMatrix2D delegates to
 * that matrix's PreTransform.
 */
using Microsoft.Xna.Framework;

namespace TwoDeeXNA {
	public struct SVector2D {
		public float fX;
		public float fY;

		public SVector2D( float fX, float fY ) {
			this.fX = fX;
			this.fY = fY;
		}

		public SVector2D( SVector2D xV ) {
			this.fX = xV.fX;
			this.fY = xV.fY;
		}

		/// <summary>
		/// Overwrites both fields and returns a copy of the updated struct.
		/// </summary>
		public SVector2D CopyFrom( SVector2D xV ) {
			this.fX = xV.fX;
			this.fY = xV.fY;
			return this;
		}

		public static SVector2D operator -( SVector2D xV ) {
			SVector2D xRV = new SVector2D( -xV.fX, -xV.fY );
			return xRV;
		}

		public static SVector2D operator +( SVector2D value, SVector2D xV ) {
			SVector2D xRV = new SVector2D( value.fX + xV.fX, value.fY + xV.fY );
			return xRV;
		}

		public static SVector2D operator -( SVector2D value, SVector2D xV ) {
			SVector2D xRV = new SVector2D( value.fX - xV.fX, value.fY - xV.fY );
			return xRV;
		}

		public static SVector2D operator *( SVector2D value, float fValue ) {
			SVector2D retVal = new SVector2D();
			retVal.fX = value.fX * fValue;
			retVal.fY = value.fY * fValue;
			return retVal;
		}

		/// <summary>
		/// Computes a component-wise product, not a dot product; Dot2 gives the scalar.
		/// </summary>
		public static SVector2D operator *( SVector2D value1, SVector2D value2 ) {
			SVector2D retVal = new SVector2D();
			retVal.fX = value1.fX * value2.fX;
			retVal.fY = value1.fY * value2.fY;
			return retVal;
		}

		public static SVector2D operator /( SVector2D value, float fValue ) {
			SVector2D retVal = new SVector2D();
			retVal.fX = value.fX / fValue;
			retVal.fY = value.fY / fValue;
			return retVal;
		}

		public static SVector2D operator *( SVector2D value, SMatrix2D xMtx ) {
			return xMtx.PreTransform( value );
		}

		static public float Distance( SVector2D value1, SVector2D value2 ) {
			float fDiffX = value1.fX - value2.fX;
			float fDiffY = value1.fY - value2.fY;
			float fSummation = fDiffX * fDiffX + fDiffY * fDiffY;
			return CMath.Sqrt( fSummation );
		}

		/// <summary>
		/// Each axis must differ by strictly less than 0.001, so 1.0005 against 1 passes and 1.002
		/// fails.
		/// </summary>
		public bool ApproxEquals( SVector2D xV ) {
			float fEpsilon = 0.001f;

			return ( xV.fX > fX - fEpsilon && xV.fX < fX + fEpsilon ) && ( xV.fY > fY - fEpsilon && xV.fY < fY + fEpsilon );
		}

		public float Dot2( SVector2D xV ) {
			return fX * xV.fX + fY * xV.fY;
		}

		public float MagnitudeSquared() {
			return fX * fX + fY * fY;
		}

		public float Magnitude() {
			return CMath.Sqrt( MagnitudeSquared() );
		}

		/// <summary>
		/// Returns the length from before normalizing. A zero vector is left as it is and 0 is
		/// returned, which avoids dividing by zero.
		/// </summary>
		public float Normalize() {
			float fMagnitude = Magnitude();
			if( fMagnitude != 0.0f ) {
				fX /= fMagnitude;
				fY /= fMagnitude;
			}
			return fMagnitude;
		}

		/// <summary>
		/// Clamps fLerp to [0, 1]: from (0,0) to (10,20), 0.25 gives (2.5, 5) and 1.5 gives the
		/// target.
		/// </summary>
		public SVector2D Lerp( SVector2D xTarget, float fLerp ) {
			float fClampLerp = CMath.Clamp( fLerp, 0.0f, 1.0f );
			float fInvClampLerp = 1.0f - fClampLerp;
			SVector2D retVal = new SVector2D( fX * fInvClampLerp + xTarget.fX * fClampLerp, fY * fInvClampLerp + xTarget.fY * fClampLerp );
			return retVal;
		}

		/// <summary>
		/// Without the clamp, 1.5 in that example extrapolates to (15, 30).
		/// </summary>
		public SVector2D LerpUnclamped( SVector2D xTarget, float fLerp ) {
			float fInvLerp = 1.0f - fLerp;
			SVector2D retVal = new SVector2D( fX * fInvLerp + xTarget.fX * fLerp, fY * fInvLerp + xTarget.fY * fLerp );
			return retVal;
		}

		/// <summary>
		/// Stores the point on the curve between p1 and p2 in this vector, ignoring its old value.
		/// s 0 gives weights (0,1,0,0) and so p1, while s 1 gives (0,0,1,0) and so p2.
		/// </summary>
		public void CatmullRom( SVector2D p0, SVector2D p1, SVector2D p2, SVector2D p3, float s ) {
			float s2 = s * s;
			float s3 = s2 * s;

			float q0 = 0.5f * ( -s3 + 2.0f * s2 - s );
			float q1 = 0.5f * ( 3.0f * s3 - 5.0f * s2 + 2.0f );
			float q2 = 0.5f * ( -3.0f * s3 + 4.0f * s2 + s );
			float q3 = 0.5f * ( s3 - s2 );

			SVector2D xResult = ( p0 * q0 + p1 * q1 + p2 * q2 + p3 * q3 );
			fX = xResult.fX;
			fY = xResult.fY;
		}

		static public SVector2D Max( ref SVector2D v1, ref SVector2D v2 ) {
			return new SVector2D( CMath.Max( v1.fX, v2.fX ), CMath.Max( v1.fY, v2.fY ) );
		}

		static public SVector2D Min( ref SVector2D v1, ref SVector2D v2 ) {
			return new SVector2D( CMath.Min( v1.fX, v2.fX ), CMath.Min( v1.fY, v2.fY ) );
		}

		/// <summary>
		/// Negates fY before the ATan2 call, then divides the result by TWO_PI and multiplies by
		/// 360 to get degrees.
		/// </summary>
		public float ToAngle() {
			return 360.0f * ( CMath.ATan2( fX, -fY ) / CMath.TWO_PI );
		}

	}//SVector2D
}
