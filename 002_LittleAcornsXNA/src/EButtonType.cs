/*
 * Button sets for a dialog: OK with Cancel, or OK alone.
 */
namespace LittleAcornsXNA
{
    public enum EButtonType
    {
        OkCancel,
        Ok
    }
}
