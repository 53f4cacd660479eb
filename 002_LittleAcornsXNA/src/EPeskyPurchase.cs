/*
 * Purchasable items; Invalid is -1, outside 0 to Count-1.
 */
namespace LittleAcornsXNA
{
    public enum EPeskyPurchase
    {
        BigDirtyCheat,
        Costumes,

        Count,
        Invalid = -1
    }
}
