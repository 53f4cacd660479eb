/*
 * Enumerations that describe the running device: optional features, platform, hardware class and a
 * piracy status. EDeviceFeature.Count equals the six features listed before it.
 */
using System;

namespace TwoDeeXNA
{
    public enum EDeviceFeature
    {
        Video,
        Stats,
        IAPs,
        Analytics,
        ThirtyFPSCap,
        Xbox_Console,

        Count
    }

    public enum EDevicePlatform
    {
        IOS,
        Android,
        PC,
        XNA,
        Unknown
    }

    public enum EDeviceType
    {
        PC,
        SDPhone,
        HDPhone,
        Tablet,
        Console,
        Mac
    }

    public enum EPiracy
    {
        None,
        Jailbroken,
        Cracked
    }
}
