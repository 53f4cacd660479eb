/*
 * Bit flags for button text style, icons, extend directions, sound, special roles and tapping.
 * Each plain flag has its own bit, from 0 to 20, so any set can be combined.
 */
using System;

namespace LittleAcornsXNA
{
    [Flags]
    public enum EUIButtonFlags
    {
        SmallText = (1 << 0),
        YellowText = (1 << 1),
        GCIconLeft = (1 << 2),
        GCIconRight = (1 << 3),
        AcornIcon = (1 << 4),
        AnimBeforePress = (1 << 5),

        ExtendUp = (1 << 6),
        ExtendDown = (1 << 7),
        ExtendLeft = (1 << 8),
        ExtendRight = (1 << 9),
        /// <summary>
        /// ExtendUD is bits 6 and 7, value 192. The wider masks add Left (256) and Right (512), so
        /// ExtendUDLR is 960.
        /// </summary>
        ExtendUD = (ExtendUp | ExtendDown),
        ExtendUDL = (ExtendUp | ExtendDown | ExtendLeft),
        ExtendUDR = (ExtendUp | ExtendDown | ExtendRight),
        ExtendUDLR = (ExtendUp | ExtendDown | ExtendLeft | ExtendRight),

        // Sound
        NavigateSFX = (1 << 10),

        // Special handling
        BackButton = (1 << 11),
        DefaultButton = (1 << 12),

        // Shop
        BuyButton = (1 << 13),

        // Icons drawn beside the text
        Tick = (1 << 14),
        Cross = (1 << 15),
        Left = (1 << 16),
        Right = (1 << 17),

        NarrowButton = (1 << 18),
        // Also pressed by the pause key
        Select = (1 << 19),
        Tappable = (1 << 20),
    };
}
