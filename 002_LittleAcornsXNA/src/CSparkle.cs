/*
 * Plain data holder for one sparkle: a position and two timers.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
	internal class CSparkle
	{
		public SVector2D vPos;
		public float fTimer;
		public float fDelay;
	}
}
