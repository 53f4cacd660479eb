/*
 * Event data carrying a single PromptForDevice flag that handlers can read and set.
 */
using System;

namespace TwoDeeXNA
{
    public class StorageDevicePromptEventArgs : EventArgs
    {
        public bool PromptForDevice { get; set; }
    }
}
