/*
 * Screen transition styles: block wipe, or fade to black, white or texture.
 */
namespace LittleAcornsXNA
{
    public enum ETransitionType
    {
        BlockWipe,
        FadeToBlack,
        FadeToWhite,
        FadeToTexture
    }
}
