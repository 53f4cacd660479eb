/*
 * UI colour roles for plain, title and HUD text; Count equals eight.
 */
namespace LittleAcornsXNA
{
    public enum EUIColour
    {
        PlainText,
        TitleText,
        SelectedText,
        GreyedText,

        HUDText,
        HUDText_Fruit,
        HUDText_Success,
        HUDWarning,

        Count
    }
}
