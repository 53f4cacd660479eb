/*
 * Emitter shapes; Circle is the only member, with value 0.
 */
namespace LittleAcornsXNA
{
    public enum EEmitterShape
    {
        Circle,
    };
}
