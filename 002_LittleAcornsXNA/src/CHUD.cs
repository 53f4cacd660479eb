/*
 * Draws and animates the in-level heads-up display: the timer and collectable panels, touch
 * buttons, a queue of popup messages, a level-intro card with letterbox bars, a compass pointing
 * at the next goal, and on boss levels a race bar. The owner calls Update each frame to advance
 * fades, pulses, the compass and the popup queue, then calls Render, which draws from that state.
 * Drawing also has side effects: RenderScore queues timer popups, plays tick sounds, locks the
 * exit and writes the top-corner touch rectangles that PointInButton later tests. Reset clears the
 * per-level state and derives the time-warning threshold from the current level's timer.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    /* CHUD
     * 
     * Heads up display.                                 */


    public class CHUD
    {

	/// <summary>
	/// m_fLevelInfoTimer falls by 0.4 per second, so its final 0.2 lasts 0.5 s of real time.
	/// RenderLevelInfo and SkipLevelInfo both use this threshold.
	/// </summary>
	public const float LevelIntroFadeoutTime = 0.2f;	// seconds
	/// <summary>
	/// m_fPopupTimer runs from 1 down to 0 at 1/PopupDuration per second, so each popup stays on
	/// screen for 3.5 s.
	/// </summary>
	public const float PopupDuration = 3.5f;            // seconds
	/// <summary>
	/// Size of m_aPopups. TriggerPopup silently drops any message that arrives while all three
	/// slots are in use.
	/// </summary>
	public const int MaxQueuedPopups = 3;
        /// <summary>
        /// Base Y of popup text and sparkles on normal levels. Both this and PopupYBoss have
        /// m_fYMargin added before use.
        /// </summary>
        public const float PopupY = 50f;
        /// <summary>
        /// Used instead of PopupY on boss levels, where the race bar sits at the top centre of the
        /// screen.
        /// </summary>
        public const float PopupYBoss = 95f;

        //
	// Public stuff
	//
        
	public CHUD( CGame parent)
	{
        m_Game = parent;

        // Each panel material is cloned from the 2D buffer's untextured material, then given its
        // own multiply blend, HUD texture and UI mip bias.
        m_ButtonsMaterial = CRender.Get2DRenderBuffer().GetUntexturedMaterial().Clone();
        m_ButtonsMaterial.m_eBlendMode = EBlendMode.Multiply;
        // Both textures go into the HUD asset group, and Dispose flushes that group.
        m_ButtonsMaterial.m_Texture = CTexture.LoadTexture(EAssetGroup.HUD, @"textures\hudbuttons.png", true);
        m_ButtonsMaterial.m_fMipBias = CBase.GetUIMipBias();

        m_PanelsMaterial = CRender.Get2DRenderBuffer().GetUntexturedMaterial().Clone();
        m_PanelsMaterial.m_eBlendMode = EBlendMode.Multiply;
        m_PanelsMaterial.m_Texture = CTexture.LoadTexture(EAssetGroup.HUD, @"textures\hudpanels.png", true);
        m_PanelsMaterial.m_fMipBias = CBase.GetUIMipBias();

        m_aElementSprites[0] = new CSpriteDef(m_ButtonsMaterial, 0f, 0f, 160f, 128f, 80, 64);            // left
        m_aElementSprites[1] = new CSpriteDef(m_ButtonsMaterial, 0f, 128f, 160f, 128f, 80, 192);        // jump
        m_aElementSprites[2] = new CSpriteDef(m_PanelsMaterial, 0f, 0f, 204f, 96f, 132f, 48f);          // score central screen
        m_aElementSprites[3] = new CSpriteDef(m_PanelsMaterial, 0f, 96f, 204f, 96f, 72f, 144f);         // score left screen
        m_aElementSprites[4] = new CSpriteDef(m_PanelsMaterial, 0f, 192f, 204f, 96f, 72f, 240f);        // score right screen
        m_aElementSprites[5] = new CSpriteDef(m_PanelsMaterial, 0f, 288f, 204f, 96f, 72f, 336f);        // score right screen, with fruit symbol instead of acorn
        m_aElementSprites[6] = new CSpriteDef(m_PanelsMaterial, 226f, 4f, 28f, 24f, 230f, 16f);         // level number
        m_aElementSprites[7] = new CSpriteDef(m_PanelsMaterial, 196f, 454f, 56f, 56f, 225f, 482f);      // gold tick
        m_aElementSprites[8] = new CSpriteDef(m_PanelsMaterial, 16f, 416f, 16f, 32f, 32f, 432f);        // progress start
        m_aElementSprites[9] = new CSpriteDef(m_PanelsMaterial, 32f, 416f, 64f, 32f, 32f, 432f);        // progress midsection
        m_aElementSprites[10] = new CSpriteDef(m_PanelsMaterial, 96f, 416f, 16f, 32f, 96f, 432f);       // progress end
        m_aElementSprites[11] = new CSpriteDef(m_PanelsMaterial, 210f, 36f, 46f, 42f, 233f, 56f);       // pause button
        // UpdateCompass maps marker 0 to slot 13, marker 2 to 14, marker 1 to 15 and marker 3 to
        // 16, matching the labels below.
        m_aElementSprites[12] = new CSpriteDef(m_PanelsMaterial, 196f, 378f, 56f, 72f, 223f, 422f);     // compass
        m_aElementSprites[13] = new CSpriteDef(m_PanelsMaterial, 0f, 462f, 42f, 42f, 21f, 483f);        // icon for acorn on compass
        m_aElementSprites[14] = new CSpriteDef(m_PanelsMaterial, 42f, 462f, 42f, 42f, 63f, 483f);       // icon for baby on compass
        m_aElementSprites[15] = new CSpriteDef(m_PanelsMaterial, 84f, 462f, 42f, 42f, 105f, 483f);      // icon for fruit on compass
        m_aElementSprites[16] = new CSpriteDef(m_PanelsMaterial, 126f, 462f, 42f, 42f, 147f, 483f);     // icon for compass showing completed level

        // The emitter starts at the origin. UpdatePopups moves it to the popup position just
        // before each trigger.
        m_PopupParticles = new CParticleEmitter(m_Game.GetEntityManager(), m_Game.GetEntityManager().GetParticleDef(EParticleDef.HUDPopup), new SVector2D(0, 0));

        // Touch mode is on from the start, so the touch-button fade also starts at 1 and the
        // buttons need no fade-in.
        m_bTouch = true;
        m_fTouchButtonFade = m_bTouch ? 1f : 0f;

        // Reset reads game data, level data and screen extents, so m_Game must already be set when
        // it runs.
        Reset();
	}

	/// <summary>
	/// Releases every asset loaded into the HUD group, which includes both button and panel
	/// textures.
	/// </summary>
	public void Dispose()
	{
        CAssetManager.FlushGroup(EAssetGroup.HUD);
	}

	public void Reset()
	{
        m_fLeftArrowPressed = m_fRightArrowPressed = m_fJumpArrowPressed = 0;
        m_fLevelInfoTimer = 0;

        m_fFade = 0;
        m_fFadeDir = 0;
        m_fFadeSmoothed = 0;
        // Zero-size rectangles. PointInButton uses inclusive bounds, so each one still contains
        // the point (0,0) until a render pass sets real bounds.
        for (int i = 0; i < (int)EHUDButton.Count; i++)        
            m_aButtonRects[i] = new SRect(0, 0, 0, 0);

        m_fTutorialPulseTimer = 0;
        // The tutorial button pulse runs for 8 s only while level 1 is still locked.
        if (!m_Game.GetGameData().LevelUnlocked(1))
        {
            m_fTutorialPulseTimer = 8f;
        }

        m_iPrevAcorns = 0;
        m_fAcornPulse = 0;
        m_iPrevBabySquirrels = 0;
        m_fBabySquirrelPulse = 0;

        m_fXMargin = 16;
        m_fYMargin = 16;
        // The margins come to 10% of the right and bottom extents. For example, a right X of 1280
        // gives (1280 - 1024) * 0.5 = 128.
        m_fXMargin = (CRender.Get2DRightX() - (CRender.Get2DRightX() * 0.8f)) * 0.5f;
        m_fYMargin = (CRender.Get2DBottomY() - (CRender.Get2DBottomY() * 0.8f)) * 0.5f;

        m_iPopupCount = 0;
        m_fPopupTimer = 0f; 

        m_fTimeCountUp = 0f;
        m_fTimeCountUpPulse = 0;
        m_bHurryUpDone = false;

        m_fCompassAlpha = 0f;
        m_iCompassTargetType = -1;
        m_fCompassLockOn = 0f;
        m_vCompassDir = new SVector2D(0, 1);

        // Picks the warning threshold from the level's starting time. A timer up to 79 s warns at
        // 20 s left, up to 119 s at 30 s, and anything longer at 45 s; for example, 100 s gives
        // 30.
        float fTimerStart = m_Game.GetLevelData().GetTimer();
        if (fTimerStart <= 79.0f)
        {
            m_fTimeWarningTime = 20f;
        }
        else if (fTimerStart <= 119.0f)
        {
            m_fTimeWarningTime = 30f;
        }
        else
        {
            m_fTimeWarningTime = 45f;
        }

        // The localised warning text is built once here with the whole-second threshold, and
        // RenderPopups shows it as stored.
        m_strTimeWarning = string.Format(CLocaliser.GetString("HUD_POPUP_TIMEWARNING"), ((int)m_fTimeWarningTime).ToString());
	}

	public void Update( float fTimeStep, bool bPaused = false )
	{
        // The compass runs before the pause check, so it keeps tracking while paused.
        UpdateCompass(fTimeStep);

        if( m_bTouch )
        {
            // The touch buttons fade at 2 per second, so a full fade in or out takes 0.5 s.
            m_fTouchButtonFade = CMath.Min(m_fTouchButtonFade + (fTimeStep * 2), 1);
        }
        else
        {
            m_fTouchButtonFade = CMath.Max(m_fTouchButtonFade - (fTimeStep * 2), 0);
        }

        // The HUD slide only moves while the game is not doing its own fade and the intro card has
        // finished. At 2 per second a full slide takes 0.5 s, and the renderers use the eased
        // m_fFadeSmoothed.
        if (!m_Game.IsFading())
        {
            if( m_fLevelInfoTimer <= 0 )
            {
                // Fade down if we're not already
                m_fFade += (m_fFadeDir * fTimeStep * 2f);
                m_fFade = CMath.Clamp( m_fFade, 0f, 1f );

                m_fFadeSmoothed = CMath.EaseIn( m_fFade );
            }
        }

        // While paused, everything below stays frozen: the tutorial pulse, time count-up, intro
        // timer, button animations, score pulses and popups.
        if( bPaused )
        {
            return;
        }

        // Tutorial pulse
        if (m_fTutorialPulseTimer > 0)
        {
            m_fTutorialPulseTimer = CMath.Max(0, m_fTutorialPulseTimer - fTimeStep);
        }

        // Time count up?
        if (m_fTimeCountUp > 0)
        {
            // Bonus time drains into the display at 10 seconds per second; for example,
            // AddTimeCountUp(5) takes 0.5 s. The highlight pulse rises to 1 in 0.2 s while
            // draining and falls back in 0.2 s afterwards.
            m_fTimeCountUp = CMath.Max(m_fTimeCountUp - (fTimeStep * 10f), 0f);
            m_fTimeCountUpPulse = CMath.Min(1f, m_fTimeCountUpPulse + (fTimeStep * 5f));
        }
        else
        {
            m_fTimeCountUpPulse = CMath.Max(0, m_fTimeCountUpPulse - (fTimeStep * 5f));
        }


        // Update level info timer
        if( m_fLevelInfoTimer > 0 )
        {
            // Starting from 1 at 0.4 per second, the intro card lasts 2.5 s unless SkipLevelInfo
            // shortens it.
            m_fLevelInfoTimer -= fTimeStep * 0.4f;
            if( m_fLevelInfoTimer < 0 )
            {
                m_fLevelInfoTimer = 0;
            }
        }

      
        // Update arrow button press anims
        if( m_bLeftArrowPressed )
        {
            // Press flags are one-shot: SetButtonsPressed sets them and this clears them. A held
            // button must therefore be reported every frame, or its press animation (0.2 s to
            // full) starts to decay.
            m_fLeftArrowPressed = CMath.Min(1, m_fLeftArrowPressed + (fTimeStep * 5f));
            m_bLeftArrowPressed = false;
        }
        else
        {
            if( m_fLeftArrowPressed > 0 )
            {
                m_fLeftArrowPressed = CMath.Max(0, m_fLeftArrowPressed - (fTimeStep * 5f));
            }
        }
        if( m_bRightArrowPressed )
        {
            m_fRightArrowPressed = CMath.Min(1, m_fRightArrowPressed + (fTimeStep * 5f));
            m_bRightArrowPressed = false;
        }
        else
        {
            if( m_fRightArrowPressed > 0 )
            {
                m_fRightArrowPressed = CMath.Max(0, m_fRightArrowPressed - (fTimeStep * 5f));
            }
        }
        if( m_bJumpArrowPressed )
        {
            m_fJumpArrowPressed = CMath.Min(1, m_fJumpArrowPressed + (fTimeStep * 5f));
            m_bJumpArrowPressed = false;
        }
        else
        {
            if( m_fJumpArrowPressed > 0 )
            {
                m_fJumpArrowPressed = CMath.Max(0, m_fJumpArrowPressed - (fTimeStep * 5f));
            }
        }

        // Acorn pulse
        if (m_fAcornPulse > 0)
        {
            // The pulses are set to 1 by RenderScore when a count changes, and decay to 0 in about
            // 0.22 s.
            m_fAcornPulse = CMath.Max(0, m_fAcornPulse - (fTimeStep * 4.5f));
        }

        // Baby squirrel pulse
        if (m_fBabySquirrelPulse > 0)
        {
            m_fBabySquirrelPulse = CMath.Max(0, m_fBabySquirrelPulse - (fTimeStep * 4.5f));
        }

        // Popups advance only when not paused, so a shown message keeps its remaining time across
        // a pause.
        UpdatePopups(fTimeStep);
	}

	public void Render()
	{
        // The score panels draw first, then popups, then the intro card; the compass comes last.
        RenderScore();
        RenderPopups();
        RenderLevelInfo();

        // Render compass
        if (m_fFade > 0 && m_fCompassAlpha > 0)
        {
            CRenderBuffer pRenderer = CRender.Get2DRenderBuffer();
            // The compass is visible only when both the HUD slide and the compass's own fade are
            // above zero. Their product, scaled to 45%, is written to all four colour channels.
            float fAlphaF = m_fFade * m_fCompassAlpha;
            
            float fAlphaB = fAlphaF * 0.45f;
            uint uiColour = CRender.RGBA(fAlphaB, fAlphaB, fAlphaB, fAlphaB);
            // The compass orbits an ellipse with radii 300 by 220, centred horizontally and 44% of
            // the way down the screen.
            float fY = CMath.Lerp(CRender.Get2DTopY(), CRender.Get2DBottomY(), 0.44f);
            float fX = CRender.Get2DCentreX();
            float fRadiusX = 300;
            float fRadiusY = 220;

            CXForm2D pXForm = CXForm2D.GetTempInstance();

            // draw pointer
            float fRotation;
            // ATan2(x, -y) gives 0 degrees for a direction of (0,-1), which is straight up when Y
            // grows downward. For example, a direction of (1,0) gives 90 degrees.
            fRotation = CMath.ATan2(m_vCompassDir.fX, -m_vCompassDir.fY) * 180f / 3.1415926535f;
            pXForm.Set(fRotation, 1, 1, fX + (fRadiusX * m_vCompassDir.fX), fY + (fRadiusY * m_vCompassDir.fY));
            pRenderer.DrawSprite(pXForm, m_aElementSprites[12], uiColour, 15f);

            // draw icon
            pXForm.Set(0, 1, 1, fX + (fRadiusX * m_vCompassDir.fX), fY + (fRadiusY * m_vCompassDir.fY), 0);
            // The icon is drawn unrotated at the pointer's position. Its sprite index is chosen by
            // UpdateCompass when the target type changes.
            pRenderer.DrawSprite(pXForm, m_aElementSprites[m_iCompassSprite], uiColour, 14f);
        }


	}

    /// <summary>
    /// Draws the left, right and jump touch buttons along the bottom and rebuilds the hit
    /// rectangles for buttons 0 to 2. The left button reuses the arrow sprite with a negative X
    /// scale to mirror it.
    /// </summary>
    protected void RenderButtons()
    {
        CRenderBuffer pRenderer = CRender.Get2DRenderBuffer();

        uint uiColour = 0x60606060;
        // The tutorial pulse is (1 - cos(8t)) / 2, which cycles 0 to 1 roughly every 0.79 s.
        // Brightness moves between 0.375 and 1 while alpha moves from 0.375 to 0.
        if (m_fTutorialPulseTimer > 0)
        {
            float bit = 0.375f;
            float pulse = (1f - CMath.Cos(m_fTutorialPulseTimer * 8f)) * 0.5f;
            float x = bit + ((1f - bit) * pulse);
            uiColour = CRender.RGBA(x, x, x, (1f - pulse) * bit);
        }

        float fScaling = 1;

        // fFade is 0 when the HUD and touch buttons are fully shown, and pushes the buttons up to
        // 150 px below their resting Y when hidden.
        float fFade = (1 - (m_fFadeSmoothed * m_fTouchButtonFade)) * fScaling;
        float fSqueezeDown = fFade * 150f;

        float x1 = CRender.Get2DLeftX() + m_fXMargin + (fScaling * 72);
        float x3 = x1 + (fScaling * 160);
        float x2 = CRender.Get2DRightX() - m_fXMargin - (fScaling * 72);
        float y2 = CRender.Get2DBottomY() - m_fYMargin - (fScaling * 54) + fSqueezeDown;

        CXForm2D pXForm = CXForm2D.GetTempInstance();

        // A press enlarges the button by up to 15%, eased through SmoothStep.
        float scale = fScaling * (1 + (CMath.SmoothStep(m_fLeftArrowPressed) * 0.15f));
        pXForm.Set(0, -scale, scale, x1, y2);
        pRenderer.DrawSprite(pXForm, m_aElementSprites[0], uiColour, 0f);

        scale = fScaling * (1 + (CMath.SmoothStep(m_fRightArrowPressed) * 0.15f));
        pXForm.Set(0, scale, scale, x3, y2);
        pRenderer.DrawSprite(pXForm, m_aElementSprites[0], uiColour, 0f);

        scale = fScaling * (1 + (CMath.SmoothStep(m_fJumpArrowPressed) * 0.15f));
        pXForm.Set(0, scale, scale, x2, y2);
        pRenderer.DrawSprite(pXForm, m_aElementSprites[1], uiColour, 0f);

        // Now set up rects for pointer tests

        float y1 = y2 - (fScaling * 54 * 4.5f);
        // The hit areas are taller than the sprites, reaching from 4.5 button half-heights above
        // the row down to the screen bottom. For example, with left X 0 and margin 128, x1 = 200,
        // x3 = 360 and xhalf = 280, so the left area spans 0 to 280 and the right area spans 280
        // to 840.
        float y4 = CRender.Get2DBottomY();
        float x0 = CRender.Get2DLeftX();
        float xhalf = (x1 + x3) * 0.5f;
        float x4 = xhalf + (xhalf - x0) + xhalf;
        // The jump area starts 2.5 times xhalf in from the right edge; for example, 1280 - 700 =
        // 580.
        float x5 = CRender.Get2DRightX() - (xhalf*2.5f);
        float x6 = CRender.Get2DRightX();
        m_aButtonRects[0].Set(0, y1, xhalf, y4);
        m_aButtonRects[1].Set(xhalf, y1, x4, y4);
        m_aButtonRects[2].Set(x5, y1, x6, y4);


    }

    /// <summary>
    /// Draws the timer panel at top left, the acorn or fruit panel at top right, and the baby panel
    /// below it, then sets touch rectangles 3 and 4 and, on boss levels, the race bar. Along the
    /// way it also runs the timer's warnings, tick sounds and exit locking.
    /// </summary>
    protected void RenderScore()
    {
        CRenderBuffer pRenderer = CRender.Get2DRenderBuffer();
        CGameData pGameData = m_Game.GetGameData();
        CLevelData pLevelData = m_Game.GetLevelData();
        CUI pUI = m_Game.GetUI();

        CFont pFont = pUI.GetFont();
        // When the HUD is hidden the panels sit 208 px above their resting Y, off the top edge.
        float fSqueezeDown = (1 - m_fFadeSmoothed) * 208;
        float y = (m_fYMargin + 35) - fSqueezeDown;

        float x1 = CRender.Get2DLeftX() + 113 + m_fXMargin;
        float x2 = CRender.Get2DRightX() - 113 - m_fXMargin;
        
        CXForm2D pXForm = CXForm2D.GetTempInstance();

        uint uiColour = 0xffffffff;
        SVector vTextCol = pUI.GetColour(EUIColour.HUDText);
        float fTextScaling = 41;

        // The shown time leaves out any pending count-up, so bonus time visibly ticks into the
        // display.
        float fTimeLeft = pLevelData.GetTimer() - m_fTimeCountUp;

        // Gives a 1 Hz wobble of the timer's scale between 1.0 and 1.1.
        float flScaleWarning = 1 + ((CMath.Sin(((fTimeLeft + 0.25f) * CMath.TWO_PI)) + 1) * 0.05f);
        int levelToCheckForPlainText = pGameData.GetCurrentLevel();
        float totalLevelTime = pGameData.GetLevelTimeLimit(levelToCheckForPlainText);
        // Time taken is the limit minus the time left without bonuses. For example, a limit of 90,
        // 40 s left and 10 s added gives 90 - 30 = 60; with a par of 55, the timer turns
        // plain-coloured.
        float timeTakenInLevel = totalLevelTime - (fTimeLeft - pLevelData.GetAddedTime());
        if (timeTakenInLevel >= pGameData.GetLevelInfo(levelToCheckForPlainText).fParTime)
        {
            vTextCol = pUI.GetColour(EUIColour.PlainText); // If you did a level slower than the par time, then its text should be white
        }

        int iTimeLeft = (int)Math.Ceiling(fTimeLeft);
        CGameData.FormatTime(ref m_strbScore, fTimeLeft, false);

        float fTimerScaling = 1f;
        SVector fTimerCol = vTextCol;
        // Setting the threshold to -1 makes the warning popup fire once per Reset.
        if (fTimeLeft <= m_fTimeWarningTime)
        {
            TriggerPopup(EHUDMessage.TimeWarning);
            m_fTimeWarningTime = -1;
        }

        // Counts in half seconds, so the last 10 s hold 20 ticks. A sound plays each time the
        // count drops: an alarm and exit lock at 0, tock on odd counts and tick on even ones.
        // Hurry-up is queued on the first drop only.
        int iTicks = (int)Math.Ceiling(fTimeLeft * 2);
        if (iTicks <= 20 && iTicks < m_iPrevTicks)
        {
            CGameSounds.DuckMusic(0.65f, 0.55f);
            if (!m_bHurryUpDone)
            {
                TriggerPopup(EHUDMessage.HurryUp);
                m_bHurryUpDone = true;
            }
            if (iTicks == 0)
            {
                CGameSounds.Play(EGameSound.Alarm, 1, 1);
                m_Game.GetEntityManager().GetExit().Lock();
            }
            else if ((iTicks & 1) > 0)
            {
                CGameSounds.Play(EGameSound.Tock, 1, 1);
            }
            else
            {
                CGameSounds.Play(EGameSound.Tick, 1, 1);
            }
        }
        m_iPrevTicks = iTicks;

        // In the last 10 whole seconds, the timer wobbles and switches to the warning colour.
        if (iTimeLeft <= 10)
        {
            fTimerScaling *= flScaleWarning;
            fTimerCol = pUI.GetColour(EUIColour.HUDWarning);
        }

        // The bonus pulse adds up to 20% to the scale and blends the colour towards the fruit
        // colour.
        if (m_fTimeCountUpPulse > 0)
        {
            fTimerScaling *= 1 + (m_fTimeCountUpPulse * 0.2f);
            fTimerCol = fTimerCol.Lerp(pUI.GetColour(EUIColour.HUDText_Fruit), m_fTimeCountUpPulse);
        }

        pXForm.Set(0, 1, 1, x1, y);
        pRenderer.DrawSprite(pXForm, m_aElementSprites[2], uiColour, 0f);
        pFont.RenderString(m_strbScore, x1, y, fTimerScaling * fTextScaling, (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.VCenter, ref fTimerCol);

        // Fruit mode applies once any fruit is collected, or when the level has no acorns at all.
        bool bFruit = pLevelData.GetCollectedFruit() > 0 || pLevelData.GetTotalAcorns() == 0;

        int iCollected;
        int iMax;
        if (bFruit)
        {
            vTextCol = pUI.GetColour(EUIColour.HUDText_Fruit);
            iCollected = pLevelData.GetCollectedFruit();
            iMax = pLevelData.GetTotalFruit();
        }
        else
        {
            vTextCol = pUI.GetColour(EUIColour.HUDText);
            iCollected = pLevelData.GetCollectedAcorns();
            iMax = pLevelData.GetTotalAcorns();
        }

        // The comparison uses !=, so switching from acorn to fruit counts also fires a pulse.
        if (iCollected != m_iPrevAcorns)
        {
            m_iPrevAcorns = iCollected;
            m_fAcornPulse = 1;
        }

        pXForm.Set(0, 1, 1, x2, y);
        pRenderer.DrawSprite(pXForm, m_aElementSprites[bFruit ? 5 : 3], uiColour, 0f);

        // sin(pulse * pi) rises from 0 to 1 and back as the pulse falls from 1 to 0, giving a 15%
        // swell that peaks halfway through.
        float flScale = 1 + (CMath.Sin(m_fAcornPulse * 3.1415926535f) * 0.15f);

        // When the count is complete, a gold tick is drawn 77.5 px right of the panel centre and
        // the text uses the success colour.
        if (iCollected >= iMax)
        {
            pXForm.Set(0, 1, 1, x2 + 77.5f, y);
            pRenderer.DrawSprite(pXForm, m_aElementSprites[7], uiColour, 0f);
            vTextCol = pUI.GetColour(EUIColour.HUDText_Success);
        }

        m_strbScore.Clear();
        m_strbScore.AppendNumber(iCollected);
        m_strbScore2.Clear();
        m_strbScore2.Append("/");
        m_strbScore2.AppendNumber(iMax);

        float flStringScaling1 = fTextScaling * flScale;
        float flStringScaling2 = flStringScaling1 * 0.8f;
        float flLength1 = pFont.GetStringLength(m_strbScore, flStringScaling1);
        float flLength2 = pFont.GetStringLength(m_strbScore2, flStringScaling2);
        // Centres the two-part "n/m" text on x2. The count is left-aligned from x2 minus half the
        // total length; the "/m" part is right-aligned to x2 plus that half plus 1, drawn 3 px
        // lower at 80% size. For example, lengths of 30 and 40 give a half of 35.
        float flTotalLength = (flLength1 + flLength2) * 0.5f;

        pFont.RenderString(m_strbScore, x2 - flTotalLength, y, fTextScaling * flScale, (int)CFont.ERenderFlags.VCenter, ref vTextCol);
        pFont.RenderString(m_strbScore2, x2 + flTotalLength + 1f, y + 3, fTextScaling * 0.8f * flScale, (int)CFont.ERenderFlags.Right | (int)CFont.ERenderFlags.VCenter, ref vTextCol);

        vTextCol = pUI.GetColour(EUIColour.HUDText);

        y += 85f;

        iMax = pLevelData.GetTotalBabySquirrels();
        // The baby panel appears only on levels that have babies. Unlike acorns, it pulses only
        // when the count goes up.
        if (iMax > 0)
        {
            iCollected = pLevelData.GetCollectedBabySquirrels();

            if (iCollected > m_iPrevBabySquirrels)
            {
                m_iPrevBabySquirrels = iCollected;
                m_fBabySquirrelPulse = 1;
            }

            pXForm.Set(0, 1, 1, x2, y);
            pRenderer.DrawSprite(pXForm, m_aElementSprites[4], uiColour, 0f);

            flScale = 1 + (CMath.Sin(m_fBabySquirrelPulse * 3.1415926535f) * 0.15f);

            if (iCollected >= iMax)
            {
                pXForm.Set(0, 1, 1, x2 + 77.5f, y);
                pRenderer.DrawSprite(pXForm, m_aElementSprites[7], uiColour, 0f);
                vTextCol = pUI.GetColour(EUIColour.HUDText_Success);
            }

            m_strbScore.Clear();
            m_strbScore.AppendNumber(iCollected);
            m_strbScore2.Clear();
            m_strbScore2.Append("/");
            m_strbScore2.AppendNumber(iMax);

            flStringScaling1 = fTextScaling * flScale;
            flStringScaling2 = flStringScaling1 * 0.8f;
            flLength1 = pFont.GetStringLength(m_strbScore, flStringScaling1);
            flLength2 = pFont.GetStringLength(m_strbScore2, flStringScaling2);
            flTotalLength = (flLength1 + flLength2) * 0.5f;

            pFont.RenderString(m_strbScore, x2 - flTotalLength, y, fTextScaling * flScale, (int)CFont.ERenderFlags.VCenter, ref vTextCol);
            pFont.RenderString(m_strbScore2, x2 + flTotalLength + 1f, y + 3, fTextScaling * 0.8f * flScale, (int)CFont.ERenderFlags.Right | (int)CFont.ERenderFlags.VCenter, ref vTextCol);
        }      

        


        x1 = CRender.Get2DLeftX();
        x2 = CRender.Get2DRightX();
        float y1 = CRender.Get2DTopY();
        // Touch rectangles 3 and 4 cover the top-left and top-right corners. Each is 165 plus
        // twice the X margin wide and 70 plus twice the Y margin tall.
        float x3 = 165 + (m_fXMargin * 2);
        float y3 = 70 + (m_fYMargin * 2);
        m_aButtonRects[3] = new SRect(x1, y1, x1 + x3, y1 + y3);
        m_aButtonRects[4] = new SRect(x2 - x3, y1, x2, y1 + y3);

        // Boss race bar
        if (pGameData.CurrentLevelIsBoss())
        {
            y = (m_fYMargin + 35) - fSqueezeDown;
            // Screens wider than 1.45:1 get 8 segments of 64 px (512 px), and others get 6 (384
            // px), centred horizontally.
            bool bWide = (CRender.GetVirtualWidth() / CRender.GetVirtualHeight()) > 1.45f;

            int iMiddleBarCount = bWide ? 8 : 6;
            float fBarLength = 64;
            float fTotalLength = iMiddleBarCount * fBarLength;
            x1 = CRender.Get2DCentreX() - (fTotalLength * 0.5f);
            x2 = fTotalLength + x1;
            float x = x1;

            // Draw bar
            pXForm.Set(0, 1, 1, x1, y);
            pRenderer.DrawSprite(pXForm, m_aElementSprites[8], uiColour, 1f);

            for (int i = 0; i < iMiddleBarCount; i++)
            {
                pXForm.Set(0, 1, 1, x, y);
                pRenderer.DrawSprite(pXForm, m_aElementSprites[9], uiColour, 1f);
                x += fBarLength;
            }

            pXForm.Set(0, 1, 1, x, y);
            pRenderer.DrawSprite(pXForm, m_aElementSprites[10], uiColour, 1f);

            // Now work out positions
            CEntityManager pEntityManager = m_Game.GetEntityManager();
            // Progress runs from 0 at the start to 1 at the finish, and a missing player or boss
            // counts as 0. The exit is locked on every frame that the boss is at or past 1.
            float fPlayerPos = 0;
            float fBossPos = 0;
            if (pEntityManager.GetPlayer() != null)
            {
                fPlayerPos = pEntityManager.CalcBossRaceProgress(pEntityManager.GetPlayer().GetPosition());
            }
            if (pEntityManager.GetBoss() != null)
            {
                fBossPos = pEntityManager.CalcBossRaceProgress(pEntityManager.GetBoss().GetPosition());
            }
            if (fBossPos >= 1)
            {
                pEntityManager.GetExit().Lock();
            }

            x = CMath.Lerp(x1, x2, fPlayerPos);
            pXForm.Set(0, 1, 1, x, y, 0.5f);
            pRenderer.DrawSprite(pXForm, pUI.GetIcon((int)EUIIcon.SmallMrS), uiColour, 0f);

            x = CMath.Lerp(x1, x2, fBossPos);
            // The boss icon's depth is placed on one side of the player's 0.5 or the other,
            // depending on who is ahead.
            pXForm.Set(0, 1, 1, x, y, fBossPos > fPlayerPos ? 0.4f : 0.6f);
            pRenderer.DrawSprite(pXForm, pUI.GetIcon((int)EUIIcon.SmallSkull), uiColour, 0f);
        }


    }

    /// <summary>
    /// Draws the intro card while m_fLevelInfoTimer is above zero: the level name and info slide in
    /// from the sides, the detail lines scale, and black letterbox bars frame the screen.
    /// </summary>
    protected void RenderLevelInfo()
    {
        CRenderBuffer pRenderer = CRender.Get2DRenderBuffer();
        CUI pUI = m_Game.GetUI();
        CFont pFont = pUI.GetFont();

        if( m_fLevelInfoTimer > 0 )
        {
            SVector vTitleCol = pUI.GetColour(EUIColour.TitleText);
            SVector vPlainCol = pUI.GetColour(EUIColour.PlainText);
            float x = CRender.Get2DCentreX();

            float a = 1f;

            // a stays at 1 until the final fade, then falls linearly; for example, a timer of 0.1
            // gives a = 0.5.
            if (m_fLevelInfoTimer < LevelIntroFadeoutTime)
            {
                float i = m_fLevelInfoTimer / LevelIntroFadeoutTime;
                a = i;
            }

            CXForm2D pXForm = CXForm2D.GetTempInstance();

            // draw level name and count
            pXForm.Set(0, 1, 1, x, 210);
            CRender.Set2DXForm(pXForm);

            // As a falls, the name slides right and the info string slides left, by up to 800 px
            // through EaseIn.
            float fOfs = (1 - CMath.EaseIn(a)) * 800f;
            pFont.RenderString(pUI.GetGameData().GetCurrentLevelName(), fOfs, -40, pUI.GetFontSize(EUIFontSize.Normal), (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.VCenter, ref vTitleCol);
            pFont.RenderString(pUI.GetGameData().GetCurrentLevelInfoString(), -fOfs, 0, pUI.GetFontSize(EUIFontSize.Normal), (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.VCenter, ref vPlainCol);

            // draw level info
            fOfs = a;
            // The detail block scales with a, and its alpha is max(0, 2a - 1), so it is fully
            // clear by a = 0.5. For example, a = 0.75 gives alpha 0.5.
            pXForm.Set(0, fOfs, fOfs, x, 440);
            vPlainCol.fW = vTitleCol.fW = CMath.Max(0, (fOfs * 2) - 1);
            CRender.Set2DXForm(pXForm);

            string acornsString = null;
            string timerString = null;
            string parString = null;
            // The offset is zeroed, so the three detail lines only scale and do not slide.
            fOfs = 0f;
            pUI.GetGameData().GetLevelInfoStrings(pUI.GetGameData().GetCurrentLevel(), ref acornsString, ref timerString, ref parString);
            pFont.RenderString(acornsString, fOfs, -40f, pUI.GetFontSize(EUIFontSize.Normal), (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.VCenter, ref vTitleCol);
            pFont.RenderString(timerString, -fOfs, 0f, pUI.GetFontSize(EUIFontSize.Normal), (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.VCenter, ref vPlainCol);
            pFont.RenderString(parString, -fOfs, 40f, pUI.GetFontSize(EUIFontSize.Normal), (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.VCenter, ref vPlainCol);


            // draw letterbox
            CRender.Set2DXForm(null);

            float x1 = CRender.Get2DLeftX();
            float x2 = CRender.Get2DRightX();
            float y1 = CRender.Get2DTopY();
            float y2 = CRender.Get2DBottomY();

            // Each bar is 15% of the screen height and shrinks with SmoothStep(a). The bottom bar
            // is drawn upward from the bottom edge using a negative height.
            float fBoxSize = (y2 - y1) * 0.15f;
            fBoxSize *= CMath.SmoothStep(a);

            pRenderer.DrawRect(null, x1, y1, (x2 - x1), fBoxSize, 0xff000000, -20f);
            pRenderer.DrawRect(null, x1, y2, (x2 - x1), -fBoxSize, 0xff000000, -20f);
        }
    }





    /// Compass Icon Update

    public void UpdateCompass(float fTimeStep)
    {
        // Chooses a target type, decides whether the compass should show it, and eases the pointer
        // direction towards it. The type order is: babies while any are left, then acorns while
        // any are left, then fruit if partly collected, otherwise the exit. For example, 3 of 3
        // babies and 5 of 10 acorns gives Acorn.
        CPlayerEntity pPlayer = m_Game.GetEntityManager().GetPlayer();
        if (pPlayer == null)
        {
            return;
        }

        bool bSnapTime = true;
        bool bSnapSprite = true;

        SVector2D vWithAcornTarget;
        CLevelData pLevelData = m_Game.GetLevelData();
        int iMarkerType = (int)EPlayerLookAt.Acorn;
        if (pLevelData.GetTotalBabySquirrels() > pLevelData.GetCollectedBabySquirrels())
        {
            iMarkerType = (int)EPlayerLookAt.Baby;
        }
        else if (pLevelData.GetCollectedAcorns() >= pLevelData.GetTotalAcorns())
        {
            if (pLevelData.GetCollectedFruit() > 0 && pLevelData.GetCollectedFruit() < pLevelData.GetTotalFruit())
            {
                iMarkerType = (int)EPlayerLookAt.Fruit;
            }
            else
            {
                iMarkerType = (int)EPlayerLookAt.Exit;
            }
        }

        // On boss levels, or while the player is inactive, fDist is forced to MaxValue below,
        // which sends the compass into fade-out.
        if (m_Game.GetGameData().CurrentLevelIsBoss() || !pPlayer.IsActive())
        {
            bSnapSprite = false;
        }

        // Get screen dest. centre
        SVector2D vTL = CRender.GetTwoDeeMin();
        SVector2D vBR = CRender.GetTwoDeeMax();
        SVector2D vCentre;
        vCentre.fX = (vBR.fX + vTL.fX) * 0.5f;
        // Centre point 45% of the way down the screen. The target's world position is measured
        // against it.
        vCentre.fY = vBR.fY * 0.45f + vTL.fY * 0.55f;

        SVector2D vTargetPos = pPlayer.GetClosestCollectableOfs((EPlayerLookAt)iMarkerType);
        SVector2D vDist = (vTargetPos + pPlayer.GetPosition()) - vCentre;
        float fDist = vDist.Magnitude();
        vWithAcornTarget = vTargetPos + pPlayer.GetPosition();

        if (!bSnapSprite)
            fDist = float.MaxValue;

        // Hysteresis: the target must be over 550 away for the compass to appear, but once visible
        // it stays until the target is within 400.
        float fRequiredFade;
        if (m_fCompassAlpha <= 0f)
            fRequiredFade = 550f;
        else
            fRequiredFade = 400f;

        // 16384 is 128 squared, so a target of the same type within 128 units of the locked one
        // keeps the lock.
        SVector2D vTargetDelta = vWithAcornTarget- m_vCompassTarget;
        float dist_target_squared = vTargetDelta.MagnitudeSquared();
        if (fDist > fRequiredFade && fDist < float.MaxValue)
        {
            if ((m_iCompassTargetType == iMarkerType && dist_target_squared < 16384f) || m_fCompassAlpha <= 0f)
            {
                // The lock-on time must reach 0.25 s before the compass fades in or retargets. Any
                // frame with a speed over 50 resets it to 0 before adding the step, so the player
                // has to move slowly for about a quarter second.
                if( m_fCompassLockOn < 0.25f )
                {
                    if( pPlayer.GetVelocity().Magnitude() > 50 )
                    {
                        m_fCompassLockOn = 0;
                    }
                    m_fCompassLockOn += fTimeStep;
                }
                else
                {
                    // A change of type switches the icon and snaps the pointer straight to the new
                    // direction instead of easing.
                    if( iMarkerType != m_iCompassTargetType )
                    {
                        bSnapTime = false;

                        m_iCompassTargetType = iMarkerType;
                        if (iMarkerType == (int)EPlayerLookAt.Acorn)
                        {
                            m_iCompassSprite = 13;
                        }
                        if (iMarkerType == (int)EPlayerLookAt.Baby)
                        {
                            m_iCompassSprite = 14;
                        }
                        if (iMarkerType == (int)EPlayerLookAt.Exit)
                        {
                            m_iCompassSprite = 16;
                        }
                        if (iMarkerType == (int)EPlayerLookAt.Fruit)
                        {
                            m_iCompassSprite = 15;
                        }
                    }

                    // The compass fades in over 0.5 s, and the locked target position is refreshed
                    // on every frame it holds.
                    m_fCompassAlpha = CMath.Min(1, m_fCompassAlpha + (fTimeStep * 2));
                    m_vCompassTarget = vTargetPos + pPlayer.GetPosition();
                }
            }
            else
            {
                // No close acorns, fade out
                m_fCompassLockOn = 0;
                // Fades out over 0.5 s. Once fully clear, the type is forgotten so the next lock
                // counts as a change.
                m_fCompassAlpha = CMath.Max(0, m_fCompassAlpha - (fTimeStep * 2));
                if (m_fCompassAlpha <= 0)
                {
                    m_iCompassTargetType = -1;
                }
            }
        }
        else
        {
            // No close acorns, fade out
            m_fCompassLockOn = 0;
            m_fCompassAlpha = CMath.Max(0, m_fCompassAlpha - (fTimeStep * 2));
            if (m_fCompassAlpha <= 0)
            {
                m_iCompassTargetType = -1;
            }
        }


        // Update compass pointer direction
        SVector2D vTarget = m_vCompassTarget - vCentre;
        vTarget.Normalize();

        if (bSnapTime)
        {
            // The easing rate runs from 0.5 to 3 per second, scaled by how well the current
            // direction matches the target. A dot of 1 gives 3 times the step, and opposite
            // directions are clamped to the slowest rate.
            float fLerpSpeed = m_vCompassDir.Dot2(vTarget);
            if (fLerpSpeed < 0)
                fLerpSpeed = 0;
            m_vCompassDir = m_vCompassDir.Lerp(vTarget, fTimeStep * (0.5f + (fLerpSpeed * 2.5f)));
        }
        else
        {
            m_vCompassDir = vTarget;
        }

        // Lerping between unit vectors shortens the result, so it is normalised again.
        m_vCompassDir.Normalize();
    }


    /// <summary>
    /// Inclusive test against the rectangles written by the latest render pass. Before any render,
    /// each one is the zero-size rectangle from Reset.
    /// </summary>
    public bool PointInButton(SVector2D vP, EHUDButton eButton)
    {
        return (vP.fX >= m_aButtonRects[(int)eButton].fX0) &&
                (vP.fY >= m_aButtonRects[(int)eButton].fY0) &&
                (vP.fX <= m_aButtonRects[(int)eButton].fX1) &&
                (vP.fY <= m_aButtonRects[(int)eButton].fY1);
    }


    /// <summary>
    /// Runs the popup queue in two phases. While the timer is above zero it counts down; when it
    /// reaches zero the front message is removed, and on the next frame the new front starts with
    /// its sparkles and sound, leaving a one-frame gap.
    /// </summary>
    public void UpdatePopups(float fTimeStep)
    {
	// Count down popup timer
        if( m_fPopupTimer > 0 )
        {
            m_fPopupTimer -= fTimeStep / PopupDuration;
            if( m_fPopupTimer <= 0 )
            {
                m_fPopupTimer = 0;
                m_iPopupCount--;
                // Shifts the queue forward; for example, a count of 3 becomes 2 by copying slots 1
                // and 2 into 0 and 1. The last slot keeps a stale value that the count excludes.
                for( int i=0; i<m_iPopupCount; i++ )
                {
                    m_aPopups[i] = m_aPopups[i + 1];
                }
            }
        }
	
	// See if we have something new to pop
        else
        {
            if( m_iPopupCount > 0 )
            {
	            // Trigger it
                m_fPopupTimer = 1;

	            // Trigger particles
                if (s_aPopupMessages[(int)(m_aPopups[0])].bSparkles)
                {
                    float py = m_Game.GetGameData().CurrentLevelIsBoss() ? CHUD.PopupYBoss : CHUD.PopupY;
                    py += m_fYMargin; // Use margins so that the popup appears closer to top on tv and mobile

                    SVector2D vP = new SVector2D(CRender.Get2DCentreX(), py);
                    m_PopupParticles.SetPosition(vP);
                    m_PopupParticles.Trigger();
                }

                if (m_aPopups[0] == EHUDMessage.TimeWarning)
                {
                    CGameSounds.Play(EGameSound.TimeWarning, 1, 1);
                }
            }
        }
	
	// Update particles
	m_PopupParticles.Update( fTimeStep, 1f );
    }

    /// <summary>
    /// Draws the front popup with a scale envelope: a bounce in over the first 15% of its time and
    /// an ease out over the last 10%, then draws the particles.
    /// </summary>
    protected void RenderPopups()
    {
        CRenderBuffer pRenderer = CRender.Get2DRenderBuffer();

        if (m_fPopupTimer > 0)
        {
            EHUDMessage eMessage = m_aPopups[0];

            CUI pUI = m_Game.GetUI();
            CFont pFont = pUI.GetFont();

            SVector vCol = pUI.GetColour(s_aPopupMessages[(int)eMessage].eColour);
            float x = CRender.Get2DCentreX();
            float y = m_Game.GetGameData().CurrentLevelIsBoss() ? CHUD.PopupYBoss : CHUD.PopupY;
            y += m_fYMargin; // Use margins so that the popup appears closer to top on tv and mobile

            float a = 1;

            if (m_fPopupTimer > 0.85f)
            {
                // For example, a timer of 0.9 gives i = 0.1 / 0.15, about 0.67, through BounceIn.
                float i = (1f - m_fPopupTimer) / 0.14999998f;
                a = CMath.BounceIn(i);
            }
            if (m_fPopupTimer < 0.1f)
            {
                float i = m_fPopupTimer / 0.1f;
                a = CMath.EaseIn(i);
            }

            CXForm2D pXForm = CXForm2D.GetTempInstance();
            pXForm.Set(0, a, a, x, y);
            CRender.Set2DXForm(pXForm);
            m_strbMsg.Clear();
            // The exit-closed text is built live from remaining counts. Babies take precedence
            // over acorns, and an exactly-one case uses its own singular string.
            if (eMessage == EHUDMessage.ExitClosed)
            {
                CLevelData pLevelData = m_Game.GetLevelData();
                int iMoreBabies = pLevelData.GetTotalBabySquirrels() - pLevelData.GetCollectedBabySquirrels();
                int iMoreAcorns = pLevelData.GetTotalAcorns() - pLevelData.GetCollectedAcorns();
                if (iMoreBabies > 0)
                {
                    if (iMoreBabies != 1)
                    {
                        m_strbMsg.StringBuilder.AppendFormat(CLocaliser.GetString("HUD_POPUP_MOREBABIES"), iMoreBabies);
                    }
                    else
                    {
                        m_strbMsg.Append(CLocaliser.GetString("HUD_POPUP_ONEMOREBABY"));
                    }
                }
                else
                {
                    if (iMoreAcorns != 1)
                    {
                        m_strbMsg.StringBuilder.AppendFormat(CLocaliser.GetString("HUD_POPUP_MOREACORNS"), iMoreAcorns);
                    }
                    else
                    {
                        m_strbMsg.Append(CLocaliser.GetString("HUD_POPUP_ONEMOREACORN"));
                    }
                }
            }
            else if (eMessage == EHUDMessage.TimeWarning)
            {
                m_strbMsg.Append(m_strTimeWarning);
            }
            else
            {
                m_strbMsg.Append(s_aPopupMessages[(int)eMessage].strText);
            }
            pFont.RenderString(m_strbMsg, 0, 0, pUI.GetFontSize(EUIFontSize.Normal), (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.VCenter, ref vCol);
            CRender.Set2DXForm(null);
        }

        // Render HUD popup particles
        m_PopupParticles.Render(pRenderer);

    }

    /// <summary>
    /// Adds to the back of the queue if there is room. Duplicates are accepted.
    /// </summary>
    public void TriggerPopup(EHUDMessage eMessage)
    {
        if (m_iPopupCount < MaxQueuedPopups)
        {
            m_aPopups[m_iPopupCount++] = eMessage;

        }
    }

    /// <summary>
    /// Accumulates bonus seconds that Update drains at 10 per second and RenderScore subtracts from
    /// the shown time.
    /// </summary>
    public void AddTimeCountUp(float fSeconds)
    {
        m_fTimeCountUp += fSeconds;
    }


    public void SetInputType(bool bTouch, bool bKey)
    {
    }

    /// <summary>
    /// Sets one-shot press flags that the next unpaused Update consumes.
    /// </summary>
    public void SetButtonsPressed(bool bLeft, bool bRight, bool bJump)
    {
        m_bLeftArrowPressed = bLeft;
        m_bRightArrowPressed = bRight;
        m_bJumpArrowPressed = bJump;
    }

    public void FadeIn()
    {
        // Only sets the direction. Update moves m_fFade, and only outside game fades and the intro
        // card.
        m_fFadeDir = 1f;
    }

    public void FadeOut()
    {
        m_fFadeDir = -1f;
    }

    public void TriggerLevelInfo()
    {
        // Starts the 2.5 s intro card. The HUD slide stays frozen until it ends.
        m_fLevelInfoTimer = 1f;
    }

    public bool IsInLevelIntro()
    {
        return m_fLevelInfoTimer > 0;
    }

    /// <summary>
    /// Jumps to the start of the fade-out, so the card still takes 0.5 s to clear.
    /// </summary>
    public void SkipLevelInfo()
    {
        // Not allowed to skip straight to the end
        if (m_fLevelInfoTimer > LevelIntroFadeoutTime)
        {
            m_fLevelInfoTimer = LevelIntroFadeoutTime;
        }
    }


	
    //
    // Private stuff
    //
    protected CGame m_Game;

    /// <summary>
    /// Indices 0 to 16 are all filled in the constructor, and the compass icons use 13 to 16.
    /// </summary>
    protected CSpriteDef[] m_aElementSprites = new CSpriteDef[17];
    protected float m_fFade;
    protected float m_fFadeDir;
    protected float m_fFadeSmoothed;
    protected float m_fXMargin;
    protected float m_fYMargin;
    /// <summary>
    /// Runs from 1 down to 0; above zero means the intro card is showing.
    /// </summary>
    protected float m_fLevelInfoTimer;
    protected bool m_bTouch;
    protected float m_fTouchButtonFade;

    protected int m_iPrevAcorns;
    protected float m_fAcornPulse;
    protected int m_iPrevBabySquirrels;
    protected float m_fBabySquirrelPulse;
    /// <summary>
    /// Half-second tick count from the previous frame; a drop below it triggers a sound.
    /// </summary>
    protected int m_iPrevTicks;

    protected CMaterial m_ButtonsMaterial;
    protected CMaterial m_PanelsMaterial;
    /// <summary>
    /// Indexed by EHUDButton. RenderButtons writes 0 to 2 and RenderScore writes 3 and 4.
    /// </summary>
    protected SRect[] m_aButtonRects = new SRect[(int)EHUDButton.Count];

    protected bool m_bLeftArrowPressed;
    protected float m_fLeftArrowPressed;
    protected bool m_bRightArrowPressed;
    protected float m_fRightArrowPressed;
    protected bool m_bJumpArrowPressed;
    protected float m_fJumpArrowPressed;

    protected bool m_bHurryUpDone;

    protected float m_fCompassAlpha;
    /// <summary>
    /// -1 means no target is locked.
    /// </summary>
    protected int m_iCompassTargetType;
    protected SVector2D m_vCompassDir;
    protected SVector2D m_vCompassTarget;
    protected int m_iCompassSprite;
    protected float m_fCompassLockOn;

    /// <summary>
    /// Queue with its front at index 0; only the first m_iPopupCount entries are live.
    /// </summary>
    protected EHUDMessage[] m_aPopups = new EHUDMessage[MaxQueuedPopups];
    protected int m_iPopupCount;
    /// <summary>
    /// Fraction of the front popup's time remaining, from 1 to 0.
    /// </summary>
    protected float m_fPopupTimer;
    protected CParticleEmitter m_PopupParticles;
    protected float m_fTutorialPulseTimer;

    protected float m_fTimeCountUp;
    protected float m_fTimeCountUpPulse;

    /// <summary>
    /// Seconds-left threshold for the warning popup; -1 once it has fired.
    /// </summary>
    protected float m_fTimeWarningTime;
    protected string m_strTimeWarning;




    /// <summary>
    /// Reused builders: they are cleared and refilled on every draw instead of allocating new
    /// strings.
    /// </summary>
    private NTStringBuilder m_strbScore = new NTStringBuilder(32);
    private NTStringBuilder m_strbScore2 = new NTStringBuilder(32);
    private NTStringBuilder m_strbMsg = new NTStringBuilder(80);
    
    /// <summary>
    /// Indexed by casting EHUDMessage to int, so the entry order has to follow that enum.
    /// RenderPopups replaces the text for ExitClosed and TimeWarning but still takes their colour
    /// and sparkle flag from here.
    /// </summary>
    public static SHUDPopup[] s_aPopupMessages = 
    {
	    new SHUDPopup( "HUD_POPUP_ACORNSCLEARED", EUIColour.TitleText, true),
	    new SHUDPopup( "HUD_POPUP_BABIESCLEARED", EUIColour.TitleText, true),
	    new SHUDPopup( "HUD_POPUP_FRUITCLEARED", EUIColour.TitleText, true),
	    new SHUDPopup( "HUD_POPUP_HURRYUP", EUIColour.HUDWarning, false),
	    new SHUDPopup( "HUD_POPUP_SUPERSPEED", EUIColour.TitleText, true),
	    new SHUDPopup( "HUD_POPUP_SUPERJUMP", EUIColour.TitleText, true),
	    new SHUDPopup( "HUD_POPUP_TOUGHNUT", EUIColour.TitleText, true),         
        new SHUDPopup("HUD_POPUP_EXTRATIME", EUIColour.TitleText, true),
        new SHUDPopup("HUD_POPUP_TIMEWARNING", EUIColour.HUDWarning, false),
        new SHUDPopup("HUD_POPUP_MOREACORNS", EUIColour.HUDWarning, false)
    };
    

    }

}
