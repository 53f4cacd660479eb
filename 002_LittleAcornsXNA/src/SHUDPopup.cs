/*
 * Holds a HUD popup's text ID, its localised text looked up once at construction, a colour choice
 * and a sparkles flag.
 */
using Microsoft.Xna.Framework;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
	public struct SHUDPopup
	{
		public string strTextID;
		public string strText;
		public EUIColour eColour;
		public bool bSparkles;

		public SHUDPopup( string strTextID, EUIColour eColour, bool bSparkles )
		{
			this.strTextID = strTextID;
			this.strText = CLocaliser.GetString( strTextID );
			this.eColour = eColour;
			this.bSparkles = bSparkles;
		}
	}
}
