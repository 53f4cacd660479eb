/*
 * Plain data record for one purchasable item: display texts, an identifier, a bought flag and a
 * timed message.
 */
using TwoDeeXNA;
namespace LittleAcornsXNA
{
	class CPurchaseInfo
	{
		public string		szTitle;
		public string		szDesc;
		public string		szPrice;
		public EPeskyPurchase	eID;
		public bool			bPurchased;
		public float		fMessageTimer;
		public string		szMessage;
	}
}
