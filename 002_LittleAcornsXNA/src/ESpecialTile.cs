/*
 * Special tile codes with fixed values that are not consecutive. The four entity control codes run
 * from 20 to 23.
 */
namespace LittleAcornsXNA
{
    public enum ESpecialTile
    {
        DissolvingPlatform = 5,
        DissolvingPlatformInvis = 4,
        DestructableBlock = 3,
        ToggleblockOff = 18,
        ToggleblockOn = 19,

        EntityControl_TurnAround = 20,
        EntityControl_JumpAlways = 21,
        EntityControl_JumpIfRight = 22,
        EntityControl_JumpIfLeft = 23,
    }
}
