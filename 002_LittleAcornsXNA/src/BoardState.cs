/*
 * Names six board states, from Init and Request to Display or Error.
 */
namespace LittleAcornsXNA
{
    public enum BoardState
    {
        Init,
        Request,
        Waiting,
        ReceiveData,
        Display,
        Error
    }
}
