namespace LittleAcornsXNA
{
    /// <summary>
    /// Cells of the grapple point sprite sheet (64 by 64, left to right).
    /// </summary>
    public enum EEntitySprites
    {
        GrappleHole,
        GrappleGlow,

        NumGrapplePoints
    }
}
