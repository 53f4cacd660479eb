/*
 * Indexes the raccoon's frame table, and Count, six, sizes its sprite set.
 */
namespace LittleAcornsXNA
{
    public enum EConkerRaccoonSprite
    {
        Body,
        Tail,
        FrontArm,
        Arm,
        Eyes,
        BlinkEyes,

        Count
    }
}
