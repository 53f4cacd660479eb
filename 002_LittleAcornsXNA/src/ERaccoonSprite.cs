/*
 * The conker raccoon's six part names plus a peashooter; Count equals seven.
 */
namespace LittleAcornsXNA
{
    public enum ERaccoonSprite
    {
        Body,
        Tail,
        FrontArm,
        Arm,
        Eyes,
        BlinkEyes,
        Peashooter,
        Count
    }
}
