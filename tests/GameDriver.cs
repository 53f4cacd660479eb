using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using LittleAcornsXNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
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
            object platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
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
            Assert.Fail("timed out waiting for: " + what + "; " + Describe());
        }


        public static string Describe() => $"state={G.GetGameState()} screen={Screen?.GetType().Name}/{Screen?.GetState()} " +
            $"exit={UI?.GetExitCode()} fading={G.IsFading()} level={Data?.GetCurrentLevel()}";

        public static CGameData Data => G.GetGameData();
        public static CPlayerEntity Player => G.GetEntityManager().GetPlayer();
        public static object CurrentButton => Field<object>(UI, "m_CurrentButton");
        public static bool Settled => !G.IsFading() && Screen is CUIScreen s && s.CanAcceptInput();
        static ETitleScreenState TitleState => Field<ETitleScreenState>(ScreenOf<CTitleScreen>(EUIScreen.Title), "m_eState");

        /// <summary>Trial or full: the stand-in's answer changes, then the window regains focus,
        /// where the game checks it again (Main._OnActivated).</summary>
        public static void SetFullVersion(bool bFull)
        {
            Guide.IsTrialMode = !bFull;
            SetActive(false);
            SetActive(true);
        }

        /// <summary>Back to the title menu (signed in, save loaded) from wherever a test left the
        /// game, through the exits the screens themselves use.</summary>
        public static void ToTitleMenu()
        {
            Game.RunOneFrame();
            ReleaseAll();
            Until(() =>
            {
                var st = G.GetGameState();
                if (UI == null || G.IsFading()) return false;
                if (st == CGame.EGameState.InGame) { Press(Keys.Escape); return false; }
                if (!Settled) return false;
                if (st != CGame.EGameState.FrontEnd)
                {
                    UI.SetProgressTreeFromFE(true);
                    UI.SetExitCode(EUIExitCode.QuitToTitleScreen);
                    UI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
                    return false;
                }
                if (!On(EUIScreen.Title)) { UI.ActivateScreen(EUIScreen.Title, EUIActivateType.InitialScreen); return false; }
                if (TitleState == ETitleScreenState.WaitForStart) { Press(Keys.Enter); return false; }
                return TitleState == ETitleScreenState.Finish;
            }, "title menu", 6000);
            Frames(2);
        }

        /// <summary>Presses a key until the given button of the current screen is selected.</summary>
        public static void NavTo(object button, Keys key)
        {
            for (int i = 0; i < 4 && CurrentButton != button; i++) Press(key);
            Assert.Same(button, CurrentButton);
        }

        /// <summary>Title menu, then Start (straight into the level, or through level select),
        /// until the squirrel is under control.</summary>
        public static void EnterLevel(int iLevel)
        {
            ToTitleMenu();
            Data.SetTargetLevel(-1);
            Data.SetCurrentLevel(iLevel);
            bool bSelect = Data.LevelUnlocked(1);
            Press(Keys.Enter);
            if (bSelect)
            {
                Until(() => On(EUIScreen.LevelSelect) && Settled, "level select");
                Press(Keys.Space);
            }
            Until(() => G.GetGameState() == CGame.EGameState.InGame && Player.IsActive() && !G.IsFading(), "level " + iLevel);
        }

        /// <summary>Runs right to the exit, jumping now and then and reading the signposts on
        /// the way, until the results screen shows. Returns the highest point reached (least Y).</summary>
        public static float RunToExit()
        {
            float fMinY = float.MaxValue;
            int i = 0;
            Hold(Keys.Right);
            Until(() =>
            {
                if (On(EUIScreen.Signpost))
                {
                    Release(Keys.Right);
                    Until(() => Settled || !On(EUIScreen.Signpost), "signpost");
                    if (On(EUIScreen.Signpost)) Press(Keys.Enter);
                    Hold(Keys.Right);
                }
                if (G.GetGameState() == CGame.EGameState.InGame)
                {
                    fMinY = Math.Min(fMinY, Player.GetPosition().fY);
                    if (++i == 30) Press(Keys.Space);
                }
                return On(EUIScreen.Results) && Settled;
            }, "results screen", 4000);
            ReleaseAll();
            return fMinY;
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
        public static CUISystemScreen Screen => UI == null ? null : Sys.GetCurrentScreen();
        public static T ScreenOf<T>(EUIScreen s) where T : CUISystemScreen => (T)Sys.GetScreen((int)s);

        /// <summary>Reads a private field of one of the game's objects.</summary>
        public static T Field<T>(object o, string name) => (T)o.GetType()
            .GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).GetValue(o);

        public static bool On(EUIScreen s) => UI != null && UI.ScreenIsActive(s);
    }
}
