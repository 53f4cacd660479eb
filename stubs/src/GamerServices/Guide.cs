// Stand-in for XNA 4.0's Guide (Xbox LIVE guide): it has no window. The game is unpaid (trial)
// unless a test says otherwise, the guide is never visible, a message box completes on a later
// GamerServicesDispatcher.Update with no button chosen, and the marketplace changes nothing.
// Sign-in signs a local profile in on each connected controller that has none.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        private static bool s_bIsTrialMode = true;

        /// <summary>
        /// True: the game is unpaid. Only the test project may change it (InternalsVisibleTo).
        /// </summary>
        public static bool IsTrialMode
        {
            get { return s_bIsTrialMode; }
            internal set { s_bIsTrialMode = value; }
        }

        public static bool IsVisible { get { return false; } }

        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        /// <summary>
        /// Signs a local profile in, raising SignedInGamer.SignedIn, on each connected controller
        /// that has none; the guide closes at once.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
            {
                if (GamePad.GetState(i).IsConnected && Gamer.SignedInGamers[i] == null)
                {
                    SignedInGamer.SignIn(new SignedInGamer(Environment.UserName + " " + ((int)i + 1), i));
                }
            }
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            return GamerServicesDispatcher.BeginOnUpdate(() => null, callback, state);
        }

        /// <summary>
        /// Always null: no button was chosen.
        /// </summary>
        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return (int?)CAsyncResult.End(result);
        }
    }
}
