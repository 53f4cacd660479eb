/*
 * Stores a 4x4 float matrix for row vectors multiplied on the left, so rows 0 to 2 hold the right,
 * up and forward axes and row 3 holds the translation. The builders (identity, translation, scale,
 * rotation, projection, look-at) rewrite every element, so their result does not depend on what
 * was there before. Transforms and products read the element array directly. Inverse builds
 * cofactors from GetSubMatrix and Determinant3x3, while InverseUnscaled is a cheaper path for
 * rotation plus translation. Methods that overwrite the matrix while still reading it take a
 * snapshot copy first. ToXNAMatrix hands the result to XNA in the same layout.
 */
using System;
using Microsoft.Xna.Framework;

namespace TwoDeeXNA {
	public class CMatrix {
		/// <summary>
		/// The first index is the row and the second the column. The array starts as all zeros, so
		/// a matrix from the default constructor is the zero matrix until a setter runs.
		/// </summary>
		public float[,] m_afElts = new float[ 4, 4 ];

		public CMatrix( bool bSetIdentity = false ) {

            if ( bSetIdentity ) {
                SetIdentity();
            }
		}

		/// <summary>
		/// Copies element by element; Transpose and Inverse use it to snapshot the source before
		/// overwriting it.
		/// </summary>
		public CMatrix( CMatrix xMtx ) {
			for( int iC = 0; iC < 4; iC++ ) {
				for( int iR = 0; iR < 4; iR++ ) {
					m_afElts[ iC, iR ] = xMtx.m_afElts[ iC, iR ];
				}
			}
		}

		public CMatrix CopyFrom( ref CMatrix xV ) {
			for( int iC = 0; iC < 4; iC++ ) {
				for( int iR = 0; iR < 4; iR++ ) {
					m_afElts[ iC, iR ] = xV.m_afElts[ iC, iR ];
				}
			}
			return this;
		}

		/// <summary>
		/// Reads or writes a whole row as (fX, fY, fZ, fW). The getter builds a fresh SVector from
		/// the floats, so changing it afterwards does not touch the matrix.
		/// </summary>
		public SVector this[ int key ] {
			get { return new SVector( m_afElts[ key, 0 ], m_afElts[ key, 1 ], m_afElts[ key, 2 ], m_afElts[ key, 3 ] ); }
			set {
				m_afElts[ key, 0 ] = value.fX;
				m_afElts[ key, 1 ] = value.fY;
				m_afElts[ key, 2 ] = value.fZ;
				m_afElts[ key, 3 ] = value.fW;
			}
		}

		public void SetIdentity() {
			m_afElts[ 0, 0 ] = 1f;
			m_afElts[ 0, 1 ] = 0f;
			m_afElts[ 0, 2 ] = 0f;
			m_afElts[ 0, 3 ] = 0f;
			m_afElts[ 1, 0 ] = 0f;
			m_afElts[ 1, 1 ] = 1f;
			m_afElts[ 1, 2 ] = 0f;
			m_afElts[ 1, 3 ] = 0f;
			m_afElts[ 2, 0 ] = 0f;
			m_afElts[ 2, 1 ] = 0f;
			m_afElts[ 2, 2 ] = 1f;
			m_afElts[ 2, 3 ] = 0f;
			m_afElts[ 3, 0 ] = 0f;
			m_afElts[ 3, 1 ] = 0f;
			m_afElts[ 3, 2 ] = 0f;
			m_afElts[ 3, 3 ] = 1f;
		}

		/// <summary>
		/// Identity with xV's x, y and z in row 3, so PreTransform of a point with fW 1 adds xV.
		/// xV.fW is ignored.
		/// </summary>
		public void SetTranslation( SVector xV ) {
			m_afElts[ 0, 0 ] = 1f;
			m_afElts[ 0, 1 ] = 0f;
			m_afElts[ 0, 2 ] = 0f;
			m_afElts[ 0, 3 ] = 0f;
			m_afElts[ 1, 0 ] = 0f;
			m_afElts[ 1, 1 ] = 1f;
			m_afElts[ 1, 2 ] = 0f;
			m_afElts[ 1, 3 ] = 0f;
			m_afElts[ 2, 0 ] = 0f;
			m_afElts[ 2, 1 ] = 0f;
			m_afElts[ 2, 2 ] = 1f;
			m_afElts[ 2, 3 ] = 0f;
			m_afElts[ 3, 0 ] = xV.fX;
			m_afElts[ 3, 1 ] = xV.fY;
			m_afElts[ 3, 2 ] = xV.fZ;
			m_afElts[ 3, 3 ] = 1f;
		}

		public void SetScale( float fX, float fY, float fZ ) {
			m_afElts[ 0, 0 ] = fX;
			m_afElts[ 0, 1 ] = 0f;
			m_afElts[ 0, 2 ] = 0f;
			m_afElts[ 0, 3 ] = 0f;
			m_afElts[ 1, 0 ] = 0f;
			m_afElts[ 1, 1 ] = fY;
			m_afElts[ 1, 2 ] = 0f;
			m_afElts[ 1, 3 ] = 0f;
			m_afElts[ 2, 0 ] = 0f;
			m_afElts[ 2, 1 ] = 0f;
			m_afElts[ 2, 2 ] = fZ;
			m_afElts[ 2, 3 ] = 0f;
			m_afElts[ 3, 0 ] = 0f;
			m_afElts[ 3, 1 ] = 0f;
			m_afElts[ 3, 2 ] = 0f;
			m_afElts[ 3, 3 ] = 1f;
		}

		/// <summary>
		/// Like SetRotationY and SetRotationZ, it puts cos and sin into the rows of the other two
		/// axes and clears translation. For example, at pi/2, PreTransform turns (0,1,0) into
		/// (0,0,1).
		/// </summary>
		public void SetRotationX( float fRadians ) {

			float s = CMath.Sin( fRadians );
			float c = CMath.Cos( fRadians );

			m_afElts[ 0, 0 ] = 1f;
			m_afElts[ 0, 1 ] = 0f;
			m_afElts[ 0, 2 ] = 0f;
			m_afElts[ 0, 3 ] = 0f;
			m_afElts[ 1, 0 ] = 0f;
			m_afElts[ 1, 1 ] = c;
			m_afElts[ 1, 2 ] = s;
			m_afElts[ 1, 3 ] = 0f;
			m_afElts[ 2, 0 ] = 0f;
			m_afElts[ 2, 1 ] = -s;
			m_afElts[ 2, 2 ] = c;
			m_afElts[ 2, 3 ] = 0f;
			m_afElts[ 3, 0 ] = 0f;
			m_afElts[ 3, 1 ] = 0f;
			m_afElts[ 3, 2 ] = 0f;
			m_afElts[ 3, 3 ] = 1f;
		}

		public void SetRotationY( float fRadians ) {
			float s = CMath.Sin( fRadians );
			float c = CMath.Cos( fRadians );
			m_afElts[ 0, 0 ] = c;
			m_afElts[ 0, 1 ] = 0f;
			m_afElts[ 0, 2 ] = -s;
			m_afElts[ 0, 3 ] = 0f;
			m_afElts[ 1, 0 ] = 0f;
			m_afElts[ 1, 1 ] = 1f;
			m_afElts[ 1, 2 ] = 0f;
			m_afElts[ 1, 3 ] = 0f;
			m_afElts[ 2, 0 ] = s;
			m_afElts[ 2, 1 ] = 0f;
			m_afElts[ 2, 2 ] = c;
			m_afElts[ 2, 3 ] = 0f;
			m_afElts[ 3, 0 ] = 0f;
			m_afElts[ 3, 1 ] = 0f;
			m_afElts[ 3, 2 ] = 0f;
			m_afElts[ 3, 3 ] = 1f;
		}

		public void SetRotationZ( float fRadians ) {
			float s = CMath.Sin( fRadians );
			float c = CMath.Cos( fRadians );
			m_afElts[ 0, 0 ] = c;
			m_afElts[ 0, 1 ] = s;
			m_afElts[ 0, 2 ] = 0f;
			m_afElts[ 0, 3 ] = 0f;
			m_afElts[ 1, 0 ] = -s;
			m_afElts[ 1, 1 ] = c;
			m_afElts[ 1, 2 ] = 0f;
			m_afElts[ 1, 3 ] = 0f;
			m_afElts[ 2, 0 ] = 0f;
			m_afElts[ 2, 1 ] = 0f;
			m_afElts[ 2, 2 ] = 1f;
			m_afElts[ 2, 3 ] = 0f;
			m_afElts[ 3, 0 ] = 0f;
			m_afElts[ 3, 1 ] = 0f;
			m_afElts[ 3, 2 ] = 0f;
			m_afElts[ 3, 3 ] = 1f;
		}

		/// <summary>
		/// Builds an axis-angle rotation from cos, sin and t = 1 - cos, normalizing the axis first
		/// so its length does not matter. For example, axis (0,0,1) reproduces SetRotationZ: [0,1]
		/// = s, [1,0] = -s, [2,2] = t + c = 1.
		/// </summary>
		public void SetRotation( SVector xAxisIn, float fRadians ) {
			float s = CMath.Sin( fRadians );
			float c = CMath.Cos( fRadians );
			float t = 1f - c;
			SVector xAxis = xAxisIn;
			xAxis.Normalize();

			m_afElts[ 0, 0 ] = t * xAxis.fX * xAxis.fX + c;
			m_afElts[ 0, 1 ] = t * xAxis.fX * xAxis.fY + s * xAxis.fZ;
			m_afElts[ 0, 2 ] = t * xAxis.fX * xAxis.fZ - s * xAxis.fY;
			m_afElts[ 0, 3 ] = 0f;
			m_afElts[ 1, 0 ] = t * xAxis.fY * xAxis.fX - s * xAxis.fZ;
			m_afElts[ 1, 1 ] = t * xAxis.fY * xAxis.fY + c;
			m_afElts[ 1, 2 ] = t * xAxis.fY * xAxis.fZ + s * xAxis.fX;
			m_afElts[ 1, 3 ] = 0f;
			m_afElts[ 2, 0 ] = t * xAxis.fZ * xAxis.fX + s * xAxis.fY;
			m_afElts[ 2, 1 ] = t * xAxis.fZ * xAxis.fY - s * xAxis.fX;
			m_afElts[ 2, 2 ] = t * xAxis.fZ * xAxis.fZ + c;
			m_afElts[ 2, 3 ] = 0f;
			m_afElts[ 3, 0 ] = 0f;
			m_afElts[ 3, 1 ] = 0f;
			m_afElts[ 3, 2 ] = 0f;
			m_afElts[ 3, 3 ] = 1f;
		}

		public void Transpose() {
			// The snapshot is needed because writing [y, x] in place would overwrite entries that
			// later iterations still read.
			CMatrix xSelf = new CMatrix( this );
			
			for( int x = 0; x < 4; ++x ) {
				for( int y = 0; y < 4; ++y ) {
					m_afElts[ y, x ] = xSelf.m_afElts[ x, y ];
				}
			}
		}

		/// <summary>
		/// Transposes only rows and columns 0 to 2, leaving the translation row and the fourth
		/// column as they were.
		/// </summary>
		public void Transpose3x3() {
			CMatrix xSelf = new CMatrix( this );

			for (int x = 0; x < 3; ++x) {
				for (int y = 0; y < 3; ++y) {
					m_afElts[y, x] = xSelf.m_afElts[x, y];
				}
			}
		}

		/// <summary>
		/// Valid only when the upper 3x3 is a pure rotation: its inverse is then its transpose, and
		/// the new translation is minus the old one times that transpose. For scaled or sheared
		/// matrices use Inverse.
		/// </summary>
		public void InverseUnscaled() {
			// transpose upper 3x3 for rotation
			Transpose3x3();

			// Compute inverted translation
			SVector xTrans = GetTranslationVector();
			// Must run after Transpose3x3 so the translation is multiplied by the already
			// transposed rotation. fW passes through, and SetTranslationVector ignores it.
			xTrans = PreTransform3x3( xTrans );
			SetTranslationVector( -xTrans );
		}

		/// <summary>
		/// Copies the 3x3 minor left after removing row iRowSkip and column iColSkip into xDst's
		/// upper-left 3x3, leaving xDst's fourth row and column alone. For example, iColSkip 2
		/// reads source columns 0, 1 and 3.
		/// </summary>
		public void GetSubMatrix( ref CMatrix xDst, int iRowSkip, int iColSkip ) {
			for( int i = 0; i < 3; ++i ) {
				for( int j = 0; j < 3; ++j ) {
					xDst.m_afElts[ i, j ] = m_afElts[ i < iRowSkip ? i : i + 1, j < iColSkip ? j : j + 1 ];
				}
			}
		}

		/// <summary>
		/// Cofactor expansion along row 0: each element is multiplied by its minor's 3x3
		/// determinant, and fMult alternates the sign +, -, +, -.
		/// </summary>
		public float Determinant() {
			float fSummation;
			float fDeterminant = 0.0f;
			float fMult = 1.0f;

			CMatrix xSubMat = new CMatrix( false );

			for( int c = 0; c < 4; ++c ) {
				GetSubMatrix( ref xSubMat, 0, c );
				fSummation = xSubMat.Determinant3x3();
				fDeterminant += m_afElts[ 0, c ] * fSummation * fMult;
				fMult *= -1.0f;
			}
			return fDeterminant;
		}

		/// <summary>
		/// Reads only elements [0..2, 0..2], which is where GetSubMatrix writes the minor.
		/// </summary>
		public float Determinant3x3() {
			return m_afElts[ 0, 0 ] * ( m_afElts[ 1, 1 ] * m_afElts[ 2, 2 ] - m_afElts[ 2, 1 ] * m_afElts[ 1, 2 ] ) - m_afElts[ 0, 1 ] * ( m_afElts[ 1, 0 ] * m_afElts[ 2, 2 ] - m_afElts[ 2, 0 ] * m_afElts[ 1, 2 ] ) + m_afElts[ 0, 2 ] * ( m_afElts[ 1, 0 ] * m_afElts[ 2, 1 ] - m_afElts[ 2, 0 ] * m_afElts[ 1, 1 ] );
		}

		/// <summary>
		/// Returns false and leaves the matrix untouched when the determinant's absolute value is
		/// below 0.0005. Because this threshold is absolute, a uniform scale of 0.05 (determinant
		/// 0.000125) counts as singular. Otherwise it writes the adjugate divided by the
		/// determinant.
		/// </summary>
		public bool Inverse() {

			float fDeterminant = Determinant();
			if( CMath.FAbs( fDeterminant ) < 0.0005f ) {
				return false;// no inverse
			}

			CMatrix xSubMat = new CMatrix( false );
			CMatrix xSelf = new CMatrix( this );
			for( int r = 0; r < 4; ++r ) {
				for( int c = 0; c < 4; ++c ) {
					float fDet3x3;
					// Gives +1 when r + c is even and -1 when odd; for r 0, c 1 it is (1*2 - 1) *
					// -1 = -1.
					float fSign = (float)( ( r + c ) % 2 * 2 - 1 ) * -1.0f;

					// Minors come from the snapshot, since this matrix is overwritten as the loop
					// runs.
					xSelf.GetSubMatrix( ref xSubMat, r, c );

					fDet3x3 = xSubMat.Determinant3x3();
					// Writing to [c, r] instead of [r, c] transposes the cofactors, which yields
					// the adjugate.
					m_afElts[ c, r ] = fDet3x3 * fSign / fDeterminant;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns row 0 with fW forced to 1. The Set counterparts write only x, y and z and leave
		/// column 3 alone.
		/// </summary>
		public SVector GetRightVector() {
			return new SVector( m_afElts[ 0, 0 ], m_afElts[ 0, 1 ], m_afElts[ 0, 2 ], 1.0f );
		}

		public void SetRightVector( ref SVector v ) {
			m_afElts[ 0, 0 ] = v.fX;
			m_afElts[ 0, 1 ] = v.fY;
			m_afElts[ 0, 2 ] = v.fZ;
		}

		public SVector GetUpVector() {
			return new SVector( m_afElts[ 1, 0 ], m_afElts[ 1, 1 ], m_afElts[ 1, 2 ], 1.0f );
		}

		public void SetUpVector( ref SVector v ) {
			m_afElts[ 1, 0 ] = v.fX;
			m_afElts[ 1, 1 ] = v.fY;
			m_afElts[ 1, 2 ] = v.fZ;
		}

		public SVector GetForwardVector() {
			return new SVector( m_afElts[ 2, 0 ], m_afElts[ 2, 1 ], m_afElts[ 2, 2 ], 1.0f );
		}

		public void SetForwardVector( ref SVector v ) {
			m_afElts[ 2, 0 ] = v.fX;
			m_afElts[ 2, 1 ] = v.fY;
			m_afElts[ 2, 2 ] = v.fZ;
		}

		public SVector GetTranslationVector() {
			return new SVector( m_afElts[ 3, 0 ], m_afElts[ 3, 1 ], m_afElts[ 3, 2 ], 1.0f );
		}

		public void SetTranslationVector( SVector xV ) {
			m_afElts[ 3, 0 ] = xV.fX;
			m_afElts[ 3, 1 ] = xV.fY;
			m_afElts[ 3, 2 ] = xV.fZ;
		}

		public static CMatrix operator *( CMatrix value1, CMatrix value2 ) {
			return value1.Multiply( value2 );
		}

		/// <summary>
		/// Returns this times xMat as a new matrix. With row vectors, PreTransform by the result
		/// applies this matrix first and then xMat.
		/// </summary>
		public CMatrix Multiply( CMatrix xMat ) {
			CMatrix retVal = new CMatrix( false );
			for( int i = 0; i < 4; ++i ) {
				for( int j = 0; j < 4; ++j ) {
					retVal.m_afElts[ i, j ] = 0.0f;
					for( int k = 0; k < 4; ++k ) {
						retVal.m_afElts[ i, j ] += m_afElts[ i, k ] * xMat.m_afElts[ k, j ];
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// Writes xMatA times xMatB into this without allocating. This must not be the same object
		/// as either operand, because its entries are zeroed and summed while the product still
		/// reads them.
		/// </summary>
		public void MultiplyFrom( ref CMatrix xMatA, ref CMatrix xMatB ) {
			for( int i = 0; i < 4; ++i ) {
				for( int j = 0; j < 4; ++j ) {
					m_afElts[ i, j ] = 0.0f;
					for( int k = 0; k < 4; ++k ) {
						m_afElts[ i, j ] += xMatA.m_afElts[ i, k ] * xMatB.m_afElts[ k, j ];
					}
				}
			}
		}

		/// <summary>
		/// Starts from a copy of this, so the fourth row and column keep this matrix's values and
		/// only the upper 3x3 becomes the product.
		/// </summary>
		public CMatrix Multiply3x3( CMatrix xMat ) {
			CMatrix retVal = new CMatrix( this );
			for (int i = 0; i < 3; ++i) {
				for (int j = 0; j < 3; ++j) {
					retVal.m_afElts[i, j] = 0.0f;
					for (int k = 0; k < 3; ++k) {
						retVal.m_afElts[i, j] += m_afElts[i, k] * xMat.m_afElts[k, j];
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// Multiplies the row vector by the matrix on all four components: with fW 1 the
		/// translation row is added, and with fW 0 it is not.
		/// </summary>
		public SVector PreTransform( SVector xIn ) {
			return new SVector(
				xIn.fX * m_afElts[ 0, 0 ] + xIn.fY * m_afElts[ 1, 0 ] + xIn.fZ * m_afElts[ 2, 0 ] + xIn.fW * m_afElts[ 3, 0 ],
				xIn.fX * m_afElts[ 0, 1 ] + xIn.fY * m_afElts[ 1, 1 ] + xIn.fZ * m_afElts[ 2, 1 ] + xIn.fW * m_afElts[ 3, 1 ],
				xIn.fX * m_afElts[ 0, 2 ] + xIn.fY * m_afElts[ 1, 2 ] + xIn.fZ * m_afElts[ 2, 2 ] + xIn.fW * m_afElts[ 3, 2 ],
				xIn.fX * m_afElts[ 0, 3 ] + xIn.fY * m_afElts[ 1, 3 ] + xIn.fZ * m_afElts[ 2, 3 ] + xIn.fW * m_afElts[ 3, 3 ] 
			);
		}

		/// <summary>
		/// Applies only the upper 3x3, ignoring translation and the fourth column and returning fW
		/// unchanged; InverseUnscaled uses it to rotate the translation.
		/// </summary>
		public SVector PreTransform3x3( SVector xIn ) {
			return new SVector(
			xIn.fX * m_afElts[ 0, 0 ] + xIn.fY * m_afElts[ 1, 0 ] + xIn.fZ * m_afElts[ 2, 0 ],
			xIn.fX * m_afElts[ 0, 1 ] + xIn.fY * m_afElts[ 1, 1 ] + xIn.fZ * m_afElts[ 2, 1 ],
			xIn.fX * m_afElts[ 0, 2 ] + xIn.fY * m_afElts[ 1, 2 ] + xIn.fZ * m_afElts[ 2, 2 ],
			xIn.fW
			);
		}

		/// <summary>
		/// Like PreTransform but skips the fourth column, so fW passes through instead of being
		/// recomputed. With fW 1 it adds row 3 to the rotated point.
		/// </summary>
		public SVector PreTransform3x4( SVector xIn ) {
			return new SVector(
				xIn.fX * m_afElts[ 0, 0 ] + xIn.fY * m_afElts[ 1, 0 ] + xIn.fZ * m_afElts[ 2, 0 ] + xIn.fW * m_afElts[ 3, 0 ],
				xIn.fX * m_afElts[ 0, 1 ] + xIn.fY * m_afElts[ 1, 1 ] + xIn.fZ * m_afElts[ 2, 1 ] + xIn.fW * m_afElts[ 3, 1 ],
				xIn.fX * m_afElts[ 0, 2 ] + xIn.fY * m_afElts[ 1, 2 ] + xIn.fZ * m_afElts[ 2, 2 ] + xIn.fW * m_afElts[ 3, 2 ],
				xIn.fW
			);
		}

		/// <summary>
		/// Treats the vector as a column, which equals PreTransform3x3 with the transposed 3x3; for
		/// a pure rotation that is the inverse rotation.
		/// </summary>
		public SVector PostTransform3x3( SVector xIn ) {
			return new SVector(
				xIn.fX * m_afElts[ 0, 0 ] + xIn.fY * m_afElts[ 0, 1 ] + xIn.fZ * m_afElts[ 0, 2 ],
				xIn.fX * m_afElts[ 1, 0 ] + xIn.fY * m_afElts[ 1, 1 ] + xIn.fZ * m_afElts[ 1, 2 ],
				xIn.fX * m_afElts[ 2, 0 ] + xIn.fY * m_afElts[ 2, 1 ] + xIn.fZ * m_afElts[ 2, 2 ], 
				xIn.fW
			);
		}

		/// <summary>
		/// After the divide by w = z, depth maps fZNear to 0 and fZFar to 1. For example, near 1
		/// and far 101 give fUSigma 1.01 and offset -1.01, so z 1 yields 0 and z 101 yields 101 /
		/// 101 = 1.
		/// </summary>
		public void SetPerspectiveMatrixLH( float fFoV, float fAspect, float fZNear, float fZFar ) {
			SetIdentity();
			// The cotangent of half the field of view; fXScale is fAspect times it.
			float fYScale = CMath.Cos( fFoV * 0.5f ) / CMath.Sin( fFoV * 0.5f );
			float fXScale = fAspect * fYScale;
			float fUSigma = fZFar / ( fZFar - fZNear );

			m_afElts[ 0, 0 ] = fXScale;
			m_afElts[ 1, 1 ] = fYScale;
			m_afElts[ 2, 2 ] = fUSigma;
			m_afElts[ 3, 2 ] = -fZNear * fUSigma;

			m_afElts[ 2, 3 ] = 1.0f;
			m_afElts[ 3, 3 ] = 0.0f;
		}

		/// <summary>
		/// The camera looks down -z: w = -z, and depth maps z = -fZNear to 0 and z = -fZFar to 1.
		/// With bHorizFoV set, fFoV fixes the x scale and y is that divided by fAspect.
		/// </summary>
		public void SetPerspectiveMatrixRH( float fFoV, float fAspect, float fZNear, float fZFar, bool bHorizFoV = false ) {
			SetIdentity();
			float fXScale;
			float fYScale;
			if( !bHorizFoV ) {
				fYScale = CMath.Cos( fFoV * 0.5f ) / CMath.Sin( fFoV * 0.5f );
				fXScale = fAspect * fYScale;
			} else {
				fXScale = CMath.Cos( fFoV * 0.5f ) / CMath.Sin( fFoV * 0.5f );
				fYScale = fXScale / fAspect;
			}
			float fUSigma = fZFar / ( fZNear - fZFar );

			m_afElts[ 0, 0 ] = fXScale;
			m_afElts[ 1, 1 ] = fYScale;
			m_afElts[ 2, 2 ] = fUSigma;
			m_afElts[ 3, 2 ] = fZNear * fUSigma;

			m_afElts[ 2, 3 ] = -1.0f;
			m_afElts[ 3, 3 ] = 0.0f;
		}

		/// <summary>
		/// Maps x from -fWidth/2..fWidth/2 to -1..1, and y likewise by fHeight. z' = (z - fZNear) /
		/// (fZFar - fZNear) maps near to 0 and far to 1, and w stays 1 from SetIdentity.
		/// </summary>
		public void SetOrthoMatrix( float fWidth, float fHeight, float fZNear, float fZFar ) {
			SetIdentity();

			m_afElts[ 0, 0 ] = 2.0f / fWidth;

			m_afElts[ 1, 1 ] = 2.0f / fHeight;

			m_afElts[ 2, 2 ] = 1.0f / ( fZFar - fZNear );

			m_afElts[ 3, 2 ] = fZNear / ( fZNear - fZFar );
		}

		/// <summary>
		/// Writes the right, up and forward axes into columns through the row writes, and puts
		/// minus their dot products with xFrom in row 3, so PreTransform maps xFrom to the origin.
		/// If xUp is parallel to the view direction, the right axis becomes zero.
		/// </summary>
		public void SetLookAtMatrixLH( SVector xFrom, SVector xAt, SVector xUp ) {
			SVector xVD = xAt - xFrom;
			xVD.Normalize();

			SVector xVR = xUp.CrossProduct( xVD );
			SVector xVU = xVD.CrossProduct( xVR );

			this[ 0 ] = new SVector( xVR.fX, xVU.fX, xVD.fX, 0.0f );
			this[ 1 ] = new SVector( xVR.fY, xVU.fY, xVD.fY, 0.0f );
			this[ 2 ] = new SVector( xVR.fZ, xVU.fZ, xVD.fZ, 0.0f );
			this[ 3 ] = new SVector( -xVR.Dot3( xFrom ), -xVU.Dot3( xFrom ), -xVD.Dot3( xFrom ), 1.0f );
		}

		public void SetLookAtMatrixRH( SVector xFrom, SVector xAt,  SVector xUp ) {
			// Same as the LH version except forward points from xAt back to xFrom, so a point
			// ahead of the camera lands on -z.
			SVector xVD = xFrom - xAt;
			xVD.Normalize();

			SVector xVR = xUp.CrossProduct( xVD );
			SVector xVU = xVD.CrossProduct( xVR );

			this[ 0 ] = new SVector( xVR.fX, xVU.fX, xVD.fX, 0.0f );
			this[ 1 ] = new SVector( xVR.fY, xVU.fY, xVD.fY, 0.0f );
			this[ 2 ] = new SVector( xVR.fZ, xVU.fZ, xVD.fZ, 0.0f );
			this[ 3 ] = new SVector( -xVR.Dot3( xFrom ), -xVU.Dot3( xFrom ), -xVD.Dot3( xFrom ), 1.0f );
		}

		public float GLMtx() {
			return m_afElts[0,0];
		}

		/// <summary>
		/// Copies element [r, c] to M(r+1)(c+1) with no transpose. XNA also keeps translation in
		/// M41 to M43, so the layouts match.
		/// </summary>
		public void ToXNAMatrix( ref Microsoft.Xna.Framework.Matrix mXNA ) {
			mXNA.M11 = m_afElts[0,0];
			mXNA.M12 = m_afElts[0,1];
			mXNA.M13 = m_afElts[0,2];
			mXNA.M14 = m_afElts[0,3];

			mXNA.M21 = m_afElts[1,0];
			mXNA.M22 = m_afElts[1,1];
			mXNA.M23 = m_afElts[1,2];
			mXNA.M24 = m_afElts[1,3];

			mXNA.M31 = m_afElts[2,0];
			mXNA.M32 = m_afElts[2,1];
			mXNA.M33 = m_afElts[2,2];
			mXNA.M34 = m_afElts[2,3];

			mXNA.M41 = m_afElts[3,0];
			mXNA.M42 = m_afElts[3,1];
			mXNA.M43 = m_afElts[3,2];
			mXNA.M44 = m_afElts[3,3];
		}
	}//CMatrix
}
