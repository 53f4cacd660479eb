/*
 * A four-component float vector whose arithmetic mostly works on X, Y and Z and treats W
 * separately. Addition, subtraction and negation keep the left operand's W, scaling and division
 * reset W to 0, and the cross product sets it to 1. Dot3, magnitude and normalization ignore W.
 * Lerp, CatmullRom and ApproxEquals cover all four components, and ToARGB packs them into a 32-bit
 * colour.
 */
using System;
using Microsoft.Xna.Framework;

namespace TwoDeeXNA
{
    public struct SVector
    {
        public float fX;
        public float fY;
        public float fZ;
        public float fW;

        #region Operators

        /// <summary>Array operator, with limits.</summary>
        public float this[int key]
        {
            // Any index other than 0, 1 or 2, whether negative or too large, reads W; the setter
            // likewise writes W.
            get
            {
                if (key == 0) return fX;
                if (key == 1) return fY;
                if (key == 2) return fZ;
                return fW;
            }
            set
            {
                if (key == 0) fX = value;
                else if (key == 1) fY = value;
                else if (key == 2) fZ = value;
                else fW = value;
            }
        }

        /// <summary>Vector constructor.</summary>
        public SVector(float fX = 0.0f, float fY = 0.0f, float fZ = 0.0f, float fW = 0.0f) 
        { 
            this.fX = fX; 
            this.fY = fY; 
            this.fZ = fZ;
            this.fW = fW;
        }

        /// <summary>Copy constructor.</summary>
        public SVector(SVector xV) { fX = xV.fX; fY = xV.fY; fZ = xV.fZ; fW = xV.fW; }
     
        /// <summary>Vector negation operator.</summary>
        public static SVector operator -(SVector xV)
        {
            SVector xReturn = new SVector(-xV.fX, -xV.fY, -xV.fZ, xV.fW);
            return xReturn;
        }

        /// <summary>Vector addition operator.</summary>
        public static SVector operator +(SVector value, SVector xV)
        {
            SVector xReturn = new SVector(value.fX + xV.fX, value.fY + xV.fY, value.fZ + xV.fZ, value.fW);
            return xReturn;
        }

        /// <summary>Vector subtraction operator.</summary>
        public static SVector operator -(SVector value, SVector xV)
        {
            SVector xReturn = new SVector(value.fX - xV.fX, value.fY - xV.fY, value.fZ - xV.fZ, value.fW);
            return xReturn;
        }

        /// <summary>Vector scaling operator.</summary>
        public static SVector operator *(SVector value, float fValue)
        {
            SVector xReturn = new SVector { fX = value.fX * fValue, fY = value.fY * fValue, fZ = value.fZ * fValue };
            return xReturn;
        }

        /// <summary>Vector scaling operator.</summary>
        public static SVector operator /(SVector value1, float fValue)
        {
            // Division by zero follows float rules and gives infinities or NaN rather than an
            // exception.
            SVector xReturn = new SVector { fX = value1.fX / fValue, fY = value1.fY / fValue, fZ = value1.fZ / fValue };
            return xReturn;
        }
        
        ///<summary>Vector3 and matrix multiplication.</summary>
        public static SVector operator *(SVector value1, CMatrix xMtx)
        {
            return xMtx.PreTransform(value1);
        }
    
        #endregion
        #region Maths

        /// <summary>Approx equals component-wise comparison function.</summary>
        public bool ApproxEquals(SVector xV)
        {
            float fSmallestDif = 0.00001f; // no need to make more accurate than this
            // Each component must lie strictly within 0.00001 of this one; a difference of exactly
            // 0.00001 fails.
            return ((xV.fX > fX - fSmallestDif) && (xV.fX < fX + fSmallestDif) &&
                    (xV.fY > fY - fSmallestDif) && (xV.fY < fY + fSmallestDif) &&
                    (xV.fZ > fZ - fSmallestDif) && (xV.fZ < fZ + fSmallestDif) &&
                    (xV.fW > fW - fSmallestDif) && (xV.fW < fW + fSmallestDif));
        }
        
        /// <summary>Dot3 product.</summary>
        public float Dot3(SVector xV)
        {
            return (fX * xV.fX) + (fY * xV.fY) + (fZ * xV.fZ);
        }
        
        /// <summary>Dot4 product.</summary>
        public float Dot4(SVector xV)
        {
            return (fX * xV.fX) + (fY * xV.fY) + (fZ * xV.fZ) + (fW * xV.fW);
        }
        
        /// <summary>Cross product.</summary>
        public SVector CrossProduct(SVector xV)
        {
            SVector r = new SVector { fX = (fY * xV.fZ) - (fZ * xV.fY), fY = (fZ * xV.fX) - (fX * xV.fZ), fZ = (fX * xV.fY) - (fY * xV.fX), fW = 1.0f };
            return r;
        }

        /// <summary>Magnitude squared.</summary>
        public float MagnitudeSquared()
        {
            return (fX * fX) + (fY * fY) + (fZ * fZ);
        }

        /// <summary>Magnitude.</summary>
        public float Magnitude()
        {
            return CMath.Sqrt(MagnitudeSquared());
        }

        /// <summary>Normalization.</summary>
        public float Normalize()
        {
            //Convert vector to unit vector
            float fMag = Magnitude();

            //If magnitude is not zero, we can normalize
            if (fMag != 0.0f)
            {
                // Scales in place and returns the length from before scaling; a zero vector is
                // left as it is and 0 is returned, and W never changes.
                fX /= fMag;
                fY /= fMag;
                fZ /= fMag;
            }

            return fMag;
        }

        public SVector Lerp( SVector xTarget, float fLerp )
        {
            // Clamp fLerp.
            float fLerp2 = CMath.Clamp( fLerp, 0.0f, 1.0f );
            // fLerp is clamped to 0..1 first, so 1.5 returns the target and -0.2 returns this
            // vector.
            float fLerp1 = 1.0f - fLerp2;

            // Perform lerp.
            SVector vResult = new SVector( fX * fLerp1 + xTarget.fX * fLerp2,
                                           fY * fLerp1 + xTarget.fY * fLerp2,
                                           fZ * fLerp1 + xTarget.fZ * fLerp2,
                                           fW * fLerp1 + xTarget.fW * fLerp2 );
            return vResult;
        }

        /// <summary>
        /// Writes the Catmull-Rom spline point between p1 and p2 into this vector: s = 0 gives p1
        /// (a1 = 1, the others 0) and s = 1 gives p2 (a2 = 1). W always ends at 0, because every
        /// scaled term has W 0 and addition keeps the left operand's W.
        /// </summary>
        public void CatmullRom(SVector p0, SVector p1, SVector p2, SVector p3, float s)
        {
            float s2 = s * s;
            float s3 = s2 * s;

            float a0 = 0.5f * (-s3 + 2.0f * s2 - s);
            float a1 = 0.5f * (3.0f * s3 - 5.0f * s2 + 2.0f);
            float a2 = 0.5f * (-3.0f * s3 + 4.0f * s2 + s);
            float a3 = 0.5f * (s3 - s2);

            SVector vResult = p0 * a0 + p1 * a1 + p2 * a2 + p3 * a3;
            fX = vResult.fX;
            fY = vResult.fY;
            fZ = vResult.fZ;
            fW = vResult.fW;
        }

        public uint ToARGB()
        {
            // X goes in the lowest byte and W in the highest, each scaled by 255 from an expected
            // 0..1 range, so (1, 0, 0, 1) gives 0xFF0000FF. A product above 255 carries into the
            // next byte.
            return ( (uint) (fX * 255.0f) +
                    ((uint) (fY * 255.0f) << 8) +
                    ((uint) (fZ * 255.0f) << 16) +
                    ((uint) (fW * 255.0f) << 24) );
        }

        #endregion
    }
}
