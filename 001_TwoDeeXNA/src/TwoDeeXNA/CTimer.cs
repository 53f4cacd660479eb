namespace TwoDeeXNA
{
    /// <summary>
    /// Scales the frame's time step, which CBase keeps.
    /// </summary>
    public class CTimer
    {
        private static CTimer s_Instance = new CTimer();

        public static CTimer Instance()
        {
            return s_Instance;
        }

        /// <summary>
        /// The frame's time step times fScale: a rate per second turned into this frame's amount.
        /// </summary>
        public float GetUpdateTimeScaled(float fScale)
        {
            return CBase.GetTimeStep() * fScale;
        }
    }
}
