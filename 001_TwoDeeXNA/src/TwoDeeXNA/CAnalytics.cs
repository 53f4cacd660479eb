/*
 * Static analytics hooks whose bodies do nothing; GetPiracyState always returns 0.
 */
namespace TwoDeeXNA {
	public class CAnalytics
	{
		public static void Initialize(string szAPIKey)
		{
		}

		public static void LogEvent(string szEvent)
		{
		}

		public static void LogEventWithParam(string szEvent, string szParam, string szValue)
		{
		}

		public static int GetPiracyState()
		{
			int iState = 0;

			return iState;
		}
	}
}
