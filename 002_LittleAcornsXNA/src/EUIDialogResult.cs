/*
 * Dialog results are OK 0, Cancel 1 and None 2.
 */
namespace LittleAcornsXNA
{
    public enum EUIDialogResult
    {
        OK,
        Cancel,
        None,
    }
}
