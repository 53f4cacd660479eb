/*
 * Pickup states: active, collect effect, waiting for spawn and spawning.
 */
namespace LittleAcornsXNA
{
    public enum EPickupState
    {
        Active,
        CollectEffect,
        WaitingForSpawn,
        Spawning,
    };
}
