using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
namespace TwoDeeXNA
{
	public class CInput
	{
		public const int MAX_TOUCHES = 1;
		public const int MAX_CONTROLLERS = 4;

		private static STouch[] s_aTouches;
		
		// Keyboard and gamepad buttons all go through here, keyboard/gamepad 1 go through 0, etc
		private static bool[,] s_aKeyDown;
		
		private static bool[,] s_aKeyPressed;


		public static STouch GetTouch(int iTouch) {
			return s_aTouches[iTouch];
		}
		
		public static int GetTouchCount() {
			int iCount = 0;
			for (int i = 0; i < MAX_TOUCHES; i++) {
				if (s_aTouches[i].bDown)
					iCount++;
			}
			return iCount;
		}

		public static void ClearTouch(int iTouch) {
			s_aTouches[iTouch].bTap = false;
		}
		
		/// <summary>
		/// When no player is given, this reads the slot of s_ActivePlayerIndex.
		/// </summary>
		public static bool KeyDown(EKeys eKey, PlayerIndex? index = null) {
			if (index != null)
				return s_aKeyDown[(int)index, (int)eKey];

			return s_aKeyDown[(int)s_ActivePlayerIndex, (int)eKey];
		}
		
		public static bool KeyPressed(EKeys eKey, PlayerIndex? index = null) {
			if (index != null)
				return s_aKeyPressed[(int)index, (int)eKey];

			return s_aKeyPressed[(int)s_ActivePlayerIndex, (int)eKey];
		}


		public static void Initialize() {

			// Initialize touchscreen

			// Touched down state
			s_aTouches = new STouch[MAX_TOUCHES];
			
			// Keyboard and gamepad nav buttons
			s_aKeyDown = new bool[MAX_CONTROLLERS,(int)EKeys.Max];
			s_aKeyPressed = new bool[MAX_CONTROLLERS,(int)EKeys.Max];

			int i;
			for (i = 0; i < MAX_TOUCHES; i++) {
				s_aTouches[i].bDown = false;
				s_aTouches[i].bTap = false;
				s_aTouches[i].vLastPos = s_aTouches[i].vCurrPos = s_aTouches[i].vDownPos = new SVector2D(0,0);
				s_aTouches[i].vLastPosWorld = s_aTouches[i].vCurrPosWorld = s_aTouches[i].vDownPosWorld = new SVector2D(0,0);
			}

			for (int iB = 0; iB < MAX_CONTROLLERS; iB++) {
				for (int i_B = 0; i_B < (int)EKeys.Max; i_B++) {
					s_aKeyDown[iB,i_B] = false;
					s_aKeyPressed[iB,i_B] = false;
				}
			}

		}

		public static void Shutdown() {
			
		}
		
		public static bool s_bBackPressed = false;
		public static PlayerIndex s_ActivePlayerIndex = PlayerIndex.One;


		/// <summary>
		/// A scratch copy of the previous frame's down states, used for edge detection of presses.
		/// </summary>
		private static bool[,] s_aPrevDown = new bool[MAX_CONTROLLERS, (int)EKeys.Max];
		static GamePadState[] padStates = new GamePadState[MAX_CONTROLLERS];

		public static void Update() {
			// Input is only detected when the game has focus
			bool bHasFocus = CBase.IsFocused();

			KeyboardState kbPlayerOne = Keyboard.GetState();

			// Enum all controllers
			// Map controllers onto device array
			for (int iC = 0; iC < MAX_CONTROLLERS; ++iC) {
				padStates[iC] = GamePad.GetState((PlayerIndex)iC);
			}
			
			// Copy last frame's key state into a temp array
			for (int iC = 0; iC < MAX_CONTROLLERS; ++iC) {
				for (int j = 0; j < (int)EKeys.Max; ++j) {
					s_aPrevDown[iC, j] = s_aKeyDown[iC, j];
				}
			}

			// Update current key states
			// Keyboard and Gamepad 1-4
			for (int iC = 0; iC < MAX_CONTROLLERS; ++iC) {
				GamePadState padState = padStates[iC];
				// The keyboard is player one's own: read for every slot, a key pressed on the title
				// menu would also join controllers 2-4 as a co-op player.
				KeyboardState kb = (iC == 0) ? kbPlayerOne : new KeyboardState();
				
				// Any nonzero stick deflection counts as pressed. There is no dead zone beyond
				// what GamePad.GetState applies.
				s_aKeyDown[iC, (int)EKeys.Left]     = kb.IsKeyDown(Keys.Left) || kb.IsKeyDown(Keys.A) || padState.ThumbSticks.Left.X < 0;
				s_aKeyDown[iC, (int)EKeys.Right]    = kb.IsKeyDown(Keys.Right) || kb.IsKeyDown(Keys.D) || padState.ThumbSticks.Left.X > 0;
				s_aKeyDown[iC, (int)EKeys.Up]       = kb.IsKeyDown(Keys.Up) || kb.IsKeyDown(Keys.W) || padState.ThumbSticks.Left.Y > 0;
				s_aKeyDown[iC, (int)EKeys.Down]     = kb.IsKeyDown(Keys.Down) || kb.IsKeyDown(Keys.S) || padState.ThumbSticks.Left.Y < 0;
				s_aKeyDown[iC, (int)EKeys.ActionA]  = kb.IsKeyDown(Keys.Z) || kb.IsKeyDown(Keys.Space) || padState.IsButtonDown(Buttons.A);
				s_aKeyDown[iC, (int)EKeys.ActionX]  = kb.IsKeyDown(Keys.X) || kb.IsKeyDown(Keys.Enter) || padState.IsButtonDown(Buttons.X);
				s_aKeyDown[iC, (int)EKeys.ActionY]  = padState.IsButtonDown(Buttons.Y);
				s_aKeyDown[iC, (int)EKeys.ActionB]  = kb.IsKeyDown(Keys.Escape) || padState.IsButtonDown(Buttons.B);
				// Escape sets both Cancel and Pause.
				s_aKeyDown[iC, (int)EKeys.ActionPause]  = kb.IsKeyDown(Keys.Escape) || padState.IsButtonDown(Buttons.Start);
				s_aKeyDown[iC, (int)EKeys.ActionLBumper] = padState.IsButtonDown(Buttons.LeftShoulder);
				s_aKeyDown[iC, (int)EKeys.ActionRBumper] = padState.IsButtonDown(Buttons.RightShoulder);
				
				// Back button - only sampled once per click processing (not held)
				// Back button will only ever come through the application on the first device
				s_bBackPressed = false;
				for (int i = 0; i < (int)EKeys.Max; ++i) {
					// Key is pressed if it is down now, and it was up last frame
					if (bHasFocus) {
						s_aKeyPressed[iC, i] = s_aKeyDown[iC, i] && (s_aPrevDown[iC, i] == false);
					} else {
						s_aKeyPressed[iC, i] = false;
						s_aKeyDown[iC, i] = false;
					}
				}
			}
			
			s_iFrame++;
			UpdateTouches();
		}

		private static int s_iFrame = 0;
		private static int s_iTouchFrame = -1;

		/// <summary>
		/// Screens call this as well as Update: the touches move on only once a frame, so a tap is
		/// seen by every reader in that frame.
		/// </summary>
		public static void UpdateTouches() {
			if (s_iTouchFrame == s_iFrame)
				return;
			s_iTouchFrame = s_iFrame;

			MouseState mouse = Mouse.GetState();
			SVector2D sMousePos = new SVector2D();
			for (int i = 0; i < MAX_TOUCHES; ++i) {
				bool wasDown = s_aTouches[i].bDown;
				// The mouse stands in for touch slot 0. Either button counts as down.
				s_aTouches[i].bDown = (mouse.LeftButton == ButtonState.Pressed || mouse.RightButton == ButtonState.Pressed);
				sMousePos.fX = mouse.X;
				sMousePos.fY = mouse.Y;
				s_aTouches[i].bTap = (s_aTouches[i].bDown && !wasDown);

				if (s_aTouches[i].bDown) {
					float fWidth = CRender.GetScreenWidth(), fHeight = CRender.GetScreenHeight();
					// The mouse position is normalised to 0..1 over the screen, then mapped into
					// the 2D view bounds and into the TwoDee world bounds.
					float fInterp_X = sMousePos.fX / fWidth;
					float fInterp_Y = sMousePos.fY / fHeight;

					float x = CMath.Lerp(CRender.Get2DLeftX(), CRender.Get2DRightX(), fInterp_X);
					float y = CMath.Lerp(CRender.Get2DTopY(), CRender.Get2DBottomY(), fInterp_Y);

					// The last position is set equal to the current one, so no per-frame delta is
					// kept between samples.
					s_aTouches[i].vLastPos = s_aTouches[i].vCurrPos = new SVector2D(x, y);

					x = CMath.Lerp(CRender.GetTwoDeeMin().fX, CRender.GetTwoDeeMax().fX, fInterp_X);
					y = CMath.Lerp(CRender.GetTwoDeeMin().fY, CRender.GetTwoDeeMax().fY, fInterp_Y);

					s_aTouches[i].vLastPosWorld = s_aTouches[i].vCurrPosWorld = new SVector2D(x, y);

					// The down position is captured only on the frame the press begins.
					if (s_aTouches[i].bTap) {
						s_aTouches[i].vDownPos = s_aTouches[i].vCurrPos;
						s_aTouches[i].vDownPosWorld = s_aTouches[i].vCurrPosWorld;
					}

				} else {
					// On release the current position is reset to the origin, while vDownPos keeps
					// the last press point.
					s_aTouches[i].vCurrPos = new SVector2D(0,0);
					s_aTouches[i].vDownPosWorld = s_aTouches[i].vCurrPosWorld = new SVector2D(0,0);
				}
			}
		}
		

		
	}
}
