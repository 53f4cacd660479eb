/*
 * Hosts the game in the XNA Game loop. The constructor sets a 1280×720 back buffer, windowed with
 * a visible mouse on PC and full-screen elsewhere, and registers a storage device component sized
 * to one serialised CSaveData. Shared game state lives in the static s_MainGameShared, which is
 * created in the constructor and receives the graphics device in Initialize. Each Update advances
 * CBase's clock, updates the game and then pumps gamer services. Each Draw renders the game
 * between CBase.BeginFrame and EndFrame. On exit, CFile and then CBase are shut down, and each
 * activation rechecks trial status.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using TwoDeeXNA;

namespace LittleAcornsXNA
{
	public class Main : Game
	{
        GraphicsDeviceManager m_GraphicsDeviceManager;
        /// <summary>
        /// Static, so other code can reach the shared game through Main. It exists from
        /// construction but is only initialised in Initialize.
        /// </summary>
        public static MainGameShared s_MainGameShared;
        SpriteBatch spriteBatch;
        StorageDeviceManager m_StorageDeviceManager;

        public Main()
        {
            Content.RootDirectory = "Content";

            s_MainGameShared = new MainGameShared();

            m_GraphicsDeviceManager = new GraphicsDeviceManager(this);
            m_GraphicsDeviceManager.PreferredBackBufferWidth = 1280;
            m_GraphicsDeviceManager.PreferredBackBufferHeight = 720;

            // CBase.PreInitialize runs before the device type is queried below and before the
            // storage setup.
            CBase.PreInitialize();
            CFile.s_TitleName = "Little Acorns";

            if (CBase.GetDeviceType() == EDeviceType.PC)
            {
                m_GraphicsDeviceManager.IsFullScreen = false;
                IsMouseVisible = true;
            }
            else
            {
                m_GraphicsDeviceManager.IsFullScreen = true;
            }
            // The handler below adjusts the presentation parameters whenever the device is about
            // to be created or reset.
            m_GraphicsDeviceManager.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(Graphics_PreparingDeviceSettings);

            m_GraphicsDeviceManager.SynchronizeWithVerticalRetrace = true;
            // TargetElapsedTime only paces Update when IsFixedTimeStep is true. With it false,
            // frames run as fast as vertical sync allows; 15000 ticks is 1.5 ms.
            IsFixedTimeStep = false;
            TargetElapsedTime = TimeSpan.FromTicks(15000);
            // Sleeps 10 ms per frame while the window is inactive.
            InactiveSleepTime = TimeSpan.FromSeconds(0.01);

            // The storage manager is given the byte length of a default CSaveData serialised by
            // CFile, so the reserved size follows that class's fields.
            byte[] savedata = CFile.ObjectToByteArray(new CSaveData());
            
            m_StorageDeviceManager = new StorageDeviceManager(this, savedata.Length);
            Components.Add(m_StorageDeviceManager);

            m_StorageDeviceManager.DeviceSelectorCanceled += new EventHandler<StorageDeviceEventArgs>(m_StorageDeviceManager_DeviceSelectorCanceled);
            m_StorageDeviceManager.DeviceDisconnected += new EventHandler<StorageDeviceEventArgs>(m_StorageDeviceManager_DeviceDisconnected);
            m_StorageDeviceManager.DeviceSelected += new EventHandler(m_StorageDeviceManager_DeviceSelected);

            Activated += new EventHandler<EventArgs>(_OnActivated);
        }

        private void m_StorageDeviceManager_DeviceSelected(object sender, EventArgs e)
        {
        }

        void m_StorageDeviceManager_DeviceDisconnected(object sender, StorageDeviceEventArgs e)
        {
            // If we lose our device, we can assume that no information currently in memory is legit, so
            // we'll delete the container and data
            CFile.ClearStorageContainer();
            StorageDeviceManager.DeviceManager.ClearDevice();

            e.EventResponse = StorageDeviceSelectorEventResponse.None;
        }

        /// <summary>
        /// Cancelling device selection is handled like a disconnect: the storage container and the
        /// device are both cleared.
        /// </summary>
        void m_StorageDeviceManager_DeviceSelectorCanceled(object sender, StorageDeviceEventArgs e)
        {
            CFile.ClearStorageContainer();
            StorageDeviceManager.DeviceManager.ClearDevice();

            e.EventResponse = StorageDeviceSelectorEventResponse.None;
        }

        private void Graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            // Requests one present per vertical refresh, a 32-bit colour back buffer and a 24-bit
            // depth buffer with 8 stencil bits. PlatformContents keeps each platform's default
            // handling of render target contents.
            e.GraphicsDeviceInformation.PresentationParameters.PresentationInterval = PresentInterval.One;
            e.GraphicsDeviceInformation.PresentationParameters.RenderTargetUsage = RenderTargetUsage.PlatformContents;
            e.GraphicsDeviceInformation.PresentationParameters.BackBufferFormat = SurfaceFormat.Color;
            e.GraphicsDeviceInformation.PresentationParameters.DepthStencilFormat = DepthFormat.Depth24Stencil8;
        }

		protected override void Initialize()
		{
            // The graphics device already exists when Initialize runs, and base.Initialize then
            // calls LoadContent, so the shared game is set up before content loading.
            s_MainGameShared.Initialize(this, m_GraphicsDeviceManager.GraphicsDevice, Content);

			base.Initialize();
		}

		protected override void LoadContent()
		{
            spriteBatch = new SpriteBatch(GraphicsDevice);
		}

		protected override void UnloadContent()
		{
		}

		protected override void Update(GameTime gameTime)
		{
            CBase.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
            s_MainGameShared.m_AcornsGame.Update();

            // Exceptions from the gamer services pump are swallowed, so base.Update still runs
            // this frame and updates components such as the storage manager.
            try
            {
                if (GamerServicesDispatcher.IsInitialized)
                {
                    GamerServicesDispatcher.Update();
                }
            }
            catch (Exception)
            {
            }

			base.Update(gameTime);
		}

		protected override void Draw(GameTime gameTime)
		{
            CBase.BeginFrame();

            s_MainGameShared.m_AcornsGame.Render();

            CBase.EndFrame();

			base.Draw(gameTime);
		}

        /// <summary>
        /// MonoGame's OnExiting and OnDeactivated raise the Exiting and Deactivated events, so the
        /// handlers below are hooked here rather than to the events: their base calls raise the
        /// events once, where hooked to the events they would raise them again and recurse.
        /// </summary>
        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            _OnExiting(sender, args);
        }

        protected override void OnDeactivated(object sender, EventArgs args)
        {
            _OnDeactivated(sender, args);
        }

        public void _OnExiting(object sender, ExitingEventArgs e)
        {
            // CFile is shut down before CBase, and then the base handler raises the Exiting event.
            CFile.Shutdown();
            CBase.Shutdown();

            base.OnExiting(sender, e);
        }

        public void _OnActivated(object sender, System.EventArgs e)
        {
            // Trial status is rechecked every time the window regains focus.
            s_MainGameShared.CheckTrial();
        }

        public void _OnDeactivated(object sender, System.EventArgs e)
        {
            base.OnDeactivated(sender, e);
        } 
    }
}
