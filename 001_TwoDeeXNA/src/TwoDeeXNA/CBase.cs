using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace TwoDeeXNA
{
    /// <summary>
    /// The engine's hub: brings every engine part up and down, steps them each frame and answers
    /// what the game asks of the device it runs on (a desktop, through MonoGame).
    /// </summary>
    public static class CBase
    {
        public const int MAX_SOUND_CHANNELS = 16;

        private static MainGameSharedBase s_Game;
        private static float s_fTimeStep = 1.0f / 60.0f;
        private static bool s_bTimeStepReset = false;

        public static void PreInitialize()
        {
            s_fTimeStep = 1.0f / 60.0f;
        }

        public static void Initialize(MainGameSharedBase game, GraphicsDevice graphics, ContentManager content)
        {
            s_Game = game;

            CAssetManager.Initialize(content);
            CRender.Initialize(graphics);
            CSoundSystem.Initialize(content, MAX_SOUND_CHANNELS);
            CInput.Initialize();
            CLocaliser.LoadLocalisation(content, CultureInfo.CurrentCulture.Name);
        }

        /// <summary>
        /// After ResetTimeStep the next frame keeps the step it was given, so a long load does not
        /// come through as one huge step.
        /// </summary>
        public static void Update(float fTimeStep)
        {
            if (s_bTimeStepReset)
            {
                s_bTimeStepReset = false;
            }
            else
            {
                s_fTimeStep = fTimeStep;
            }

            CInput.Update();
            CSoundSystem.Update(s_fTimeStep);
            CRender.Update();
        }

        public static void BeginFrame()
        {
            CRender.Clear(Color.Black);
            CRender.BeginFrame();
        }

        public static void EndFrame()
        {
            CRender.EndFrame();
        }

        public static void Shutdown()
        {
            CSoundSystem.Shutdown();
            CInput.Shutdown();
            CAssetManager.Shutdown();
            CRender.Shutdown();
        }

        public static float GetTimeStep()
        {
            return s_fTimeStep;
        }

        public static void ResetTimeStep(float fTimeStep)
        {
            s_fTimeStep = fTimeStep;
            s_bTimeStepReset = true;
        }

        public static void YieldMS(int iMS)
        {
            Thread.Sleep(iMS);
        }

        public static EDeviceType GetDeviceType()
        {
            return EDeviceType.PC;
        }

        /// <summary>
        /// A desktop has the stats services (through the stand-in) and no video player, shop or
        /// console.
        /// </summary>
        public static bool FeatureSupported(EDeviceFeature eFeature)
        {
            return eFeature == EDeviceFeature.Stats;
        }

        public static float GetUIMipBias()
        {
            return 0.0f;
        }

        public static bool IsFocused()
        {
            return s_Game == null || s_Game.IsActive();
        }

        public static void RequestQuit()
        {
            s_Game.Exit();
        }

        /// <summary>
        /// The debug switch. It also unlocks content, so it stays off.
        /// </summary>
        public static bool ShowDebugOutput()
        {
            return false;
        }

        /// <summary>
        /// Hands the address to the desktop's opener.
        /// </summary>
        public static void OpenUrl(string szUrl)
        {
            try
            {
                Process.Start(new ProcessStartInfo(szUrl) { UseShellExecute = true });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// DesktopGL plays no video, so a video is over as soon as it is asked for.
        /// </summary>
        public static void PlayVideo(string szFileName)
        {
        }

        public static bool VideoFinished()
        {
            return true;
        }

        /// <summary>
        /// A desktop has no accelerometer.
        /// </summary>
        public static void StartAccelerometer()
        {
        }

        public static void StopAccelerometer()
        {
        }
    }
}
