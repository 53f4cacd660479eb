/*
 * Screen fade phases: inactive, fading out, faded out and fading in.
 */
namespace LittleAcornsXNA
{
    public enum EFadeState
    {
        Inactive,
        FadingOut,
        FadedOut,
        FadingIn,
    };
}
