/*
 * Runs the front-end UI. The constructor loads one material per EUITexture entry from a static
 * table, cuts icon sprites out of those materials and registers its screens with a CUISystem under
 * their EUIScreen indices. Each frame UpdateAndRender refreshes the shop icon and moves gamepad
 * focus, then lets the screen system run the active screen, which calls back into immediate-mode
 * helpers such as Button, ArrowButton, DrawBox and Title that draw and report presses in the same
 * call. Button records each button's rectangle in m_ButtonMappings for HandleGamePadSelection to
 * walk, and ActivateScreen clears those records so the next screen rebuilds them. Backdrops use
 * two texture slots swapped by SwitchTexture, while a style blend timer cross-fades old and new
 * styles together with the seasonal effects.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
#region Classes
public class CUI
{
    #region Constants
    public const float UI_DEFAULT_BUTTON_HEIGHT = 86f;
    #endregion

    #region Vars
    /// <summary>
    /// Starts true so the first SwitchTexture call loads a backdrop even before any style change
    /// has been detected; SwitchTexture clears it after each load.
    /// </summary>
    protected bool m_bBackdropChanged = true;
    /// <summary>
    /// Rebuilt by SetupStaticData on every construction and indexed by EUITexture, so entry order
    /// must follow the enum order.
    /// </summary>
    protected static SUITexture[] s_aTextures;
    /// <summary>
    /// One material per EUITexture entry, parallel to s_aTextures and filled in the constructor.
    /// </summary>
    protected CMaterial[] m_aMaterials;
    /// <summary>
    /// Two-slot double buffer of backdrop textures; SwitchTexture loads into the slot named by
    /// m_iCurrentBackdropBuffer and then flips that index.
    /// </summary>
    protected CTexture[] m_apBackgrounds;
    /// <summary>
    /// Slot (0 or 1) that the next SwitchTexture load will overwrite; it toggles after every load.
    /// </summary>
    protected int m_iCurrentBackdropBuffer;
    /// <summary>
    /// Slot holding the previously loaded backdrop, drawn as the fading overlay while
    /// m_fStyleBlendTimer is above zero.
    /// </summary>
    protected int m_iCurrentBackdrop;
    /// <summary>
    /// Slot holding the most recently loaded backdrop, drawn as the base layer by RenderFEBackdrop
    /// and returned by the texture getters.
    /// </summary>
    protected int m_iDestinationBackdrop;

    /// <summary>
    /// Opaque, wrapping material whose texture is swapped to the current backdrop just before
    /// drawing.
    /// </summary>
    protected CMaterial m_BGMaterial;
    /// <summary>
    /// Clone of the backdrop material with standard blending, used to draw the outgoing backdrop
    /// over the new one during a style blend.
    /// </summary>
    protected CMaterial m_BGBlendMaterial;
    /// <summary>
    /// Seasonal particle effects drawn behind the front end, reinitialised whenever the displayed
    /// style changes.
    /// </summary>
    protected CSeasonalFX m_SeasonalFX;
    /// <summary>
    /// Colour table indexed by EUIColour, filled in SetupStaticData.
    /// </summary>
    protected static SVector[] s_avColours;
    /// <summary>
    /// Font size table indexed by EUIFontSize, filled in SetupStaticData.
    /// </summary>
    protected static float[] s_afSizes;
    /// <summary>
    /// Sprite definitions indexed by EUIIcon; every slot is allocated, but only those given an Init
    /// call in the constructor point at a texture region.
    /// </summary>
    protected CSpriteDef[] m_aIcons;
    protected CGameData m_pGameData;
    protected CLevelData m_pLevelData;
    protected CUISystem m_pUISystem;
    protected CFont m_pMainFont;
    protected CFont m_pTitleFont;
    /// <summary>
    /// Grows by 0.05 per unit of time step each time a backdrop is rendered and is never wrapped;
    /// its fractional part is the horizontal tiling offset, and ArrowButton also uses it to drive
    /// the pulsing shop and cheat icons.
    /// </summary>
    protected float m_fBGScroll;
    /// <summary>
    /// Counts down from 1 to 0 at 2 per unit of time step while a style cross-fade runs, so a blend
    /// lasts half a unit; zero means no blend is in progress.
    /// </summary>
    protected float m_fStyleBlendTimer;
    /// <summary>
    /// Style currently shown; -1 means none yet, which makes the next style change snap instead of
    /// blending.
    /// </summary>
    protected int m_iStyle;
    /// <summary>
    /// Style whose backdrop is loaded, or being loaded, into the destination slot; SwitchTexture
    /// builds its file path from this value.
    /// </summary>
    protected int m_iDestStyle;
    /// <summary>
    /// Style of the current level, re-read each UpdateAndRenderSeasonalFX call and compared against
    /// m_iStyle to start a transition.
    /// </summary>
    protected int m_iTargetStyle;
    /// <summary>
    /// Style the seasonal effects were last initialised with; starting at -1 forces an Init once a
    /// real style is chosen.
    /// </summary>
    protected int m_iSeasonalFXStyle;
    /// <summary>
    /// Accumulates time only while the shop icon is visible and sets the rotation of its swirl.
    /// </summary>
    private static float fTimer = 0f;
    private static float fTimer2 = 0f;
    protected bool m_bProgressTreeFromFE; //will the next time you visit the progress tree have come from the frontend?  Only important for win8 backbutton 
    protected bool m_bCustomizeFromResultsScreen;
    protected bool m_bBuyFromResultsScreen;

    private static CWordWrapper wrapper = new CWordWrapper();

    /// <summary>
    /// Signpost text and icon file are only stored here; the signpost screen reads them back
    /// through the getters below.
    /// </summary>
    protected string m_szSignpostText;
    protected string m_szSignpostIconFile;

    /// <summary>
    /// Set by screens through SetExitCode and cleared by ActivateScreen for every activation type
    /// except Exit.
    /// </summary>
    protected EUIExitCode m_eExitCode;
    /// <summary>
    /// Answer from the confirmation dialog; ActivateScreen resets it to None whenever the screen
    /// being left is not that dialog.
    /// </summary>
    protected EUIDialogResult m_eDialogResult;

    /// <summary>
    /// Gates the shop icon in UpdateIAPButton together with the cheat and costume checks.
    /// </summary>
    public bool m_bShopAvailable;

    /// <summary>
    /// Follows the current screen's fade value, or its running maximum while
    /// m_bKeepIAPIconDuringTransition is set.
    /// </summary>
    public float m_fIAPButtonFade;
    public CButtonState m_IAPButton;
    /// <summary>
    /// Written only on frames where the shop icon is drawn, so it keeps its last value while the
    /// icon is hidden.
    /// </summary>
    public bool m_bIAPButtonPressed;
    /// <summary>
    /// Set by ActivateScreen on pushes to screens that show the icon and on every pop, so the fade
    /// does not dip between two screens that both show it.
    /// </summary>
    public bool m_bKeepIAPIconDuringTransition;

    public float m_fBuyButtonFade;
    public CButtonState m_BuyButton;
    public bool m_bBuyButtonPressed;
    public bool m_bKeepBuyIconDuringTransition;

    /// <summary>
    /// Wraps in the range 0 to 1 each frame and drives the shake of the focused button.
    /// </summary>
    public float m_fAnimTimer;

    protected CBouncingBabies m_pBouncingBabies;

    /// <summary>
    /// Rectangles of the buttons drawn on the current screen, added on each button's first Button
    /// call and cleared by ActivateScreen.
    /// </summary>
    private List<CButtonMap> m_ButtonMappings;
    /// <summary>
    /// Button with gamepad focus, compared by reference against each CButtonState passed to Button.
    /// </summary>
    private CButtonState m_CurrentButton;
    /// <summary>
    /// Bounding box of all mapped rectangles, rebuilt by BuildMinMax and used to end the free-space
    /// navigation search.
    /// </summary>
    private SVector2D m_ButtonMin;
    private SVector2D m_ButtonMax;
    /// <summary>
    /// Optional navigation grid indexed [x, y] with null cells as gaps; ActivateScreen does not
    /// clear it, so it stays until SetButtonGrid replaces it.
    /// </summary>
    private CButtonMap[,] m_ButtonGrid;
    /// <summary>
    /// Turned off by DisableButtonMaps and back on by ActivateScreen; while off, buttons are not
    /// recorded, highlighted or triggered by ActionX.
    /// </summary>
    private bool m_bUseButtonMaps = true;
    #endregion

    #region Methods
    public EUIDialogResult GetDialogResult() { return m_eDialogResult; }
    public void SetDialogResult(EUIDialogResult eResult) { m_eDialogResult = eResult; }
    public CFont GetFont() { return m_pMainFont; }
    public CFont GetTitleFont() { return m_pTitleFont; }
    public bool IsActive() { return m_pUISystem.IsActive(); }
    public EUIExitCode GetExitCode() { return m_eExitCode; }
    public void SetExitCode(EUIExitCode eCode) { m_eExitCode = eCode; }
    public void FlushScreenStack() { m_pUISystem.FlushScreenStack(); }
    /// <summary>
    /// The enum value is used directly as an array index, so it must be below that enum's Count
    /// entry or the lookup throws.
    /// </summary>
    public float GetFontSize(EUIFontSize eSize) { return s_afSizes[(int)eSize]; }
    public SVector GetColour(EUIColour eColour) { return s_avColours[(int)eColour]; }
    public CMaterial GetMaterial(EUITexture eTex) { return m_aMaterials[(int)eTex]; }
    public CMaterial GetBackdropMaterial()
    {
        return m_BGMaterial;
    }

    public CGameData GetGameData() { return m_pGameData; }
    public CLevelData GetLevelData() { return m_pLevelData; }
    public CSpriteDef GetIcon(int iIcon) { return m_aIcons[iIcon]; }
    public void SetHoldScreenSwitching(bool bHold) { m_pUISystem.SetHoldScreenSwitching(bHold); }
    public void SetProgressTreeFromFE(bool bFE) { m_bProgressTreeFromFE = bFE; }
    public bool ProgressTreeFromFE() { return m_bProgressTreeFromFE; }

    public void SetCustomizeFromResultsScreen(bool bVal) { m_bCustomizeFromResultsScreen = bVal; }
    public bool CustomizeFromResultsScreen() { return m_bCustomizeFromResultsScreen; }
    public void SetBuyFromResultsScreen(bool bVal) { m_bBuyFromResultsScreen = bVal; }
    public bool BuyFromResultsScreen() { return m_bBuyFromResultsScreen; }

    public void SetSignpostData(string szText, string szIconFile)
    {
        m_szSignpostText = szText;
        m_szSignpostIconFile = szIconFile;
    }

    public string GetSignpostText()
    {
        return m_szSignpostText;
    }

    public string GetSignpostIconFilename()
    {
        return m_szSignpostIconFile;
    }

    /// <summary>
    /// Reports the result of the last frame on which the shop icon was visible.
    /// </summary>
    public bool IAPButtonPressed() { return m_bIAPButtonPressed; }
    public bool BuyButtonPressed() { return m_bBuyButtonPressed; }

    /// <summary>
    /// The grid is stored by reference and must hold the same CButtonState objects the screen
    /// passes to Button for focus to be found in it.
    /// </summary>
    public void SetButtonGrid(CButtonMap[,] buttonGrid) { m_ButtonGrid = buttonGrid; }

    /// <summary>
    /// Scans column by column (gx outer, gy inner) and stops at the first cell holding pState; if
    /// there is no grid or no match, x and y keep the caller's values, which HandleGamePadSelection
    /// starts at 0, 0.
    /// </summary>
    public void GetButtonPositionFromGrid(CButtonState pState, ref int x, ref int y)
    {
        if (m_ButtonGrid == null)
        {
            return;
        }

        for (int gx = 0; gx < m_ButtonGrid.GetLength(0); gx++)
        {
            for (int gy = 0; gy < m_ButtonGrid.GetLength(1); gy++)
            {
                if (m_ButtonGrid[gx, gy] != null && m_ButtonGrid[gx, gy].buttonState == pState)
                {
                    x = gx;
                    y = gy;
                    return;
                }
            }
        }
    }

    public void SetCurrentButton(CButtonState state) { m_CurrentButton = state; }
    /// <summary>
    /// Lasts only until the next ActivateScreen, which switches button maps back on.
    /// </summary>
    public void DisableButtonMaps() { m_bUseButtonMaps = false; }

    /// <summary>
    /// Recomputes the box from scratch using sentinel extremes; for a button at (480, 320) sized
    /// 200 by 86 the box is (380, 277) to (580, 363). With no mappings min stays at float.MaxValue
    /// and max at float.MinValue, so the free navigation loop never runs.
    /// </summary>
    public void BuildMinMax()
    {
        m_ButtonMin.fX = float.MaxValue;
        m_ButtonMin.fY = float.MaxValue;
        m_ButtonMax.fX = float.MinValue;
        m_ButtonMax.fY = float.MinValue;

        for (int i = 0; i < m_ButtonMappings.Count; i++)
        {
            SVector2D min = new SVector2D(m_ButtonMappings[i].aPosition.fX - m_ButtonMappings[i].aDimensions.fX * 0.5f, m_ButtonMappings[i].aPosition.fY - m_ButtonMappings[i].aDimensions.fY * 0.5f);
            SVector2D max = new SVector2D(m_ButtonMappings[i].aPosition.fX + m_ButtonMappings[i].aDimensions.fX * 0.5f, m_ButtonMappings[i].aPosition.fY + m_ButtonMappings[i].aDimensions.fY * 0.5f);

            if (min.fX < m_ButtonMin.fX) m_ButtonMin.fX = min.fX;
            if (min.fY < m_ButtonMin.fY) m_ButtonMin.fY = min.fY;
            if (max.fX > m_ButtonMax.fX) m_ButtonMax.fX = max.fX;
            if (max.fY > m_ButtonMax.fY) m_ButtonMax.fY = max.fY;
        }
    }
    #endregion

    #region Constructors
    /// <summary>
    /// SetupStaticData has to run first because the material loop below reads s_aTextures; the
    /// materials and icons must exist before the screens are constructed, since each screen
    /// receives this object.
    /// </summary>
    public CUI(CFont pFont, CFont pTitleFont, CGameData pGameData, CLevelData pLevelData)
    {
        SetupStaticData();

        m_aMaterials = new CMaterial[(int)EUITexture.Count];
        m_apBackgrounds = new CTexture[2];
        m_aIcons = new CSpriteDef[(int)EUIIcon.Max];

        m_pUISystem = new CUISystem();
        m_pMainFont = pFont;
        m_pTitleFont = pTitleFont;
        m_pGameData = pGameData;
        m_pLevelData = pLevelData;


        m_fAnimTimer = 0f;

        int i;
        bool bMip;

        for (i = 0; i < (int)EUITexture.Count; i++)
        {
            // The mip-map flag comes from the hi-res column unless the device is an HDPhone, which
            // uses the lo-res column instead.
            bMip = s_aTextures[i].bMipMapForHiRes;

            if (CBase.GetDeviceType() == EDeviceType.HDPhone)
            {
                bMip = s_aTextures[i].bMipMapForLoRes;
            }

            m_aMaterials[i] = new CMaterial();
            m_aMaterials[i].m_Texture = CTexture.LoadTexture(EAssetGroup.FrontEnd, s_aTextures[i].szFileName, bMip);
            m_aMaterials[i].m_eBlendMode = s_aTextures[i].eBlend;
            m_aMaterials[i].m_bUWrap = m_aMaterials[i].m_bVWrap = s_aTextures[i].bUVWrap;

            if (CBase.GetDeviceType() == EDeviceType.HDPhone)
            {
                // A negative mip bias makes sampling favour the more detailed mip levels on
                // HDPhone devices.
                m_aMaterials[i].m_fMipBias = -0.25f;
            }
        }

        // Only the baby squirrel material's shader changes, and only on devices other than
        // HDPhone.
        if (CBase.GetDeviceType() != EDeviceType.HDPhone)
        {
            m_aMaterials[(int)EUITexture.BabySquirrel].m_eShader = EShader.EShader_Default;
        }

        // Every slot gets an object so that GetIcon never returns null, even for icons without an
        // Init call.
        for (i = 0; i < (int)EUIIcon.Max; i++)
        {
            m_aIcons[i] = new CSpriteDef();
        }

        // Every Init call passes a material and six numbers; in most entries the last two sit at
        // or near the first two plus half of the third and fourth, spelled out as 82 + 224/2 and
        // 96 + 95/2 for StarV, while TapMe's 90, 96 on a 128 by 96 region does not follow that
        // pattern.
        m_aIcons[(int)EUIIcon.Away].Init(
            m_aMaterials[(int)EUITexture.Icons],
            0f,
            40f,
            40f,
            40f,
            20f,
            60f
        );
        m_aIcons[(int)EUIIcon.End].Init(
            m_aMaterials[(int)EUITexture.Icons],
            0f,
            92f,
            32.0f,
            38.0f,
            16f,
            112f
        );
        m_aIcons[(int)EUIIcon.Here].Init(
            m_aMaterials[(int)EUITexture.Icons],
            32f,
            92f,
            32.0f,
            38.0f,
            48f,
            112f
        );
        m_aIcons[(int)EUIIcon.ProgressArrow].Init(
            m_aMaterials[(int)EUITexture.Icons],
            64f,
            92f,
            32.0f,
            38.0f,
            80f,
            112f
        );

        m_aIcons[(int)EUIIcon.ResAcornEmpty].Init(
            m_aMaterials[(int)EUITexture.Icons],
            0f,
            129f,
            32.0f,
            38.0f,
            16f,
            147f
        );

        m_aIcons[(int)EUIIcon.ResAcornFull].Init(
            m_aMaterials[(int)EUITexture.Icons],
            32f,
            129f,
            32.0f,
            38.0f,
            48f,
            147f
        );

        m_aIcons[(int)EUIIcon.ResMedal].Init(
            m_aMaterials[(int)EUITexture.Icons],
            64f,
            129f,
            32.0f,
            38.0f,
            81f,
            147f
        );

        m_aIcons[(int)EUIIcon.SmallAcorn].Init(
            m_aMaterials[(int)EUITexture.Icons],
            40f,
            0f,
            80f,
            80f,
            80f,
            40f
        );

        m_aIcons[(int)EUIIcon.LevelAcornCollected].Init(
            m_aMaterials[(int)EUITexture.Icons],
            128,
            128,
            64,
            64,
            160,
            160
        );

        m_aIcons[(int)EUIIcon.LevelAcornEmpty].Init(
            m_aMaterials[(int)EUITexture.Icons],
            128,
            192,
            58,
            64,
            160,
            226
        );

        m_aIcons[(int)EUIIcon.LevelAcornFull].Init(
            m_aMaterials[(int)EUITexture.Icons],
            128,
            0,
            64,
            64,
            160,
            32
        );

        m_aIcons[(int)EUIIcon.LevelAcornBandwagon].Init(
            m_aMaterials[(int)EUITexture.Icons],
            192,
            0,
            64,
            64,
            224,
            32
        );

        m_aIcons[(int)EUIIcon.LevelMedal].Init(
            m_aMaterials[(int)EUITexture.Icons],
            128,
            64,
            64,
            64,
            160,
            96
        );

        m_aIcons[(int)EUIIcon.LevelMedalEmpty].Init(
            m_aMaterials[(int)EUITexture.Icons],
            192,
            64,
            64,
            61,
            224,
            96
        );

        m_aIcons[(int)EUIIcon.LevelTimer].Init(
            m_aMaterials[(int)EUITexture.Icons],
            192,
            128,
            64,
            61,
            224,
            160
        );

        m_aIcons[(int)EUIIcon.Arrow].Init(
            m_aMaterials[(int)EUITexture.Icons],
            0,
            176,
            80,
            80,
            40,
            212
        );
        // Written as 188 + 33, roughly half the 68 width added to the 188 start.
        m_aIcons[(int)EUIIcon.SmallTick].Init(
            m_aMaterials[(int)EUITexture.Icons],
            188,
            190,
            68,
            65,
            188 + 33,
            223
        );

        m_aIcons[(int)EUIIcon.SkipVideo].Init(
            m_aMaterials[(int)EUITexture.SkipVideo],
            0,
            0,
            64,
            64,
            32,
            32
        );

        m_aIcons[(int)EUIIcon.HelpButton].Init(
            m_aMaterials[(int)EUITexture.HelpButton],
            0,
            0,
            64,
            64,
            32,
            32
        );

        m_aIcons[(int)EUIIcon.ShopButton].Init(
            m_aMaterials[(int)EUITexture.ShopButton],
            0,
            22,
            64,
            84,
            32,
            74
        );

        m_aIcons[(int)EUIIcon.MiniRays].Init(
            m_aMaterials[(int)EUITexture.MiniRays],
            0,
            0,
            128,
            128,
            64,
            64
        );

        m_aIcons[(int)EUIIcon.IAPSwirl].Init(
            m_aMaterials[(int)EUITexture.IAPSwirl],
            0,
            0,
            128,
            128,
            64,
            64
        );

        m_aIcons[(int)EUIIcon.TapMe].Init(
            m_aMaterials[(int)EUITexture.TapMe],
            0,
            0,
            128,
            96,
            90f,
            96f
        );

        m_aIcons[(int)EUIIcon.RayBurstX].Init(
            m_aMaterials[(int)EUITexture.RayBurstX],
            0,
            0,
            256,
            128,
            128,
            64
        );

        m_aIcons[(int)EUIIcon.RayBurst256].Init(
            m_aMaterials[(int)EUITexture.RayBurst256],
            0,
            0,
            256,
            128,
            128,
            64
        );

        m_aIcons[(int)EUIIcon.RayBurstDiamond].Init(
            m_aMaterials[(int)EUITexture.RayBurstDiamond],
            0,
            0,
            256,
            128,
            128,
            64
        );

        m_aIcons[(int)EUIIcon.BigFatCheatIcon].Init(
            m_aMaterials[(int)EUITexture.LavaBurst],
            0,
            0,
            128,
            128,
            64,
            64
        );

        m_aIcons[(int)EUIIcon.SingleStar].Init(
            m_aMaterials[(int)EUITexture.Icons],
            0,
            0,
            80,
            80,
            40,
            40
        );

        m_aIcons[(int)EUIIcon.HappyFamily].Init(
            m_aMaterials[(int)EUITexture.Icons],
            0,
            87,
            80,
            80,
            40,
            87 + 40
        );

        m_aIcons[(int)EUIIcon.SkipIcon].Init(
            m_aMaterials[(int)EUITexture.Icons],
            0,
            176,
            80,
            80,
            40,
            176 + 40
        );

        // StarV and StarInvertedV share a 224 by 95 region size, one starting at 96 and the other
        // at 0 on the second axis.
        m_aIcons[(int)EUIIcon.StarV].Init(
            m_aMaterials[(int)EUITexture.Icons],
            82,
            96,
            224,
            95,
            82 + 112f,
            96f + 47.5f
        );

        m_aIcons[(int)EUIIcon.StarInvertedV].Init(
            m_aMaterials[(int)EUITexture.Icons],
            82,
            0,
            224,
            95,
            82 + 112f,
            0 + 47.5f
        );

        m_aIcons[(int)EUIIcon.UIButtonRect].Init(
            m_aMaterials[(int)EUITexture.Icons],
            10,
            282,
            60,
            45,
            40f,
            282f + 22.5f
        );

        m_aIcons[(int)EUIIcon.TrueAcorns].Init(
            m_aMaterials[(int)EUITexture.Icons],
            0,
            342,
            115,
            130,
            57.5f,
            342 + 65f
        );

        // Each screen is stored under its EUIScreen index; RenderProgressTreeBackdrop,
        // UpdateAndRender and PopupDialog cast GetScreen results to concrete types, so each index
        // must stay paired with the class registered here.
        m_pUISystem.RegisterScreen(new CPausedScreen(this), (int)EUIScreen.Paused);
        m_pUISystem.RegisterScreen(new CResultsScreen(this), (int)EUIScreen.Results);
        m_pUISystem.RegisterScreen(new CFailedScreen(this), (int)EUIScreen.Failed);

        m_pUISystem.RegisterScreen(new CTitleScreen(this), (int)EUIScreen.Title);

        m_pUISystem.RegisterScreen(new CLevelSelectScreen(this), (int)EUIScreen.LevelSelect);

        m_pUISystem.RegisterScreen(new COptionsScreen(this), (int)EUIScreen.Options);
        m_pUISystem.RegisterScreen(new CCreditsScreen(this), (int)EUIScreen.Credits);
        m_pUISystem.RegisterScreen(new CCustomizationScreen(this), (int)EUIScreen.Customization);
        m_pUISystem.RegisterScreen(new CConfirmationDialogScreen(this), (int)EUIScreen.ConfirmationDialog);

        m_pUISystem.RegisterScreen(new CProgressTreeScreen(this), (int)EUIScreen.ProgressTree);

        m_pUISystem.RegisterScreen(new CSignpostScreen(this), (int)EUIScreen.Signpost);

        m_pUISystem.RegisterScreen(new CIntroMovieScreen(this), (int)EUIScreen.IntroMovie);
        m_pUISystem.RegisterScreen(new CIntroControlsScreen(this), (int)EUIScreen.IntroControls);

        m_pUISystem.RegisterScreen(new CAchievementScreen(this), (int)EUIScreen.Achievements);
        m_pUISystem.RegisterScreen(new CLeaderboardScreen(this), (int)EUIScreen.Leaderboards);

        m_pUISystem.RegisterScreen(new CBuyScreen(this), (int)EUIScreen.Buy);
        m_pUISystem.RegisterScreen(new CAboutScreen(this), (int)EUIScreen.About);

        m_pUISystem.RegisterScreen(new CShopScreen(this), (int)EUIScreen.Shop);

        m_fBGScroll = 0;

        // -1 makes the first style change from UpdateAndRenderSeasonalFX snap straight to the
        // level style instead of blending.
        m_iStyle = -1;// Asset can decide backdrop style
        m_iTargetStyle = -1;
        m_iDestStyle = -1;
        m_fStyleBlendTimer = 0;
        m_iSeasonalFXStyle = -1;

        m_bCustomizeFromResultsScreen = false;
        m_bProgressTreeFromFE = false;

        m_SeasonalFX = new CSeasonalFX();
        // With m_fBGScroll at zero the effects start at (480, 320) with initial style 3;
        // m_iSeasonalFXStyle stays -1, so they are reinitialised once a real style is adopted.
        m_SeasonalFX.SetFor2D(new SVector2D(480f + 960f * m_fBGScroll, 320f), 2.0f);
        m_SeasonalFX.Init(CRender.Get2DRenderBuffer(), 3, new SVector2D(480f, 320f));

        m_pBouncingBabies = new CBouncingBabies();
        m_pBouncingBabies.Init(GetMaterial(EUITexture.BabySquirrel));

        m_bShopAvailable = false;
        if (CBase.FeatureSupported(EDeviceFeature.IAPs))
        {
            m_bShopAvailable = false;
        }

        // Both button states start cleared so no press animation is pending.
        m_IAPButton = new CButtonState();
        m_IAPButton.Reset();
        m_fIAPButtonFade = 0f;
        m_bIAPButtonPressed = false;
        m_bKeepIAPIconDuringTransition = false;

        m_BuyButton = new CButtonState();
        m_BuyButton.Reset();
        m_fBuyButtonFade = 0f;
        m_bBuyButtonPressed = false;
        m_bKeepBuyIconDuringTransition = false;

        // The texture is left unset here and is assigned by the backdrop renderers every frame
        // before drawing.
        m_BGMaterial = new CMaterial();
        m_BGMaterial.m_bUWrap = true;
        m_BGMaterial.m_bVWrap = true;
        m_BGMaterial.m_eBlendMode = EBlendMode.Off;
        m_BGMaterial.m_eShader = EShader.EShader_Default;
        m_BGMaterial.m_eStencilMode = EStencilMode.Clear;

        // Cloning copies the wrap and stencil settings so the overlay tiles the same way; only
        // blending changes, so the fading backdrop can be drawn with alpha.
        m_BGBlendMaterial = m_BGMaterial.Clone();
        m_BGBlendMaterial.m_eBlendMode = EBlendMode.Standard;
        m_BGBlendMaterial.m_eShader = EShader.EShader_Default;


        //Abstractions
        m_ButtonMappings = new List<CButtonMap>();
    }
    #endregion

    #region Functions
    /// <summary>
    /// Each array size comes from an enum's Count, a constant, so the initializer element counts
    /// must equal it or the code does not compile; entry order must also match the enum because
    /// every lookup is by index.
    /// </summary>
    private void SetupStaticData()
    {
        // Each entry carries the file name, the two mip-map flags, the blend mode and the wrap
        // flag that the constructor reads back when it builds the materials.
        s_aTextures = new SUITexture[(int)EUITexture.Count] {
            new SUITexture("ui\\buttonrect",             true,   false,  EBlendMode.Standard,   false),
            new SUITexture("ui\\buttonrect_lit",         true,   false,  EBlendMode.Standard,   false),
            new SUITexture("ui\\levelselectbuttons",            true,   false,  EBlendMode.Add,        false),
            new SUITexture("ui\\logo",            true,   false,  EBlendMode.Add,        false),
            new SUITexture("ui\\uistars",               true,   true ,  EBlendMode.Add,        false),
            new SUITexture("ui\\progresstree",               true,   true ,  EBlendMode.Add,        false),
            new SUITexture("ui\\acornfill",                 true,   false,  EBlendMode.Add,        true),
            new SUITexture("ui\\sadfamily",                 true,   false,  EBlendMode.Add,        true),
            new SUITexture("ui\\achievementpopup",              true,   false,  EBlendMode.Add,        false),
            new SUITexture("ui\\ray",                   true,   true,   EBlendMode.Add,   false),
            new SUITexture("ui\\sparkle",               true,   true,   EBlendMode.Add,   false),
            new SUITexture("ui\\minirays",              true,   false,  EBlendMode.Add,       false),
            new SUITexture("ui\\iapswirl",              true,   false,  EBlendMode.Multiply,   false),
            new SUITexture("ui\\skipvid",               true,   false,  EBlendMode.Add,        false),
            new SUITexture("ui\\help",                  true,   false,  EBlendMode.Add,        false),
            new SUITexture("ui\\shop",                  true,   false,  EBlendMode.Add,        false),
            new SUITexture("ui\\tap_me",                true,   false,  EBlendMode.Add,        false),
            new SUITexture("entities\\signpostghost",   true,   true,   EBlendMode.Add,        false),
            new SUITexture("entities\\babysquirrel",    true,   true,   EBlendMode.Add,        false),
            new SUITexture("ui\\achievements",          true,   true,   EBlendMode.Add,        false),
            new SUITexture("ui\\xbltitlebar",          true,   true,   EBlendMode.Add,        false),
            new SUITexture("ui\\upgradeNowWP7",      true,   true,   EBlendMode.Add,        false),
            new SUITexture("ui\\leaderboardWorld",      true,   true,   EBlendMode.Add,        false),
            new SUITexture("ui\\leaderboardSolo",       true,   true,   EBlendMode.Add,        false),
            new SUITexture("ui\\leaderboardFriends",    true,   true,   EBlendMode.Add,        false),
            new SUITexture("ui\\ChestyMorgan",          true,   true,   EBlendMode.Add,        false),
            new SUITexture("ui\\XboxButtons",           true,   true,   EBlendMode.Add,        false),
            new SUITexture("ui\\chooser_background_lozenge",           true,   true,   EBlendMode.Add,        false),
            new SUITexture("ui\\happyCoupleSprites",           true,   true,   EBlendMode.Add,        false),
            new SUITexture("ui\\rayburstx",             true,   true,   EBlendMode.Add,        false),
            new SUITexture("ui\\rayburst256",           true,   true,   EBlendMode.Add,        false),
            new SUITexture("ui\\rayburstdiamond",       true,   true,   EBlendMode.Add,        false),
            new SUITexture("ui\\lavaburst",             true,   true,   EBlendMode.Add,        false),
        };

        // RGBA colours with components in the 0 to 1 range, indexed by EUIColour.
        s_avColours = new SVector[(int)EUIColour.Count] {
            new SVector(1.0f, 1.0f,     1.0f,   1.0f),
            new SVector(1.0f, 0.8f,     0.2f,   1.0f),
            new SVector(1.0f, 1.0f,     0.0f,   1.0f),
            new SVector(0.5f, 0.5f,     0.5f,   1.0f),
            new SVector(1.0f, 0.8f,     0.2f,   1.0f),
            new SVector(0.2f, 0.8f,     0.2f,   1.0f),
            new SVector(1.0f, 1.0f,     1.0f,   1.0f),
            new SVector(1.0f, 0.3f,     0.3f,   1.0f)
        };

        // Button reads the Normal and Button sizes, while Title and TitleEx read Large.
        s_afSizes = new float[(int)EUIFontSize.Count] {
            25.0f,
            35.0f,
            38.0f,
            45.0f,
            55.0f,
            72.0f
        };

    }

    ~CUI()
    {

    }

    /// <summary>
    /// Compares screen objects by reference, so this is true only when the registered screen for
    /// that index is the one currently on top.
    /// </summary>
    public bool ScreenIsActive(EUIScreen screen)
    {
        if (m_pUISystem.GetCurrentScreen() == m_pUISystem.GetScreen((int)screen))
        { return true; }

        return false;
    }

    /// <summary>
    /// The shop icon and gamepad focus are updated before the screen system runs, so Button and
    /// IAPButtonPressed calls made by screens during this frame already see the new focus and press
    /// state.
    /// </summary>
    public void UpdateAndRender(float fTimeStep)
    {
        UpdateIAPButton(fTimeStep);
        UpdateBuyButton(fTimeStep);
        HandleGamePadSelection();

        // Keeps the timer in the range 0 to 1; for example 0.98 plus a 0.05 step gives 0.03.
        m_fAnimTimer = (m_fAnimTimer + fTimeStep) % 1.0f;
        m_pUISystem.UpdateAndRender(fTimeStep);

        if (CGame.GetInstance().InFrontEnd() ||
            CGame.GetInstance().InProgressTree())
        {
            if (m_pUISystem.GetCurrentScreen() == m_pUISystem.GetScreen((int)EUIScreen.Title) ||
                m_pUISystem.GetCurrentScreen() == m_pUISystem.GetScreen((int)EUIScreen.ProgressTree)
            )
            {
                // Counts levels 0 to 79 whose acorns are cleared and shows one baby per three,
                // rounding down by integer division, so 10 cleared levels give 3 babies.
                int iNum = 0;
                for (int i = 0; i < 80; i++)
                {
                    if (m_pGameData.GetLevelState(i).bAcornsCleared)
                    {
                        iNum++;
                    }
                }

                if (CBase.ShowDebugOutput())
                {
                    // When debug output is on, the count is fixed at 26 whatever the progress.
                    m_pBouncingBabies.SetCount(26);
                }
                else
                {
                    m_pBouncingBabies.SetCount(iNum / 3);
                }
            }
            else
            {
                // Front-end screens other than the title and progress tree set the count to zero.
                m_pBouncingBabies.SetCount(0);
            }

            // On the progress tree the babies get the tree's scroll offset so they move with it;
            // elsewhere they get no vertical offset.
            float fScrollY = 0f;
            if (CGame.GetInstance().InProgressTree())
            {
                fScrollY = ((CProgressTreeScreen)m_pUISystem.GetScreen((int)EUIScreen.ProgressTree)).GetScrollOffset();
            }

            m_pBouncingBabies.UpdateAndRender(fTimeStep, fScrollY);
        }
    }

    /// <summary>
    /// Moves focus one step per key press; nothing happens while the focused button has no mapping
    /// on this screen, which includes any frame where m_CurrentButton is null or was recorded on a
    /// previous screen.
    /// </summary>
    private void HandleGamePadSelection()
    {
        CButtonState activeButton = null;

        CButtonMap currentState = GetButtonByState(m_CurrentButton);

        if (currentState != null)
        {
            SVector2D desiredPos = currentState.aPosition;

            SVector2D correction = new SVector2D(0f, 0f);
            bool thumbSelect = false;

            // Up/Down and Left/Right are tested separately, so pressing one of each in the same
            // frame gives a diagonal step.
            if (CInput.KeyPressed(EKeys.Up))
            {
                thumbSelect = true;
                correction.fY = -1;
            }
            else if (CInput.KeyPressed(EKeys.Down))
            {
                thumbSelect = true;
                correction.fY = +1;
            }

            if (CInput.KeyPressed(EKeys.Left))
            {
                thumbSelect = true;
                correction.fX = -1;
            }
            else if (CInput.KeyPressed(EKeys.Right))
            {
                thumbSelect = true;
                correction.fX = +1;
            }

            if (thumbSelect)
            {
                // Grid mode starts from the focused button's cell, or (0, 0) if it is absent from
                // the grid, and keeps stepping in the pressed direction past null or disabled
                // cells. For example, at (1, 0) with Right pressed, an empty (2, 0) and an enabled
                // (3, 0), focus lands on (3, 0); if the step leaves the grid first, focus stays
                // where it was.
                if (m_ButtonGrid != null)
                {
                    //Convert local data to grid x and y
                    int local_x = 0, local_y = 0;
                    GetButtonPositionFromGrid(m_CurrentButton, ref local_x, ref local_y);

                    //Iterate correction until new button is found or out of bounds
                    while ((local_x >= 0 && local_x < m_ButtonGrid.GetLength(0)) && (local_y >= 0 && local_y < m_ButtonGrid.GetLength(1)))
                    {
                        //Apply correction
                        local_x += (int)correction.fX;
                        local_y += (int)correction.fY;

                        //Check bounds for input
                        if (local_x >= 0 && local_x < m_ButtonGrid.GetLength(0) &&
                            local_y >= 0 && local_y < m_ButtonGrid.GetLength(1) &&
                            m_ButtonGrid[local_x, local_y] != null &&
                            m_ButtonGrid[local_x, local_y].bEnabled)
                        {
                            activeButton = m_ButtonGrid[local_x, local_y].buttonState;
                        }

                        //If button is found or out-of-bounds, stop looping
                        if (activeButton != null ||
                            local_x < 0 || local_x >= m_ButtonGrid.GetLength(0) || local_y < 0)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    //Get next colliding rect based on correction
                    while (desiredPos.fX > m_ButtonMin.fX &&
                           desiredPos.fX < m_ButtonMax.fX &&
                           desiredPos.fY > m_ButtonMin.fY &&
                           desiredPos.fY < m_ButtonMax.fY)
                    {
                        desiredPos.fX = desiredPos.fX + correction.fX * 10;
                        desiredPos.fY = desiredPos.fY + correction.fY * 10;

                        for (int i = 0; i < m_ButtonMappings.Count; i++)
                        {
                            if (currentState != m_ButtonMappings[i] &&
                                m_ButtonMappings[i].bEnabled)
                            {
                                SVector2D min = new SVector2D(m_ButtonMappings[i].aPosition.fX - m_ButtonMappings[i].aDimensions.fX * 0.5f, m_ButtonMappings[i].aPosition.fY - m_ButtonMappings[i].aDimensions.fY * 0.5f);
                                SVector2D max = new SVector2D(m_ButtonMappings[i].aPosition.fX + m_ButtonMappings[i].aDimensions.fX * 0.5f, m_ButtonMappings[i].aPosition.fY + m_ButtonMappings[i].aDimensions.fY * 0.5f);
                                if (desiredPos.fX >= min.fX && desiredPos.fX <= max.fX &&
                                    desiredPos.fY >= min.fY && desiredPos.fY <= max.fY)
                                {
                                    activeButton = m_ButtonMappings[i].buttonState;
                                    break;
                                }
                            }
                        }

                        if (activeButton != null)
                        {
                            break;
                        }
                    }
                }
            }
        }

        // Focus changes only when a target was found; otherwise the current button keeps focus.
        if (activeButton != null)
        {
            m_CurrentButton = activeButton;
        }
    }

    /// <summary>
    /// The icon's alpha is the screen fade multiplied by a 0-or-1 switch that is on only when the
    /// shop is available and the cheat-plus-all-costumes combination is not active; at zero alpha
    /// nothing is drawn and no press is tested.
    /// </summary>
    public void UpdateIAPButton(float fTimeStep)
    {
        float IAPTransparency = 0f;

        bool returnToSquirrelUsed = m_pGameData.BigFatCheatActive() && m_pGameData.AllCostumesUnlocked();
        if (m_bShopAvailable && !returnToSquirrelUsed)
        {
            IAPTransparency = 1f;
        }

        CUIScreen dScreen = ((CUIScreen)m_pUISystem.GetCurrentScreen());
        if (dScreen != null)
        {
            bool bAppIconForScreen = dScreen.ShowIAPIcon();


            if (bAppIconForScreen)
            {

                // Outside a transition the fade copies the screen's value; during one it never
                // drops below what it already was, so the icon holds steady while screens swap.
                if (!m_bKeepIAPIconDuringTransition)
                {
                    m_fIAPButtonFade = dScreen.GetUnsmoothedFadeValue();
                }
                else
                {
                    m_fIAPButtonFade = CMath.Max(m_fIAPButtonFade, dScreen.GetUnsmoothedFadeValue());
                }
            }
            else
            {
                m_fIAPButtonFade = 0f;
            }
        }

        float appIconAlpha = m_fIAPButtonFade * IAPTransparency;

        if (appIconAlpha > 0f)
        {

            CRenderBuffer rb = CRender.Get2DRenderBuffer();
            fTimer += fTimeStep;

            // Draw the App icon...
            float ptsOffset = 150f * CMath.SmoothStep(1f - appIconAlpha);

            float arrowOffset = 64f;
            float xpos = CRender.Get2DLeftX() + arrowOffset - ptsOffset;
            float ypos = CRender.Get2DBottomY() - arrowOffset - 6f;

            CXForm2D iconForm = new CXForm2D();
            // The first argument is a rotation that grows with the static timer, which makes the
            // swirl spin continuously at 1.15 scale.
            iconForm.Set(
                fTimer * 35f,
                1.15f,
                1.15f,
                xpos,
                ypos,
                0
            );

            // small opacity
            uint shadowColour = CRender.RGBA(1f, 1f, 1f, 0.15f);
            // The swirl is drawn at a fixed 0.15 alpha that does not depend on the icon's fade.
            rb.DrawSprite(iconForm, GetIcon((int)EUIIcon.IAPSwirl), shadowColour, 0);

            // ShopButton counts as an IAP icon in ArrowButton, so a tap is reported only once the
            // press animation has finished.
            m_bIAPButtonPressed = ArrowButton(m_IAPButton, xpos, ypos, false, false, (int)EUIIcon.ShopButton);
        }
    }


    public void UpdateBuyButton(float fTimeStep)
    {

    }

    public void ResetBouncingBabies()
    {
        m_pBouncingBabies.Reset();
    }

    /// <summary>
    /// Clears the exit code for every activation except Exit, so a code set by a screen survives
    /// its own exit; the dialog result is checked before switching, so a result survives leaving
    /// the dialog exactly once.
    /// </summary>
    public void ActivateScreen(EUIScreen eScreen, EUIActivateType eType)
    {
        if (eType != EUIActivateType.Exit)
        {
            SetExitCode(EUIExitCode.None);
        }

        //Reset dialog result when leaving dialog box 
        if (m_pUISystem.GetCurrentScreen() != m_pUISystem.GetScreen((int)EUIScreen.ConfirmationDialog))
        {
            m_eDialogResult = EUIDialogResult.None;
        }

        m_bKeepIAPIconDuringTransition = false;

        // A push keeps the shop icon only if the incoming screen shows it; every pop keeps it.
        if (eType == EUIActivateType.PushScreen)
        {
            CUIScreen dScreen = ((CUIScreen)m_pUISystem.GetScreen((int)eScreen));

            if (dScreen != null)
            {
                m_bKeepIAPIconDuringTransition = dScreen.ShowIAPIcon();
            }
        }

        if (eType == EUIActivateType.PopScreen)
        {
            m_bKeepIAPIconDuringTransition = true;
        }

        m_pUISystem.ActivateScreen((int)eScreen, eType);

        // Mappings are cleared after the switch so the new screen's Button calls rebuild them;
        // m_CurrentButton is left as it is, and gamepad navigation stays idle until the screen
        // sets a button that it also draws.
        m_ButtonMappings.Clear();
        m_bUseButtonMaps = true;
    }
    public void Reset()
    {
        // -1 makes the next UpdateAndRenderSeasonalFX call snap to the level style without
        // blending.
        m_iStyle = -1;//asset can decide style
        m_pUISystem.Reset();
    }
    public void ExitCurrentScreen()
    {
        // Assumes a screen is active; GetCurrentScreen's result is used without a null check.
        m_pUISystem.GetCurrentScreen().Exit();
    }

    /// <summary>
    /// Loads the m_iDestStyle backdrop into the free slot and rotates the indices. Starting from
    /// all zeros, the first load fills slot 0 with destination 0 and buffer 1; the next fills slot
    /// 1 with current 0, destination 1 and buffer 0; the third fills slot 0 with current 1,
    /// destination 0 and buffer 1.
    /// </summary>
    private void SwitchTexture()
    {
        if (m_bBackdropChanged)
        {
            // Each backdrop buffer owns its own asset group (FrontEndBackdropOne plus 0 or 1), so flushing it
            // frees only the texture that is about to be replaced.
            int iAssetGroup = (int)EAssetGroup.FrontEndBackdropOne + m_iCurrentBackdropBuffer;
            CAssetManager.FlushGroup((EAssetGroup)iAssetGroup);

            // The path comes from m_iDestStyle, so callers must set that style before raising
            // m_bBackdropChanged.
            string path = string.Format("levels\\{0}\\background.png", m_pGameData.GetStyleName(m_iDestStyle));

            m_apBackgrounds[m_iCurrentBackdropBuffer] = CTexture.LoadTexture((EAssetGroup)iAssetGroup, path);
            m_iCurrentBackdrop = m_iDestinationBackdrop;
            m_iDestinationBackdrop = m_iCurrentBackdropBuffer;

            // Subtracting 1 and taking the absolute value turns 0 into 1 and 1 into 0.
            m_iCurrentBackdropBuffer = (int)CMath.FAbs(m_iCurrentBackdropBuffer - 1);

            m_bBackdropChanged = false;
        }
    }

    //Render the 2D BG 
    public void RenderFEBackdrop()
    {
        int iLevel = m_pGameData.GetCurrentLevel();

        // Each call advances the shared scroll and reads its fractional part as a 0 to 1 tiling
        // offset.
        float fTimeStep = CBase.GetTimeStep();
        m_fBGScroll += fTimeStep * 0.05f;
        float rem = CMath.FMod(m_fBGScroll, 1f);

        // This call updates the style state and may raise m_bBackdropChanged, so it has to run
        // before SwitchTexture below for a new style's backdrop to load in the same frame.
        UpdateAndRenderSeasonalFX(fTimeStep, 960f * m_fBGScroll, 0f, false);

        CRenderBuffer rb = CRender.Get2DRenderBuffer();

        float fHeight = CRender.Get2DBottomY();
        float fX = CRender.Get2DCentreX();
        float fY = CRender.Get2DMiddleY();

        CSpriteDef def = new CSpriteDef();
        // The 1024-pixel texture is scaled so that one tile spans the screen height, for example
        // 0.625 when the bottom Y is 640.
        float scale = fHeight / 1024f;

        uint colour = CRender.RGBA(1.0f, 1.0f, 1.0f, 1.0f);
        CXForm2D form = new CXForm2D();

        SwitchTexture();

        m_BGMaterial.m_Texture = m_apBackgrounds[m_iDestinationBackdrop];
        def.Init(m_BGMaterial, 0, 0, 1024f, 1024f, 512, 512);

        // Five tiles, each one screen height wide, are placed at offsets -2 to 2 minus the
        // fractional scroll; with rem 0.25, height 640 and centre 480, the first centre is at 480
        // - 2.25 × 640.
        for (int i = -2;
            i <= 2;
            i++)
        {
            float fCurrX = fX + (i - rem) * fHeight;
            form.Set(0, scale, scale, fCurrX, fY, 0);

            rb.DrawSprite(form, def, colour, (float)((int)EDepth.UIBackground + 1));
        }

        // The outgoing backdrop is drawn again on top with alpha equal to the blend timer, so it
        // fades from opaque to invisible as the timer runs down.
        if (m_fStyleBlendTimer > 0f)
        {
            m_BGBlendMaterial.m_Texture = m_apBackgrounds[m_iCurrentBackdrop];
            def.Init(m_BGBlendMaterial, 0, 0, 1024f, 1024f, 512, 512);

            for (int i = -2;
                    i <= 2;
                    i++)
            {
                float fCurrX = fX + (i - rem) * fHeight;
                form.Set(0, scale, scale, fCurrX, fY, 0);

                rb.DrawSprite(form, def, CRender.ReplaceAlpha(colour, m_fStyleBlendTimer), (float)((int)EDepth.UIBackground));
            }
        }
    }

    //Render the 2D BG 
    public void RenderCreditsBackdrop()
    {
        // Clears to black, then tiles the fixed credits-style backdrop without seasonal effects or
        // blending, sharing the scroll with the front-end backdrop.
        CRender.Clear(Microsoft.Xna.Framework.Color.Black);
        float fTimeStep = CBase.GetTimeStep();
        m_fBGScroll += fTimeStep * 0.05f;
        float rem = CMath.FMod(m_fBGScroll, 1f);

        CRenderBuffer rb = CRender.Get2DRenderBuffer();

        float fHeight = CRender.Get2DBottomY();
        float fX = CRender.Get2DCentreX();
        float fY = CRender.Get2DMiddleY();

        CSpriteDef def = new CSpriteDef();
        float scale = fHeight / 1024f;

        uint colour = CRender.RGBA(1.0f, 1.0f, 1.0f, 1.0f);
        CXForm2D form = new CXForm2D();

        float spriteHeightCut = 150;

        m_BGMaterial.m_Texture = GetCreditsBGTexture();
        // Trims 150 pixels from the top and bottom of the source, leaving a 1024 by 724 region
        // that keeps the same 512, 512 values as the front-end backdrop.
        def.Init(m_BGMaterial, 0, spriteHeightCut, 1024f, 1024f - spriteHeightCut * 2, 512, 512);

        for (int i = -2;
            i <= 2;
            i++)
        {
            float fCurrX = fX + (i - rem) * fHeight;
            form.Set(0, scale, scale, fCurrX, fY, 0);

            rb.DrawSprite(form, def, colour, (float)((int)EDepth.UIBackground + 1));
        }
    }

    /// <summary>
    /// When the level's style already matches m_iDestStyle this returns the loaded backdrop;
    /// otherwise it records the new style, loads it at once and returns null for that call, and
    /// later calls return the new texture. The blend timer is not touched, so this path does not
    /// cross-fade.
    /// </summary>
    public CTexture GetCurrentBGTexture()
    {
        int iLevel = m_pGameData.GetCurrentLevel();
        int iStyle = m_pGameData.GetLevelStyle(iLevel);

        if (iStyle == m_iDestStyle)
        {
            return m_apBackgrounds[m_iDestinationBackdrop];
        }
        else
        {
            m_iDestStyle = iStyle;
            m_bBackdropChanged = true;

            SwitchTexture();

            return null;
        }
    }

    private CTexture GetCreditsBGTexture()
    {
        // Style 4 is hard-coded, so the credits always use that style's backdrop through the same
        // slot logic as GetCurrentBGTexture.
        int iStyle = 4;

        if (iStyle == m_iDestStyle)
        {
            return m_apBackgrounds[m_iDestinationBackdrop];
        }
        else
        {
            m_iDestStyle = iStyle;
            m_bBackdropChanged = true;

            SwitchTexture();

            return null;
        }
    }




    /// <summary>
    /// Drives the style state: a running blend counts down and commits m_iDestStyle when it ends;
    /// with no blend running, a new level style either snaps (first use or bForceReset) or starts a
    /// blend from 1. On the progress tree, without bForceReset, a change waits until the player
    /// leaves.
    /// </summary>
    public void UpdateAndRenderSeasonalFX(float fTimeStep, float fXO, float fYO, bool bForceReset)
    {
        int iLevel = m_pGameData.GetCurrentLevel();
        m_iTargetStyle = m_pGameData.GetLevelStyle(iLevel);

        SVector2D vPos = new SVector2D(480f + fXO, 320f + fYO);

        //if BG smooth scrolling transitions to a new style?
        if (m_fStyleBlendTimer > 0f)
        {
            m_fStyleBlendTimer = CMath.Max(0, m_fStyleBlendTimer - fTimeStep * 2f);

            //Finish lerp?
            if (m_fStyleBlendTimer <= 0f)
            {
                m_iStyle = m_iDestStyle;
            }
        }
        //should we start to move to a new target style?
        else if (m_iTargetStyle != m_iStyle)
        {
            if (!bForceReset && CGame.GetInstance().InProgressTree())
            {
                // don't use any styles while scrolling.  We'll fix this up when we get there
            }
            else
            {
                //Time to start the lerp
                if (m_iStyle < 0 || bForceReset)
                {
                    m_iStyle = m_iDestStyle = m_iTargetStyle;
                    m_fStyleBlendTimer = 0f;
                }
                else
                {
                    m_fStyleBlendTimer = 1f;
                    m_iDestStyle = m_iTargetStyle;
                }

                m_bBackdropChanged = true;
            }
        }

        // While the timer is at or above 0.5 the effects keep the old style; below 0.5 they switch
        // to the destination style.
        int iStyle = m_iStyle;

        if (m_fStyleBlendTimer < 0.5f)
        {
            iStyle = m_iDestStyle;
        }

        //calc blend factor
        float blend = CMath.FAbs(m_fStyleBlendTimer - 0.5f) * 2f;

        //m_iStyle can be -ve if the asset style should be used
        //m_iStyle can be 0 for testing assets
        if ((m_iSeasonalFXStyle != iStyle) || bForceReset)
        {
            m_iSeasonalFXStyle = iStyle;
            m_SeasonalFX.Init(CRender.Get2DRenderBuffer(), m_iSeasonalFXStyle, vPos);
        }

        // The position is refreshed every frame so the effects follow the scroll offset passed in.
        m_SeasonalFX.SetFor2D(vPos, 2f);
        m_SeasonalFX.Update(fTimeStep);
        m_SeasonalFX.Render(blend);
    }

    public void RenderProgressTreeBackdrop()
    {
        // Relies on the ProgressTree index holding a CProgressTreeScreen, as registered in the
        // constructor.
        CProgressTreeScreen screen = ((CProgressTreeScreen)m_pUISystem.GetScreen((int)EUIScreen.ProgressTree));

        screen.RenderScene();
    }


    /// <summary>
    /// Sets up the shared dialog screen and pushes it; because ActivateScreen resets the dialog
    /// result when leaving any other screen, the result starts at None and callers read
    /// GetDialogResult once the dialog closes.
    /// </summary>
    public void PopupDialog(string szTitle, string szMessage, string szDetails, EButtonType buttonType = EButtonType.OkCancel)
    {
        CConfirmationDialogScreen cd = ((CConfirmationDialogScreen)m_pUISystem.GetScreen((int)EUIScreen.ConfirmationDialog));

        cd.SetupDialog(szTitle, szMessage, szDetails, buttonType);

        ActivateScreen(EUIScreen.ConfirmationDialog, EUIActivateType.PushScreen);
    }

    //Values: fTexRadius: Size of arc from corner
    public void DrawBox(EUITexture eTex, float fX, float fY, float fW, float fH, float fTexRadius, uint uCol)
    {
        CMaterial pMtl = m_aMaterials[(int)eTex];

        const int NUM_POINTS_OVERALL = 4;
        const int NUM_POINTS_UV = 4;

        float fBackWidth = pMtl.m_Texture.GetWidth();
        float fBackHeight = pMtl.m_Texture.GetHeight();

        //UV Settings
        float _u1 = ((fBackWidth - fTexRadius * 2.0f) * 0.5f) / fBackWidth;
        float _u2 = ((fBackWidth * 0.5f) / fBackWidth);
        float _u3 = ((fBackWidth * 0.5f) / fBackWidth);
        float _u4 = ((fBackWidth - (fBackWidth - fTexRadius * 2.0f) * 0.5f) / fBackWidth);

        float _v1 = ((fBackHeight - fTexRadius * 2.0f) * 0.5f) / fBackHeight;
        float _v2 = ((fBackHeight * 0.5f) / fBackHeight);
        float _v3 = ((fBackHeight * 0.5f) / fBackHeight);
        float _v4 = ((fBackHeight - (fBackHeight - fTexRadius * 2.0f) * 0.5f) / fBackHeight);

        float[] u = new float[NUM_POINTS_UV]{ _u1, _u2, _u3, _u4 };
        float[] v = new float[NUM_POINTS_UV]{ _v1, _v2, _v3, _v4 };

        float[] x = new float[NUM_POINTS_OVERALL] {
            fX,
            (fX + fTexRadius),
            (fX + fW - fTexRadius),
            (fX + fW)
        };

        float[] y = new float[NUM_POINTS_OVERALL] {
            fY,
            (fY + fTexRadius),
            (fY + fH - fTexRadius),
            (fY + fH)
        };

        //Avoid inversion
        if (y[2] < y[1])
            y[2] = y[1] = (y[1] + y[2]) * 0.5f;

        if (x[2] < x[1])
            x[2] = x[1] = (x[1] + x[2]) * 0.5f;

        CRenderBuffer rBuffer = CRender.Get2DRenderBuffer();

        // Reserves 36 vertices, four for each of the nine quads; a return of -1 skips all drawing
        // and the EndBatch call.
        int iReturn = rBuffer.BeginBatch(pMtl, EPrimitiveType.QuadList, (float)EDepth.CurrentUI, 4 * (3 * 3));
        // The two padding tables visit each cell's corners in the order (0,0), (1,0), (0,1),
        // (1,1), indexing into the edge and UV arrays.
        int[] paddingX = new int[4] { 0, 1, 0, 1 };
        int[] paddingY = new int[4] { 0, 0, 1, 1 };

        // Vertices are transformed by hand with the current 2D world matrix, using m20 and m21 as
        // the translation. This is how Button draws a box centred on the origin and lets its
        // transform place and scale it; with an empty matrix the raw coordinates are used.
        CXForm2D cXForm = CRender.Get2DXForm();
        SMatrix2D mMtxWorld = cXForm.m_mtxWorld;
        if (iReturn != -1)
        {
            for (int g = 0; g < 3; g++)
                for (int ii = 0; ii < 3; ii++)
                    for (int pp = 0; pp < 4; pp++)
                    {
                        float _x = x[ii + paddingX[pp]];
                        float _y = y[g + paddingY[pp]];
                        float rx;
                        float ry;
                        if (!mMtxWorld.IsEmpty())
                        {
                            rx = _x * mMtxWorld.m00 +
                                _y * mMtxWorld.m10 + mMtxWorld.m20;
                            ry = _x * mMtxWorld.m01 +
                                _y * mMtxWorld.m11 + mMtxWorld.m21;
                        }
                        else
                        {
                            rx = _x;
                            ry = _y;
                        }
                        rBuffer.SetVertex(rx, ry, 0, u[ii + paddingX[pp]], v[g + paddingY[pp]], uCol);
                    }

            rBuffer.EndBatch();
        }
    }
    /// <summary>
    /// Matches by reference, so two distinct CButtonState objects are always treated as different
    /// buttons.
    /// </summary>
    private bool ContainsButton(CButtonState state)
    {
        for (int i = 0; i < m_ButtonMappings.Count; i++)
        {
            if (m_ButtonMappings[i].buttonState == state)
            {
                return true;
            }
        }
        return false;
    }
    private CButtonMap GetButtonByState(CButtonState state)
    {
        for (int i = 0; i < m_ButtonMappings.Count; i++)
        {
            if (m_ButtonMappings[i].buttonState == state)
            {
                return m_ButtonMappings[i];
            }
        }
        return null;
    }
    /// <summary>
    /// Immediate-mode button called every frame. It returns true on the frame of a press, or, with
    /// AnimBeforePress, on the frame the press animation ends. The first call on each screen also
    /// records the button for gamepad navigation; its enabled flag is captured at that moment and
    /// stays fixed until ActivateScreen clears the mappings.
    /// </summary>
    public bool Button(CButtonState pState, string szText, float fX, float fY, float fW, float fH, float fA, uint uButtonFlags = 0)
    {

        bool bButtonSmallText = ((uButtonFlags & (uint)EUIButtonFlags.SmallText) != 0);
        bool bYellowText = ((uButtonFlags & (uint)EUIButtonFlags.YellowText) != 0);

        bool hit = false;

        CUIScreen dScreen = ((CUIScreen)m_pUISystem.GetCurrentScreen());
        bool bInputEnabled = false;
        if (dScreen != null)
        {
            bInputEnabled = dScreen.CanAcceptInput() && !pState.bGreyed;
        }
        if (m_bUseButtonMaps && !ContainsButton(pState))
        {
            CButtonMap test = new CButtonMap();
            test.bEnabled = bInputEnabled;
            test.buttonState = pState;
            test.aPosition = new SVector2D(fX, fY);
            test.aDimensions = new SVector2D(fW, fH);
            m_ButtonMappings.Add(test);
            // The bounding box is rebuilt after every addition so free navigation always covers
            // every button recorded so far.
            BuildMinMax();
        }

        //Render text
        float fTextSize = bButtonSmallText ? GetFontSize(EUIFontSize.Normal) : GetFontSize(EUIFontSize.Button);
        if ((uButtonFlags & (uint)EUIButtonFlags.NarrowButton) > 0)
        {
            // NarrowButton overrides both size choices with a fixed 60.
            fTextSize = 60;
        }

        SVector vT = (bYellowText ? GetColour(EUIColour.TitleText) : GetColour(EUIColour.PlainText));
        SVector vT2 = GetColour(EUIColour.SelectedText);
        vT.fW = vT2.fW = fA;

        // Text that is too long shrinks in proportion: a string measuring 450 in a 400-wide plain
        // button has a limit of 375, a ratio of 1.2, and size 38 becomes about 31.7. Icon flags
        // reserve 110 units instead of 25.
        float length = m_pMainFont.GetStringLength(szText, fTextSize);
        float maxLength = 1000f;
        if ((uButtonFlags & ((uint)EUIButtonFlags.Left | (uint)EUIButtonFlags.Right | (uint)EUIButtonFlags.Tick | (uint)EUIButtonFlags.Cross)) > 0)
        {
            maxLength = fW - 110;
        }
        else
        {
            maxLength = fW - 25;
        }

        float percentage = length / maxLength;
        if (percentage > 1)
        {
            fTextSize /= percentage;
        }

        if (pState.bGreyed)
        {
            vT = GetColour(EUIColour.GreyedText);
        }

        if (pState.bPressed)
        {
            // The animation runs from 1 to 0 at 4 per unit of time step, so it lasts a quarter
            // unit; with AnimBeforePress the hit is reported when it reaches zero.
            pState.fPressAnim -= CBase.GetTimeStep() * 4;

            if (pState.fPressAnim <= 0)
            {
                pState.fPressAnim = 0;
                pState.bPressed = false;

                if ((uButtonFlags & (uint)(EUIButtonFlags.AnimBeforePress)) > 0)
                {
                    hit = true;
                }
            }
        }

        //Add delta padding
        float deltaPad_l = 0;
        float deltaPad_r = 0;
        float deltaPad_u = 0;
        float deltaPad_d = 0;

        // Each Extend flag widens the touch area by 40 units on that side without changing what is
        // drawn.
        if ((uButtonFlags & (uint)EUIButtonFlags.ExtendLeft) > 0) deltaPad_l = 40f;
        if ((uButtonFlags & (uint)EUIButtonFlags.ExtendRight) > 0) deltaPad_r = 40f;
        if ((uButtonFlags & (uint)EUIButtonFlags.ExtendUp) > 0) deltaPad_u = 40f;
        if ((uButtonFlags & (uint)EUIButtonFlags.ExtendDown) > 0) deltaPad_d = 40f;

        //Input test
        for (int touchId = -1; touchId < 1; touchId++)
        {
            STouch touch = (touchId < 0 ? default(STouch) : CInput.GetTouch(touchId));

            bool kbOrGamePad = false;

            if ((uButtonFlags & (uint)EUIButtonFlags.Select) > 0)
            {
                kbOrGamePad = CInput.KeyPressed(EKeys.ActionPause);
            }

            // For the focused button the ActionX test replaces the ActionPause result, so a
            // focused Select button responds only to ActionX.
            if (m_bUseButtonMaps && m_CurrentButton == pState)
            {
                kbOrGamePad = CInput.KeyPressed(EKeys.ActionX);
            }

            if (kbOrGamePad || (touch.bTap))
            {
                if (bInputEnabled)
                {
                    // A tap counts inside the button's half extents plus 5 units plus any
                    // extension, with strict bounds: at fX 480 and fW 200, x must lie between 375
                    // and 585.
                    const float fPad = 5;

                    bool bButtonPressed = false;

                    // check for kb/gamepad input.
                    if (!touch.bTap)
                    {
                        bButtonPressed = true;
                    }
                    else if (touch.vCurrPos.fX > fX - fW * 0.5f - fPad - deltaPad_l &&
                        touch.vCurrPos.fX < fX + fW * 0.5f + fPad + deltaPad_r &&
                        touch.vCurrPos.fY > fY - fH * 0.5f - fPad - deltaPad_u &&
                        touch.vCurrPos.fY < fY + fH * 0.5f + fPad + deltaPad_d)
                    {
                        bButtonPressed = true;
                    }

                    if (bButtonPressed)
                    {
                        // Without AnimBeforePress the hit is immediate; with it, a press arriving
                        // while the animation still runs is ignored rather than restarting the
                        // animation.
                        bool bDoTransition = true;
                        if (((uButtonFlags & (uint)(EUIButtonFlags.AnimBeforePress)) == 0))
                        {
                            hit = true;
                        }
                        else if (pState.bPressed)
                        {
                            bDoTransition = false;
                        }

                        if (!bDoTransition) break;

                        pState.bPressed = true;
                        pState.fPressAnim = 1f;

                        bool bBackward = false;
                        if (szText.Contains("Back") || szText.Contains("Cancel"))
                        {
                            bBackward = true;
                        }

                        // An override sound index of zero or more wins; otherwise small text, the
                        // NavigateSFX flag or text containing Back or Cancel play Navigate, and
                        // everything else plays Select.
                        if (pState.iOverrideSFX >= 0)
                        {
                            CGameSounds.Play((EGameSound)pState.iOverrideSFX);
                        }
                        else if (bButtonSmallText || (uButtonFlags & (uint)EUIButtonFlags.NavigateSFX) > 0 || bBackward == true)
                        {
                            CGameSounds.Play(EGameSound.Navigate);
                        }
                        else
                        {
                            CGameSounds.Play(EGameSound.Select);
                        }
                        break;
                    }
                }
            }
        }



        float fScale = 1;
        // The press gives a squash-and-stretch: at animation 0.5, Y scale peaks at 1.1 while X
        // falls to 0.9, and both return to 1 at the ends.
        fScale = fScale + CMath.Sin(pState.fPressAnim * CMath.Pi()) * 0.1f;
        float fReverseScale = 1f + (1f - fScale);
        // The text colour moves toward the selected colour as the animation approaches 1.
        vT = vT.Lerp(vT2, pState.fPressAnim);
        float padding = 0;

        uint greyMask = 0xFFFFFFFF;

        // A greyed button swaps the white box tint for a fixed packed colour; alpha is replaced
        // with fA either way.
        if (pState.bGreyed)
        {
            greyMask = 0xFF00FFA0;
        }

        //End touch input
        //////////////////////////////////////////////////

        //Highlight
        bool bHighlight = false;
        float fShake = 0f;
        if (m_bUseButtonMaps && m_CurrentButton == pState)
        {
            bHighlight = true;
            // Sine of 4π times a timer that wraps each unit gives two shake cycles per unit, at an
            // amplitude of 0.015 of scale.
            fShake = CMath.Sin(m_fAnimTimer * 4f * CMath.Pi()) * 0.015f;
        }

        //UV Box shadow border
        CXForm2D form = new CXForm2D();
        // The box is drawn around the origin and placed by this transform, with half the shake on
        // X and the full shake on Y.
        form.Set(0f, fReverseScale + fShake * 0.5f, fScale + fShake, fX, fY, 0f);
        CRender.Set2DXForm(form);
        DrawBox(bHighlight ? EUITexture.ButtonRectLit : EUITexture.ButtonRect, -((fW + padding) * 0.5f), -((fH + padding) * 0.5f), fW + padding, fH + padding, 32, CRender.ReplaceAlpha(greyMask, fA));

        //UV Box
        form.Set(0.0f, fReverseScale, fScale, fX, fY, 0);
        CRender.Set2DXForm(form);
        // Tick and Cross draw the same SmallTick sprite, on the right for Tick and the left for
        // Cross, 48 units in from the edge; the transform then shifts the text 36 units toward the
        // other side.
        if ((uButtonFlags & (uint)(EUIButtonFlags.Tick | EUIButtonFlags.Cross)) > 0)
        {
            float fDir = -1f; //flip cross
            if ((uButtonFlags & (uint)EUIButtonFlags.Tick) > 0) fDir = 1f;
            fDir *= fReverseScale;

            uint iconColour = (pState.bGreyed ? 0xFF404040 : 0xFFFFFFFF);
            float fAlpha = (pState.bGreyed ? fA * 0.25f : fA);

            CRenderBuffer rb = CRender.Get2DRenderBuffer();
            form.Set(
                0f, // Rotation
                fReverseScale, // Scale X
                fScale, // Scale Y
                fX + fDir * (fW * 0.5f - 48f), // Pos X
                fY, // Pos Y
                0);

            rb.DrawSprite(form, GetIcon((int)EUIIcon.SmallTick), CRender.ReplaceAlpha(iconColour, fAlpha), 0);

            form.Set(
                0.0f, // Rotation
                fReverseScale, // Scale X
                fScale, // Scale Y
                (fX - fDir * (36f)), // Pos X
                fY, // Pos Y
                0);

            CRender.Set2DXForm(form);
        }

        //render arrow
        if ((uButtonFlags & (uint)(EUIButtonFlags.Left | EUIButtonFlags.Right)) > 0)
        {
            float fDir = 1f; //flip left
            if ((uButtonFlags & (uint)EUIButtonFlags.Left) > 0) fDir = -1f;
            fDir *= fReverseScale;

            uint iconColour = (pState.bGreyed ? 0xFF404040 : 0xFFFFFFFF);
            float fAlpha = (pState.bGreyed ? fA * 0.25f : fA);

            CRenderBuffer rb = CRender.Get2DRenderBuffer();
            float textWidth = m_pMainFont.GetStringLength(szText, fTextSize);
            float textGap = 14.5f; //half width of icon
            float textPad = 10f;
            form.Set(
                0.0f, // Rotation
                fReverseScale, // Scale X
                fScale, // Scale Y
                fX -
                fReverseScale * ((textWidth * 0.5f) + textGap - textPad), // Pos X
                fY, // Pos Y
                0);

            rb.DrawSprite(form, GetIcon((int)EUIIcon.Arrow), CRender.ReplaceAlpha(iconColour, fAlpha), 0);

            form.Set(
                0.0f, // Rotation
                fReverseScale, // Scale X
                fScale, // Scale Y
                fX -
                fDir * textGap + textPad, // Pos X
                fY, // Pos Y
                0);

            CRender.Set2DXForm(form);
        }

        // The text is drawn centred at the origin, so whichever transform was set last decides
        // where it appears.
        m_pMainFont.RenderString(szText, 0, 0, fTextSize, (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.VCenter, ref vT, float.MaxValue);

        // Clearing the transform keeps later 2D drawing from inheriting this button's position and
        // scale.
        CRender.Set2DXForm(null);

        return hit;
    }

    /// <summary>
    /// Round touch target of radius 67, or 120 for SkipVideo. The IAP-style icons (SkipVideo,
    /// HelpButton, ShopButton, BigFatCheatIcon) report a hit only when their press animation ends,
    /// while other icons report it on the tap. No new input is tested while an animation is
    /// running.
    /// </summary>
    public bool ArrowButton(CButtonState pState, float fX, float fY, bool bFlip, bool bGreyed, int iIcon = (int)EUIIcon.Arrow)
    {
        float shake = 0f;

        bool bHit = false;

        CUIScreen dScreen = ((CUIScreen)m_pUISystem.GetCurrentScreen());

        bool isIAP = (iIcon == (int)EUIIcon.SkipVideo || iIcon == (int)EUIIcon.HelpButton || iIcon == (int)EUIIcon.ShopButton || iIcon == (int)EUIIcon.BigFatCheatIcon);

        bool bInputEnabled = false;
        if (dScreen != null)
        {
            bInputEnabled = dScreen.CanAcceptInput();
        }

        SVector colour = GetColour(EUIColour.PlainText);
        SVector colourHit = GetColour(EUIColour.SelectedText);

        if (pState.bPressed)
        {
            pState.fPressAnim -= CBase.GetTimeStep() * 4;

            if (pState.fPressAnim <= 0)
            {
                pState.fPressAnim = 0;
                pState.bPressed = false;

                if (isIAP)
                {
                    bHit = true;
                }
            }
        }

        //Input test
        if (pState.fPressAnim <= 0 && !bHit)
        {
            for (int touchId = -1; touchId < 1; touchId++)
            {
                STouch touch = (touchId < 0 ? default(STouch) : CInput.GetTouch(touchId));

                bool kbOrGamePad = false;

                // Only SkipVideo responds to a key, ActionX, and only on the key pass where
                // touchId is -1.
                bool validICONS = (iIcon == (int)EUIIcon.SkipVideo);
                if (validICONS)
                {
                    if (touchId < 0)
                        kbOrGamePad = CInput.KeyPressed(EKeys.ActionX);
                }


                if (kbOrGamePad ||
                    (touch.bTap))
                {
                    if (bInputEnabled && !bGreyed)
                    {
                        float maxDist = 67f;

                        if (iIcon == (int)EUIIcon.SkipVideo)
                            maxDist = 120f;

                        float dist;
                        if (!touch.bTap)
                        {
                            // This branch is reached only through a key press, so the distance is
                            // 0 and always falls within range.
                            dist = (kbOrGamePad ? 0 : float.MaxValue);
                        }
                        else
                        {
                            SVector2D delta = new SVector2D(fX, fY);
                            delta -= touch.vCurrPos;
                            dist = delta.Magnitude();
                        }

                        if (dist < maxDist)
                        {
                            if (!isIAP)
                            {
                                bHit = true;
                                CGameSounds.Play(EGameSound.Navigate);
                            }
                            else
                            {
                                CGameSounds.Play(EGameSound.Select);
                            }
                            pState.bPressed = true;
                            pState.fPressAnim = 1f;
                            break;
                        }
                    }
                }
            }
        }

        float fScale = 1;
        fScale = fScale + CMath.Sin(pState.fPressAnim * CMath.Pi()) * 0.1f;
        colour = colour.Lerp(colourHit, pState.fPressAnim);

        if (iIcon == (int)EUIIcon.ShopButton)
        {
            // The shop icon pulses up to 0.15 smaller and rocks through a rotation of plus or
            // minus 10, both driven by the backdrop scroll value.
            fScale -= ((CMath.Sin(m_fBGScroll * 75f) * 0.5f + 0.5f) * 0.15f);
            shake = 10 * CMath.Sin(m_fBGScroll * 25f);
        }
        if (iIcon == (int)EUIIcon.BigFatCheatIcon)
        {
            // The cheat icon uses the same pulse and rock but starts from a base scale of 0.9,
            // ignoring the press bulge.
            fScale = 0.9f;
            fScale -= ((CMath.Sin(m_fBGScroll * 75f) * 0.5f + 0.5f) * 0.15f);
            shake = 10 * CMath.Sin(m_fBGScroll * 25f);
        }

        if (bGreyed)
        {
            // Greyed icons are darkened and faded together, from 0.2 at rest up to 1 at the peak
            // of a press.
            float t = CMath.Lerp(0.2f, 1.0f, pState.fPressAnim);
            colour.fW = t;
            colour.fX = colour.fX * t;
            colour.fY = colour.fY * t;
            colour.fZ = colour.fZ * t;
        }

        CRenderBuffer rb = CRender.Get2DRenderBuffer();


        //Form
        CXForm2D form = new CXForm2D();
        // The first argument is the rotation; a flipped icon is mirrored by negating its X scale.
        form.Set(
            shake,
            bFlip ? -fScale : fScale,
            fScale,
            fX,
            fY,
            0);

        rb.DrawSprite(form, GetIcon(iIcon), colour.ToARGB(), 0);

        return bHit;
    }

    /// <summary>
    /// Centres the title on the screen's horizontal middle using the title font at Large size.
    /// </summary>
    public void Title(string szText, float fY)
    {
        SVector vTitle = GetColour(EUIColour.PlainText);
        float fMid = CRender.Get2DCentreX();
        m_pTitleFont.RenderString(szText, fMid, fY, GetFontSize(EUIFontSize.Large), (int)CFont.ERenderFlags.HCenter, ref vTitle, float.MaxValue);
    }

    public void TitleEx(string szText, float fX, float fY, int eAlign)
    {
        SVector vTitle = GetColour(EUIColour.PlainText);
        m_pTitleFont.RenderString(szText, fX, fY, GetFontSize(EUIFontSize.Large), eAlign, ref vTitle, float.MaxValue);
    }

    /// <summary>
    /// Draws a squirrel swinging on a rope from vPosA and returns true when it is tapped or when
    /// the skip control is used. The fTimer here is the parameter, which hides the static field of
    /// the same name.
    /// </summary>
    public bool UpdateAndRenderSwingingSquirrel(float fTimer, SVector2D vPosA, float fLen, float fSwingScale = 1.0f, float fTapMeAlpha = 0.0f, bool bRenderButton = true)
    {
        bool bButtonPushed = false;

        CRenderBuffer rb = CRender.Get2DRenderBuffer();

        float off = CMath.Sin(fTimer * 3f);

        // Longer ropes swing through a smaller angle: a length of 150 at scale 1 gives an
        // amplitude of about 0.267, and a length of 300 gives half that.
        float arc = CMath.Pi() * 0.085f * fSwingScale * (150f / fLen);

        float ox = CMath.Sin(off * arc);
        float oy = CMath.Cos(off * arc);

        CSquirrelRenderInfo info = new CSquirrelRenderInfo();

        // The rope end hangs fLen below the anchor, swung sideways by the angle off times arc.
        SVector2D vPosB = new SVector2D(vPosA.fX - fLen * ox, vPosA.fY + fLen * oy);

        CXForm2D form = new CXForm2D();

        form.Set(
            fTimer * 45f,
            1.5f,
            1.5f,
            vPosB.fX,
            vPosB.fY,
            0
        );

        uint colour = CRender.RGBA(1.0f, 0.5f, 0.0f, 0.3f);

        rb.DrawSprite(form, GetIcon((int)EUIIcon.MiniRays), colour, (int)EDepth.NearForeground);

        // Sixteen points run in a straight line between the ends, then sag by up to 10 units in
        // the middle (sine of πt is 0 at both ends and 1 at t = 0.5).
        SVector2D[] apPts = new SVector2D[16];
        const float fSingleRopeHeight = 10.0f;

        for (int i = 0; i < 16; i++)
        {
            float t = i / 15f;
            apPts[i] = vPosA.Lerp(vPosB, t);
            apPts[i].fY += fSingleRopeHeight * CMath.Sin(t * CMath.Pi());
        }

        //CMaterial mat, SVector2D[] srcPoints, int iCount, float fThickness, float fThicknessUV, uint uColour, float fMoveUVOffset, float fStretchUV, float Z, float fTilingRate
        CMaterial rope = CGame.GetInstance().GetEntityManager().GetRopeMaterial();

        // The texture tiling rate scales with rope length, so the rope pattern keeps a similar
        // density on longer ropes.
        rb.DrawThickLine(rope, apPts, 16, 18, 12.5f, 0xFFFFFFFF, 0.075f, 0.425f, 0, fLen * 0.035f);

        // The squirrel is drawn 35 units below the rope end with a -35 centre offset, so it pivots
        // on the rope end while it tilts between -6 and 30 times the swing scale.
        SVector2D vMidPos = new SVector2D(vPosB.fX, vPosB.fY + 35f);

        info.vRenderPos = vMidPos;
        info.fTailJumpOffset = CMath.Cos(fTimer * 3f) * 0.5f;
        info.vCentreOffset = new SVector2D(0f, -35f);
        info.fOverallScaleX = info.fOverallScaleY = 0.9f;
        info.fOverallRotation = (12f + off * 18f) * fSwingScale;
        info.vLookDir = new SVector2D(CMath.Sin(fTimer * 0.7f), 1f);

        CGame.GetInstance().GetCustomSquirrel().Render(rb, info);

        if (fTapMeAlpha > 0.0f)
        {
            // The tap-me sprite appears only for the en-GB and en-US languages, and only when its
            // alpha is above zero.
            if (CLocaliser.CurrentLang == "en-GB" ||
                CLocaliser.CurrentLang == "en-US")
            {
                uint tapMeColour = CRender.RGBA(fTapMeAlpha, fTapMeAlpha, fTapMeAlpha, fTapMeAlpha);

                form.Set(0, 1.0f, 1.0f, info.vRenderPos.fX + 8.0f, info.vRenderPos.fY - 70.0f, 0);
                rb.DrawSprite(form, GetIcon((int)EUIIcon.TapMe), tapMeColour, 0);
            }
        }

        for (int touchId = 0; touchId < 1; touchId++)
        {
            STouch touch = CInput.GetTouch(touchId);
            if (touch.bTap)
            {
                SVector2D pos = vPosB - touch.vCurrPos;

                // A tap within 150 units of the rope end counts, tested with squared lengths
                // against 150 squared.
                if (pos.MagnitudeSquared() < 150.0f * 150.0f)
                {
                    bButtonPushed = true;
                }
            }
        }

        // The skip icon sits 130 units below the anchor at half scale; ActionPause counts as a
        // press only when this icon is drawn, while the tap test above always applies.
        if (bRenderButton)
        {
            form.Set(
            0,
            0.5f,
            0.5f,
            vPosA.fX,
            vPosA.fY + 130,
            0
            );

            rb.DrawSprite(form, GetIcon((int)EUIIcon.SkipIcon), uint.MaxValue, 0);

            bButtonPushed |= CInput.KeyPressed(EKeys.ActionPause);
        }

        return bButtonPushed;
    }

    #endregion
}



#endregion
}
