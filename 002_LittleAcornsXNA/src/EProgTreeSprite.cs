/*
 * Progress tree parts: base, edges, fill, dotted line, acorn, scroll bar and family icons. Count
 * equals thirteen.
 */
namespace LittleAcornsXNA
{
    public enum EProgTreeSprite
    {
        LowerBase,
        UpperBase,

        LeftEdge,
        RightEdge,

        BGFill,
        DottedLine,
    
        AcornTop,        

        ScrollBar,
        ScrollHandle,

        MrS,
        MrsS,
        BabyM,
        BabyF,

        Count
    }
}
