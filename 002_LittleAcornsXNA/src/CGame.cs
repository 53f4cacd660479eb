/*
 * Runs the game as a state machine over EGameState: Update advances it and Render draws it.
 * RequestNewState only records a target. UpdateStateTransitions applies that target once no
 * fade-out is running, calling the old state's Exit method and then the new state's Enter method,
 * after which the per-state Update and Render branches take over. The initial load spreads asset
 * and subsystem creation over frames and fades, then goes to the front end, the intro or back into
 * a saved level according to restore flags. Gameplay steps the level in substeps, decides win,
 * fail and pause, and drives one or two smoothed cameras, with co-op views rendered to textures
 * and drawn side by side. Pause, results, failure and signpost screens are requested after
 * grabbing and blurring the current frame.
 */
using System;
using System.Linq;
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
    public class CGame
    {
        /// <summary>
        /// Top-level modes. Startup is only the value held before Initialize's first request is
        /// applied; it has no Enter, Exit or Update handler, so leaving it runs only
        /// EnterInitialLoad.
        /// </summary>
        public enum EGameState
        {
            Startup = 0,

            InitialLoad,
            FrontEnd,
            ProgressTree,
            Paused,
            Intro,
            Credits,
            InGame,
        }

        /// <summary>
        /// Initial-load steps, advanced by adding 1 to the numeric value. Several names share a
        /// number: Start, Init and StartPublisherScreen are 0, Entities and StartDeveloperScreen
        /// are 5, HUD and StartLoadingScreen are 7, and Done is 10. The aliases therefore mark
        /// points in the sequence without adding steps. Inserting a step shifts every later number,
        /// which changes the loading-bar fraction and the logo-screen cutoff worked out in Render.
        /// </summary>
        public enum EInitialLoad
        {
            Start = 0,
            Init = Start,
            StartPublisherScreen = Init,
            LoadingScreens,
            StandardFont,
            GameFont,
            GameCenter,
            Entities,
            StartDeveloperScreen = Entities,
            UI,
            HUD,
            StartLoadingScreen = HUD,
            SFX,
            Music,
            Done
        }

        /// <summary>
        /// Size of the 2D view passed to every Set2DCamera and SetTwoDeeCamera call; the co-op
        /// divider is centred on half of the width.
        /// </summary>
        protected const float s_fWorldWidth = 720.0f;
        protected const float s_fWorldHeight = 800.0f;

        /// <summary>
        /// Registers itself as s_Instance, so GetInstance returns the most recently constructed
        /// game. Heavy objects stay null here and are built across the InitialLoad steps. Only the
        /// four materials and the two camera records exist up front, so EnterInitialLoad can assign
        /// textures into the materials.
        /// </summary>
        public CGame()
        {
            s_Instance = this;

            m_eGameState = EGameState.Startup;
            m_eTargetGameState = EGameState.Startup;
            m_eInitialLoadStep = EInitialLoad.Start;   

            m_LoadingBarMaterial = new CMaterial();
            m_LoadingScreenMaterial = new CMaterial();
            m_PeskyScreenMaterial = new CMaterial();
            m_PublisherScreenMaterial = new CMaterial();

            m_EntityManager = null;
            m_HUD = null;
            m_GameData = null;
            m_Font = null;
            m_TitleFont = null;
            m_DebugFont = null;
            m_Player = null;
            m_SecondPlayer = null;

            m_Transitions = null;
            m_UI = null;

            m_fFailTimer = 0.0f;
            m_fTimeInState = 0.0f;
            m_bJustReset = false;
            m_bTriggerSignpost = false;
            m_bHelpScreen = false;
            m_bIntroFromOptionsScreen = false;
            m_bDoneEndOfLevelScoreUpdates = false;

            // Slot 0 follows m_Player and slot 1 follows m_SecondPlayer; slot 1 is only updated
            // and rendered in co-op.
            m_PlayerCameras = new CCameraData[2];
            m_PlayerCameras[0] = new CCameraData();
            m_PlayerCameras[1] = new CCameraData();
        }
        
        /// <summary>
        /// Sets the same flag that the help-screen route uses, so the next EnterIntro activates
        /// IntroControls instead of IntroMovie; ExitIntro clears it again.
        /// </summary>
        public void DisableIntroVideo()
        {
            m_bHelpScreen = true;
        }

        /// <summary>
        /// Creates the two scene layers used by every level render and queues the first state. The
        /// request is only applied on the next Update, when UpdateStateTransitions leaves Startup
        /// and runs EnterInitialLoad.
        /// </summary>
        public void Initialize()
        {
            int rwid = 4096;
            int rhei = 512;
            float roffz = -10.0f;
            float rfarz = 100.0f;
            int rmaxb = 8;
            // Back and front layers are built with identical settings; GetSceneRenderBuffer hands
            // them out as layer 0 and as any other layer.
            m_RBLevelBack = new CRenderBuffer(rwid, rhei, roffz, rfarz, rmaxb);
            m_RBLevelFront = new CRenderBuffer(rwid, rhei, roffz, rfarz, rmaxb);

            RequestNewState(EGameState.InitialLoad);

            CAnalytics.Initialize("YOUR_ANALYTICS_KEY");
        }

        /// <summary>
        /// Tears down the current level if there is one. The entity manager is reset before the
        /// level is disposed, and the map reference is dropped with the level. Passing true also
        /// releases everything in the Level asset group. The time step goes back to 1/60 s on every
        /// call, even when no level was loaded.
        /// </summary>
        protected void FlushLevel( bool bFlushLevelAssets )
        {
            if ( m_Level != null )
            {
                m_EntityManager.Reset();
                m_Level.Dispose();
                m_Level = null;
                m_Map = null;
                if ( bFlushLevelAssets )
                {
                    CAssetManager.FlushGroup(EAssetGroup.Level);
                }
            }

            CBase.ResetTimeStep(1.0f / 60.0f);
        }

        /// <summary>
        /// Builds the level that CGameData names as current and returns every per-level flag to its
        /// start value. EnterGameplay calls it on a fresh entry, and UpdatePause calls it directly
        /// on Restart, because EnterGameplay skips it when coming back from Paused. The old level
        /// is flushed first and the attempt counter for this level is bumped. The entity manager
        /// then creates the players from the new level before the cameras are snapped onto them.
        /// </summary>
        protected void StartLevel()
        {
            FlushLevel(true);

            CAnalytics.LogEventWithParam("StartLevel", "Level", m_GameData.GetCurrentLevelInfoString());

            CAssetManager.MarkAsUnreferenced(EAssetGroup.Level);
            
            int iLevel = m_GameData.GetCurrentLevel();

            m_GameData.UpdateAttemptCounter(iLevel);

            m_Level = new CLevel(this, m_GameData.GetCurrentLevelFileName());
            m_Map = m_Level.GetTileMap();
            // Level data is initialised from the game data after the level file loads and before
            // SetupLevel; the entity manager already holds this same m_LevelData from the Entities
            // load step.
            m_LevelData.Init(m_GameData);

            m_EntityManager.SetupLevel(m_Level);
            m_Player = m_EntityManager.GetPlayer();

            // The camera jumps straight to the new spawn at zoom 1 with no remembered speed, so
            // the first frame does not pan or zoom from where the last level ended.
            m_PlayerCameras[0].m_vCameraPos = m_Player.GetPosition();
            m_PlayerCameras[0].m_fCameraZoom = 1.0f;
            m_PlayerCameras[0].m_fZoom = 1.0f;
            m_PlayerCameras[0].m_fAvgVelMag = 0.0f;

            m_bLevelComplete = false;
            m_bLevelOver = false;
            m_fFailTimer = 0.0f;

            // The second player and camera are set up only in co-op. In single player
            // m_SecondPlayer is null.
            m_SecondPlayer = null;
            // Co-op needs GetSecondPlayer to return a player here, since its position is read at
            // once.
            if (m_bIsCoop)
            {
                m_SecondPlayer = m_EntityManager.GetSecondPlayer();
                m_PlayerCameras[1].m_vCameraPos = m_SecondPlayer.GetPosition();
                m_PlayerCameras[1].m_fCameraZoom = 1.0f;
                m_PlayerCameras[1].m_fZoom = 1.0f;
                m_PlayerCameras[1].m_fAvgVelMag = 0.0f;
            }

            // Music follows the level's style. Chapters 1 and 3 use the numbered track set and
            // every other chapter uses the seasonal set, while Night plays the same track in both.
            // A style matching none of the five leaves the current music playing.
            int iStyle = m_GameData.GetLevelStyle(iLevel);
            if (m_GameData.GetChapter(iLevel) == (int)CGameData.EChapters.Chapter3 ||
                (m_GameData.GetChapter(iLevel) == (int)CGameData.EChapters.Chapter1))
            {
                if (iStyle == (int)CGameData.EStyle.Spring)
                    CGameSounds.PlayMusic("audio/music/Year4track1.wav");
                if (iStyle == (int)CGameData.EStyle.Summer)
                    CGameSounds.PlayMusic("audio/music/Year4track2.wav");
                if (iStyle == (int)CGameData.EStyle.Autumn)
                    CGameSounds.PlayMusic("audio/music/Year4track3.wav");
                if (iStyle == (int)CGameData.EStyle.Winter)
                    CGameSounds.PlayMusic("audio/music/Year4track4.wav");
                if (iStyle == (int)CGameData.EStyle.Night)
                    CGameSounds.PlayMusic("audio/music/night.wav");
            }
            else
            {
                if (iStyle == (int)CGameData.EStyle.Spring)
                    CGameSounds.PlayMusic("audio/music/spring.wav");
                if (iStyle == (int)CGameData.EStyle.Summer)
                    CGameSounds.PlayMusic("audio/music/summer.wav");
                if (iStyle == (int)CGameData.EStyle.Autumn)
                    CGameSounds.PlayMusic("audio/music/autumn.wav");
                if (iStyle == (int)CGameData.EStyle.Winter)
                    CGameSounds.PlayMusic("audio/music/winter.wav");
                if (iStyle == (int)CGameData.EStyle.Night)
                    CGameSounds.PlayMusic("audio/music/night.wav");
            }

            // The HUD restarts with its fade-in and level-info panel. m_bJustReset lets the world
            // keep updating during the opening fade (see UpdateGameplay), and the score-update
            // guard is rearmed for this attempt.
            m_HUD.Reset();
            m_HUD.FadeIn();
            m_HUD.TriggerLevelInfo();
            m_bJustReset = true;
            m_bDoneEndOfLevelScoreUpdates = false;

            // Collects the garbage left by the flushed level before play begins.
            GC.Collect();

            CBase.ResetTimeStep(1.0f / 60.0f);
        }

        /// <summary>
        /// Per-frame entry point. Play time and achievement progress are counted first. Any pending
        /// state change is then applied before the transitions advance and the current state's
        /// Update runs, so a state entered this frame gets its first update in the same frame.
        /// Startup has no case and does nothing.
        /// </summary>
        public void Update()
        {
            float fTimeStep = CBase.GetTimeStep();
            m_fTimeInState += fTimeStep;

            if (m_GameData != null)
            {
                // GetTotalPlayTime is divided by 60 and truncated, so the count steps up once per
                // 60 accumulated units; each step reports 60 units of progress towards the
                // hour-played achievement. The time step is in seconds, so the counter advances
                // once per minute of play.
                int oldTotalPlayMins = (int)(m_GameData.GetTotalPlayTime() / 60.0f);
                m_GameData.IncTotalPlayTime(fTimeStep);
                int newTotalPlayMins = (int)(m_GameData.GetTotalPlayTime() / 60.0f);
                if (newTotalPlayMins > oldTotalPlayMins)
                {
                    CAchievements.ReportProgress(EAchievement.EAchi_HourPlayed, 60, false);
                }
            }

            UpdateStateTransitions();

            if (m_Transitions != null)
            {
                m_Transitions.Update(fTimeStep);
            }

            switch (m_eGameState)
            {
                case EGameState.InitialLoad:
                    {
                        UpdateInitialLoad(); break;
                    }
                case EGameState.InGame:
                    {
                        UpdateGameplay(); break;
                    }
                case EGameState.FrontEnd:
                    {
                        UpdateFrontEnd(); break;
                    }
                case EGameState.ProgressTree:
                    {
                        UpdateProgressTree(); break;
                    }
                case EGameState.Paused:
                    {
                        UpdatePause(); break;
                    }
                case EGameState.Intro:
                    {
                        UpdateIntro(); break;
                    }
                case EGameState.Credits:
                    {
                        UpdateCredits(); break;
                    }
            }

            // CLeaderboards.Update gets true only in FrontEnd, or after 5 seconds in ProgressTree
            // or Paused, with no fade running and neither the Achievements nor the Leaderboards
            // screen active; in every other case it gets false. CAchievements gets false only
            // while one of those two screens is active. Neither runs before the UI exists.
            if (m_UI != null)
            {
                // after 5 seconds on the progress tree or pause screen,
                // leaderboards are updated as on the front end
                bool bInTreeOrPause = ((m_eGameState == EGameState.ProgressTree) ||
                    (m_eGameState == EGameState.Paused));
                bool bDelayGameCenter = (bInTreeOrPause) && (m_fTimeInState > 5.0f);

                // prevent game center from updating during menu transition 
                // so that Activation/Deactivation happens cleanly
                if (m_eGameState == EGameState.FrontEnd ||
                    bDelayGameCenter)
                {
                    if (m_Transitions.IsFading() == false)
                    {   
                        if (m_UI != null &&
                            (m_UI.ScreenIsActive(EUIScreen.Achievements) ||
                            m_UI.ScreenIsActive(EUIScreen.Leaderboards)))
                        {
                            // don't support "touch100" on achievements/leaderboards menu
                            // otherwise user will be unable to go back to main FE menus, 
                            // because Game Center takes 100% of screen
                            CLeaderboards.Update(fTimeStep, false);
                        }
                        else
                        {
                            CLeaderboards.Update(fTimeStep, true);
                        }
                    }
                    else
                    {
                        CLeaderboards.Update(fTimeStep, false);
                    }
                }
                else
                {
                    CLeaderboards.Update(fTimeStep, false);
                }

                if (m_UI.ScreenIsActive(EUIScreen.Achievements) ||
                    m_UI.ScreenIsActive(EUIScreen.Leaderboards))
                {
                    CAchievements.Update(fTimeStep, false);
                }
                else
                {
                    CAchievements.Update(fTimeStep, true);
                }
            }

            // Sound is updated in every state, including Startup.
            CGameSounds.Update(fTimeStep);
        }

        /// <summary>
        /// Draws the HUD over the world in the fixed 2D view. Nothing is drawn while CRender
        /// reports that it is rendering to a texture.
        /// </summary>
        public void RenderHUD()
        {
            if (!CRender.RenderingToTexture())
            {
                CRender.Set2DCamera(s_fWorldWidth, s_fWorldHeight);
                m_HUD.Render();
            }
        }

        /// <summary>
        /// Draws one frame for the current state, then the overlays shared by all states in this
        /// order: pause fade texture, UI, progress-tree backdrop, transitions and debug text. Later
        /// draws land on top, so reordering a step changes what covers what. CreateBlurredFrameGrab
        /// also calls this method to capture the scene.
        /// </summary>
        public void Render()
        {
            switch (m_eGameState)
            {
                case EGameState.InGame:
                    {
                        // Screen up is negative Y, so larger Y values are lower in the world;
                        // UpdateCamera's vertical lock uses the same convention.
                        SVector2D vCameraUp = new SVector2D(0.0f, -1.0f);

                        if (m_bIsCoop)
                        {
                            // The target active before the split pass is remembered, so the
                            // side-by-side composite goes back to it, or to the main frame when
                            // there was none.
                            CTexture originalRT = CTexture.GetCurrentRenderTarget();

                            // render each players view into their personal texture
                            for (int i = 0; i < 2; i++)
                            {
                                // Each view repeats the single-player draw order with its own
                                // camera. Both layers open, then the backdrop and entities are
                                // submitted. The back layer is drawn before m_Level.Render and the
                                // front layer after it, so the tiles sit between the two.
                                m_SplitRenderTextures[i].BeginFrame(true);
                                CRender.SetTwoDeeCamera(m_PlayerCameras[i].m_vCameraPos, vCameraUp, m_PlayerCameras[i].m_fCameraZoom,
                                    s_fWorldWidth, s_fWorldHeight);
                                m_RBLevelBack.BeginScene();
                                m_RBLevelFront.BeginScene();
                                m_Level.RenderBackdrop();
                                m_EntityManager.Render();
                                m_RBLevelBack.EndScene();
                                m_RBLevelBack.Render();
                                m_Level.Render();
                                m_RBLevelFront.EndScene();
                                m_RBLevelFront.Render();
                                m_SplitRenderTextures[i].EndFrame();
                            }

                            if (originalRT != null)
                            {
                                originalRT.BeginFrame(true);
                            }
                            else
                            {
                                CRender.BeginFrame(false);
                            }

                            // render cached views side by side
                            CRender.Set2DCamera(s_fWorldWidth, s_fWorldHeight);
                            CRenderBuffer buffer = CRender.Get2DRenderBuffer();
                            // Each view texture is half the viewport wide and full height (see
                            // EnterInitialLoad); view 0 is drawn at x 0 and view 1 is offset by
                            // one texture width.
                            for (int i = 0; i < 2; i++)
                            {
                                m_SplitRenderMatrials[i].m_Texture = m_SplitRenderTextures[i];
                                m_SplitRenderMatrials[i].m_eShader = EShader.EShader_Default;
                                m_SplitRenderMatrials[i].m_eBlendMode = EBlendMode.Off;
                                m_SplitRenderMatrials[i].m_bUWrap = false;
                                m_SplitRenderMatrials[i].m_bVWrap = false;
                                float width = m_SplitRenderTextures[i].GetWidth();
                                float height = m_SplitRenderTextures[i].GetHeight();
                                buffer.DrawRect(m_SplitRenderMatrials[i], 0 + (i == 1 ? width : 0), 0, width, height, 0xffffffff, 0.0f);
                            }

                            // draw a thin dark line between the two views
                            float lineWidth = 10;
                            // The divider spans x 355 to 365 over the full 800-unit height,
                            // centred on half of s_fWorldWidth.
                            buffer.DrawRect(null, s_fWorldWidth / 2 - lineWidth / 2, s_fWorldHeight/2 - s_fWorldHeight/2, lineWidth, s_fWorldHeight, 0xff000000, 0.0f);
                        }
                        else
                        {
                            // Single-player uses camera 0 and the same layer order as each co-op
                            // view.
                            CRender.SetTwoDeeCamera(m_PlayerCameras[0].m_vCameraPos, vCameraUp, m_PlayerCameras[0].m_fCameraZoom,
                                s_fWorldWidth, s_fWorldHeight);
                            m_RBLevelBack.BeginScene();
                            m_RBLevelFront.BeginScene();
                            m_Level.RenderBackdrop();
                            m_EntityManager.Render();
                            m_RBLevelBack.EndScene();
                            m_RBLevelBack.Render();
                            m_Level.Render();
                            m_RBLevelFront.EndScene();
                            m_RBLevelFront.Render();
                        }
                        
                        RenderHUD();
                    }
                    break;
                case EGameState.FrontEnd:
                    {
                        CRender.Set2DCamera(s_fWorldWidth, s_fWorldHeight);
                        m_UI.RenderFEBackdrop();
                    }
                    break;
                case EGameState.InitialLoad:
                    {
                        CRender.Set2DCamera(s_fWorldWidth, s_fWorldHeight);
                        CRenderBuffer buffer = CRender.Get2DRenderBuffer();

                        // Load progress is measured from the StartLoadingScreen step (7): step 7
                        // gives 0, 8 gives 1/3, 9 gives 2/3, and 10 (Done) or later is capped at
                        // 1. Earlier steps would give a negative value, but the bar is not drawn
                        // then.
                        float loadingAmount = CMath.Min(1.0f, ((int)m_eInitialLoadStep - (int)EInitialLoad.StartLoadingScreen) / 3.0f);
                        // Steps before StartLoadingScreen show the logo material; from HUD on, the
                        // loading background and bar are shown.
                        bool showingCompanyLogoScreens = (int)m_eInitialLoadStep < (int)EInitialLoad.StartLoadingScreen;
                        if (showingCompanyLogoScreens)
                        {
                            RenderLoadingScreen(m_PeskyScreenMaterial, 0xffffffff);
                        }
                        else
                        {
                            RenderLoadingScreen(m_LoadingScreenMaterial, 0xffffffff);
                        }

                        // game loading bar
                        if (!showingCompanyLogoScreens)
                        {
                            CXForm2D Xf = new CXForm2D();
                            // The bar is centred horizontally, 30 units below 80% of the bottom
                            // edge.
                            Xf.Set(0.0f, 1.0f, 1.0f, CRender.Get2DCentreX(), CRender.Get2DBottomY()*0.8f + 30.0f, 0.0f, null);

                            float fBarPivotYOfs = -1.0f;

                            // The filled length runs from 4 at no progress to 170 when complete.
                            // The first sprite is 16 + filled wide, and the second starts at that
                            // offset with width 184 - filled, so together they always span 200
                            // units. At progress 1/3 the filled length is 59.33, so the split
                            // falls at 75.33.
                            float fFilledWidth = CMath.Lerp(4.0f, 170.0f, loadingAmount);

                            CSpriteDef SpriteI = new CSpriteDef(m_LoadingBarMaterial, 0.0f, 67.0f,
                                16.0f + fFilledWidth, 32.0f, 93.0f, 67.0f - fBarPivotYOfs);
                            buffer.DrawSprite(Xf, SpriteI, 0xffffffff, 0.0f);

                            SpriteI = new CSpriteDef(m_LoadingBarMaterial, 16.0f + fFilledWidth, 99.0f,
                                    184.0f - fFilledWidth, 32.0f, 93.0f, 99.0f - fBarPivotYOfs);
                            buffer.DrawSprite(Xf, SpriteI, 0xffffffff, 0.0f);
                        }
                    }
                    break;
                case EGameState.Intro:
                    {
                        // The intro state draws a full-view quad in colour 0xff000000 with an
                        // untextured material whose blending is switched off.
                        CMaterial mtl = CRender.Get2DRenderBuffer().GetUntexturedMaterial().Clone();
                        mtl.m_eBlendMode = EBlendMode.Off;
                        RenderLoadingScreen(mtl, 0xff000000);
                    }
                    break;
                case EGameState.Credits:
                    {
                        CRender.Set2DCamera(s_fWorldWidth, s_fWorldHeight);
                        m_UI.RenderCreditsBackdrop();
                    }
                    break;
                default:
                    break;
            }
            
            // The view is reset to 2D after any state branch, so the overlays below always draw in
            // world units.
            CRender.Set2DCamera(s_fWorldWidth, s_fWorldHeight);

            if ( m_eGameState == EGameState.Paused )
            {
                m_Transitions.BlitFadeToTexture(1.0f, 50.0f);
            }

            // The UI updates inside this render call using the frame's time step, and only when
            // not rendering to a texture.
            if ( m_UI != null && !CRender.RenderingToTexture() )
            {
                m_UI.UpdateAndRender( CBase.GetTimeStep() );

                if ( m_eGameState == EGameState.ProgressTree )
                {
                    m_UI.RenderProgressTreeBackdrop();
                }
            }

            if ( m_Transitions != null )
            {
                m_Transitions.Render();
            }

            // Debug counters are drawn only when debug output is on and the debug font has loaded
            // (StandardFont step). Memory is the managed heap total in kilobytes.
            if ( m_DebugFont != null && CBase.ShowDebugOutput() )
            {
                SVector vCol = new SVector(1.0f, 1.0f, 1.0f, 1.0f );

                string strOut = string.Format("Batches: {0}", CRender.GetCounterValue(ERenderCount.Batches));
                m_DebugFont.RenderString(strOut, 10.0f, 120.0f, 20.0f, 0, ref vCol, float.MaxValue);
                strOut = string.Format("Verts: {0}", CRender.GetCounterValue(ERenderCount.Verts));
                m_DebugFont.RenderString(strOut, 10.0f, 140.0f, 20.0f, 0, ref vCol, float.MaxValue);

                strOut = string.Format("Mem: {0}Kb", GC.GetTotalMemory(false) / 1024);
                m_DebugFont.RenderString(strOut, 10.0f, 180.0f, 20.0f, 0, ref vCol, float.MaxValue);
            }
        }

        /// <summary>
        /// Only records the request; nothing changes until UpdateStateTransitions runs, and a later
        /// request in the same frame replaces an earlier one.
        /// </summary>
        protected void RequestNewState( EGameState eState )
        {
            m_eTargetGameState = eState;
        }

        /// <summary>
        /// Applies a pending request once no fade-out is running, so the old screen finishes fading
        /// before it is torn down. The current state's Exit runs before the target's Enter, while
        /// m_eGameState still holds the old value and m_eTargetGameState the new one. ExitGameplay
        /// and EnterGameplay read these values to skip level teardown and setup across a pause. The
        /// time-in-state counter restarts, and if the screen is fully faded out a fade-in begins.
        /// </summary>
        protected void UpdateStateTransitions()
        {
            if ( m_eTargetGameState != m_eGameState )
            {
                bool bWaitingForFadeOut = false;
                if ( m_Transitions != null )
                {
                    bWaitingForFadeOut = m_Transitions.IsFadingOut();
                }

                if ( !bWaitingForFadeOut )
                {
                    m_fTimeInState = 0;

                    switch (m_eGameState)
                    {
                        case EGameState.InitialLoad:
                            {
                                ExitInitialLoad(); break;
                            }
                        case EGameState.InGame:
                            {
                                ExitGameplay(); break;
                            }
                        case EGameState.FrontEnd:
                            {
                                ExitFrontEnd(); break;
                            }
                        case EGameState.ProgressTree:
                            {
                                ExitProgressTree(); break;
                            }
                        case EGameState.Paused:
                            {
                                ExitPause(); break;
                            }
                        case EGameState.Intro:
                            {
                                ExitIntro(); break;
                            }
                        case EGameState.Credits:
                            {
                                ExitCredits(); break;
                            }
                    }

                    switch (m_eTargetGameState)
                    {
                        case EGameState.InitialLoad:
                            {
                                EnterInitialLoad(); break;
                            }
                        case EGameState.InGame:
                            {
                                EnterGameplay(); break;
                            }
                        case EGameState.FrontEnd:
                            {
                                EnterFrontEnd(); break;
                            }
                        case EGameState.ProgressTree:
                            {
                                EnterProgressTree(); break;
                            }
                        case EGameState.Paused:
                            {
                                EnterPause(); break;
                            }
                        case EGameState.Intro:
                            {
                                EnterIntro(); break;
                            }
                        case EGameState.Credits:
                            {
                                EnterCredits(); break;
                            }
                    }

                    m_eGameState = m_eTargetGameState;

                    // keep a record of what type of game involved, in case we q/r at any point
                    if (m_eGameState == EGameState.InGame ||
                        m_eGameState == EGameState.Paused)
                    {
                        m_eRestoreFlags |= ERestoreFlag.InGame;
                    }
                    else
                    {
                        m_eRestoreFlags &= ~ERestoreFlag.InGame;
                    }

                    if (m_UI != null)
                    {
                        m_UI.ResetBouncingBabies();
                    }

                    if ( m_Transitions != null && m_Transitions.IsFadedOut() )
                    {
                        m_Transitions.BeginFadeIn();
                    }
                }
            }
        }

        /// <summary>
        /// Creates the game data and every render target, then points the loading materials at
        /// textures in the Loading group, which ExitInitialLoad flushes. The two named targets feed
        /// CreateBlurredFrameGrab. The two split targets are half the viewport width and full
        /// height, for co-op views.
        /// </summary>
        protected void EnterInitialLoad()
        {
            m_GameData = new CGameData();

            m_RenderTexture0 = CTexture.CreateRenderTargetTexture(EAssetGroup.Permanent, "RenderTexture0", 0, 0, 2);
            m_RenderTexture1 = CTexture.CreateRenderTargetTexture(EAssetGroup.Permanent, "RenderTexture1", 0, 0, 2);

            m_SplitRenderTextures = new CTexture[2];
            m_SplitRenderMatrials = new CMaterial[2];
            int width, height;
            Viewport screenSize = CRender.GetDevice().Viewport;
            width = screenSize.Width / 2;
            height = CRender.GetDevice().Viewport.Height;
            for (int i = 0; i < 2; i++)
            {
                m_SplitRenderTextures[i] = CTexture.CreateRenderTargetTexture(EAssetGroup.Permanent, "SplitRender" + i, width, height);
                m_SplitRenderMatrials[i] = new CMaterial();
            }

            m_PublisherScreenMaterial.m_Texture = CTexture.LoadTexture(EAssetGroup.Loading, "ui/zalrizo.png", false);
            m_PublisherScreenMaterial.m_eBlendMode = EBlendMode.Off;

            m_LoadingBarMaterial.m_Texture = CTexture.LoadTexture(EAssetGroup.Loading, "ui/loading.png", true);
            m_LoadingBarMaterial.m_eBlendMode = EBlendMode.Standard;

            m_LoadingScreenMaterial.m_Texture = CTexture.LoadTexture(EAssetGroup.Loading, "ui/loadingbg.png", true);
            m_LoadingScreenMaterial.m_eBlendMode = EBlendMode.Off;

            m_PeskyScreenMaterial.m_Texture = CTexture.LoadTexture(EAssetGroup.Loading, "ui/ralnoria.png", true);
            m_PeskyScreenMaterial.m_eBlendMode = EBlendMode.Off;

            m_eInitialLoadStep = EInitialLoad.Start;
        }

        /// <summary>
        /// Releases the Loading-group textures, which include the logo, loading background and bar
        /// images.
        /// </summary>
        protected void ExitInitialLoad()
        {
            CAssetManager.FlushGroup( EAssetGroup.Loading );
        }

        /// <summary>
        /// Runs one load step per call, paced by transitions. While any fade runs it waits. When
        /// the screen has finished fading out, it only advances the step and fades back in, so the
        /// step after a fade-out runs on a later frame. Otherwise it executes the current step,
        /// then either starts the cold-load fade-out at UI or advances by one.
        /// </summary>
        protected void UpdateInitialLoad()
        {
            // The test uses Tombstoned. Step Done clears that bit, so this
            // only stays true while a restore is still being worked through.
            bool bRestoring = ((m_eRestoreFlags & ERestoreFlag.Tombstoned) > 0);

            if ( m_Transitions != null )
            {
                if ( m_Transitions.IsFadingIn() || m_Transitions.IsFadingOut() )
                {
                    return;
                }
                else if ( m_Transitions.IsFadedOut() )
                {
                    // Reached once per completed fade-out: the step that started the fade is
                    // finished, so the counter moves on here instead of below. A fade-in follows
                    // only on a cold load and only while steps remain before Done.
                    m_eInitialLoadStep = (CGame.EInitialLoad)((int)m_eInitialLoadStep + 1);
                    
                    // only fade to white while cold loading
                    if (!bRestoring &&
                        ((int)m_eInitialLoadStep < (int)EInitialLoad.Done))
                    {
                        m_Transitions.BeginFadeIn(ETransitionType.FadeToWhite);
                    }
                    return;
                }
            }

            switch ( m_eInitialLoadStep )
            {
                // Transitions are created at the first step, so the fade checks above are skipped
                // on the very first call.
                case EInitialLoad.Start:
                    {
                        m_Transitions = new CTransitions(this);

                        CBase.ResetTimeStep(1.0f / 60.0f);

                        m_Transitions.BeginFadeIn(ETransitionType.FadeToBlack);
                    }
                    break;
                case EInitialLoad.StandardFont:
                    {
                        m_DebugFont = CFont.LoadFont(EAssetGroup.Permanent, "base/mainfont");
                    }
                    break;
                case EInitialLoad.GameFont:
                    {
                        // The ru-RU language has its own pair of font files; both fonts get
                        // two-pass outlining.
                        if (CLocaliser.CurrentLang == "ru-RU")
                        {
                            m_TitleFont = CFont.LoadFont(EAssetGroup.Permanent, "fonts/mailraystuff88RU", 2.0f);
                            m_Font = CFont.LoadFont(EAssetGroup.Permanent, "fonts/Foo68RU");
                        }
                        else
                        {
                            m_TitleFont = CFont.LoadFont(EAssetGroup.Permanent, "fonts/mailraystuff88", 2.0f);
                            m_Font = CFont.LoadFont(EAssetGroup.Permanent, "fonts/screengem68");
                        }
                        m_TitleFont.SetTwoPassOutlined(true);
                        m_Font.SetTwoPassOutlined(true);
                    }
                    break;
                case EInitialLoad.GameCenter:
                    {
                        // initialize persistent achievements data
                        CStats.Initialize();
                    }
                    break;
                // Level data, entity manager and custom squirrel are created together; the manager
                // receives the level data and game data, and StartLevel later relies on it.
                case EInitialLoad.Entities:
                    {
                        m_LevelData = new CLevelData();
                        m_EntityManager = new CEntityManager(this, m_LevelData, m_GameData);
                        m_CustomSquirrel = new CCustomSquirrel(m_EntityManager);
                    }
                    break;
                // The UI takes both fonts loaded at GameFont, so it must come after that step.
                case EInitialLoad.UI:
                    {
                        m_UI = new CUI(m_Font, m_TitleFont, m_GameData, m_LevelData);
                    }
                    break;
                case EInitialLoad.HUD:
                    {
                        m_HUD = new CHUD(this);
                    }
                    break;
                case EInitialLoad.SFX:
                    {
                        CGameSounds.Initialize();
                    }
                    break;
                case EInitialLoad.Music:
                    {
                        CGameSounds.PlayMusic( "audio/music/title.wav" );
                    }
                    break;
                // The final step chooses where to go. A saved restore state replaces the saved
                // level and the flags, and Tombstoned is cleared. The InGame flag then resumes the
                // saved level in gameplay. Otherwise PlayedVid goes to the intro with the movie
                // disabled. Otherwise the front end opens on its title screen, dropping any
                // pending pause-on-resume. Each branch begins its own fade-out, which
                // UpdateStateTransitions waits on.
                case EInitialLoad.Done:
                    {
                        if (MainGameShared.s_restoreState != null)
                        {
                            m_iSavedLevel = MainGameShared.s_restoreState.iLevel;
                            m_eRestoreFlags = MainGameShared.s_restoreState.eFlags;
                        }
                        m_eRestoreFlags &= ~ERestoreFlag.Tombstoned;

                        if ((m_eRestoreFlags & ERestoreFlag.InGame) > 0)
                        {
                            m_Transitions.BeginFadeOut(ETransitionType.BlockWipe);

                            m_GameData.SetCurrentLevel(m_iSavedLevel);
                            RequestNewState(EGameState.InGame);
                        }
                        else if ((m_eRestoreFlags & ERestoreFlag.PlayedVid) > 0)
                        {
                            m_eRestoreFlags &= ~ERestoreFlag.PlayedVid;

                            DisableIntroVideo();
                            m_Transitions.BeginFadeOut(ETransitionType.FadeToWhite);

                            RequestNewState(EGameState.Intro);
                        }
                        else
                        {
                            m_eRestoreFlags &= ~ERestoreFlag.PauseOnResume;

                            m_Transitions.BeginFadeOut(ETransitionType.FadeToWhite);

                            CTitleScreen.SetState(ETitleScreenState.WaitForStart);

                            RequestNewState(EGameState.FrontEnd);
                        }
                        // Every route from here makes the next EnterFrontEnd open a fresh title
                        // screen.
                        m_bResetFE = true;

                        CBase.ResetTimeStep(1.0f / 60.0f);
                    }
                    break;
                default:
                    break;
            }

            // On a cold load the UI step ends with a fade-out, and the step number stays put until
            // the faded-out branch at the top advances it. When restoring, no fade is started
            // here.
            if ( !bRestoring &&
                (m_eInitialLoadStep == EInitialLoad.UI) )
            {
                m_Transitions.BeginFadeOut(ETransitionType.FadeToWhite);
                CBase.ResetTimeStep(1.0f / 60.0f);
            }
            else
            {
                m_eInitialLoadStep = (CGame.EInitialLoad)((int)m_eInitialLoadStep + 1);
            }

            // When restoring, the method calls itself so that steps below HUD can run in the same
            // frame; each nested call checks the transitions first and returns if a fade is
            // running. On a cold load the limit is Start, which no step is below, so there is no
            // recursion.
            EInitialLoad einitialload = EInitialLoad.Start;
            if (bRestoring)
            {
                einitialload = EInitialLoad.HUD;
            }
            if ((int)m_eInitialLoadStep < (int)einitialload)
            {
                UpdateInitialLoad();
            }
        }

        /// <summary>
        /// Coming back from Paused keeps the live level and the accelerometer. Every other entry
        /// starts the accelerometer if it is enabled and builds a new level. m_bLevelComplete is
        /// cleared either way.
        /// </summary>
        protected void EnterGameplay()
        {
            m_bLevelComplete = false;

            if ( m_eGameState != EGameState.Paused )
            {
                if (m_GameData.IsAccelerometerEnabled())
                {
                    CBase.StartAccelerometer();
                }

                StartLevel();
            }
        }

        /// <summary>
        /// Leaving for Paused keeps the level alive for resume. Any other target flushes the level
        /// and its assets and stops the accelerometer, mirroring EnterGameplay.
        /// </summary>
        protected void ExitGameplay()
        {
            if ( m_eTargetGameState != EGameState.Paused )
            {
                FlushLevel(true);

                if (m_GameData.IsAccelerometerEnabled())
                {
                    CBase.StopAccelerometer();
                }
            }
        }

        /// <summary>
        /// One frame of play. Failure slow-motion and intro handling come first, then pause input
        /// and the win and fail checks. The world then updates in substeps, followed by the HUD and
        /// cameras. Several checks test m_eTargetGameState or m_bLevelComplete, so a pause or
        /// result screen is requested only once while its fade-out runs.
        /// </summary>
        protected void UpdateGameplay()
        {
            float fTimeStep = CBase.GetTimeStep();

            // After a failure, m_fFailTimer starts at 1 and drops by 0.75 per second, so it lasts
            // about 1.33 s. The game clock is scaled by the clamped timer: at 0.5 the world runs
            // at half speed, and at 0 it stops. Music is ducked throughout.
            if ( m_fFailTimer > 0.0f )
            {
                m_fFailTimer -= fTimeStep * 0.75f;
                float fPowerDown = CMath.Clamp(m_fFailTimer, 0.0f, 1.0f);
                fTimeStep *= fPowerDown;

                CGameSounds.DuckMusic(4.0f, 0.0f);
            }

            // Once the level-info panel has gone, players held at their intro are released; while
            // the panel shows, a tap on touch 0 skips it.
            if ( !m_HUD.IsInLevelIntro() )
            {
                if (m_Player.IntroHold())
                {
                    m_Player.TriggerIntro();
                }
                if (m_SecondPlayer != null &&
                    m_SecondPlayer.IntroHold())
                {
                    m_SecondPlayer.TriggerIntro();
                }
            }
            else
            {
                STouch touch = CInput.GetTouch(0);
                if (touch.bTap)
                {
                    m_HUD.SkipLevelInfo();
                }
            }

            // The level countdown runs only while the first player is active or controlling an
            // entity, and it uses the slowed time step.
            if ( m_Player.IsActive() || m_Player.IsEntityControlled() )
            {
                m_LevelData.DecTimer(fTimeStep);
            }

            // Pause is checked only when no fade runs. A pending PauseOnResume flag or a visible
            // system guide forces a pause. Otherwise the pause key, or a tap inside either HUD
            // pause button, is needed, and a tap elsewhere does nothing.
            if ( !m_Transitions.IsFading() )
            {
                STouch touch = CInput.GetTouch(0);
                bool bNewPause = (m_eRestoreFlags & ERestoreFlag.PauseOnResume) > 0;
                if (Guide.IsVisible)
                {
                    bNewPause = true;
                }

                if ( bNewPause || touch.bTap || CInput.KeyPressed(EKeys.ActionPause) )
                {
                    if (bNewPause || (
                        CInput.KeyPressed(EKeys.ActionPause) ||
                        m_HUD.PointInButton(touch.vCurrPos, EHUDButton.PauseLeft) ||
                        m_HUD.PointInButton(touch.vCurrPos, EHUDButton.PauseRight)
                    ))
                    {
                        // The current frame is grabbed and blurred before the state changes, so
                        // the pause screen fades over a still of the game.
                        CreateBlurredFrameGrab();
                        m_Transitions.SetFadeToTexture(m_RenderTexture0, 0xffffffff);
                        m_Transitions.BeginFadeOut(ETransitionType.FadeToTexture);
                        RequestNewState(EGameState.Paused);
                        CGameSounds.Play(EGameSound.Select, 1.0f, 1.0f);
                        CInput.ClearTouch(0);

                        if (bNewPause)
                        {
                            m_eRestoreFlags &= ~ERestoreFlag.PauseOnResume;
                        }
                    }
                }
            }

            // During a fade the world is frozen, except for the fade that follows StartLevel, when
            // m_bJustReset lets the level run; the flag drops on the first frame with no fade.
            if (m_Transitions.IsFading())
            {
                if (!m_bJustReset)
                {
                    fTimeStep = 0.0f;
                }
            }
            else
            {
                m_bJustReset = false;
            }

            // log on level complete
            if (!m_bDoneEndOfLevelScoreUpdates)
            {
                // Results are recorded once per attempt, as soon as either player starts exiting
                // and before the exit finishes; StartLevel rearms the guard.
                if (m_Player.IsExiting() || 
                    (m_SecondPlayer != null && m_SecondPlayer.IsExiting()))
                {
                    m_GameData.OnLevelCompleted(m_LevelData);
                    m_bDoneEndOfLevelScoreUpdates = true;
                }
            }

            // When either player has fully exited, the results screen is requested once;
            // m_bLevelComplete together with m_bLevelOver makes EnterPause pick Results.
            if ( m_Player.HasExited() || 
                (m_SecondPlayer != null && m_SecondPlayer.HasExited()))
            {
                if ( !m_bLevelComplete )
                {
                    CreateBlurredFrameGrab();
                    m_Transitions.SetFadeToTexture( m_RenderTexture0, 0xffffffff );
                    m_Transitions.BeginFadeOut( ETransitionType.FadeToTexture );
                    RequestNewState( EGameState.Paused );
                    m_bLevelComplete = true;
                    m_bLevelOver = true;

                    CGameSounds.DuckMusic(4.0f, 0.35f);
                }
            } 
            
            // The first player's death, or the timer reaching zero, marks a failure once: it
            // stores the failure type and starts the slow-motion timer. m_bLevelOver stops either
            // check firing again.
            if (!m_bLevelOver && m_Player.IsDead() )
            {
                m_fFailTimer = 1.0f;
                m_bLevelComplete = false;
                m_bLevelOver = true;
                m_GameData.SetFailureType(m_Player.IsDrowned() ? EFailure.Drowned : EFailure.Dead);
            }

            if ( !m_bLevelOver && m_LevelData.GetTimer() <= 0.0f )
            {
                m_fFailTimer = 1.0f;
                m_bLevelComplete = false;
                m_bLevelOver = true;
                m_GameData.SetFailureType(EFailure.TimeUp);
            }

            // When the slow-motion has run out, the Failed screen is requested unless another
            // state change is already pending. Reloading the timer keeps this branch from matching
            // again until it expires, and the target check covers the fade-out itself.
            if ( m_bLevelOver && !m_bLevelComplete && m_fFailTimer <= 0.0f )
            {
                if (m_eTargetGameState == m_eGameState)
                {
                    CreateBlurredFrameGrab();
                    m_Transitions.SetFadeToTexture(m_RenderTexture0, 0xffffffff);
                    m_Transitions.BeginFadeOut(ETransitionType.FadeToTexture);
                    RequestNewState(EGameState.Paused);
                    m_bLevelComplete = false;
                    m_fFailTimer = 1.0f;
                }
            }

            // Long frames are split into shorter steps: above 1/40 s there are two substeps, above
            // 1/24 s three, and above 7/120 s four, the most allowed. A 0.05 s frame runs three
            // substeps of about 0.0167 s; a 0.1 s frame runs four of 0.025 s. A zero step, as
            // during a frozen fade, still runs one substep of zero.
            int iNumUpdateSubsteps = 1;

            if (fTimeStep > 1.0f / 40.0f) { iNumUpdateSubsteps = 2; }
            if (fTimeStep > 1.0f / 24.0f) { iNumUpdateSubsteps = 3; }
            if (fTimeStep > 7.0f / 120.0f) { iNumUpdateSubsteps = 4; }

            float fSubStep = fTimeStep / iNumUpdateSubsteps;

            // Each substep reads input, then pre-updates the entities, updates the level, and
            // updates the entities, in that order.
            for (int i = 0; i < iNumUpdateSubsteps; i++)
            {
                UpdateGameControls(fSubStep);

                m_EntityManager.PreUpdate(fSubStep);
                m_Level.Update(fSubStep);
                m_EntityManager.Update(fSubStep);
            }

            // The HUD and cameras update once per frame with the whole step, after all substeps.
            m_HUD.Update(fTimeStep, false);
            UpdateCamera(m_Player, m_PlayerCameras[0]);
            if (m_bIsCoop)
            {
                UpdateCamera(m_SecondPlayer, m_PlayerCameras[1]);
            }
        }

        /// <summary>
        /// Moves one camera record towards its player through vertical locking, velocity-based
        /// zoom, level-edge clamping and smoothing. Zoom above 1 widens the view, since the visible
        /// width is the virtual width times m_fCameraZoom.
        /// </summary>
        private void UpdateCamera(CPlayerEntity player, CCameraData camData)
        {
            if (m_eTargetGameState == EGameState.Paused)
            {
                // skip update on pause. 
                // means people can't pause and move squirrel to mess with reference shot.
                return;
            }

            if (m_Transitions.IsFadingIn() &&
                   m_Transitions.GetTransitionType() == ETransitionType.FadeToTexture)
            {
                // avoid camera movement when transitioning to menu screens
                return;
            }

            // Camera smoothing uses the frame's unscaled step, not the slowed or zeroed one that
            // UpdateGameplay gives the world.
            float fTimeStep = CBase.GetTimeStep();

            SVector2D vMinExt = m_Map.GetMinExtents();
            SVector2D vMaxExt = m_Map.GetMaxExtents();

            // work out how much we can end up zooming in before we start clamping the camera position to the
            // level boundary. (e.g. this defines when we start clamping camera to level boundary)
            float fCameraWidth = m_bIsCoop ?  CRender.GetVirtualWidth() / 2 : CRender.GetVirtualWidth();
            float fCameraHeight = CRender.GetVirtualHeight();
            float fAllowZoomX = (vMaxExt.fX - vMinExt.fX) / fCameraWidth;
            float fAllowZoomY = (vMaxExt.fY - vMinExt.fY) / fCameraHeight;
            // fMaxZoom is the zoom at which the view fills the level on its tighter axis. For a
            // level 1440 wide and 1200 tall with a 720 by 800 view, it is min(2, 1.5) = 1.5.
            float fMaxZoom = CMath.Min( fAllowZoomX, fAllowZoomY );

            SVector2D vPlayerPos = player.GetPosition();
            float fPlayerTY = vPlayerPos.fY;

            // anchor Y for camera moving downwards
            bool bSuperJumping = player.IsSuperJumping();
            bool bControlledEntity = player.IsEntityControlled();
            // The vertical anchor follows the player while grounded, spawning, swinging,
            // super-jumping or controlling an entity. In the air it only follows downward movement
            // past the anchor (larger Y is lower), so ordinary jumps do not lift the camera.
            if ( player.OnGround() || player.IsSpawning() || player.IsSwinging() || bSuperJumping || bControlledEntity )
            {
                camData.m_fCamLockY = fPlayerTY;
            }
            else if ( player.GetVelocity().fY > 0.0f )
            {
                if ( fPlayerTY > camData.m_fCamLockY )
                {
                    camData.m_fCamLockY = fPlayerTY;
                }
            }

            // when failing, focus on the boss
            if ( m_bLevelOver && m_GameData.GetFailureType() == EFailure.BossWon )
            {
                SVector2D vResult = new SVector2D(vPlayerPos.fX, camData.m_fCamLockY);
                SVector2D vBoss = m_EntityManager.GetBoss().GetPosition();

                // The blend weight comes from 2 - m_fFailTimer clamped to 0..1. With the timer at
                // 1 or below the input is already 1 and the camera sits on the boss; a timer of
                // 1.5 would give an input of 0.5.
                float fFocusBoss = CMath.SmoothStep(CMath.Clamp(2.0f - m_fFailTimer, 0.0f, 1.0f));

                vResult = vResult.Lerp(vBoss, fFocusBoss);

                vPlayerPos.fX = vResult.fX;
                camData.m_fCamLockY = vResult.fY;
            }

            // Speed above 1 unit per second pushes the average towards |v| / 400, capped at 1, so
            // 200 units per second aims at 0.5; otherwise the average decays to 0. Lerping by the
            // time step makes this a slow running average.
            SVector2D vVel = player.GetVelocity();
            if ( vVel.MagnitudeSquared() > 1.0f )
            {
                float fNewZoom = CMath.Clamp( vVel.Magnitude() / 400.0f, 0.0f, 1.0f );
                camData.m_fAvgVelMag = CMath.Lerp(camData.m_fAvgVelMag, fNewZoom, fTimeStep);
            }
            else
            {
                camData.m_fAvgVelMag = CMath.Lerp(camData.m_fAvgVelMag, 0.0f, fTimeStep);
            }

            // Desired zoom spans 1 to 1.3 and reaches 1.3 once the average is 0.8; an average of
            // 0.5 gives 1.1875.
            float fNewDesiredZoom = 1.0f + (CMath.Clamp(camData.m_fAvgVelMag * 1.25f, 0.0f, 1.0f)) * 0.3f;
            if ( player.IsExiting() || m_bLevelOver )
            {
                // bring camera in tight when exiting
                if (m_bLevelOver || m_Player.IsDying())
                {
                    fNewDesiredZoom = 1.0f;
                }
                else
                {
                    fNewDesiredZoom = 0.7f;
                }
                if (fNewDesiredZoom > fMaxZoom)
                {
                    fNewDesiredZoom = fMaxZoom;
                }
                // Exit and level-over zoom eases at 1.5 times the step, while spawning snaps zoom
                // to 1.
                camData.m_fZoom = CMath.Lerp(camData.m_fZoom, fNewDesiredZoom, 1.5f * fTimeStep);
            }
            else if ( player.IsSpawning() )
            {
                camData.m_fZoom = 1.0f;
            }
            else
            {
                if (fNewDesiredZoom > fMaxZoom)
                {
                    fNewDesiredZoom = fMaxZoom;
                }
                // zoom out faster than zooming in
                if ( fNewDesiredZoom > camData.m_fCameraZoom )
                {
                    camData.m_fZoom = CMath.Lerp(camData.m_fZoom, fNewDesiredZoom, fTimeStep);
                }
                else
                {
                    camData.m_fZoom = CMath.Lerp(camData.m_fZoom, fNewDesiredZoom, 0.5f * fTimeStep);
                }
            }

            // m_fZoom is the smoothed value and m_fCameraZoom is what is rendered, scaled by 1.4
            // in co-op and capped at fMaxZoom.
            camData.m_fCameraZoom = camData.m_fZoom;

            if (m_bIsCoop)
            {
                camData.m_fCameraZoom *= 1.4f;
            }
            if (camData.m_fCameraZoom > fMaxZoom)
            {
                camData.m_fCameraZoom = fMaxZoom;
            }

            // work out camera bounds so that the camera never gets close to the edge of the map
            fCameraWidth *= camData.m_fCameraZoom;
            fCameraHeight *= camData.m_fCameraZoom;
            float fCamMinX = vMinExt.fX + 0.5f * fCameraWidth;
            float fCamMaxX = vMaxExt.fX - 0.5f * fCameraWidth;
            float fCamMinY = vMinExt.fY + 0.5f * fCameraHeight;
            float fCamMaxY = vMaxExt.fY - 0.5f * fCameraHeight;

            // target update frame
            if ( player.IsActive() || player.IsSpawning() || player.IsExiting() ||
                bControlledEntity )
            {
                camData.m_vCameraTarget = vPlayerPos;
                camData.m_vCameraTarget.fY = camData.m_fCamLockY;
            }

            // clamp to valid camera position
            camData.m_vCameraTarget.fX = CMath.Clamp( camData.m_vCameraTarget.fX, fCamMinX, fCamMaxX );
            camData.m_vCameraTarget.fY = CMath.Clamp( camData.m_vCameraTarget.fY, fCamMinY, fCamMaxY );

            // smooth camera movement
            camData.m_vCameraPos.fX = CMath.Lerp( camData.m_vCameraPos.fX, camData.m_vCameraTarget.fX, fTimeStep * 8.0f );
            if (camData.m_vCameraTarget.fY >= camData.m_vCameraPos.fY)
            {
                camData.m_vCameraPos.fY = CMath.Lerp( camData.m_vCameraPos.fY, camData.m_vCameraTarget.fY, fTimeStep * 8.0f );
            }
            else
            {
                camData.m_vCameraPos.fY = CMath.Lerp( camData.m_vCameraPos.fY, camData.m_vCameraTarget.fY, fTimeStep * 2.0f );
            }

            // clamp to valid camera position
            camData.m_vCameraPos.fX = CMath.Clamp( camData.m_vCameraPos.fX, fCamMinX, fCamMaxX );
            camData.m_vCameraPos.fY = CMath.Clamp( camData.m_vCameraPos.fY, fCamMinY, fCamMaxY );
        }

        /// <summary>
        /// Renders the whole frame into m_RenderTexture0, then blurs it by copying between the two
        /// render targets six times, each pass drawing the previous result at a slightly different
        /// size. With an even number of passes the final image lands in m_RenderTexture0, which
        /// every caller hands to SetFadeToTexture; an odd count would leave it in m_RenderTexture1.
        /// </summary>
        protected void CreateBlurredFrameGrab()
        {
            m_RenderTexture0.BeginFrame(true);
            {
                Render();
            }
            m_RenderTexture0.EndFrame();

            CBase.YieldMS(0);

            CTexture pRTA = m_RenderTexture0;
            CTexture pRTB = m_RenderTexture1;

            for ( int i = 0; i < 6; i++ )
            {
                pRTB.BeginFrame(false);
                {
                    CRender.Set2DCamera(s_fWorldWidth, s_fWorldHeight);
                    CRenderBuffer buffer = CRender.Get2DRenderBuffer();

                    // The shared static material is repointed at this pass's source texture.
                    mtl.m_Texture = pRTA;
                    mtl.m_eShader = EShader.EShader_Default;
                    // Passes 0 and 1 replace the target with blending off at full colour; passes 2
                    // to 5 blend on top with colour 0x80ffffff.
                    mtl.m_eBlendMode = i < 2 ? EBlendMode.Off : EBlendMode.Standard;
                    mtl.m_bUWrap = false;
                    mtl.m_bVWrap = false;

                    float fRightX = CRender.Get2DRightX();
                    float fBotY = CRender.Get2DBottomY();

                    // fIWid sets how far the rectangle extends past the view on each side. It is
                    // 0, -1.65, -3.3 and -4.95 for passes 0 to 3 (drawn inset), then 6 and 7.5 for
                    // passes 4 and 5 (drawn larger than the view).
                    float fIWid = -1.65f * i;
                    if ( i > 3 )
                    {
                        fIWid = 1.5f * i;
                    }

                    buffer.DrawRect( mtl, 0.0f-fIWid, 0.0f - fIWid, fRightX + 2.0f * fIWid, fBotY + 2.0f * fIWid,
                        (i < 2) ? 0xffffffff : 0x80ffffff, 0.0f );
                }
                pRTB.EndFrame();

                // Swapping makes this pass's output the next pass's source.
                CTexture pTemp = pRTA;
                pRTA = pRTB;
                pRTB = pTemp;

                CBase.YieldMS(0);
            }
        }

        /// <summary>
        /// A single material shared by every instance and reused across passes;
        /// CreateBlurredFrameGrab sets every field it uses before each draw.
        /// </summary>
        private static CMaterial mtl = new CMaterial();

        /// <summary>
        /// Opens the signpost overlay over a blurred still, the same way as a pause. The flag set
        /// here makes EnterPause choose the Signpost screen instead of Paused, unless the level is
        /// already over, and EnterPause clears the flag.
        /// </summary>
        public void TriggerSignpost( string szText, string szIconFile )
        {
            CreateBlurredFrameGrab();

            m_Transitions.SetFadeToTexture( m_RenderTexture0, 0xffffffff );
            m_Transitions.BeginFadeOut( ETransitionType.FadeToTexture );

            m_bTriggerSignpost = true;
            m_UI.SetSignpostData( szText, szIconFile );

            RequestNewState( EGameState.Paused );
        }

        /// <summary>
        /// Builds left, right and jump for each player from the keyboard, and pressing left and
        /// right together cancels both. The first player reads CInput.s_ActivePlayerIndex. In co-op
        /// the second player reads m_iSecondPlayerIndex and is skipped if m_SecondPlayer is null.
        /// </summary>
        private void UpdateGameControls(float fTimeStep)
        {
            bool bLeft = false;
            bool bRight = false;
            bool bJump = false;
            bool bTouchLeft = false;
            bool bTouchRight = false;
            bool bTouchJump = false;

            {                
                for ( int i = 0; i < 1; i++ )
                {
                    STouch touch = CInput.GetTouch(i);
                    if ( touch.bDown )
                    {
                        bTouchLeft |= m_HUD.PointInButton( touch.vCurrPos, EHUDButton.Left );
                        bTouchRight |= m_HUD.PointInButton( touch.vCurrPos, EHUDButton.Right );
                        bTouchJump |= m_HUD.PointInButton( touch.vCurrPos, EHUDButton.Jump );
                    }
                }

                // allow keyboard control
                if ( CInput.KeyDown(EKeys.Right, CInput.s_ActivePlayerIndex))
                {
                    bRight = true;
                }
                if ( CInput.KeyDown(EKeys.Left, CInput.s_ActivePlayerIndex))
                {
                    bLeft = true;
                }
                if ( CInput.KeyDown(EKeys.ActionA, CInput.s_ActivePlayerIndex))
                {
                    bJump = true;
                }

                if ( bLeft )
                {
                    if ( bRight )
                    {
                        bLeft = bRight = false;
                    }
                }
            }
            
            m_Player.SetButtonsPressed(bLeft, bRight, bJump);

            if (m_bIsCoop)
            {
                // Player 2 input
                bRight = bLeft = bJump = false;

                // allow keyboard control
                if (CInput.KeyDown(EKeys.Right, (PlayerIndex)m_iSecondPlayerIndex))
                {
                    bRight = true;
                }
                if (CInput.KeyDown(EKeys.Left, (PlayerIndex)m_iSecondPlayerIndex))
                {
                    bLeft = true;
                }
                if (CInput.KeyDown(EKeys.ActionA, (PlayerIndex)m_iSecondPlayerIndex))
                {
                    bJump = true;
                }

                if (bLeft)
                {
                    if (bRight)
                    {
                        bLeft = bRight = false;
                    }
                }

                if (m_SecondPlayer != null)
                {
                    m_SecondPlayer.SetButtonsPressed(bLeft, bRight, bJump);
                }
            }
        }

        /// <summary>
        /// Restarts the title music and calls UpdateAttemptCounter with -1. With m_bResetFE the
        /// title is the initial screen. Otherwise the stack is rebuilt so the requested screen sits
        /// above a title screen pushed without activation. The choice goes by priority:
        /// customization, then buy, then level select.
        /// </summary>
        protected void EnterFrontEnd()
        {
            CGameSounds.PlayMusic( "audio/music/title.wav" );

            m_GameData.UpdateAttemptCounter(-1);

            if ( m_bResetFE )
            {
                m_UI.ActivateScreen(EUIScreen.Title, EUIActivateType.InitialScreen);
            }
            else
            {
                m_UI.FlushScreenStack();

                if (m_UI.CustomizeFromResultsScreen())
                {
                    m_UI.ActivateScreen(EUIScreen.Customization, EUIActivateType.PushScreen);
                }
                else if (m_UI.BuyFromResultsScreen())
                {
                    // The buy request is consumed here; the customize request is consumed when the
                    // front end leaves for the progress tree.
                    m_UI.SetBuyFromResultsScreen( false );
                    m_UI.ActivateScreen(EUIScreen.Title, EUIActivateType.PushWithoutActivate);
                    m_UI.ActivateScreen(EUIScreen.Buy, EUIActivateType.PushScreen);
                }
                else
                {
                    m_UI.ActivateScreen(EUIScreen.Title, EUIActivateType.PushWithoutActivate);
                    m_UI.ActivateScreen(EUIScreen.LevelSelect, EUIActivateType.PushScreenNoTransition);
                }
            }
        }

        /// <summary>
        /// Acts only once the UI has gone inactive with an exit code. It maps the code to the next
        /// state and fade, then clears it so each code is handled once. Any code not listed starts
        /// gameplay with a block wipe and a music fade.
        /// </summary>
        protected void UpdateFrontEnd()
        {
            if ( !m_UI.IsActive() && m_UI.GetExitCode() != EUIExitCode.None )
            {
                if (m_UI.GetExitCode() == EUIExitCode.ToProgressTree )
                {
                    // The tree is told whether it was opened from the front end. Arriving from
                    // customization after results counts as not, which sends the tree on into the
                    // next level.
                    m_bResetFE = true;
                    m_Transitions.BeginFadeOut(ETransitionType.FadeToBlack);
                    RequestNewState(EGameState.ProgressTree);

                    if (m_UI.CustomizeFromResultsScreen())
                    {
                        m_UI.SetCustomizeFromResultsScreen(false);
                        m_UI.SetProgressTreeFromFE(false);
                    }
                    else
                    {
                        m_UI.SetProgressTreeFromFE(true);
                    }
                }
                else if (m_UI.GetExitCode() == EUIExitCode.StartIntro ||
                    m_UI.GetExitCode() == EUIExitCode.StartIntroFromOptions)
                {
                    // if device doesn't support video, skip vid (and go straight to control explanation)
                    m_bHelpScreen = !CBase.FeatureSupported(EDeviceFeature.Video);
                    // This is remembered for WasIntroFromOptionsScreen until ExitIntro clears it.
                    m_bIntroFromOptionsScreen = (m_UI.GetExitCode() == EUIExitCode.StartIntroFromOptions);

                    m_Transitions.BeginFadeOut(ETransitionType.FadeToBlack);
                    m_Transitions.FadeMusicOut();

                    RequestNewState(EGameState.Intro);
                }
                else if (m_UI.GetExitCode() == EUIExitCode.HelpScreen)
                {
                    m_bHelpScreen = true;
                    m_bIntroFromOptionsScreen = true;

                    m_Transitions.BeginFadeOut(ETransitionType.FadeToBlack);
                    m_Transitions.FadeMusicOut();

                    RequestNewState(EGameState.Intro);
                }
                else if (m_UI.GetExitCode() == EUIExitCode.CreditsScreen)
                {
                    m_bHelpScreen = true;
                    m_bIntroFromOptionsScreen = true;

                    m_Transitions.BeginFadeOut(ETransitionType.FadeToBlack);
                    m_Transitions.FadeMusicOut();

                    RequestNewState(EGameState.Credits);
                }
                else if (m_UI.GetExitCode() == EUIExitCode.StartLevel)
                {
                    // Starting from this code keeps the current music playing, unlike the fallback
                    // branch below.
                    RequestNewState(EGameState.InGame);
                    m_bResetFE = true;

                    m_UI.SetExitCode(EUIExitCode.None);

                    m_Transitions.BeginFadeOut(ETransitionType.BlockWipe);
                    m_Transitions.SkipFade();
                }
                else
                {
                    m_Transitions.BeginFadeOut(ETransitionType.BlockWipe);
                    m_Transitions.FadeMusicOut();

                    RequestNewState(EGameState.InGame);
                }
                
                m_UI.SetExitCode(EUIExitCode.None);
            }
        }

        protected void ExitFrontEnd()
        {
            m_UI.Reset();
        }
        
        protected void EnterProgressTree()
        {
            m_UI.ActivateScreen(EUIScreen.ProgressTree, EUIActivateType.InitialScreen);
        }

        /// <summary>
        /// Waits for the tree UI to finish and for no fade to run. If the tree was opened from the
        /// front end, or the player quit to the level list, it returns to the front end;
        /// ToEndSequence goes to credits; anything else starts the current level. Music keeps
        /// playing only when the tree came from the front end or the next level shares the previous
        /// one's style.
        /// </summary>
        protected void UpdateProgressTree()
        {
            if (!m_UI.IsActive() && !m_Transitions.IsFading())
            {
                bool bSameStyle = false;
                // m_bResetFE copies where the tree was opened from, so a return to the front end
                // opens a fresh title screen only when the tree came from the front end.
                m_bResetFE = m_UI.ProgressTreeFromFE();

                if ( m_bResetFE || m_UI.GetExitCode() == EUIExitCode.QuitToLevelSelect)
                {
                    RequestNewState( EGameState.FrontEnd );

                    m_Transitions.BeginFadeOut( ETransitionType.FadeToBlack );
                }
                else if ( m_UI.GetExitCode() == EUIExitCode.ToEndSequence )
                {
                    RequestNewState( EGameState.Credits );

                    m_Transitions.BeginFadeOut( ETransitionType.FadeToBlack );
                }
                else
                {
                    bSameStyle = (m_GameData.GetLevelStyle(m_GameData.GetCurrentLevel()))
                        == m_GameData.GetLevelStyle(m_GameData.GetPrevLevel());

                    RequestNewState( EGameState.InGame );

                    m_Transitions.BeginFadeOut( ETransitionType.BlockWipe );
                }

                if (!m_UI.ProgressTreeFromFE() && !bSameStyle)
                {
                    m_Transitions.FadeMusicOut();
                }

                m_UI.SetExitCode(EUIExitCode.None);
            }
        }

        protected void ExitProgressTree()
        {
            m_UI.Reset();
        }

        /// <summary>
        /// Picks this pause's overlay from flags set by the caller: Results for a finished level,
        /// Failed for a lost one, Signpost when TriggerSignpost asked, otherwise the pause menu.
        /// The signpost flag is cleared in every case.
        /// </summary>
        protected void EnterPause()
        {
            m_Transitions.Reset();

            if ( m_bLevelOver )
            {
                if ( m_bLevelComplete )
                {
                    m_UI.ActivateScreen( EUIScreen.Results, EUIActivateType.InitialScreen );
                }
                else
                {
                    m_UI.ActivateScreen( EUIScreen.Failed, EUIActivateType.InitialScreen );
                }
            }
            else if (m_bTriggerSignpost)
            {
                m_UI.ActivateScreen(EUIScreen.Signpost, EUIActivateType.InitialScreen);
            }
            else
            {
                m_UI.ActivateScreen( EUIScreen.Paused, EUIActivateType.InitialScreen );
            }

            m_bTriggerSignpost = false;
        }

        /// <summary>
        /// Handles the code left by whichever overlay closed. Each code has its own if, so only the
        /// matching one acts, and the code is cleared at the end.
        /// </summary>
        protected void UpdatePause()
        {
            float fTimeStep = CBase.GetTimeStep();

            m_HUD.Update( fTimeStep, true );

            if ( !m_UI.IsActive() )
            {
                // Restart builds the level here because EnterGameplay skips StartLevel when
                // leaving Paused.
                if ( m_UI.GetExitCode() == EUIExitCode.Restart )
                {
                    m_Transitions.BeginFadeOut( ETransitionType.BlockWipe );

                    StartLevel();

                    RequestNewState( EGameState.InGame );
                }

                if ( m_UI.GetExitCode() == EUIExitCode.Resume )
                {
                    // Resume fades back in from the frozen grab without a fade-out, so the state
                    // change applies on the next Update; ExitGameplay kept the level alive.
                    m_Transitions.BeginFadeIn( ETransitionType.FadeToTexture );

                    RequestNewState( EGameState.InGame );
                }

                if ( m_UI.GetExitCode() == EUIExitCode.QuitToLevelSelect ||
                    m_UI.GetExitCode() == EUIExitCode.LevelComplete )
                {
                    // A finished level leaves with a white fade and a quit with a black one.
                    if ( m_UI.GetExitCode() == EUIExitCode.LevelComplete )
                    {
                        m_Transitions.BeginFadeOut( ETransitionType.FadeToWhite );
                    }
                    else
                    {
                        m_Transitions.BeginFadeOut( ETransitionType.FadeToBlack );
                    }

                    m_Transitions.FadeMusicOut();

                    RequestNewState( EGameState.FrontEnd );

                    // False makes EnterFrontEnd rebuild the stack onto the level list instead of
                    // showing the title.
                    m_bResetFE = false;
                }

                if ( m_UI.GetExitCode() == EUIExitCode.ToProgressTree )
                {
                    m_Transitions.BeginFadeOut( ETransitionType.FadeToWhite );
                    RequestNewState( EGameState.ProgressTree );

                    m_bResetFE = false;

                    m_UI.SetProgressTreeFromFE( false );
                }
                if ( m_UI.GetExitCode() == EUIExitCode.ToCustomizeScreen )
                {
                    m_Transitions.BeginFadeOut( ETransitionType.FadeToWhite );
                    RequestNewState( EGameState.FrontEnd );

                    m_bResetFE = false;

                    // This request makes EnterFrontEnd open the Customization screen;
                    // UpdateFrontEnd clears it when leaving for the tree.
                    m_UI.SetCustomizeFromResultsScreen( true );
                }

                if ( m_UI.GetExitCode() == EUIExitCode.QuitToTitleScreen)
                {
                    m_Transitions.BeginFadeOut( ETransitionType.FadeToBlack );
                    m_Transitions.FadeMusicOut();

                    RequestNewState( EGameState.FrontEnd );

                    m_bResetFE = true;
                }

                if ( m_UI.GetExitCode() == EUIExitCode.BuyScreen )
                {
                    m_Transitions.BeginFadeOut( ETransitionType.FadeToBlack );
                    m_Transitions.FadeMusicOut();

                    RequestNewState( EGameState.FrontEnd );

                    m_UI.SetBuyFromResultsScreen( true );

                    m_bResetFE = false;
                }

                m_UI.SetExitCode( EUIExitCode.None );
            }
        }

        protected void ExitPause()
        {
            m_UI.Reset();
        }

        /// <summary>
        /// Chooses the controls screen when the movie is disabled or when
        /// MediaPlayer.GameHasControl is false, which XNA reports while the user's own music is
        /// playing; otherwise it shows the intro movie. It then loads the controls tutorial picture
        /// into the loading material, using the lower-resolution file and a mip bias of -0.25 on
        /// Mac. The picture goes into the Loading group, which ExitIntro flushes.
        /// </summary>
        protected void EnterIntro()
        {
            m_Transitions.Reset();

            if ( m_bHelpScreen )
            {
                m_UI.ActivateScreen( EUIScreen.IntroControls, EUIActivateType.InitialScreen );
            }
            else if (!MediaPlayer.GameHasControl)
            {
                m_UI.ActivateScreen(EUIScreen.IntroControls, EUIActivateType.InitialScreen);
            }
            else
            {
                m_UI.ActivateScreen( EUIScreen.IntroMovie, EUIActivateType.InitialScreen );               
            }

            bool bLowRes = (CBase.GetDeviceType() == EDeviceType.Mac);
            m_LoadingScreenMaterial.m_Texture = CTexture.LoadTexture(EAssetGroup.Loading, bLowRes ? "ui\\controlstutorial_lo.png" : "ui\\controlstutorial.png", true);
            m_LoadingScreenMaterial.m_eBlendMode = EBlendMode.Off;

            if (CBase.GetDeviceType() == EDeviceType.Mac)
            {
                m_LoadingScreenMaterial.m_fMipBias = -0.25f;
            }
        }

        /// <summary>
        /// Only StartLevel and QuitToTitleScreen leave the intro; both clear the exit code and set
        /// m_bResetFE.
        /// </summary>
        protected void UpdateIntro()
        {
            float fTimeStep = CBase.GetTimeStep();
            m_HUD.Update(fTimeStep, true);

            if (!m_UI.IsActive())
            {
                if (m_UI.GetExitCode() == EUIExitCode.StartLevel)
                {
                    RequestNewState(EGameState.InGame);
                    m_bResetFE = true;

                    m_UI.SetExitCode(EUIExitCode.None);

                    m_Transitions.BeginFadeOut(ETransitionType.BlockWipe);
                    m_Transitions.SkipFade();
                }
                if (m_UI.GetExitCode() == EUIExitCode.QuitToTitleScreen)
                {
                    RequestNewState(EGameState.FrontEnd);
                    m_bResetFE = true;

                    m_UI.SetExitCode(EUIExitCode.None);

                    m_Transitions.BeginFadeOut(ETransitionType.FadeToBlack);
                    m_Transitions.SkipFade();
                }
            }
        }

        /// <summary>
        /// Flushing Loading also releases the tutorial picture loaded by EnterIntro, and both intro
        /// flags are cleared for the next entry.
        /// </summary>
        protected void ExitIntro()
        {
            m_UI.Reset();

            CAssetManager.FlushGroup(EAssetGroup.Loading);

            m_bIntroFromOptionsScreen = false;
            m_bHelpScreen = false;
        }

        /// <summary>
        /// Credits reuse the night music track.
        /// </summary>
        protected void EnterCredits()
        {
            m_UI.ActivateScreen(EUIScreen.Credits, EUIActivateType.InitialScreen);
            CGameSounds.PlayMusic( "audio/music/night.wav" );
        }

        /// <summary>
        /// Only QuitToTitleScreen leaves the credits, returning to a fresh title screen.
        /// </summary>
        protected void UpdateCredits()
        {
            float fTimeStep = CBase.GetTimeStep();
            m_HUD.Update(fTimeStep, true);

            if (!m_UI.IsActive() && m_UI.GetExitCode() == EUIExitCode.QuitToTitleScreen)
            {
                m_UI.SetExitCode(EUIExitCode.None);

                RequestNewState(EGameState.FrontEnd);
                m_bResetFE = true;

                m_Transitions.BeginFadeOut(ETransitionType.FadeToBlack);
                m_Transitions.FadeMusicOut();
            }
        }

        protected void ExitCredits()
        {
            m_UI.Reset();
        }

        /// <summary>
        /// Stretches a window of a 1024 by 768 source picture over the whole virtual view. The
        /// window is 1024 wide, or 960 on screens 480 or 960 pixels wide; its height follows the
        /// virtual aspect, and it is centred in the 1024 by 768 area. Textures narrower than 1024
        /// are treated as half size, so every coordinate is halved, and a null texture uses the
        /// full-size branch. With a 4:3 view and width 960, the height is 720 and the window starts
        /// at 32, 24. On a 512-wide texture it becomes 16, 12 with size 480 by 360.
        /// </summary>
        public void RenderLoadingScreen(CMaterial Mtl, UInt32 uCol)
        {
            CRender.Set2DCamera(s_fWorldWidth, s_fWorldHeight);
            CRenderBuffer buffer = CRender.Get2DRenderBuffer();

            CSpriteDef SpriteI = new CSpriteDef();

            int iScreenWid = CRender.GetScreenWidth();
            int iScreenHei = CRender.GetScreenHeight();

            float fWorldWidth = CRender.GetVirtualWidth();
            float fWorldHeight = CRender.GetVirtualHeight();

            float fTargetAspect = fWorldWidth / fWorldHeight;
            float fPxlWidth = 1024.0f;

            if ((iScreenWid == 480) || (iScreenWid == 960))
            {
                fPxlWidth = 960.0f;
            }
            float fPxlHeight = fPxlWidth / fTargetAspect;

            if ( (Mtl.m_Texture != null) && (Mtl.m_Texture.GetWidth() < 1024) )
            {
                SpriteI.Init(Mtl, 0.25f * (1024.0f - fPxlWidth), 0.25f * (768.0f - fPxlHeight), 0.5f * fPxlWidth, 0.5f * fPxlHeight, 0.0f, 0.0f);
            }
            else
            {
                SpriteI.Init(Mtl, 0.5f * (1024.0f - fPxlWidth), 0.5f * (768.0f - fPxlHeight), fPxlWidth, fPxlHeight, 0.0f, 0.0f);
            }

            buffer.DrawSpriteRect(SpriteI, 0.0f, 0.0f, fWorldWidth, fWorldHeight, uCol, 64.0f);
        }

        

        /// <summary>
        /// Set by the constructor; null until a game has been constructed.
        /// </summary>
        protected static CGame s_Instance = null;

        public static CGame GetInstance()
        {
            return s_Instance;
        }

        public CEntityManager GetEntityManager()
        {
            return m_EntityManager;
        }

        public CGameData GetGameData()
        {
            return m_GameData;
        }

        public CLevelData GetLevelData()
        {
            return m_LevelData;
        }

        /// <summary>
        /// Layer 0 is the back layer, drawn under the level tiles; any other value, including a
        /// negative one, gives the front layer.
        /// </summary>
        public CRenderBuffer GetSceneRenderBuffer(int iLayer)
        {
            if ( iLayer == 0 )
            {
                return m_RBLevelBack;
            }
            else
            {
                return m_RBLevelFront;
            }
        }

        public CCustomSquirrel GetCustomSquirrel()
        {
            return m_CustomSquirrel;
        }

        public CHUD GetHUD()
        {
            return m_HUD;
        }

        public CUI GetUI()
        {
            return m_UI;
        }

        public bool InFrontEnd()
        {
            return (m_eGameState == EGameState.FrontEnd);
        }

        public bool InProgressTree()
        {
            return (m_eGameState == EGameState.ProgressTree);
        }

        public bool WasIntroFromOptionsScreen()
        {
            return m_bIntroFromOptionsScreen;
        }

        public CMaterial GetLoadingScreenMaterial()
        {
            return m_LoadingScreenMaterial;
        }

        public EGameState GetGameState()
        {
            return m_eGameState;
        }

        public bool IsFading()
        {
            return (m_Transitions != null && m_Transitions.IsFading());
        }

        public bool IsTitleScreen()
        {
            return m_UI.ScreenIsActive(EUIScreen.Title);
        }

        /// <summary>
        /// Returns the origin when the entity manager or the player does not exist yet, such as
        /// during loading.
        /// </summary>
        public SVector2D GetPlayerPosition()
        {
            if (m_EntityManager != null)
            {
                CEntity player = m_EntityManager.GetPlayer();
                if (player != null)
                {
                    return player.GetPosition();
                }
            }

            return new SVector2D(0, 0);
        }

        public SVector2D GetSecondPlayerPosition()
        {
            if (m_EntityManager != null)
            {
                CEntity player = m_EntityManager.GetSecondPlayer();
                if (player != null)
                {
                    return player.GetPosition();
                }
            }

            return new SVector2D(0, 0);
        }

        // a player has signed out; bail to the menu if they are in game
        public void PlayerHasSignedOut(PlayerIndex index)
        {
            // Which player left is worked out before ClearCoopGame resets the second index to -1,
            // and co-op ends in either case. In game, any sign-out fades back to the front end,
            // and only the first player leaving also resets the title to wait for start. On the
            // front end, the second player leaving changes nothing more. The first player leaving
            // returns to the start prompt, activating no screen unless the title screen is
            // finished.
            bool bSecondPlayerLeft = ((int)index == m_iSecondPlayerIndex);
            ClearCoopGame();
            CTitleScreen.ClearCoop();

            if (m_eGameState != EGameState.FrontEnd)
            {
                m_Transitions.BeginFadeOut(ETransitionType.FadeToBlack);
                m_Transitions.FadeMusicOut();

                // if the player quits from game menu, lets let them drop right back in from title screen
                if (!bSecondPlayerLeft)
                {
                    CTitleScreen.SetState(ETitleScreenState.WaitForStart);
                    m_bResetFE = true;
                }

                RequestNewState(EGameState.FrontEnd);
            }
            else
            {
                // if the second player leaves we can let them drop back in at will
                if (!bSecondPlayerLeft)
                {
                    // but if the original user has signed out on the title screen, bump them back to the start
                    if (CTitleScreen.GetScreenState() != EUIScreenState.Finished)
                    {
                        m_UI.ActivateScreen(EUIScreen.None, EUIActivateType.InitialScreenNoTransition);
                    }

                    CTitleScreen.SetState(ETitleScreenState.WaitForStart);
                    m_bResetFE = true;
                }
            }
        }

        public bool IsCoopGame()
        {
            return m_bIsCoop;
        }

        /// <summary>
        /// -1 marks no second player, and IsPlayerSignedIn treats it as signed out.
        /// </summary>
        public void ClearCoopGame()
        {
            m_iSecondPlayerIndex = -1;
            m_bIsCoop = false;
        }

        public void SetCoopGame(int secondPlayer)
        {
            m_iSecondPlayerIndex = secondPlayer;
            m_bIsCoop = true;
        }

        public bool IsSecondPlayerSignedIn()
        {
            return IsPlayerSignedIn(m_iSecondPlayerIndex);
        }

        /// <summary>
        /// Returns false for -1 or any index at or past the signed-in gamer count; otherwise
        /// returns whether that slot holds a gamer.
        /// </summary>
        public bool IsPlayerSignedIn(int index)
        {
            if (index == -1 ||
                index >= Gamer.SignedInGamers.Count)
            {
                return false;
            }

            return (Gamer.SignedInGamers[index] != null);
        }

        protected EGameState m_eGameState;
        /// <summary>
        /// The state asked for by RequestNewState; it differs from m_eGameState only while a change
        /// is pending.
        /// </summary>
        protected EGameState m_eTargetGameState;

        /// <summary>
        /// The current InitialLoad step; it runs past Done once loading has finished.
        /// </summary>
        protected EInitialLoad m_eInitialLoadStep;
        
        protected CMaterial m_LoadingBarMaterial;
        protected CMaterial m_LoadingScreenMaterial;
        protected CMaterial m_PeskyScreenMaterial;
        protected CMaterial m_PublisherScreenMaterial;

        protected CEntityManager m_EntityManager;
        protected CLevel m_Level;
        protected CTileMap m_Map;
        protected CHUD m_HUD;
        protected CGameData m_GameData;
        protected CLevelData m_LevelData;
        protected CPlayerEntity m_Player;
        protected CPlayerEntity m_SecondPlayer;
        protected CTransitions m_Transitions;
        protected CUI m_UI;

        protected CCustomSquirrel m_CustomSquirrel;

        protected CFont m_Font;
        protected CFont m_TitleFont;
        protected CFont m_DebugFont;

        protected CRenderBuffer m_RBLevelBack;
        protected CRenderBuffer m_RBLevelFront;

        protected CTexture m_RenderTexture0;
        protected CTexture m_RenderTexture1;
        protected CTexture[] m_SplitRenderTextures;
        protected CMaterial[] m_SplitRenderMatrials;

        protected CCameraData[] m_PlayerCameras;

        /// <summary>
        /// Read by EnterFrontEnd: true opens a fresh title screen, and false rebuilds the menu
        /// stack from the results-screen requests.
        /// </summary>
        protected bool m_bResetFE;
        protected bool m_bLevelOver;
        protected bool m_bLevelComplete;
        /// <summary>
        /// Slow-motion failure timer, set to 1 at failure and counted down in UpdateGameplay; it is
        /// 0 when not failing.
        /// </summary>
        protected float m_fFailTimer;
        /// <summary>
        /// Seconds since the last applied state change; it gates the leaderboard update in
        /// ProgressTree and Paused.
        /// </summary>
        protected float m_fTimeInState;

        /// <summary>
        /// True from StartLevel until the first frame without a fade, letting the world update
        /// during that opening fade.
        /// </summary>
        protected bool m_bJustReset;

        protected bool m_bTriggerSignpost;

        /// <summary>
        /// Stops OnLevelCompleted from running more than once per attempt.
        /// </summary>
        protected bool m_bDoneEndOfLevelScoreUpdates;
           
        private bool m_bIntroFromOptionsScreen;
        private bool m_bHelpScreen;

        /// <summary>
        /// Level and flags carried across a restore. The Done load step reads them, and
        /// UpdateStateTransitions keeps the InGame bit matched to the current state.
        /// </summary>
        public int m_iSavedLevel;
        public ERestoreFlag m_eRestoreFlags;

        /// <summary>
        /// The second player's controller slot, or -1 when not in co-op.
        /// </summary>
        protected int m_iSecondPlayerIndex = -1;
        protected bool m_bIsCoop;

        float prevAccY;
    }
}
