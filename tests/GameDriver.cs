using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using LittleAcornsXNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TwoDeeXNA;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    [CollectionDefinition("Game")]
    public class GameCollection { }

    /// <summary>
    /// One real game per test process: the real Main, stepped by RunOneFrame, with keys held by
    /// writing MonoGame's keyboard list (no SDL events are pumped) and saves in a temp folder.
    /// </summary>
    public static class GameDriver
    {
        static Main s_Game;
        // The SDL platform hands its key list to Keyboard when the game is created.
        static List<Keys> s_Keys => (List<Keys>)typeof(Keyboard)
            .GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        public static string SaveFolder { get; private set; }

        public static Main Game
        {
            get
            {
                if (s_Game == null) Start();
                return s_Game;
            }
        }

        public static CGame G => Main.s_MainGameShared.m_AcornsGame;
        public static CUI UI => G.GetUI();

        static void Start()
        {
            SaveFolder = Path.Combine(Path.GetTempPath(), "la_tests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(SaveFolder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", SaveFolder);
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            s_Game = new Main();
            s_Game.RunOneFrame();
            SetActive(true);
        }

        /// <summary>Sets MonoGame's own focus flag (raising Activated/Deactivated as SDL would).</summary>
        public static void SetActive(bool bActive)
        {
            object platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s_Game);
            platform.GetType().GetProperty("IsActive").SetValue(platform, bActive);
        }

        public static void Frames(int n)
        {
            for (int i = 0; i < n; i++) Game.RunOneFrame();
        }

        /// <summary>Runs frames until the condition holds; fails after the cap.</summary>
        public static void Until(Func<bool> cond, string what, int maxFrames = 3000)
        {
            var g = Game;
            for (int i = 0; i < maxFrames; i++)
            {
                if (cond()) return;
                g.RunOneFrame();
            }
            Assert.Fail("timed out waiting for: " + what);
        }

        public static void Hold(Keys k) { if (!s_Keys.Contains(k)) s_Keys.Add(k); }
        public static void Release(Keys k) { s_Keys.Remove(k); }
        public static void ReleaseAll() { s_Keys.Clear(); }

        /// <summary>A press: held for a few frames, then released for a few.</summary>
        public static void Press(Keys k)
        {
            Hold(k); Frames(3); Release(k); Frames(3);
        }

        public static CUISystem Sys => (CUISystem)typeof(CUI)
            .GetField("m_pUISystem", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(UI);
        public static CUISystemScreen Screen => Sys.GetCurrentScreen();
        public static T ScreenOf<T>(EUIScreen s) where T : CUISystemScreen => (T)Sys.GetScreen((int)s);

        /// <summary>Reads a private field of one of the game's objects.</summary>
        public static T Field<T>(object o, string name) => (T)o.GetType()
            .GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).GetValue(o);

        public static bool On(EUIScreen s) => UI != null && UI.ScreenIsActive(s);
    }
}
