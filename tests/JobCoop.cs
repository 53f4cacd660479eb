using System;
using System.Reflection;
using System.Runtime.InteropServices;
using LittleAcornsXNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static Tests.GameDriver;

namespace Tests
{
    [Collection("Game")]
    public unsafe class JobCoop
    {
        // SDL's virtual joysticks, in MonoGame's own SDL, handed to GamePad as SDL's device-added
        // event would (no SDL events are pumped). The buttons are mapped in SDL's order: 2 is X.
        static readonly IntPtr s_Sdl = (IntPtr)typeof(Game).Assembly.GetType("Sdl")
            .GetField("NativeLibrary", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).GetValue(null);
        static T Sdl<T>(string name) => (T)(object)NativeLibrary.GetExport(s_Sdl, name);
        static void PadCall(string name, int arg) => typeof(GamePad)
            .GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { arg });

        static IntPtr AttachPad()
        {
            var attach = (delegate* unmanaged<int, int, int, int, int>)Sdl<IntPtr>("SDL_JoystickAttachVirtual");
            var open = (delegate* unmanaged<int, IntPtr>)Sdl<IntPtr>("SDL_JoystickOpen");
            int iDevice = attach(1, 6, 15, 0); // a game controller
            PadCall("AddDevice", iDevice);
            return open(iDevice);
        }

        static void PressX(IntPtr pad)
        {
            var set = (delegate* unmanaged<IntPtr, int, byte, int>)Sdl<IntPtr>("SDL_JoystickSetVirtualButton");
            var update = (delegate* unmanaged<void>)Sdl<IntPtr>("SDL_JoystickUpdate");
            set(pad, 2, 1); update(); Frames(3);
            set(pad, 2, 0); update(); Frames(3);
        }

        /// <summary>The pad's left stick held right moves its squirrel alone to the exit.</summary>
        static void RunPadToExit(IntPtr pad)
        {
            var axis = (delegate* unmanaged<IntPtr, int, short, int>)Sdl<IntPtr>("SDL_JoystickSetVirtualAxis");
            var update = (delegate* unmanaged<void>)Sdl<IntPtr>("SDL_JoystickUpdate");
            axis(pad, 0, short.MaxValue); update();
            Until(() =>
            {
                if (On(EUIScreen.Signpost) && Settled) Press(Keys.Enter);
                return On(EUIScreen.Results) && Settled;
            }, "results screen", 4000);
            axis(pad, 0, 0); update();
        }

        // A second controller's Start on the title signs a profile in on it, sets up co-op,
        // and the next level has a second player; Start again leaves co-op.
        [Fact]
        public void SecondControllerJoinsCoopAndPlaysTheLevel()
        {
            ToTitleMenu();
            var instanceId = (delegate* unmanaged<IntPtr, int>)Sdl<IntPtr>("SDL_JoystickInstanceID");
            IntPtr padOne = AttachPad(), padTwo = AttachPad();
            try
            {
                Assert.True(GamePad.GetState(PlayerIndex.Two).IsConnected);
                PressX(padTwo);
                Until(() => G.IsCoopGame(), "co-op set");
                Assert.NotNull(Gamer.SignedInGamers[PlayerIndex.Two]);

                EnterLevel(0);
                Assert.NotNull(G.GetEntityManager().GetSecondPlayer());
                RunPadToExit(padTwo);

                ToTitleMenu();
                PressX(padTwo);
                Assert.False(G.IsCoopGame());

                // The single-player level that follows is not ended by the co-op level's second
                // player, who had left through the exit.
                EnterLevel(0);
                Frames(30);
                Assert.False(Field<bool>(G, "m_bLevelComplete"));
            }
            finally
            {
                G.ClearCoopGame();
                CTitleScreen.ClearCoop();
                PadCall("RemoveDevice", instanceId(padTwo));
                PadCall("RemoveDevice", instanceId(padOne));
            }
        }
    }
}
