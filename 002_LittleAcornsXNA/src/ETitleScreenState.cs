/*
 * Title screen states, five in all, from WaitForStart to Finish.
 */
namespace LittleAcornsXNA
{
    public enum ETitleScreenState
    {
        WaitForStart,
        WaitForSignIn,
        WaitForDevice,
        CoopWaitForSignIn,
        Finish,
    }
}
