/*
 * Restore flags, each on its own bit, so any of them combine.
 */
using System;

namespace LittleAcornsXNA
{
    [Flags]
    public enum ERestoreFlag
    {
        None = 0,
        PauseOnResume = (1 << 0),
        Tombstoned = (1 << 4),
        InGame = (1 << 8),
        PlayedVid = (1 << 9),
    };
}
