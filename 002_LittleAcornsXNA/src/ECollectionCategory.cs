namespace LittleAcornsXNA
{
    /// <summary>
    /// Category column of the achievement table. The value is passed on as the achievement's icon,
    /// so it picks the frame that the achievement screen draws for an earned achievement (frames
    /// 3 and 4 there are the locked icon and the coin).
    /// </summary>
    public enum ECollectionCategory
    {
        Year1,
        Year2,
    };
}
