/*
 * On-screen HUD buttons are left, right, jump and two pause buttons; Count is five.
 */
namespace LittleAcornsXNA
{
    public enum EHUDButton
    {
        Left,
        Right,
        Jump,
        PauseLeft,
        PauseRight,

        Count
    }
}
