/*
 * Wraps System.Math and MathHelper as float helpers and adds easing curves and a random source.
 * The easing functions map a 0..1 progress value to a shaped output. Most of them clamp their
 * input, but RampUp does not. The random helpers go through RandomNumbers, which creates a single
 * shared Random on first use unless Seed is called first.
 */
using Microsoft.Xna.Framework;
using System;

namespace TwoDeeXNA
{
    public class CMath
    {
        public const float TWO_PI = MathHelper.TwoPi;
        public const float HALF_PI = MathHelper.PiOver2;
        public const float RADIANS_TO_DEGREES = 180.0f / MathHelper.Pi;

        public static float Max(float fA, float fB)
        {
            return fA > fB ? fA : fB;
        }

        public static float Min(float fA, float fB)
        {
            return fA<fB ? fA : fB;
        }

        public static int Max(int iA, int iB)
        {
            return iA > iB ? iA : iB;
        }

        public static int Min(int iA, int iB)
        {
            return iA < iB ? iA : iB;
        }

        /// <summary>
        /// The maximum is checked before the minimum. If fMin &gt; fMax, the result is fMin:
        /// Clamp(5, 10, 2) returns 10.
        /// </summary>
        public static float Clamp(float fValue, float fMin, float fMax)
        {
            float fRet = fValue;

            if (fValue > fMax)
            {
                fRet = fMax;
            }

            if (fValue < fMin)
            {
                fRet = fMin;
            }

            return fRet;
        }

        public static int Clamp(int iValue, int iMin, int iMax)
        {
            int iRet = iValue;

            if (iValue > iMax)
            {
                iRet = iMax;
            }

            if (iValue < iMin)
            {
                iRet = iMin;
            }

            return iRet;
        }
	
        /// <summary>
        /// The blend factor is clamped, so the result never passes either endpoint. For example,
        /// Lerp(10, 20, 1.5) returns 20 and Lerp(10, 20, 0.25) returns 12.5.
        /// </summary>
        public static float Lerp(float fSrc, float fDest, float fLerp)
        {
            float fClampedLerp = Clamp(fLerp, 0.0f, 1.0f);

            return (fSrc * (1.0f - fClampedLerp)) + (fDest * fClampedLerp);
        }

        public static float Sin(float fRadians)
        {
            return (float)Math.Sin((double)fRadians);
        }

        public static float Cos(float fRadians)
        {
            return (float)Math.Cos((double)fRadians);
        }

        public static float Tan( float fRadians )
        {
            return (float)Math.Tan( (double)fRadians );
        }

        public static float ASin(float fSin)
        {
            return (float)Math.Asin((double)fSin);
        }

        public static float ATan(float fSin)
        {
            return (float)Math.Atan((double)fSin);
        }

        public static float ATan2(float x, float y)
        {
            return (float)Math.Atan2((double)x, (double)y);
        }

        public static float ACos(float fCos)
        {
            return (float)Math.Acos((double)fCos);
        }
	
        public static float DegToRad(float fDegrees)
        {
            return MathHelper.ToRadians(fDegrees);
        }

        public static float RadToDeg(float fRadians)
        {
            return MathHelper.ToDegrees(fRadians);
        }

        public static float Pi()
        {
            return MathHelper.Pi;
        }

        public static float Sqrt(float fInput)
        {
            return (float)Math.Sqrt((double)fInput);
        }

        public static float FAbs(float fInput)
        {
            return Math.Abs(fInput);
        }

        /// <summary>
        /// Unclamped 1 - cos(x·π): 0 gives 0, 0.5 gives 1 and 1 gives 2, so the output spans 0..2
        /// over a 0..1 input.
        /// </summary>
        public static float RampUp(float fIn)
        {
            float x = fIn * Pi(); // 0..pi
	        return 1.0f - Cos(x);
        }

        /// <summary>
        /// A quarter sine wave: it rises fastest at 0 and flattens towards 1, giving 0→0 and 1→1.
        /// </summary>
        public static float EaseIn(float fIn)
        {
	        float fClamped = Clamp(fIn, 0, 1);
	        return Sin(fClamped * 0.5f * Pi());
        }

        /// <summary>
        /// Returns 3t² - 2t³, which has zero slope at both ends. For example, 0.5 gives 0.5 and
        /// 0.25 gives 0.15625.
        /// </summary>
        public static float SmoothStep(float fIn)
        {
	        float fClamped = Clamp(fIn, 0, 1);
	        return fClamped * fClamped * (3 - 2 * fClamped);
        }
	
        /// <summary>
        /// The sine runs past its peak at π/2 by 0.75 radians, then is divided by the value at the
        /// end so that 1 maps to 1. fFull = sin(π/2 + 0.75) = cos(0.75) ≈ 0.732. The curve
        /// therefore peaks near t ≈ 0.677 at about 1/0.732 ≈ 1.37, overshooting before settling
        /// back to 1.
        /// </summary>
        public static float BounceIn(float fIn)
        {
	        float fClamped = Clamp(fIn, 0, 1);
	        float fOutPhase = 0.75f;

	        float fFull = Sin(HALF_PI + fOutPhase);

	        return Sin(fClamped * (HALF_PI + fOutPhase)) / fFull;
        }

        /// <summary>
        /// Keeps the low 10 bits (0..1023) and divides by 1023, so both 0 and 1 can be returned in
        /// 1024 even steps. For example, 511 gives about 0.4995.
        /// </summary>
        public static float RandomFloat()
        {
	        int iVal = RandomNumbers.NextNumber() & 1023;
	        return (float)iVal * (1.0f/1023.0f);
        }

        public static int RandomInt()
        {
	        return RandomNumbers.NextNumber();
        }

        /// <summary>
        /// C# % keeps the sign of x, so FMod(-1, 3) is -1, not 2.
        /// </summary>
        public static float FMod(float x, float y)
        {
	        return (x % y);
        }

        public static float Ceil(float a)
        {
	        return (float)Math.Ceiling(a);
        }
    }

    /// <summary>
    /// Holds one shared Random. Any NextNumber call creates it if neither Seed overload has run
    /// yet.
    /// </summary>
    static class RandomNumbers
    {
        private static Random r;

        internal static int NextNumber()
        {
            if (r == null)
            {
                Seed();
            }

            return r.Next();
        }

        /// <summary>
        /// Returns 0..ceiling-1.
        /// </summary>
        internal static int NextNumber(int ceiling)
        {
            if (r == null)
            {
                Seed();
            }

            return r.Next(ceiling);
        }

        internal static void Seed()
        {
            r = new Random();
        }

        /// <summary>
        /// Replaces the generator, so the same seed repeats the same sequence from here on.
        /// </summary>
        internal static void Seed(int seed)
        {
            r = new Random(seed);
        }
    }
}
