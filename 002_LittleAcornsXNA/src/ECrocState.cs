/*
 * Croc states are idle, opening, chomp and rising, numbered 0 to 3.
 */
namespace LittleAcornsXNA
{
    public enum ECrocState
    {
        Idle,
        Opening,
        Chomp,
        Rising
    }
}
