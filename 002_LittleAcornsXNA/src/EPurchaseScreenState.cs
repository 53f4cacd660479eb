/*
 * Purchase screen states, from starting a query to purchasing or offline.
 */
namespace LittleAcornsXNA
{
    internal enum EPurchaseScreenState
    {
        StartQuery,
        Querying,
        Offline,
        DisplayPurchases,
        Purchasing
    }
}
