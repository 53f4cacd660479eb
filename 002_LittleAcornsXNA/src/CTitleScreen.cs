/*
 * Runs the game's title screen: each frame it draws the logo with rotating rays and sparkles,
 * advances a start, sign-in and storage-device state machine, and once that reaches Finish draws
 * the menu buttons and the co-op chooser panels. UpdateAndRender switches on m_eState to one wait
 * method per state. Those methods move the state on by polling the Guide and StorageDeviceManager
 * or through SignedInGamer.SignedIn handlers they hook up. Enter resets buttons, timers and
 * sparkles and installs the navigation grid; Exit unhooks both sign-in handlers and clears the
 * grid. A static Instance lets SetState and ClearCoop reset the flow from outside the screen.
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
    // implementation of title screen
    public class CTitleScreen : CUIScreen
    {
        // constants
        public const int NUM_SPARKLES = 32; // number of sparkles

        /// <summary>
        /// Set by the constructor, so it points at the most recently built title screen; SetState
        /// and ClearCoop do nothing while it is null.
        /// </summary>
        private static CTitleScreen Instance = null;

        // buttons users can interact with
        private CButtonState    m_xStartButton;
        private CButtonState    m_xOptionsButton;
        private CButtonState    m_xCreditsButton;
        private CButtonState    m_xLeaderboardsButton;
        private CButtonState    m_xAchievementsButton;
        private CButtonState    m_xAcornsButton;
        private CButtonState    m_xHelpButton;
        private CButtonState    m_xShopButton;
        /// <summary>
        /// Shared by both cells of the middle grid row, so one wide Buy button fills that whole
        /// row.
        /// </summary>
        private CButtonState    m_xBuyButton;

        // time the screen has been shown for, drives the rays and the swinging squirrel
        private float           m_fTimer;

        // alpha of the rotating logo rays
        private float           m_fRayAlpha = 0f;

        // string showing total acorns in game
        private string          m_szAcornCount;

        // remaining time the customization hint bubble is shown for
        private float           m_fCustomizationBubbleFade;

        // whether the customization option is unlocked
        private bool            m_bCustomizationUnlocked;

        // sparkles around the logo
        private CSparkle[]      m_aSparkles;

        // whether leaderboards and achievements are available for this player
        private bool            m_bStatsAvailable;

        // state this screen is in
        private ETitleScreenState   m_eState;

        /// <summary>
        /// Set by WaitForStart when the controller that pressed start already has a signed-in
        /// gamer; WaitForSignIn reads it after the Guide closes, and only SetState(WaitForStart)
        /// clears it.
        /// </summary>
        private bool m_bSignedIn = false;

        /// <summary>
        /// While true, Finish loads game data once and then clears it; SetState(WaitForStart) sets
        /// it again so a new start press reloads.
        /// </summary>
        private bool m_bLoadPending = true;

        private float fButtonTimer = 0f;

        /// <summary>
        /// Six frames handed to m_squirrelSprites. Entries 0 and 1 are the two 128x116 squirrel
        /// bodies, 2 and 3 are the overlays drawn while a blinker is blinking, and 4 and 5 the
        /// overlays drawn otherwise. In every entry the last two values are half the width and
        /// height.
        /// </summary>
        private static SSpriteFrame[] s_aSquirrelFrames =   {new SSpriteFrame(0,0,128,116, 64, 58),
                                                            new SSpriteFrame(128,0,128,116, 64, 58),

                                                            new SSpriteFrame(60,126,45,22, 22, 11),
                                                            new SSpriteFrame(140,126,44,22, 22, 11),
                                                            new SSpriteFrame(60,152,46,14, 23, 7),
                                                            new SSpriteFrame(142,154,40,14, 20, 7),
        };

        // positions of sparkles
        private int[,] g_aiSparklePos = { {13,16},{67,14},{72,112},{77,16},{113,15},
                                          {175,13},{258,14},{288,21},{292,113},{372,15},
	                                      {98,170},{128,155},{128,66},{179,67},{190,151},
	                                      {240,154},{311,147},{331,165},
	                                      {366,69},{375,115},{387,171},
	                                      {16,165},
	                                      {27,264},{63,256},{101,264},{157,261},
	                                      {202,262},{245,261},{268,266},
	                                      {297,258},{329,258},{370,196}};

        /// <summary>
        /// Half of a 20% margin, worked out in the constructor and used by RenderChoosers to place
        /// the 1-UP and 2-UP labels and icons inside that margin.
        /// </summary>
        private float m_fXOffset, m_fYOffset;

        /// <summary>
        /// Controller index (0 to 3) of the co-op player, or -1 when there is none.
        /// </summary>
        private int m_iSecondPlayer = -1;

        /// <summary>
        /// True while a second gamer is signed in for co-op; RenderChoosers uses it to pick which
        /// chooser side is bright and which squirrels blink.
        /// </summary>
        private bool m_bCoopSignedIn = false;

        /// <summary>
        /// One blinker for each of the three squirrels drawn by RenderChoosers, all updated there
        /// every frame.
        /// </summary>
        private CBlinker[] squirrelBlinkers;

        private CSpriteSet  m_squirrelSprites;

        /// <summary>
        /// Navigation grid given to m_pUI in Enter. The first index matches the on-screen column
        /// (Start on the left, the acorn count on the right) and the second the row.
        /// </summary>
        private CButtonMap[,] m_ButtonGrid;

        /// <summary>
        /// Builds all buttons, sparkles, blinkers and the squirrel sprite set once; Enter only
        /// resets them. Constructing the screen also makes it the static Instance.
        /// </summary>
        public CTitleScreen(CUI pUI)
            : base(pUI)
        {
            Instance = this;

            m_xStartButton = new CButtonState();
            m_xOptionsButton = new CButtonState();
            m_xCreditsButton = new CButtonState();
            m_xLeaderboardsButton = new CButtonState();
            m_xAchievementsButton = new CButtonState();
            m_xAcornsButton = new CButtonState();
            m_xHelpButton = new CButtonState();
            m_xShopButton = new CButtonState();
            m_xBuyButton = new CButtonState();

            m_szAcornCount = "";

            // InitSparkles indexes g_aiSparklePos for every i below NUM_SPARKLES, so that table
            // needs at least NUM_SPARKLES rows; it has exactly 32.
            m_aSparkles = new CSparkle[NUM_SPARKLES];
            for (int i = 0; i < NUM_SPARKLES; ++i)
            {
                m_aSparkles[i] = new CSparkle();
            }

            // Half of the 20% left over when 80% of the height is used, raised by 20. For example,
            // a bottom Y of 720 gives (720 - 576) / 2 - 20 = 52.
            m_fYOffset = (CRender.Get2DBottomY() - CRender.Get2DBottomY() * 0.8f) / 2;
            m_fYOffset -= 20.0f;
            // Same margin horizontally: a right X of 1280 gives (1280 - 1024) / 2 = 128.
            m_fXOffset = (CRender.Get2DRightX() - CRender.Get2DRightX() * 0.8f) / 2;

            squirrelBlinkers = new CBlinker[3];

            for (int i = 0; i < squirrelBlinkers.Length; i++)
            {
                squirrelBlinkers[i] = new CBlinker();
            }

            m_squirrelSprites = new CSpriteSet();

            CMaterial xSquirrelsMaterial = m_pUI.GetMaterial(EUITexture.HappyCouple);
            // 6 is the number of entries in s_aSquirrelFrames.
            m_squirrelSprites.Init(xSquirrelsMaterial, s_aSquirrelFrames, 6);

            m_ButtonGrid = new CButtonMap[2, 3];
            
            m_ButtonGrid[0, 0] = new CButtonMap();
            m_ButtonGrid[0, 0].buttonState = m_xStartButton;
            m_ButtonGrid[0, 0].bEnabled = true;
            
            m_ButtonGrid[1, 0] = new CButtonMap();
            m_ButtonGrid[1, 0].buttonState = m_xAcornsButton;
            m_ButtonGrid[1, 0].bEnabled = true;

            m_ButtonGrid[0, 1] = new CButtonMap();
            m_ButtonGrid[0, 1].buttonState = m_xBuyButton;
            m_ButtonGrid[0, 1].bEnabled = true;

            // Both middle-row cells point at the same Buy button, so moving sideways in that row
            // stays on it. Enter turns these two cells off in the full version.
            m_ButtonGrid[1, 1] = new CButtonMap();
            m_ButtonGrid[1, 1].buttonState = m_xBuyButton;
            m_ButtonGrid[1, 1].bEnabled = true;

            m_ButtonGrid[0, 2] = new CButtonMap();
            m_ButtonGrid[0, 2].buttonState = m_xOptionsButton;
            m_ButtonGrid[0, 2].bEnabled = true;

            m_ButtonGrid[1, 2] = new CButtonMap();
            m_ButtonGrid[1, 2].buttonState = m_xCreditsButton;
            m_ButtonGrid[1, 2].bEnabled = true;
            
        }

        /// <summary>
        /// Returning to WaitForStart drops the sign-in and the co-op player and sets the load-pending flag, so
        /// the next press of start goes through sign-in and loading again.
        /// </summary>
        public static void SetState(ETitleScreenState state)
        {
            if (Instance != null)
            {
                Instance.m_eState = state;

                if (Instance.m_eState == ETitleScreenState.WaitForStart)
                {
                    Instance.m_bSignedIn = false;
                    Instance.m_bLoadPending = true;
                    Instance.m_bCoopSignedIn = false;
                    Instance.m_iSecondPlayer = -1;
                }
            }
        }

        /// <summary>
        /// Forgets the second player without changing m_eState or the game's co-op setting.
        /// </summary>
        public static void ClearCoop()
        {
            if (Instance != null)
            {
                Instance.m_bCoopSignedIn = false;
                Instance.m_iSecondPlayer = -1;
            }
        }

        public static EUIScreenState GetScreenState()
        {
            // Returns the base screen state of the current Instance, not the title flow state in
            // m_eState.
            return Instance.GetState();
        }

        /// <summary>
        /// Hooked up when start is pressed. It acts only while waiting for sign-in and only for the
        /// controller that pressed start, so sign-ins on other controllers are ignored.
        /// </summary>
        void SignedInGamer_SignedIn(object sender, SignedInEventArgs e)
        {
            if (m_eState == ETitleScreenState.WaitForSignIn)
            {
                if (e.Gamer.PlayerIndex == CInput.s_ActivePlayerIndex)
                {
                    // continue
                    SwitchToWaitForDevice();
                }
            }
        }

        /// <summary>
        /// Co-op counterpart, hooked up by CoopWaitForStart. It accepts only the controller
        /// recorded in m_iSecondPlayer, and only while in CoopWaitForSignIn.
        /// </summary>
        void SignedInGamer_CoopSignedIn(object sender, SignedInEventArgs e)
        {
            if (m_eState == ETitleScreenState.CoopWaitForSignIn)
            {
                if ((int)e.Gamer.PlayerIndex == m_iSecondPlayer)
                {
                    // continue
                    m_bCoopSignedIn = true;
                    SetSecondPlayer();
                }
            }
        }

        /// <summary>
        /// Passes the second controller to CGame and settles in Finish. From then on,
        /// CoopWaitForStart (run from Finish each frame) takes the co-op branch and waits for that
        /// player to drop out.
        /// </summary>
        private void SetSecondPlayer()
        {
            CGame.GetInstance().SetCoopGame(m_iSecondPlayer);
            m_eState = ETitleScreenState.Finish;
        }

        /// <summary>
        /// Runs each time the screen becomes active, including when a pushed screen returns to it,
        /// so it clears button states and animation timers but leaves m_eState alone.
        /// </summary>
        public override void Enter()
        {
            m_xStartButton.Reset();
            m_xOptionsButton.Reset();
            m_xCreditsButton.Reset();
            m_xAchievementsButton.Reset();
            m_xLeaderboardsButton.Reset();
            m_xAcornsButton.Reset();
            m_xHelpButton.Reset();
            m_xShopButton.Reset();
            m_xBuyButton.Reset();

            fButtonTimer = 0f;

            m_fTimer = 0f;
            m_fRayAlpha = 0f;
            m_fCustomizationBubbleFade = 0f;

            // On a return in Finish the load step will not run again, so acorn totals and unlock
            // flags are refreshed here instead.
            if (m_eState == ETitleScreenState.Finish)
            {
                PopulateGameDataVars();
            }

            // Restarts every sparkle with a new random delay, so the sparkle pattern differs on
            // each entry.
            InitSparkles();

            m_bStatsAvailable = CBase.FeatureSupported(EDeviceFeature.Stats);

            // The Buy cells are only navigable when the game is not the full version, matching the
            // Buy button that UpdateAndRender draws only in that case.
            m_ButtonGrid[0, 1].bEnabled = !m_pUI.GetGameData().IsFullVersion();
            m_ButtonGrid[1, 1].bEnabled = !m_pUI.GetGameData().IsFullVersion();

            m_pUI.SetButtonGrid(m_ButtonGrid);
            m_pUI.SetCurrentButton(m_xStartButton);

            // Only ever sets the flag true, so a co-op player already signed in to the game shows
            // as joined. It never clears a stale true value.
            if (CGame.GetInstance().IsSecondPlayerSignedIn())
            {
                m_bCoopSignedIn = true;
            }
        }

        /// <summary>
        /// Removes both sign-in handlers. Removing a handler that is not subscribed is a no-op for
        /// .NET events, so this holds whichever wait states were reached.
        /// </summary>
        public override void Exit()
        {
            SignedInGamer.SignedIn -= SignedInGamer_SignedIn;
            SignedInGamer.SignedIn -= SignedInGamer_CoopSignedIn;

            m_pUI.SetButtonGrid(null);
        }

        /// <summary>
        /// Checks the four controllers in index order each frame; the first one pressing ActionX
        /// becomes the active player.
        /// </summary>
        private void WaitForStart()
        {
            int iPlayerIndex = -1;
            bool bPressed = false;
            for (int i = 0; i < 4; ++i)
            {
                if (CInput.KeyPressed(EKeys.ActionX, (PlayerIndex)i))
                {
                    iPlayerIndex = i;
                    bPressed = true;
                    break;
                }
            }
            
            if (bPressed)
            {
                m_eState = ETitleScreenState.WaitForSignIn;

                CInput.s_ActivePlayerIndex = (PlayerIndex)iPlayerIndex;
                
                // The handler is hooked up before checking existing gamers, so a sign-in finished
                // through the Guide still reaches SignedInGamer_SignedIn. It stays hooked up until
                // WaitForSignIn gives up or Exit runs.
                SignedInGamer.SignedIn += SignedInGamer_SignedIn;
                
                // If that controller already has a signed-in gamer, the Guide is skipped. The
                // state is still WaitForSignIn, and WaitForSignIn moves on during the next frame
                // because the Guide is not visible.
                foreach (SignedInGamer gamer in SignedInGamer.SignedInGamers)
                {
                    if ((int)gamer.PlayerIndex == iPlayerIndex)
                    {
                        m_bSignedIn = true;
                        break;
                    }
                }

                if (!m_bSignedIn)
                {
                    // Opens the Guide's sign-in UI with one pane and without requiring an online
                    // profile.
                    Guide.ShowSignIn(1, false);
                }
            }

            // The prompt is drawn every frame this state runs, centred at 80% of the screen height
            // minus 20.
            m_pUI.TitleEx("PRESS START", CRender.Get2DCentreX(), CRender.Get2DBottomY() * 0.8f - 20.0f, 1);
        }

        /// <summary>
        /// Points the storage device manager at the active player and starts its device prompt.
        /// WaitForDevice then polls for the result.
        /// </summary>
        private void SwitchToWaitForDevice()
        {
            m_eState = ETitleScreenState.WaitForDevice;
            
            StorageDeviceManager.DeviceManager.PlayerToPrompt = CInput.s_ActivePlayerIndex;
            
            StorageDeviceManager.DeviceManager.PromptForDevice();
        }

        /// <summary>
        /// Does nothing while the Guide is open. Once it closes, a known sign-in continues;
        /// otherwise the flow drops back to WaitForStart and the handler is unhooked so a later
        /// press can hook it up again.
        /// </summary>
        private void WaitForSignIn()
        {
            if (!Guide.IsVisible)
            {
                if (m_bSignedIn)
                {
                    // continue
                    SwitchToWaitForDevice();
                }
                else
                {
                    m_eState = ETitleScreenState.WaitForStart;
                    SignedInGamer.SignedIn -= SignedInGamer_SignedIn;
                }
            }
        }

        /// <summary>
        /// Polls every frame and stays here until the manager reports a device; no other exit from
        /// this state is shown.
        /// </summary>
        private void WaitForDevice()
        {
            if (StorageDeviceManager.DeviceManager.Device != null)
            {
                m_eState = ETitleScreenState.Finish;
            }
        }

        /// <summary>
        /// Once the Guide closes without a co-op sign-in, the flow returns to Finish with no second
        /// player and the co-op handler is unhooked.
        /// </summary>
        private void CoopWaitForSignIn()
        {
            if (!Guide.IsVisible)
            {
                if (m_bCoopSignedIn)
                {
                    // continue
                    SetSecondPlayer();
                }
                else
                {
                    m_eState = ETitleScreenState.Finish;
                    m_iSecondPlayer = -1;
                    SignedInGamer.SignedIn -= SignedInGamer_CoopSignedIn;
                }
            }
        }

        /// <summary>
        /// Runs every frame while in Finish. With a co-op player signed in, that player pressing
        /// ActionX leaves co-op. Otherwise, any controller other than the active one pressing
        /// ActionX begins a co-op sign-in.
        /// </summary>
        private void CoopWaitForStart()
        {
            if (m_bCoopSignedIn)
            {
                if (CInput.KeyPressed(EKeys.ActionX, (PlayerIndex)m_iSecondPlayer))
                {
                    // Clears both the game's co-op setting and the local fields, so the chooser
                    // shows the single-player side again.
                    CGame.GetInstance().ClearCoopGame();

                    m_bCoopSignedIn = false;
                    m_iSecondPlayer = -1;
                }
            }
            else
            {
                int iPlayerIndex = -1;
                bool bPressed = false;
                for (int i = 0; i < 4; ++i)
                {
                    // The active player's own ActionX is excluded, so the first player cannot join
                    // as their own partner.
                    if (CInput.KeyPressed(EKeys.ActionX, (PlayerIndex)i) && (i != (int)CInput.s_ActivePlayerIndex))
                    {
                        iPlayerIndex = i;
                        bPressed = true;
                        break;
                    }
                }

                if (bPressed)
                {
                    m_eState = ETitleScreenState.CoopWaitForSignIn;

                    m_iSecondPlayer = iPlayerIndex;

                    // Hooked up before checking existing gamers, mirroring WaitForStart; an
                    // already signed-in controller skips the Guide and joins on the next
                    // CoopWaitForSignIn frame.
                    SignedInGamer.SignedIn += SignedInGamer_CoopSignedIn;

                    foreach (SignedInGamer gamer in SignedInGamer.SignedInGamers)
                    {
                        if ((int)gamer.PlayerIndex == iPlayerIndex)
                        {
                            m_bCoopSignedIn = true;
                            break;
                        }
                    }

                    if (!m_bCoopSignedIn)
                    {
                        // Opens the sign-in UI with four panes, letting any controller sign in;
                        // only a sign-in on m_iSecondPlayer is accepted by the handler.
                        Guide.ShowSignIn(4, false);
                    }
                }
            }
        }

        /// <summary>
        /// The load happens in the first Finish frame after the device step. After that each frame
        /// only handles co-op joining and leaving.
        /// </summary>
        private void Finish()
        {
            if (m_bLoadPending)
            {
                m_bLoadPending = false;
                m_pUI.GetGameData().Load();
                PopulateGameDataVars();
            }

            CoopWaitForStart();
        }

        /// <summary>
        /// Copies values from game data into fields used while drawing, so they are not re-read
        /// every frame.
        /// </summary>
        private void PopulateGameDataVars()
        {
            if (m_pUI.GetGameData().ShowCustomizationHintBubble())
            {
                // The hint bubble gets 4.5 seconds; UpdateAndRender counts it down and fades the
                // sitting squirrel during its last half second.
                m_fCustomizationBubbleFade = 4.5f;
            }

            int iTotalAcorns = 0;
            // Sums collected acorns over four slots (indices 0 to 3), for the count shown on the
            // acorn button.
            for (int i = 0; i < 4; ++i)
            {
                iTotalAcorns += m_pUI.GetGameData().GetTotalCollectedAcorns(i);
            }

            m_szAcornCount = String.Format("{0}", iTotalAcorns);

            // Debug output also unlocks customization, so the swinging squirrel shows in debug
            // runs regardless of progress.
            m_bCustomizationUnlocked = CBase.ShowDebugOutput() || m_pUI.GetGameData().CustomizationUnlocked();
        }

        /// <summary>
        /// Draws the two chooser panels with their controller prompts and squirrels. The left
        /// (2-UP) side is bright when a co-op player is signed in and the right (1-UP) side
        /// otherwise; it also advances the blinkers.
        /// </summary>
        private void RenderChoosers(float fTimeStep)
        {
            for (int i = 0; i < squirrelBlinkers.Length; i++)
            {
                squirrelBlinkers[i].Update(fTimeStep);
            }

            float fY;
            float fAnim;
            float fAmount = 350f;
            // The negative sign pushes the panels outward as the transition value grows. A value
            // of 1 moves the left panel 350 units left and the right one 350 units right.
            fY = -fAmount * TransitionAnim(0, 1, 0f, false, out fAnim);

            SVector xColour = m_pUI.GetColour(EUIColour.PlainText);
            SVector xTitleColour = m_pUI.GetColour(EUIColour.TitleText);

            CMaterial xChooserMaterial = m_pUI.GetMaterial(EUITexture.Chooser);
            CRenderBuffer xRenderBuffer = CRender.Get2DRenderBuffer();

            CSpriteDef xSpriteDef = new CSpriteDef();
            // The panel is 195x245 with its pivot at its centre (97.5, 122.5).
            xSpriteDef.Init(xChooserMaterial, 0, 0, 195, 245, 97.5f, 122.5f);
            CXForm2D xXForm = CXForm2D.GetTempInstance();
            xXForm.Set(0f, 1f, 1f, CRender.Get2DLeftX() + 200 + fY, CRender.Get2DBottomY() - 190, 0f, null);
            xRenderBuffer.DrawSprite(xXForm, xSpriteDef, 0xffffffff, 0f);
            xXForm.Set(0f, 1f, 1f, CRender.Get2DRightX() - 200 - fY, CRender.Get2DBottomY() - 190, 0f, null);
            xRenderBuffer.DrawSprite(xXForm, xSpriteDef, 0xffffffff, 0f);

            float fScale = 0.8f;

            float fButtonX = CRender.Get2DRightX() - m_fXOffset - 20.0f;
            float fButtonY = CRender.Get2DBottomY() - m_fYOffset - 110f;

            xXForm.Set(0f, fScale, fScale, (fButtonX) - fY, fButtonY + 52.5f, 0f, null);
            xRenderBuffer.DrawSprite(xXForm, m_pUI.GetIcon((int)EUIIcon.XboxButtonA), 0xffffffff, 0f);
            xXForm.Set(0f, 0.6f, 0.6f, (fButtonX) - 105.0f - fY, fButtonY + 45f, 0f, null);
            xRenderBuffer.DrawSprite(xXForm, m_pUI.GetIcon((int)EUIIcon.XboxThumbStick), 0xffffffff, 0f);

            // The 1-UP label, its A-button icon, the thumbstick icon and the plus sign are all
            // placed from fButtonX, which sits m_fXOffset + 20 in from the right edge.
            m_pMainFont.RenderString("1-UP", (fButtonX) - 52.5f - fY, fButtonY - 25f, 65f, (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.VCenter, ref xTitleColour);

            m_pMainFont.RenderString("+", (fButtonX) - 52.5f - fY, fButtonY + 52.5f, m_pUI.GetFontSize(EUIFontSize.Large), (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.VCenter, ref xColour);

            m_pMainFont.RenderString("2-UP", CRender.Get2DLeftX() + m_fXOffset + 20.0f + 52.5f + fY, fButtonY - 25f, 65f, (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.VCenter, ref xTitleColour);
            xXForm.Set(0f, 1f, 1f, CRender.Get2DLeftX() + m_fXOffset + 70.0f + fY, fButtonY + 40f, 0f, null);
            xRenderBuffer.DrawSprite(xXForm, m_pUI.GetIcon((int)EUIIcon.XboxButtonStart), 0xffffffff, 0f);

            if (m_bCoopSignedIn)
            {
                m_pMainFont.RenderString(CLocaliser.GetString("LOG_OUT"), CRender.Get2DLeftX() + m_fXOffset + 20.0f + 52.5f + fY, CRender.Get2DBottomY() - 85f, 28f, (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.VCenter, ref xTitleColour);
            }

            // All four channels get the same value, so a dimmed squirrel is darkened as well as
            // made transparent (0.25 each) rather than just faded.
            float fSquirrelTransparency = m_bCoopSignedIn ? 1f : 0.25f;
            uint uiColour = CRender.RGBA(fSquirrelTransparency, fSquirrelTransparency, fSquirrelTransparency, fSquirrelTransparency);
            

            xXForm.Set(0f, 1f, 1f, CRender.Get2DLeftX() + 150 + fY, CRender.Get2DBottomY() - 280, 0f, null);
            xRenderBuffer.DrawSprite(xXForm, m_squirrelSprites.Get(0), uiColour, 0f);

            // Overlay frames use xChildForm with xXForm as parent, so their small offsets are
            // relative to the body just drawn. Each child is set again after the parent moves.
            CXForm2D xChildForm = CXForm2D.GetTempInstance();
            // Blinking only animates on the bright side. Blink frames 2 and 3 sit slightly higher
            // (y -21 or -23) than the normal frames 4 and 5 (y -20).
            if (m_bCoopSignedIn && squirrelBlinkers[0].Blink())
            {
                xChildForm.Set(0f, 1f, 1f, 18f, -21f, 0f, xXForm);
                xRenderBuffer.DrawSprite(xChildForm, m_squirrelSprites.Get(2), uiColour, 0f);
            }
            else
            {
                xChildForm.Set(0f, 1f, 1f, 20f, -20f, 0f, xXForm);
                xRenderBuffer.DrawSprite(xChildForm, m_squirrelSprites.Get(4), uiColour, 0f);
            }

            xXForm.Set(0f, 1f, 1f, CRender.Get2DLeftX() + 250f + fY, CRender.Get2DBottomY() - 280, 0f, null);
            xRenderBuffer.DrawSprite(xXForm, m_squirrelSprites.Get(1), uiColour, 0f);
            if (m_bCoopSignedIn && squirrelBlinkers[1].Blink())
            {
                xChildForm.Set(0f, 1f, 1f, -30f, -23f, 0f, xXForm);
                xRenderBuffer.DrawSprite(xChildForm, m_squirrelSprites.Get(3), uiColour, 0f);
            }
            else
            {
                xChildForm.Set(0f, 1f, 1f, -30f, -20f, 0f, xXForm);
                xRenderBuffer.DrawSprite(xChildForm, m_squirrelSprites.Get(5), uiColour, 0f);
            }

            // Inverse of the left side: the single right-hand squirrel is bright only while no
            // co-op player is signed in.
            fSquirrelTransparency = !m_bCoopSignedIn ? 1f : 0.25f;
            uiColour = CRender.RGBA(fSquirrelTransparency, fSquirrelTransparency, fSquirrelTransparency, fSquirrelTransparency);

            xXForm.Set(0f, 1f, 1f, CRender.Get2DRightX() - 190 - fY, CRender.Get2DBottomY() - 280, 0f, null);
            xRenderBuffer.DrawSprite(xXForm, m_squirrelSprites.Get(1), uiColour, 0f);
            if (!m_bCoopSignedIn && squirrelBlinkers[2].Blink())
            {
                xChildForm.Set(0f, 1f, 1f, -30f, -23f, 0f, xXForm);
                xRenderBuffer.DrawSprite(xChildForm, m_squirrelSprites.Get(3), uiColour, 0f);
            }
            else
            {
                xChildForm.Set(0f, 1f, 1f, -30f, -20f, 0f, xXForm);
                xRenderBuffer.DrawSprite(xChildForm, m_squirrelSprites.Get(5), uiColour, 0f);
            }
        }

        /// <summary>
        /// Called every frame. It draws the logo, rays and sparkles first, then advances the state
        /// machine, then draws the buttons and chooser (only in Finish). Last, it acts on at most
        /// one pressed button.
        /// </summary>
        public override void UpdateAndRender(float fTimeStep)
        {
            float fCentreX = CRender.Get2DCentreX();
            float fAmount = 350f;
            SVector xColour = m_pUI.GetColour(EUIColour.PlainText);
            SVector xTitleColour = m_pUI.GetColour(EUIColour.TitleText);
            float fY, fAnim;

            fAnim = 0f;
            // This offset slides the logo upward as the transition value grows; the buttons use
            // the opposite sign further down.
            fY = -fAmount * TransitionAnim(0, 1, 0f, false, out fAnim);

            CMaterial xLogoMaterial = m_pUI.GetMaterial(EUITexture.Logo);
            CSpriteDef xLogoSpriteDef = new CSpriteDef();
            xLogoSpriteDef.Init(xLogoMaterial, 0f, 0f, 402f, 288f, 201f, 144f);
            CRenderBuffer xRenderBuffer = CRender.Get2DRenderBuffer();
            CXForm2D xXForm = new CXForm2D();

            float fLogoY = m_bStatsAvailable ? 0f : 35f;
            float fY2 = m_bStatsAvailable ? 0f : 80f;
            // These later assignments win, so neither the logo nor the buttons are offset, whether
            // or not stats are available.
            fLogoY = 0f;
            fY2 = 0f;

            float fLogoPos = 175f;

            bool bShowIAPDownloadButton = (!m_pUI.GetGameData().IsFullVersion());

            if (bShowIAPDownloadButton )
            {
                // With the Buy button present, the logo is raised 20 units to make room for the
                // extra button row.
                fLogoPos = fLogoPos - 20f;
            }

            m_fTimer += fTimeStep;

            xXForm.Set(0, 1f, 1f, fCentreX, fLogoPos + fY + fLogoY, 0f, null);
            xRenderBuffer.DrawSprite(xXForm, xLogoSpriteDef, 0xffffffff, 0f);
            // While Active, the ray alpha can only fall, capped by the unsmoothed fade value. In
            // other states except Entering it rises at 0.7 per second up to 1, so from 0 it
            // reaches full strength after about 1.43 seconds.
            if (GetState() == EUIScreenState.Active)
            {
                m_fRayAlpha = CMath.Min(m_fRayAlpha, GetUnsmoothedFadeValue());
            }
            else if (GetState() != EUIScreenState.Entering)
            {
                m_fRayAlpha = CMath.Min(1f, m_fRayAlpha + fTimeStep * 0.7f);
            }
            RenderLogoRays(fCentreX, fLogoPos + fY + fLogoY, m_fRayAlpha);
            UpdateAndRenderSparkles(fTimeStep, fCentreX, fLogoPos + fY + fLogoY);

            float fFullButtonWidth = 210f;
            float fTripleButtonWidth = 310f;
            float fDoubleButtonWidth = 410f;

            float fButtonHeight = 86;
            float fButtonYBase = 90;

            float fButtonY = CRender.Get2DBottomY() - 270f + fY2;

            // Top-row layout: 210 + 410 + 4 = 624 units centred on screen. With a centre of 640,
            // fButtonX2 is the left edge at 328 and fButtonLogoX the right edge at 952, leaving a
            // 4-unit gap between the 410-wide Start and 210-wide acorn buttons.
            float fButtonX2 = fCentreX - (fFullButtonWidth + fDoubleButtonWidth + 4f) * 0.5f;
            float fButtonLogoX = fCentreX + (fFullButtonWidth + fDoubleButtonWidth + 4f) * 0.5f;

            // The full row width (624), used as the width of the Buy button that spans the row.
            float fButtonOffset = fButtonLogoX - fButtonX2;

            if (bShowIAPDownloadButton)
            {
                // Room for the extra Buy row: buttons shrink to 74 high, rows are 78 apart, and
                // the whole block moves up 28.
                fButtonHeight = 74;
                fButtonYBase = 78;
                fButtonY -= 28f;
            }

            // The state is advanced before any buttons are drawn, so the frame that reaches Finish
            // already shows the menu.
            switch (m_eState)
            {
                case ETitleScreenState.WaitForStart:
                    WaitForStart();
                    break;
                case ETitleScreenState.WaitForSignIn:
                    WaitForSignIn();
                    break;
                case ETitleScreenState.WaitForDevice:
                    WaitForDevice();
                    break;
                case ETitleScreenState.CoopWaitForSignIn:
                    CoopWaitForSignIn();
                    break;
                case ETitleScreenState.Finish:
                    Finish();
                    break;
            }

            // Leaderboards and achievements are greyed whenever stats are not authenticated, in
            // every state.
            bool leaderboardGreyed = !CStats.IsAuthenticated();
            m_xLeaderboardsButton.bGreyed = leaderboardGreyed;
            m_xAchievementsButton.bGreyed  = leaderboardGreyed;

            fAmount = 350f;
            // Positive this time, so the buttons slide down by up to 350 as the transition value
            // grows.
            fY = fAmount * TransitionAnim(0, 1, 0f, false, out fAnim);

            // Level 1 being unlocked means progress exists. That picks "Continue" over "Start",
            // and makes Start open level select instead of launching a level.
            bool bStartLevel1 = m_pUI.GetGameData().LevelUnlocked(1);

            bool bStart = false;
            bool bProgressTree = false;
            bool bOptions = false;
            bool bCredits = false;
            bool bAchievements = false;
            bool bLeaderboards = false;
            bool bBuy = false;
            bool bCustomize = false;
            bool bAbout = false;
            bool bShop = false;

            // Before Finish no buttons are drawn and every pressed flag stays false, so the action
            // chain below does nothing.
            if( m_eState == ETitleScreenState.Finish )
            {
                string szStart = bStartLevel1 ? CLocaliser.GetString("UI_TITLESCREEN_CONTINUE") : CLocaliser.GetString("UI_TITLESCREEN_START");
                bStart = m_pUI.Button(m_xStartButton, szStart, fButtonX2 + fDoubleButtonWidth * 0.5f, fButtonYBase * 0f + fButtonY + fY, fDoubleButtonWidth, fButtonHeight, fAnim, (uint)EUIButtonFlags.DefaultButton | (uint)EUIButtonFlags.ExtendLeft | (uint)EUIButtonFlags.ExtendUp | (uint)EUIButtonFlags.YellowText);
                bProgressTree = m_pUI.Button(m_xAcornsButton, m_szAcornCount, fButtonLogoX - fFullButtonWidth * 0.5f, fButtonYBase * 0f + fButtonY + fY, fFullButtonWidth, fButtonHeight, fAnim, (uint)EUIButtonFlags.ExtendRight | (uint)EUIButtonFlags.ExtendUp | (uint)EUIButtonFlags.AcornIcon | (uint)EUIButtonFlags.YellowText);
                if (m_bStatsAvailable)
                {
                    // When the Buy button takes row 1, this pushes the remaining rows down one
                    // step. For example, Options moves from fButtonYBase (90) to 2 * 78 = 156
                    // below the top row.
                    float _offset = bShowIAPDownloadButton ? 1f : 0f;
                    bOptions = m_pUI.Button(m_xOptionsButton, CLocaliser.GetString("UI_TITLESCREEN_OPTIONS"), fButtonX2 + fFullButtonWidth * 0.5f, fButtonYBase * (_offset + 1) + fButtonY + fY, fFullButtonWidth, fButtonHeight, fAnim, (uint)EUIButtonFlags.ExtendLeft);
                    bAchievements = m_pUI.Button(m_xAchievementsButton, CLocaliser.GetString("UI_TITLESCREEN_ACHIEVEMENTS"), fButtonLogoX - fDoubleButtonWidth * 0.5f, fButtonYBase * (_offset + 1) + fButtonY + fY, fDoubleButtonWidth, fButtonHeight, fAnim, (uint)EUIButtonFlags.ExtendRight);
                    bLeaderboards = m_pUI.Button(m_xLeaderboardsButton, CLocaliser.GetString("UI_TITLESCREEN_LEADERBOARDS"), fButtonX2 + fTripleButtonWidth * 0.5f, fButtonYBase * (_offset + 2) + fButtonY + fY, fTripleButtonWidth, fButtonHeight, fAnim, (uint)EUIButtonFlags.ExtendLeft);
                    bCredits = m_pUI.Button(m_xCreditsButton, CLocaliser.GetString("UI_TITLESCREEN_CREDITS"), fButtonLogoX - fTripleButtonWidth * 0.5f, fButtonYBase * (_offset + 2) + fButtonY + fY, fTripleButtonWidth, fButtonHeight, fAnim, (uint)EUIButtonFlags.ExtendRight);
                    if (bShowIAPDownloadButton)
                    {
                        bBuy = m_pUI.Button(m_xBuyButton, CLocaliser.GetString("UI_BUY_BUTTON_OK"), fButtonLogoX - fButtonOffset * 0.5f, fButtonYBase * 1f + fButtonY + fY, fButtonOffset, fButtonHeight, fAnim, 2u);
                    }
                }
                else
                {
                    // Without stats, Options and Credits share a single row of two 310-wide
                    // buttons below the optional Buy row.
                    float _offset = bShowIAPDownloadButton ? 1f : 0f;
                    if (bShowIAPDownloadButton)
                    {
                        bBuy = m_pUI.Button(m_xBuyButton, CLocaliser.GetString("UI_BUY_BUTTON_OK"), fButtonLogoX - fButtonOffset * 0.5f, fButtonYBase * 1f + fButtonY + fY, fButtonOffset, fButtonHeight, fAnim, 2u);
                    }
                    bOptions = m_pUI.Button(m_xOptionsButton, CLocaliser.GetString("UI_TITLESCREEN_OPTIONS"), fButtonX2 + fTripleButtonWidth * 0.5f, fButtonYBase * (_offset + 1f) + fButtonY + fY, fTripleButtonWidth, fButtonHeight, fAnim, (uint)EUIButtonFlags.ExtendLeft);
                    bCredits = m_pUI.Button(m_xCreditsButton, CLocaliser.GetString("UI_TITLESCREEN_CREDITS"), fButtonLogoX - fTripleButtonWidth * 0.5f, fButtonYBase * (_offset + 1f) + fButtonY + fY, fTripleButtonWidth, fButtonHeight, fAnim, (uint)EUIButtonFlags.ExtendRight | (uint)EUIButtonFlags.ExtendDown);
                }

                // The shop is reached through a separate in-app-purchase button owned by m_pUI,
                // not through the grid.
                bShop = m_pUI.IAPButtonPressed();
            

                RenderChoosers(fTimeStep);
            }

            if (m_bCustomizationUnlocked)
            {
                // The squirrel slides in from above by up to 220 units as the screen fades in, and
                // is fully in place when the fade value is 1.
                float fCustHintSlide = (1.0f - GetFadeValue()) * 220f;
                float fCustomizationXPos = CRender.Get2DRightX() - 120.0f;
                // Overrides the previous line: the squirrel hangs at 80% of the right edge minus
                // 40.
                fCustomizationXPos = CRender.Get2DRightX() * 0.8f - 40f;
                float fCustomizationYPos = CRender.Get2DTopY() - 40.0f - fCustHintSlide;

                SVector2D vCustomiseTopLeft = new SVector2D(fCustomizationXPos, fCustomizationYPos);

                m_fCustomizationBubbleFade = CMath.Max(m_fCustomizationBubbleFade - fTimeStep, 0f);

                // Stays at 1 until the bubble timer drops below 0.5, then falls linearly to 0. For
                // example, 4.5 gives 1 and 0.25 gives 0.5.
                float fSitSquirrelFade = CMath.Clamp(m_fCustomizationBubbleFade * 2f, 0f, 1f);

                // The last argument lets the squirrel react to input only in Finish; before that
                // it just animates.
                bCustomize = m_pUI.UpdateAndRenderSwingingSquirrel(m_fTimer, vCustomiseTopLeft, 200f, 0.7f, fSitSquirrelFade, m_eState == ETitleScreenState.Finish);
            }
            // Only the first true flag in this chain is acted on, so at most one screen change
            // happens per frame.
            if (bShop)
            {
                m_pUI.ActivateScreen(EUIScreen.Shop, EUIActivateType.PushScreen);
            }
            else if (bAbout)
            {
                m_pUI.ActivateScreen(EUIScreen.About, EUIActivateType.PushScreen);
            }
            else if (bOptions)
            {
                m_pUI.ActivateScreen(EUIScreen.Options, EUIActivateType.PushScreen);
            }
            else if (bCredits)
            {
                CAnalytics.LogEvent("ViewCredits");
                m_pUI.SetExitCode(EUIExitCode.CreditsScreen);
                m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
            }
            else if (bStart)
            {
                // With level 1 still locked, Start exits the UI with a start-level code to begin
                // play directly.
                if (!bStartLevel1)
                {
                    m_pUI.SetExitCode(EUIExitCode.StartLevel);
                    m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
                }
                else
                {
                    m_pUI.ActivateScreen(EUIScreen.LevelSelect, EUIActivateType.PushScreen);
                }
            }
            else if (bAchievements)
            {
                CAnalytics.LogEvent("ViewAchievements");
                m_pUI.ActivateScreen(EUIScreen.Achievements, EUIActivateType.PushScreen);
            }
            else if (bLeaderboards)
            {
                CAnalytics.LogEvent("ViewLeaderboards");
                m_pUI.ActivateScreen(EUIScreen.Leaderboards, EUIActivateType.PushScreen);
            }
            else if (bProgressTree)
            {
                CAnalytics.LogEvent("ViewGameProgress");
                m_pUI.SetExitCode(EUIExitCode.ToProgressTree);
                m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
            }
            else if (bCustomize)
            {
                CGameSounds.Play(EGameSound.Select, 1f, 1f);
                CAnalytics.LogEvent("CustomizeSquirrel");
                m_pUI.ActivateScreen(EUIScreen.Customization, EUIActivateType.PushScreen);
            }
            else if (bBuy)
            {
                m_pUI.ActivateScreen(EUIScreen.Buy, EUIActivateType.PushScreen);
            }
        }
        
        /// <summary>
        /// Draws ten translucent rays around the logo centre. Each is a four-vertex triangle strip:
        /// bright orange at the inner radius, fully transparent at 400 units.
        /// </summary>
        private void RenderLogoRays(float fX, float fY, float fAlpha)
        {
            CRenderBuffer xRenderBuffer = CRender.Get2DRenderBuffer();
            uint uiInColour = CRender.RGBA(1f, 0.75f, 0f, fAlpha * 0.4f);
            uint uiOutColour = CRender.RGBA(1f, 0.25f, 0f, 0f);
            float fDepth = 20;
            int iNumRays = 10;
            // Each ray spans 45% of the spacing between rays: 2 * pi / 10 * 0.45, about 0.283
            // radians of a 0.628-radian step.
            float fAngle = CMath.Pi() * 2 / (float)iNumRays * 0.45f;
            // The inner radius grows with alpha, so rays start at the logo centre and move out to
            // 110 units as they fade in.
            float fStartDistance = 110 * fAlpha;
            float fEndDistance = 400;
            float fRadiusScale = 0.95f;
            for (int i = 0; i < iNumRays; i++)
            {
                float fA = (float)i * (CMath.Pi() * 2) / iNumRays;
                // The whole set turns at -0.15 radians per second of m_fTimer.
                fA += m_fTimer * -0.15f;
                float fB = fA + fAngle;
                int iBatchIndex = xRenderBuffer.BeginBatch(m_pUI.GetMaterial(EUITexture.Ray), EPrimitiveType.TriStrip, 15f, 4);
                // A ray whose batch could not begin (index -1) is skipped for this frame.
                if (iBatchIndex != -1)
                {
                    float fSinA = CMath.Sin(fA);
                    float fSinB = CMath.Sin(fB);
                    // Only the cosine, used for Y, is scaled, so the ray fan is slightly squashed
                    // vertically.
                    float fCosA = CMath.Cos(fA) * fRadiusScale;
                    float fCosB = CMath.Cos(fB) * fRadiusScale;
                    xRenderBuffer.SetVertex(fX + fStartDistance * fSinA, fY + fStartDistance * fCosA, 0f, 0f, 0f, uiInColour);
                    xRenderBuffer.SetVertex(fX + fStartDistance * fSinB, fY + fStartDistance * fCosB, 0f, 1f, 0f, uiInColour);
                    xRenderBuffer.SetVertex(fX + fEndDistance * fSinA, fY + fEndDistance * fCosA, 0f, 0f, fDepth, uiOutColour);
                    xRenderBuffer.SetVertex(fX + fEndDistance * fSinB, fY + fEndDistance * fCosB, 0f, 1f, fDepth, uiOutColour);
                    xRenderBuffer.EndBatch();
                }
            }
        }

        /// <summary>
        /// Gives every sparkle a random start delay of 0 to 5 seconds and a position relative to
        /// the logo centre.
        /// </summary>
        private void InitSparkles()
        {
            // Half of the 402x288 logo sprite. This turns table positions measured from the logo's
            // top-left into offsets from its centred pivot, so {13,16} becomes (-188, -128).
            float fOffsetX = -201;
            float fOffsetY = -144;

            for (int i = 0; i < NUM_SPARKLES; ++i)
            {
                m_aSparkles[i].fTimer = 0f;
                m_aSparkles[i].fDelay = CMath.RandomFloat() * 5f;
                m_aSparkles[i].vPos = new SVector2D(g_aiSparklePos[i, 0] + fOffsetX, g_aiSparklePos[i, 1] + fOffsetY);
            }
        }

        /// <summary>
        /// Each sparkle cycles between waiting and showing. A delay counts down, then the timer
        /// starts at 1 and falls at 0.5 per second, so each sparkle shows for 2 seconds before a
        /// new delay of 1.5 to 6.5 seconds.
        /// </summary>
        private void UpdateAndRenderSparkles(float fTimeStep, float fLogoX, float fLogoY)
        {
            CSpriteDef xStarSprite = new CSpriteDef();
            xStarSprite.Init(m_pUI.GetMaterial(EUITexture.Sparkle), 0, 0, 64, 64, 32, 32);
            CRenderBuffer xRenderBuffer = CRender.Get2DRenderBuffer();

            for (int i = 0; i < NUM_SPARKLES; ++i)
            {
                CSparkle xSparkle = m_aSparkles[i];

                if (xSparkle.fDelay > 0f)
                {
                    xSparkle.fDelay -= fTimeStep;
                    if (xSparkle.fDelay <= 0f)
                    {
                        // Setting the timer to 1 here makes the sparkle visible in this same
                        // frame.
                        xSparkle.fDelay = 0f;
                        xSparkle.fTimer = 1f;
                    }
                }
                else
                {
                    xSparkle.fTimer -= fTimeStep * 0.5f;

                    if (xSparkle.fTimer <= 0f)
                    {
                        xSparkle.fDelay = 1.5f + CMath.RandomFloat() * 5f;
                        xSparkle.fTimer = 0f;
                    }
                }
                
                if (xSparkle.fTimer > 0f)
                {
                    uint uiColour = CRender.RGBA(0.8f, 0.4f, 0f, 0.4f);

                    float fTimer = xSparkle.fTimer;
                    CXForm2D xStarXForm = new CXForm2D();
                    // sin(timer * pi) is 0 at both ends of the cycle and 1 at timer 0.5, so each
                    // sparkle grows and shrinks, with alpha following the same curve.
                    float fScale = CMath.Sin(fTimer * CMath.Pi());

                    uiColour = CRender.ReplaceAlpha(uiColour, fScale);
                    fScale *= 1.0f;

                    xStarXForm.Set(fTimer * 50.0f, fScale, fScale, xSparkle.vPos.fX + fLogoX, xSparkle.vPos.fY + fLogoY, 0f, null);
                    xRenderBuffer.DrawSprite(xStarXForm, xStarSprite, uiColour, -5.0f);

                    // A second, smaller copy (45% of the size) spins faster (110 against 50 per
                    // unit of timer) on the same spot, giving each sparkle a layered look.
                    fScale *= 0.45f;

                    xStarXForm.Set(fTimer * 110.0f, fScale, fScale, xSparkle.vPos.fX + fLogoX, xSparkle.vPos.fY + fLogoY, 0f, null);
                    xRenderBuffer.DrawSprite(xStarXForm, xStarSprite, uiColour, -5.0f);
                }
            }
        }
    }
}
