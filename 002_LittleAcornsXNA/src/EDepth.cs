namespace LittleAcornsXNA
{
    /// <summary>
    /// Depths in the 2D render buffer for the UI; lower values draw in front. The front end
    /// backdrop sits behind every screen, and the glow behind the swinging squirrel sits just
    /// behind the squirrel, which draws at 8.
    /// </summary>
    public enum EDepth
    {
        CurrentUI = 0,
        NearForeground = 10,
        UIBackground = 100
    }
}
