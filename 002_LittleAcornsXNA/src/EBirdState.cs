/*
 * Bird behaviour states, four in all: patrol, chase, lob and retreat.
 */
namespace LittleAcornsXNA
{
    public enum EBirdState
    {
        Patrol,
        Chase,
        Lob,
        Retreat,
    }
}
