/*
 * HUD sprite pieces: buttons, panels, needle, tick overlay, a three-part boss meter, a heart and
 * five compass icons. Count equals seventeen.
 */
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public enum EHUDElement
    {
        ButtonArrow,
        ButtonJump,
        PanelTimer,
        PanelAcorns,
        PanelBabies,
        PanelFruit,
        Needle,
        TickOverlay,
        BossOMeterLeft,
        BossOMeterMid,
        BossOMeterRight,
        Heart,
        CompassArrow,
        CompassAcorn,
        CompassBaby,
        CompassFruit,
        CompassExit,

        Count
    }
}
