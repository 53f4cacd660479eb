/*
 * Event data carrying a StorageDeviceSelectorEventResponse value for storage-device selection
 * handlers.
 */
using System;

namespace TwoDeeXNA
{
    public class StorageDeviceEventArgs : EventArgs
    {
        public StorageDeviceSelectorEventResponse EventResponse { get; set; }
    }
}
