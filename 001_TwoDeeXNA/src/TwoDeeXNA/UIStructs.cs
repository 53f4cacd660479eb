/*
 * Screen lifecycle states that CUISystem reads each frame, and the activation kinds that
 * CUISystem.ActivateScreen handles.
 */
namespace TwoDeeXNA
{
    public enum EUIScreenState
    {
        Inactive,
        Entering,
        Active,
        Exiting,
        Finished
    }

    public enum EUIActivateType
    {
        InitialScreen,
        InitialScreenNoTransition,
        PushScreen,
        PushScreenNoTransition,
        PopScreen,
        PushWithoutActivate,
        PopFrom,
        Exit
    }
}
