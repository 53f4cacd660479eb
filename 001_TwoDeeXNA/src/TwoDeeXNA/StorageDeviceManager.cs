using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace TwoDeeXNA
{
    /// <summary>
    /// Holds the storage device that save data goes to. PromptForDevice asks for one; the selector
    /// is shown in the next Update and answers on a later GamerServicesDispatcher.Update, raising
    /// DeviceSelected or DeviceSelectorCanceled. DeviceDisconnected is raised when the held device
    /// stops being connected.
    /// </summary>
    public class StorageDeviceManager : GameComponent
    {
        private static StorageDeviceManager s_DeviceManager;

        private StorageDevice m_Device;
        private int m_iSizeInBytes;
        private bool m_bPromptRequested;
        private bool m_bSelectorShowing;

        public event EventHandler DeviceSelected;
        public event EventHandler<StorageDeviceEventArgs> DeviceSelectorCanceled;
        public event EventHandler<StorageDeviceEventArgs> DeviceDisconnected;

        /// <summary>
        /// iSizeInBytes is the space the save data needs, passed on to the selector.
        /// </summary>
        public StorageDeviceManager(Game game, int iSizeInBytes)
            : base(game)
        {
            m_iSizeInBytes = iSizeInBytes;
            s_DeviceManager = this;
        }

        public static StorageDeviceManager DeviceManager
        {
            get { return s_DeviceManager; }
        }

        public StorageDevice Device
        {
            get { return m_Device; }
        }

        public PlayerIndex PlayerToPrompt { get; set; }

        public void PromptForDevice()
        {
            m_bPromptRequested = true;
        }

        public void ClearDevice()
        {
            m_Device = null;
        }

        public override void Update(GameTime gameTime)
        {
            if (m_Device != null && !m_Device.IsConnected)
            {
                m_Device = null;
                if (DeviceDisconnected != null)
                {
                    DeviceDisconnected(this, new StorageDeviceEventArgs());
                }
            }

            if (m_bPromptRequested && !m_bSelectorShowing)
            {
                m_bPromptRequested = false;
                m_bSelectorShowing = true;
                StorageDevice.BeginShowSelector(PlayerToPrompt, m_iSizeInBytes, 0, new AsyncCallback(SelectorCallback), null);
            }

            base.Update(gameTime);
        }

        private void SelectorCallback(IAsyncResult result)
        {
            m_bSelectorShowing = false;
            m_Device = StorageDevice.EndShowSelector(result);

            if (m_Device != null)
            {
                if (DeviceSelected != null)
                {
                    DeviceSelected(this, EventArgs.Empty);
                }
            }
            else if (DeviceSelectorCanceled != null)
            {
                DeviceSelectorCanceled(this, new StorageDeviceEventArgs());
            }
        }
    }
}
