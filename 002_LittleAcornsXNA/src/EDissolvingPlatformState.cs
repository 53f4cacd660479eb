/*
 * Dissolving platform states: active, shaking, falling, waiting and spawning.
 */
namespace LittleAcornsXNA
{
    public enum EDissolvingPlatformState
    {
        Active,
        Shaking,
        Falling,
        Waiting,
        Spawning,
    };
}
