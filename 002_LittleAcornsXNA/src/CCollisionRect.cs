/*
 * Holds four float bounds, fX0, fX1, fY0 and fY1, zeroed on construction.
 */
using TwoDeeXNA;

namespace LittleAcornsXNA
{
	public class CCollisionRect
	{
		public CCollisionRect()
		{
			fX0 = fY0 = fX1 = fY1 = 0;
		}

		public float fX0;
		public float fX1;
		public float fY0;
		public float fY1;
	};
}
