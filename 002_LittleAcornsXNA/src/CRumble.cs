/*
 * Exposes rumble control as two static calls, Start taking a duration in milliseconds and Stop.
 */
namespace LittleAcornsXNA
{
    class CRumble
    {
        public static void Start(int milliseconds)
        {
        }

        public static void Stop()
        {
        }
    }
}
