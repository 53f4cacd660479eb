/*
 * Entity movement patterns, seven in all, from None through Pendulum.
 */
namespace LittleAcornsXNA
{
    public enum EEntityMotion
    {
        None,
        Linear,
        Sine,
        Orbit, 
        OneWay,
        Waypointed,
        Pendulum
    };
}
