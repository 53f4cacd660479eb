/*
 * Shows the player's overall acorn total as a fill level rising up a scrolling tree, with a panel
 * of stat lines beside it. Enter reads the game data and picks one of two modes: a front-end
 * summary with fixed stat strings, or a post-level view whose stat values count up.
 * UpdateAndRender runs a small state machine (ScrollToTop, then AnimateStatLine and CountAcorns
 * for each line, then Idle). Each count-up step spawns a falling acorn, and the acorn's first
 * bounce raises the displayed total. RenderScene recomputes the fill height from that total on
 * every call, and the acorn physics and the next ScrollToTop step read that height. The Continue
 * button chooses the exit code, and Exit commits the chosen level.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

using TwoDeeXNA;

namespace LittleAcornsXNA{
	/// <summary>
	/// A CUIScreen that overrides Enter, Exit and UpdateAndRender; RenderScene and GetScrollOffset
	/// are public entry points called from outside this class.
	/// </summary>
	public class CProgressTreeScreen : CUIScreen
	{
		/// <summary>
		/// Size of the falling-acorn pool; SpawnAcorn does nothing when all 64 are active, so a
		/// count-up step made then adds no acorn and no bounce to the displayed total.
		/// </summary>
		public const int	MAX_PROGRESSTREE_ACORNS		= 64;
		public CProgressTreeScreen(CUI pUI)
			:base(pUI)
		{ 
			m_xOKButton			= new CButtonState();
			m_xExitButton		= new CButtonState();

            // Four slots because the front-end mode fills four stat lines, and the post-level mode
            // fills at most three (main, fruit, par).
            m_astrStatName = new string[4];
            m_astrStatValue = new string[4];
            m_afStatLineAnim = new float[4];
            m_afStatLineBounce = new float[4];
            m_aiStatValue = new int[4];
            m_aiStatValueTarget = new int[4];
            m_abStatValueChanged = new bool[4];

			m_aAcorns = new CProgressTreeAcorn[MAX_PROGRESSTREE_ACORNS];
			for(int i = 0; i < m_aAcorns.Length; ++i)
			{ m_aAcorns[i] = new CProgressTreeAcorn(); }

			m_aThresholds = new CProgressTreeThreshold[4];
			for(int i = 0; i < m_aThresholds.Length; ++i)
			{ m_aThresholds[i] = new CProgressTreeThreshold(); }


			// Two copies of the tree material, so the blend mode of only the second can be
			// switched off without changing the UI's shared material.
			m_TreeMtlAlpha		= m_pUI.GetMaterial(EUITexture.ProgressTree).Clone();
			m_TreeMtlOpaque		= m_pUI.GetMaterial(EUITexture.ProgressTree).Clone();
			m_TreeMtlOpaque.m_eBlendMode = EBlendMode.Off;

			m_aTreeSprites	= new CSpriteSet();
			// 13 matches the number of entries in g_aTreeFrames; every frame starts on the
			// alpha-blended copy.
			m_aTreeSprites.Init( m_TreeMtlAlpha, g_aTreeFrames, 13 );
			// Frame 4 is tiled as the trunk in RenderScene and is the only frame drawn with
			// blending off.
			m_aTreeSprites.Get(4).pMaterial = m_TreeMtlOpaque;

			m_fScroll			= 0.0f;
			m_fAcornBase		= 190.0f;
			m_fAcornLevel		= 0.0f;
			m_fTargetAcornLevel	= 0.0f;
			// World units measured upward from the tree's ground line: a full tree fills 7.5 * 256
			// = 1920 above the acorn base.
			m_fMaxAcornLevel	= 256.0f * 7.5f;
			// 190 + 1920 + 150 = 2260 units of tree in total.
			m_fTreeHeight		= m_fAcornBase + m_fMaxAcornLevel + 150.0f;
			// Scroll range in pixels; m_fScroll is kept as a 0..1 fraction of this, so a 480-high
			// view would give 2260 - 480 = 1780.
			m_fScrollDist		= m_fTreeHeight - CRender.Get2DBottomY();

			// -1 marks the positions as unset, so the first RenderTotalAcorns call snaps to its
			// target instead of easing.
			m_fAcornX			= -1;
			m_fAcornCountX		= -1;

			m_eState			= EProgTreeState.ScrollToTop;
			m_fStateTimer		= 1.0f;
			m_fAnimTimer		= 0.0f;
			m_fSoundPitch		= 0.0f;

			m_xTreeScroller		= new CTouchScroller();
			// Touch scrolling is only picked up in the region from the left edge to 64 px right of
			// screen centre, which covers the tree side of the screen.
			m_xTreeScroller.Init(CRender.Get2DLeftX(),CRender.Get2DTopY(),CRender.Get2DCentreX()+64.0f-CRender.Get2DLeftX(),CRender.Get2DBottomY(),false);

			SVector2D	vZero	= new SVector2D(0.0f,0.0f);
			m_pScoreParticles	= new CParticleEmitter(CGame.GetInstance().GetEntityManager(),CGame.GetInstance().GetEntityManager().GetParticleDef(EParticleDef.ProgTreeStars),vZero);

			// initialise the background sprite
			m_xBackgroundSprite = new CSpriteDef();

			// y offset to push the whole ui slightly upwards
			m_fYOffset = ((CRender.Get2DBottomY() - (0.8f * CRender.Get2DBottomY())) / 2.0f);
			// Works out to 0.1 of the bottom coordinate minus 20, for example 0.1 * 480 - 20 = 28
			// px.
			m_fYOffset -= 20.0f;
		}
        /// <summary>
        /// Resets all per-visit animation state and fills the stat arrays. It must run before
        /// UpdateAndRender and RenderScene because both read the totals and thresholds set here.
        /// </summary>
        public override void			Enter()
		{
			float	fRBorder		= CRender.Get2DCentreX();
			float	fRShoot			= 200.0f;

			m_fScroll				= 0.0f;
			m_xOKButton.Reset();
			m_xTreeScroller.Reset();
			m_pScoreParticles.Reset();

			// The tree is centred 200 px left of screen centre, and the stat text uses the right
			// half.
			m_fTreeX				= fRBorder - fRShoot;
			m_eState				= EProgTreeState.ScrollToTop;
			m_fStateTimer			= 1.0f;
			m_bResetSeasonalFX		= true;

			m_fAcornX				= -1;
			m_fAcornCountX			= -1;
			m_fSoundPitch			= 1.0f;
			m_iCurrentStatLine		= 0;

			// Defaults for every slot: 1 means the line is fully slid off, and the target of 10 is
			// only used for lines that the branches below do not overwrite.
			for(int i = 0; i < 4; ++i)
			{
				m_afStatLineAnim[i] = 1.0f;
				m_aiStatValue[i] = 0;
				m_aiStatValueTarget[i] = 10;
				m_afStatLineBounce[i] = 0.0f;
			}

			CGameData	pGameData	= m_pUI.GetGameData();
			// Denominator for the fill fraction and the percentage, so it is assumed to be above
			// zero.
			m_iMaxAcorns			= pGameData.GetOverallTotalAcorns();

			// Exit writes this back. Unless Continue picks the next level, the current level stays
			// selected.
			m_iNextLevel			= pGameData.GetCurrentLevel();
			m_bIsBossLevel          = pGameData.CurrentLevelIsBoss();

			m_xBackgroundMaterial = m_pUI.GetBackdropMaterial();
			m_xBackgroundMaterial.m_Texture = m_pUI.GetCurrentBGTexture();
			// A single 1024-wide frame that RenderScene draws three times side by side.
			SSpriteFrame xBgFrame = new SSpriteFrame(0,0,1024,1024,512,0);
			m_xBackgroundSprite.Init(m_xBackgroundMaterial,xBgFrame);

			// Text slides in from half the screen width plus 50, for example 400 + 50 = 450 on an
			// 800-wide screen.
			m_fTextAnimDist = 50.0f + (float)((CRender.Get2DRightX()-CRender.Get2DLeftX())/2.0);

			if(m_pUI.ProgressTreeFromFE() == true)
			{
				// Front-end mode shows the final total at once, with no counting.
				m_iTotalAcornsToDisplay		= pGameData.GetOverallTotalCollectedAcorns();

				int iNumParred = 0;
				int iNumLevelsCleared = 0;
				int iNumLevelFruitCleared = 0;
				int iTotalLevels = 0;
				int iTotalBossLevels = 0;
				int iTotalLevelBossCleared = 0;

				m_astrStatName[0] = CLocaliser.GetString("UI_PROGRESS_FE_STAT_1");
				m_astrStatName[1] = CLocaliser.GetString("UI_PROGRESS_FE_STAT_2");
				m_astrStatName[2] = CLocaliser.GetString("UI_PROGRESS_FE_STAT_3");
				m_astrStatName[3] = CLocaliser.GetString("UI_PROGRESS_FE_STAT_4");

				// Tallies all levels in one pass. Boss levels are kept apart from normal levels
				// for the "cleared" counts but are included in the fruit and par totals.
				for (int j = 0; j < CGameData.NumLevels; j++)
				{
					iTotalLevels++;

					if(pGameData.IsBossLevel(j))
					{
						iTotalBossLevels++;
					}

					if(pGameData.LevelCleared(j))
					{
						if(pGameData.IsBossLevel(j))
						{
							iTotalLevelBossCleared++;
						}
						else
						{
							iNumLevelsCleared++;
						}
					}
					if(pGameData.LevelFruitCleared(j))
					{
						iNumLevelFruitCleared++;
					}
					if(pGameData.LevelParred(j))
					{
						iNumParred++;
					}
				}

				// Normal levels cleared over the number of normal levels, for example 7/12 when 15
				// levels include 3 bosses.
				m_astrStatValue[0] = string.Format("{0}/{1}", iNumLevelsCleared , iTotalLevels - iTotalBossLevels);
				m_astrStatValue[1] = string.Format("{0}/{1}", iTotalLevelBossCleared , iTotalBossLevels);
				m_astrStatValue[2] = string.Format("{0}/{1}", iNumLevelFruitCleared , iTotalLevels);
				m_astrStatValue[3] = string.Format("{0}/{1}", iNumParred , iTotalLevels);
				m_iTotalStatLines = 4;
			}
			else
			{
				// Post-level mode starts from the previous overall total. Each landing acorn then
				// adds one until the new total is reached.
				m_iTotalAcornsToDisplay		= pGameData.GetPrevOverallAcorns();

				int iLevel = pGameData.GetCurrentLevel();
				var stCurrentLevel = pGameData.GetLevelInfo(iLevel);
				var eLevelState = pGameData.GetLevelState(iLevel);
				m_iTotalLevelAcorns = pGameData.GetTotalLevelAcorns(iLevel);

				int iNumPopUps = 0;

				// Boss level?
				if(pGameData.IsBossLevel(iLevel))
				{
					m_astrStatName[0]			= CLocaliser.GetString("UI_PROGRESS_STAT_2");
					m_aiStatValueTarget[0]		= pGameData.GetCollectedLevelAcorns(iLevel);
					// A level that was already cleared before starts at its target, so it neither
					// counts up nor triggers the kerching. Otherwise it counts up from 0.
					m_aiStatValue[0]			= pGameData.GetPrevLevelCleared()?m_aiStatValueTarget[0] : 0;

					iNumPopUps++;
				}
				else
				{
					m_astrStatName[0]			= CLocaliser.GetString("UI_PROGRESS_STAT_1");
					m_aiStatValueTarget[0]		= pGameData.GetCollectedLevelAcorns(iLevel);
					m_aiStatValue[0]			= pGameData.GetPrevLevelCleared()?m_aiStatValueTarget[0] : 0;

					iNumPopUps++;
				}

				// Fruit and par lines are each worth a flat 10. They start at 10 when the award
				// had already been earned, so only new awards animate.
				if(pGameData.LevelFruitCleared(iLevel))
				{
					m_astrStatName[iNumPopUps]	= CLocaliser.GetString("UI_PROGRESS_STAT_3");
					m_aiStatValue[iNumPopUps]		= pGameData.GetPrevLevelFruitCleared()?10 : 0;
					m_aiStatValueTarget[iNumPopUps]	= 10;

					iNumPopUps++;
				}
				
				if(pGameData.LevelParred(iLevel))
				{
					m_astrStatName[iNumPopUps]		= CLocaliser.GetString("UI_PROGRESS_STAT_4");
					m_aiStatValue[iNumPopUps]		= pGameData.GetPrevLevelParred()?10 : 0;
					m_aiStatValueTarget[iNumPopUps]	= 10;
					iNumPopUps++;
				}

				// A value that starts above its target is pulled down to it. The changed flag then
				// decides which lines get the kerching, bounce, particles and highlight colour.
				for(int i = 0; i < iNumPopUps; ++i)
				{
					if(m_aiStatValueTarget[i] < m_aiStatValue[i])
					{
						m_aiStatValue[i] = m_aiStatValueTarget[i];
					}

					m_abStatValueChanged[i] = m_aiStatValueTarget[i]!=m_aiStatValue[i];
				}

				m_iTotalStatLines = iNumPopUps;
			}

			m_iNumThresholds = 0;

			// First 3 are year unlocks, last is 100%
			for(int i = 0; i < 4; ++i)
			{
				CProgressTreeThreshold	pThreshold	= m_aThresholds[i];
				pThreshold.iAcornCount = m_pUI.GetGameData().GetNextChapterUnlockThreshold(i);
				// Thresholds already passed on entry are marked reached, so RenderScene plays the
				// unlock sound only for ones crossed during this visit.
				pThreshold.fReached = m_iTotalAcornsToDisplay >= pThreshold.iAcornCount? 1.0f : 0.0f;
				if(i == 3)
				{
					// sneaky last one gets 100% pixel
					pThreshold.iAcornCount = m_iMaxAcorns;
					pThreshold.strText = "100%";
				}
				else
				{
					// i+2 gives year numbers 2, 3 and 4 for the first three markers.
					pThreshold.strText = string.Format(CLocaliser.GetString("UI_PROGRESS_YEAR"), i+2);
				}
				++m_iNumThresholds;
			}
			// Clears acorns still in flight from a previous visit.
			ResetAcorns();

			m_pUI.SetCurrentButton(m_xOKButton);

		}
        public override void			Exit()
		{
			CGameData	pGameData		= m_pUI.GetGameData();
			// Applies the level chosen by the Continue handler, or the unchanged current level.
			pGameData.SetCurrentLevel(m_iNextLevel);
		}

        public override void			UpdateAndRender(float fTimeStep)
		{
			float	fCBorder		= CRender.Get2DCentreX();
			float	fButtonAlpha,fOffset;

            // The Continue button slides 230 px downward in proportion to the screen transition
            // value.
            float fButtonFudge = 230.0f;

			bool	bInc			= false;
			m_fAnimTimer			+= fTimeStep;

			switch(m_eState)
			{
				case EProgTreeState.ScrollToTop:
				{
					// Fraction of the scroll range needed to bring the fill top to mid-screen. For
					// example, (190 + 960 - 240) / 1780 ≈ 0.51. The target level comes from the
					// last RenderScene call, so it is 0 before the first one.
					float fDist = m_fAcornBase + m_fTargetAcornLevel - 0.5f * CRender.Get2DBottomY();
					fDist			/= m_fScrollDist;

					// Nearer targets finish faster. At fDist 0.51 the timer drains at 0.45 + 0.65
					// * 0.49 ≈ 0.77 per second, which takes about 1.3 s.
					m_fStateTimer	-= fTimeStep * (0.45f + 0.65f * (1.0f-fDist));
					m_fStateTimer	= CMath.Max(0.0f,m_fStateTimer);

					// Eases the scroll. The clamp is needed because fDist goes negative for a low
					// fill and can exceed 1.
					m_fScroll		= CMath.SmoothStep(1.0f - m_fStateTimer) * fDist;
					m_fScroll		= CMath.Clamp(m_fScroll,0.0f,1.0f);

					if(m_fStateTimer <= 0.0f)
					{
						m_fStateTimer	= 1.0f;
						// The front-end has nothing to count, so it goes straight to user
						// scrolling.
						if(m_pUI.ProgressTreeFromFE() == true)
						{
							m_eState = EProgTreeState.Idle;
						}
						else
						{
							m_eState = EProgTreeState.AnimateStatLine;
						}
					}
				}
				break;
				case EProgTreeState.AnimateStatLine:
				{
					// Slides the current stat line in over a third of a second. RenderPopUpStats
					// adds this 1..0 value to the line's offset.
					m_fStateTimer	= CMath.Max(0.0f,m_fStateTimer - (fTimeStep*3.0f));
					m_afStatLineAnim[m_iCurrentStatLine]	= m_fStateTimer;
					if(m_fStateTimer <= 0.0f)
					{
						m_fStateTimer	= 1.0f;
						m_eState = EProgTreeState.CountAcorns;
						// Only lines whose value will rise get the bounce, the sound and bInc.
						// bInc is true for this one frame and lets RenderPopUpStats fire
						// particles.
						if(m_abStatValueChanged[m_iCurrentStatLine] == true)
						{
							m_afStatLineBounce[m_iCurrentStatLine]	= 1.0f;
							CGameSounds.Play(EGameSound.Kerching, 1.0f, 1.0f);
							bInc = true;
						}
						
					}
				}
				break;
				case EProgTreeState.CountAcorns:
				{
					// One increment each time the timer drains from 1. That is every 0.1 s, or
					// every 0.05 s for the first line.
					if(m_aiStatValue[m_iCurrentStatLine] < m_aiStatValueTarget[m_iCurrentStatLine])
					{
                        if (m_iCurrentStatLine == 0)
                        {
                            m_fStateTimer -= fTimeStep * 10.0f * 2;
                        }
                        else
                        {
                            m_fStateTimer -= fTimeStep * 10.0f;
                        }
						if(m_fStateTimer <= 0.0f)
						{
							++m_aiStatValue[m_iCurrentStatLine];

							CGameSounds.Play(EGameSound.ProgTreeScoreInc,0.8f,m_fSoundPitch);
							// Pitch rises 2% per tick, about 1.22 after ten ticks, and resets when
							// the line finishes.
							m_fSoundPitch *= 1.02f;

							SpawnAcorn();
							m_fStateTimer=1.0f;
						}
					}
					else
					{
						// When a line reaches its target, move to the next line's slide-in, or to
						// Idle after the last one.
						m_fSoundPitch = 1.0f;
						m_fStateTimer=1.0f;
						++m_iCurrentStatLine;
						if(m_iCurrentStatLine < m_iTotalStatLines)
						{
							m_eState = EProgTreeState.AnimateStatLine;
						}
						else
						{
							m_eState = EProgTreeState.Idle;
						}
					}

				}
				break;
				case EProgTreeState.Idle:
				{
					m_xTreeScroller.Update(fTimeStep);
					// Converts pixels dragged into the 0..1 scroll fraction and clamps it at both
					// ends of the tree.
					m_fScroll = CMath.Clamp(m_fScroll + (m_xTreeScroller.PixelsScrolled()/m_fScrollDist),0.0f,1.0f);
				}
				break;
			}

			// Bounce decays over a third of a second. Lines after the first hold their bounce
			// while their value is still 0, so the pop only fades once counting has started.
			for(int i = 0; i < m_iTotalStatLines; ++i)
			{
				if(i == 0 || m_aiStatValue[i] > 0)
				m_afStatLineBounce[i]	= CMath.Max(0.0f,m_afStatLineBounce[i] - (fTimeStep*3.0f));
			}


			UpdateAndRenderAcorns(fTimeStep);

			SVector	vColourNorm		= m_pUI.GetColour(EUIColour.PlainText);
			SVector	vColourHi		= m_pUI.GetColour(EUIColour.TitleText);

            float fButtonWidth = 320.0f;
            float fButtonHeight = 86.0f;
			// The button sits 90 px above the bottom, centred in the 450 px panel that starts at
			// screen centre.
			float fYpos				= CRender.Get2DBottomY()-90.0f;
            float fLeft = fCBorder;
            float fRight = fCBorder + 450.0f;

			fOffset	= fButtonFudge * TransitionAnim(0,1,0.0f,false,out fButtonAlpha);

			bool bIsPressed = m_pUI.Button(m_xOKButton,CLocaliser.GetString("UI_GENERAL_CONTINUE"),(fLeft + fRight) * 0.5f,fYpos+fOffset,fButtonWidth,fButtonHeight,fButtonAlpha,(uint)(EUIButtonFlags.Tappable | EUIButtonFlags.DefaultButton));

			
			if(bIsPressed)
			{
				bool	bLevelStart		= false;
				bool	bRestartLevels	= false;

				CGameData	pGameData	= m_pUI.GetGameData();

				int		iCurrLevel		= pGameData.GetCurrentLevel();
				// Candidate next level; the checks below decide what it becomes.
				int		iTargetLevel	= iCurrLevel + 1;

				if(m_pUI.ProgressTreeFromFE() == false)
				{
					// next level available?
					if(iTargetLevel < CGameData.NumLevels && pGameData.GetChapter(iCurrLevel) == pGameData.GetChapter(iTargetLevel) && pGameData.LevelUnlocked(iTargetLevel) && !pGameData.LevelCleared(iTargetLevel))
					{
						bLevelStart		= true;
						m_iNextLevel	= iTargetLevel;
					}
					// A next level in a different chapter is only recorded as the target; the
					// screen still quits to level select.
					if(pGameData.GetChapter(iCurrLevel) != pGameData.GetChapter(iTargetLevel) && iTargetLevel < CGameData.NumLevels && pGameData.LevelUnlocked(iTargetLevel) && !pGameData.LevelCleared(iTargetLevel))
					{
						pGameData.SetTargetLevel(iTargetLevel);
					}

					// Finishing the last level goes to the end sequence. The if-chain below checks
					// this before bLevelStart.
					if(iCurrLevel == CGameData.NumLevels - 1)
					{
						bRestartLevels = true;
					}
				}

				if(bRestartLevels)
				{
					m_pUI.SetExitCode(EUIExitCode.ToEndSequence);
					m_pUI.ActivateScreen(EUIScreen.None,EUIActivateType.Exit);
				}
				else if(bLevelStart)
				{
					m_pUI.SetExitCode(EUIExitCode.StartLevel);
					m_pUI.ActivateScreen(EUIScreen.None,EUIActivateType.Exit);
				}
				else
				{

					m_pUI.SetExitCode(EUIExitCode.QuitToLevelSelect);
					m_pUI.ActivateScreen(EUIScreen.None,EUIActivateType.Exit);
				}
			}

			// --------------------------------------
			// RENDER TEXT and Acorn animation
			// --------------------------------------
            RenderTotalAcorns(fLeft, fRight);

			// The acorn total is drawn in both modes; the stat panel depends on the mode.
			if(m_pUI.ProgressTreeFromFE() == true)
			{
				RenderBasicStats(fLeft,fRight);
			}
			else
			{
                RenderPopUpStats(fLeft, fRight, bInc);
			}

			// Particles fade together with the screen.
			m_pScoreParticles.Update(fTimeStep,GetFadeValue());
			m_pScoreParticles.Render(CRender.Get2DRenderBuffer());

		}

		
		/// <summary>
		/// Draws the world layer. World Y runs upward from the ground line and becomes screen Y as
		/// fView - y.
		/// </summary>
		public void				RenderScene()
		{
			// For example, 300 of 600 acorns gives 0.5, so the fill is 960 units tall. Each landed
			// acorn raises it on the next call.
			float	fAcorns		= (float)(m_iTotalAcornsToDisplay) / (float)m_iMaxAcorns;
			float	fHeight		= m_fMaxAcornLevel * fAcorns;
			m_fTargetAcornLevel	= m_fAcornLevel	= fHeight;
			if(m_eState == EProgTreeState.ScrollToTop)
			{
				float	fAnim		= CMath.SmoothStep(1.0f - m_fStateTimer);
				// During ScrollToTop the fill grows with the same eased curve as the scroll.
				m_fAcornLevel		*= fAnim;
			}

			// Screen Y of the ground line: the bottom of the screen at scroll 0, rising by the
			// full scroll distance at scroll 1.
			float			fView		= m_fScroll * m_fScrollDist + CRender.Get2DBottomY();
			float			fXBase		= CRender.Get2DCentreX();
			float			fTreeX		= m_fTreeX;

			CRenderBuffer	pBuff		= CRender.Get2DRenderBuffer();
			CXForm2D		xForm		= new CXForm2D();

			// -------------------------
			//
			// Background
			//
			// -------------------------
			uint			uiWhite		= uint.MaxValue;
			// The background horizon moves from 304 px to 0 as scroll goes from 0 to 1. Three
			// copies 1024 apart cover wide screens.
			float			fHorizon	= 304.0f * (1.0f - m_fScroll);
			if(m_xBackgroundMaterial.m_Texture != null)
			{
				xForm.Set(0.0f,-1.0f,1.0f,fXBase,-fHorizon,0.0f,null);
				pBuff.DrawSprite(xForm,m_xBackgroundSprite,uiWhite,50.0f);
				xForm.Set(0.0f,-1.0f,1.0f,fXBase-1024,-fHorizon,0.0f,null);
				pBuff.DrawSprite(xForm,m_xBackgroundSprite,uiWhite,50.0f);
				xForm.Set(0.0f,-1.0f,1.0f,fXBase+1024,-fHorizon,0.0f,null);
				pBuff.DrawSprite(xForm,m_xBackgroundSprite,uiWhite,50.0f);
			}

			// Seasonal FX
			m_pUI.UpdateAndRenderSeasonalFX(CBase.GetTimeStep(),0.0f,fHorizon*2,m_bResetSeasonalFX);
			// Only the first frame after Enter resets the seasonal effects.
			m_bResetSeasonalFX = false;

			// -------------------------
			//
			// Tree
			//
			// -------------------------
			// Trunk
			float	fEnd = fView - 76.0f;
			// Tiles the 128-tall trunk frame from 76 above the ground up to the tree height.
			for(;fEnd > fView - m_fTreeHeight;fEnd -= 128)
			{
				xForm.Set(0.0f,1.0f,1.0f,fTreeX,fEnd,0.0f,null);
				pBuff.DrawSprite(xForm,m_aTreeSprites.Get(4),uiWhite, 25);
			}
			// Top + Arm
			xForm.Set(0.0f,1.0f,1.0f,fTreeX,fView,0.0f,null);
			pBuff.DrawSprite(xForm,m_aTreeSprites.Get(0),uiWhite,15);
			// Base
			xForm.Set(0.0f,1.0f,1.0f,fTreeX,fView - 76.0f,0.0f,null);
			pBuff.DrawSprite(xForm,m_aTreeSprites.Get(1),uiWhite,15);
			// Undecorated Branches
			fEnd =fView - 281;
			// Left and right branch frames share one transform, repeated every 76 units from 281
			// up.
			for(;fEnd > fView - m_fTreeHeight;fEnd -= 76)
			{
				xForm.Set(0.0f,1.0f,1.0f,fTreeX,fEnd,0.0f,null);
				pBuff.DrawSprite(xForm,m_aTreeSprites.Get(2),uiWhite,15);
				pBuff.DrawSprite(xForm,m_aTreeSprites.Get(3),uiWhite,15);
			}
			// Branches
			float	fLeafEnd		= m_fAcornBase + m_fAcornLevel;
			xForm.Set(0.0f,1.0f,1.0f,fTreeX,fView-fLeafEnd,0.0f,null);
			// The stick frame marks the top of the fill.
			pBuff.DrawSprite(xForm,m_aTreeSprites.Get(6),uiWhite,18);

			// Leaves
			CSpriteDef		pLeaves		= new CSpriteDef();
			// A strip 312 wide whose height equals the fill level, so the filled column grows with
			// the total; at level 0 it has no height.
			pLeaves.Init(m_pUI.GetMaterial(EUITexture.AcornFill),0.0f,0.0f,312.0f,m_fAcornLevel,157.0f,0.0f);
			pBuff.DrawSprite(xForm,pLeaves,uiWhite,19);

			// Foliage
			fEnd = fLeafEnd + 5.0f;
			// Foliage follows the fill top but never sits below 218 units.
			if(fEnd < 218.0f)
			{
				fEnd = 218.0f;
			}
			xForm.Set(0.0f,1.0f,1.0f,fTreeX,fView-fEnd,0.0f,null);
			// Left Bush
			float	fStretch	= CMath.Sin(m_fAnimTimer*3.4f) * 0.0325f;
			CXForm2D	xFormFix= new CXForm2D();
			xFormFix.Set(0.0f,1.0f + fStretch,1.0f - fStretch, 75.0f,0,0.0f,xForm);
			pBuff.DrawSprite(xFormFix,m_aTreeSprites.Get(9),uiWhite,19.5f);
			// Right Bush
			fStretch	= CMath.Sin(m_fAnimTimer*2.5f) * 0.0300f;
			xFormFix.Set(0.0f,1.0f + fStretch,1.0f - fStretch,-75.0f,0,0.0f,xForm);
			pBuff.DrawSprite(xFormFix,m_aTreeSprites.Get(10),uiWhite,19.5f);

			// Right Lv1
			fStretch	= CMath.Sin(m_fAnimTimer*4.5f) * 0.04f;
			// The clamped sine lifts the leaf by up to 30 px during the positive half and rests it
			// during the negative half.
			float	fSplay		= CMath.Clamp(CMath.Sin(m_fAnimTimer * 3.5f),0.0f,1.0f);
			xFormFix.Set(0.0f,1.0f + fStretch,1.0f - fStretch, 95.0f,-fSplay*30.0f,0.0f,xForm);
			pBuff.DrawSprite(xFormFix,m_aTreeSprites.Get(11),uiWhite,19.5f);

			// Right Lv2
			fStretch	= CMath.Sin(m_fAnimTimer*4.2f) * 0.04f;
			fSplay		= CMath.Clamp(CMath.Sin(m_fAnimTimer * 2.75f),0.0f,1.0f);
			xFormFix.Set(0.0f,1.0f + fStretch,1.0f - fStretch, 130.0f,-fSplay*40.0f,0.0f,xForm);
			pBuff.DrawSprite(xFormFix,m_aTreeSprites.Get(12),uiWhite,19.5f);
			
			// Left Lv1
			fStretch	= CMath.Sin(m_fAnimTimer*4.1f) * 0.04f;
			fSplay		= CMath.Clamp(CMath.Sin(m_fAnimTimer * 3.2f),0.0f,1.0f);
			// A negative X scale mirrors frame 11 for the left side.
			xFormFix.Set(0.0f,-(1.0f + fStretch),1.0f - fStretch, -105.0f,-fSplay*30.0f,0.0f,xForm);
			pBuff.DrawSprite(xFormFix,m_aTreeSprites.Get(11),uiWhite,19.5f);


			// -------------------------
			//
			// Thresholds at bottom
			//
			// -------------------------
			for(int i = 0; i < m_iNumThresholds; ++i)
			{
				CProgressTreeThreshold pThreshold = m_aThresholds[i];
				if(m_iTotalAcornsToDisplay >= pThreshold.iAcornCount)
				{
					// fReached is still 0 only on the first frame after the total crosses, so the
					// sound plays once. It then rises to 1 over one second.
					if(pThreshold.fReached == 0.0f)
					{
						CGameSounds.Play(EGameSound.ExitOpen,1.0f,1.0f);
					}
					pThreshold.fReached = CMath.Min(pThreshold.fReached + CBase.GetTimeStep(),1.0f);
				}

				float	fPerc	= (float)pThreshold.iAcornCount / (float)m_iMaxAcorns;
				// A marker at half the maximum sits 190 + 960 = 1150 units up.
				float	fY1		= (m_fAcornBase + (m_fMaxAcornLevel * fPerc));
				float	fY2		= fView - fY1 - 20.0f ;

				xForm.Set(0.0f,1.0f,1.0f,fTreeX,fY2,0.0f,null);
				pBuff.DrawSprite(xForm,m_aTreeSprites.Get(5),uiWhite,23);

				// Decimal point
				SVector	vColour	= new SVector(0.7f,0.6f,0.5f,1.0f);
				// The colour reaches the title colour a quarter of the way through the reached
				// animation.
				vColour = vColour.Lerp(m_pUI.GetColour(EUIColour.TitleText),CMath.Min(1.0f,pThreshold.fReached*4.0f));

				float fFontSize = m_pUI.GetFontSize(EUIFontSize.Normal);

				float	fFudge		= CMath.Sin(pThreshold.fReached * CMath.Pi()) * 45.0f;
				// The label swells, then shrinks to nothing as fReached goes from 0 to 1. At 0.5
				// it is (size + 45) * 0.5, and at 1 it vanishes.
				fFontSize		= (fFontSize + fFudge) * (1.0f - pThreshold.fReached);
				m_pMainFont.RenderString(pThreshold.strText,fTreeX,fY2-3.0f,fFontSize,(int)CFont.ERenderFlags.Right | (int)CFont.ERenderFlags.Bottom,ref vColour,23);

			}

		}

		public float				GetScrollOffset()
		{
			// The scroll in pixels, from 0 to m_fScrollDist.
			return m_fScrollDist * m_fScroll;
		}

		// -------------------------
		//
		// Progress Stat Text
		//
		// -------------------------
        void RenderBasicStats(float fLeft, float fRight)
        {
            SVector vColourNorm = m_pUI.GetColour(EUIColour.PlainText);
            SVector vColourHi = m_pUI.GetColour(EUIColour.TitleText);

            // Front-end lines start at 220 plus the UI offset, 50 px apart.
            float fY = 220.0f + m_fYOffset;
            float fLineDist = 50.0f;

            for (int i = 0; i < m_iTotalStatLines; ++i)
            {

                // The absolute value keeps the slide to the right whatever sign the transition
                // returns.
                float fOffset = m_fTextAnimDist * CMath.FAbs(TransitionAnim(0, 1, 0.0f, true));
                m_pMainFont.RenderString(m_astrStatName[i], fLeft + fOffset, fY, m_pUI.GetFontSize(EUIFontSize.Normal), (int)CFont.ERenderFlags.Left, ref vColourNorm, float.MaxValue);
                m_pMainFont.RenderString(m_astrStatValue[i], fRight + fOffset, fY, m_pUI.GetFontSize(EUIFontSize.Normal), (int)CFont.ERenderFlags.Right, ref vColourHi, float.MaxValue);
                fY += fLineDist;
            }
        }
        void RenderPopUpStats(float fLeft, float fRight, bool bParticles)
		{
            SVector vColourNorm = m_pUI.GetColour(EUIColour.PlainText);
            SVector vColourHi = m_pUI.GetColour(EUIColour.TitleText);

			float	fLineDist		= 50.0f;
			// Centres the block on 320 plus the offset. For example, three lines start at 320 -
			// (150 + 1) * 0.5 = 244.5.
			float fY = 320.0f + m_fYOffset - ((fLineDist * m_iTotalStatLines + 1.0f) * 0.5f);
			float	fCentre			= (fLeft + fRight)*0.5f;

			// Level number in the middle at top
			float fOffset = m_fTextAnimDist * CMath.FAbs(TransitionAnim(0, 1, 0.0f,true));
			// The level header sits 20 px above the first slot; the lines then begin one step
			// lower.
			m_pMainFont.RenderString(m_pUI.GetGameData().GetCurrentLevelInfoString(), fCentre + fOffset, fY - 20.0f, m_pUI.GetFontSize(EUIFontSize.Normal), (int)CFont.ERenderFlags.HCenter, ref vColourHi, float.MaxValue);
			fY += fLineDist;

			for(int i = 0; i < m_iTotalStatLines; ++i)
			{
				// Lines not yet reached by AnimateStatLine keep the extra full m_fTextAnimDist
				// offset, so they stay off to the right.
				float	fLineOffset		= m_fTextAnimDist * (TransitionAnim(0,1,0.0f) + m_afStatLineAnim[i]);
                if (i == 0 && !m_bIsBossLevel)
                {
                    // A normal level's first line reads "collected/total". Other lines show "+n",
                    // or nothing while n is 0.
                    m_astrStatValue[i] = string.Format("{0}/{1}", m_aiStatValue[i] , m_iTotalLevelAcorns);
                }
                else if (m_aiStatValue[i] == 0)
                {
                    m_astrStatValue[i] = "";
                }
                else
                {
                    m_astrStatValue[i] = string.Format("+{0}" , m_aiStatValue[i]);
                }

				if(m_afStatLineBounce[i] > 0.5f)
				{
					// spawn celebration particles
					if(bParticles == true && GetState() == EUIScreenState.Active)
					{
						SVector2D vPos = new SVector2D(0.5f*(fLeft + fRight),fY);
						m_pScoreParticles.SetPosition(vPos);
						m_pScoreParticles.Trigger();
					}
				}

				// The font grows by up to 16 px, peaking at bounce 0.5.
				float fPointUp = 16.0f *(CMath.Sin(m_afStatLineBounce[i] * CMath.Pi()));

				m_pMainFont.RenderString(m_astrStatName[i], fLeft + fLineOffset, fY, m_pUI.GetFontSize(EUIFontSize.Normal), (int)CFont.ERenderFlags.Left, ref vColourNorm, float.MaxValue);

				if(m_abStatValueChanged[i] == true)
				{
					m_pMainFont.RenderString(m_astrStatValue[i], fRight + fLineOffset, fY, (fPointUp + m_pUI.GetFontSize(EUIFontSize.Normal)), (int)CFont.ERenderFlags.Right, ref vColourHi, float.MaxValue);
				}
				else
				{
					m_pMainFont.RenderString(m_astrStatValue[i], fRight + fLineOffset,fY, (fPointUp + m_pUI.GetFontSize(EUIFontSize.Normal)), (int)CFont.ERenderFlags.Right, ref vColourNorm, float.MaxValue);
				}
				fY += fLineDist;
			}

		}
		void RenderTotalAcorns(float fLeft, float fRight)
		{
			string strOut = "";
            strOut = string.Format(CLocaliser.GetString("UI_PROGRESS_ACORNS"), m_iTotalAcornsToDisplay);

			SVector vColourNorm = m_pUI.GetColour(EUIColour.PlainText);
            SVector vColourHi = m_pUI.GetColour(EUIColour.TitleText);

			float	fCenter			= (fLeft + fRight) * 0.5f;
			float	fFontSize		= m_pUI.GetFontSize(EUIFontSize.Larger);
			// Space reserved for the big acorn icon to the left of the count text.
			float	fAcornXTarg     = 56.0f;
			float   fTotalStringLength = m_pMainFont.GetStringLength(strOut, fFontSize) + fAcornXTarg;
			// The total slides up by 200 px with the transition.
			float	fYoffset		= 200.0f * TransitionAnim(0,1,0.0f,false);

            // The icon and right-aligned text together form a block centred on the panel. As the
            // counter gains digits, both ease 5% per frame toward their new positions.
            float fDestAcornX = fCenter - ((fTotalStringLength - fAcornXTarg) * 0.5f);
			if(m_fAcornX < 0)
			{
				m_fAcornX = fDestAcornX;
			}
			else
			{
				m_fAcornX = CMath.Lerp(m_fAcornX,fDestAcornX,0.05f);
			}
			float fDestAcornCountX = fCenter + fTotalStringLength * 0.5f;
			if(m_fAcornCountX < 0)
			{
				m_fAcornCountX = fDestAcornCountX;
			}
			else
			{
				m_fAcornCountX = CMath.Lerp(m_fAcornCountX,fDestAcornCountX,0.05f);
			}
			
			m_pMainFont.RenderString(strOut, m_fAcornCountX, 75.0f + m_fYOffset - fYoffset, fFontSize, (int)CFont.ERenderFlags.Right, ref vColourHi, float.MaxValue);

			CXForm2D	xForm	= new CXForm2D();
			xForm.Set(0.0f,1.0f,1.0f,m_fAcornX,75.0f + m_fYOffset - fYoffset,0.0f,null);
			CRenderBuffer	pBuff = CRender.Get2DRenderBuffer();
			pBuff.DrawSprite(xForm,m_pUI.GetIcon((int)EUIIcon.BigAcorn),uint.MaxValue,0.0f);

			// percentage under the acorns
			if(m_pUI.ProgressTreeFromFE() == true)
			{
				// Percentage of all acorns collected, shown only in the front-end.
				float fPercentDone = 100.0f * ((float)m_iTotalAcornsToDisplay/(float)m_iMaxAcorns);

				string strPercOut = "";

				strPercOut = string.Format(CLocaliser.GetString("UI_PROGRESS_PERCENTAGE"),fPercentDone);

				m_pMainFont.RenderString(strPercOut,fCenter,125.0f + m_fYOffset - fYoffset,m_pUI.GetFontSize(EUIFontSize.Normal),(int)CFont.ERenderFlags.HCenter,ref vColourNorm,float.MaxValue);
			}
		}
		// ------------------------
		// Score acorns
		// ------------------------
		private void		ResetAcorns()
		{
			// Marks every pool slot free.
			for(int i = 0; i < MAX_PROGRESSTREE_ACORNS;++i)
			{
				m_aAcorns[i].m_bActive	= false;
			}
		}
		/// <summary>
		/// Uses the first free slot and returns without spawning when the pool is full.
		/// </summary>
		private void		SpawnAcorn()
		{
			for(int i = 0; i < MAX_PROGRESSTREE_ACORNS;++i)
			{
				if(m_aAcorns[i].m_bActive == false)
				{
					CProgressTreeAcorn	pAcorn	= m_aAcorns[i];
					pAcorn.m_bActive	= true;
					pAcorn.m_bBounced	= false;
					// Random spin between -180 and 180, sideways speed between -225 and 225, start
					// within 62.5 of the tree centre and 720 above the fill level, scale 0.35 to
					// 0.6.
					pAcorn.m_fAngle		= CMath.RandomFloat() * 360.0f;
					pAcorn.m_fRotVel	= (CMath.RandomFloat() * 360.0f) - 180.0f;
					pAcorn.m_vVel		= new SVector2D(CMath.RandomFloat() * 450.0f - 225.0f,0.0f);
					pAcorn.m_vPos		= new SVector2D((CMath.RandomFloat() -0.5f) * 125.0f,m_fAcornLevel + 720.0f);
					pAcorn.m_fScale		= 0.35f + (CMath.RandomFloat() * 0.25f);
					return;
				}
			}
		}
		private void		UpdateAndRenderAcorns(float fTimeStep)
		{
			// Same ground-line conversion as RenderScene, so acorn positions are tree-relative
			// world units.
			float			fView		= m_fScroll * m_fScrollDist + CRender.Get2DBottomY();
			SVector2D vOffset		= new SVector2D(m_fTreeX,fView);
			float			fGravity	= 1000.0f;

			CRenderBuffer	pBuff		= CRender.Get2DRenderBuffer();
			CXForm2D		xForm		= new CXForm2D();

			float			fFade		= GetFadeValue();
			// All channels, alpha included, scale with the screen fade.
			uint			uiCol		= CRender.RGBA(fFade,fFade,fFade,fFade);

			for(int i = 0; i < MAX_PROGRESSTREE_ACORNS;++i)
			{
				if(m_aAcorns[i].m_bActive == true)
				{
					CProgressTreeAcorn	pAcorn	= m_aAcorns[i];
					// Position is advanced with the old velocity, then gravity of 1000 per second
					// squared is applied.
					pAcorn.m_vPos			=	pAcorn.m_vPos + pAcorn.m_vVel*fTimeStep; 
					pAcorn.m_vVel.fY		-=	fGravity*fTimeStep;

					// Landing and wall checks only run while the acorn is falling.
					if(pAcorn.m_vVel.fY < 0.0f)
					{

						if(pAcorn.m_bBounced == false)
						{
							// The first drop below the fill top counts as a landing. It reverses
							// and damps speed and spin to 35% and adds one to the displayed total,
							// which raises the fill on the next RenderScene.
							if(pAcorn.m_vPos.fY < m_fAcornBase + m_fAcornLevel)
							{
								// bounce
								pAcorn.m_vVel			= -pAcorn.m_vVel * 0.35f;
								pAcorn.m_fRotVel		= -pAcorn.m_fRotVel * 0.35f;
								pAcorn.m_bBounced		= true;
								++m_iTotalAcornsToDisplay;
								float	fVol			= 0.75f;
                                float fPitch = 4.0f + (2.0f * CMath.RandomFloat());
								CGameSounds.Play(EGameSound.Land,fVol,fPitch);
							}
						}
						else if(pAcorn.m_vPos.fY < m_fAcornBase + m_fAcornLevel - 50)
						{
							pAcorn.m_bActive = false;
						}

						// sides
						float	fHalfWidth	= 145.0f;

						// Walls at ±145 units clamp the acorn and reflect its sideways speed.
						if(pAcorn.m_vPos.fX < -fHalfWidth)
						{
							pAcorn.m_vPos.fX = -fHalfWidth;
							pAcorn.m_vVel.fX = -pAcorn.m_vVel.fX;
						}
						if(pAcorn.m_vPos.fX > fHalfWidth)
						{
							pAcorn.m_vPos.fX = fHalfWidth;
							pAcorn.m_vVel.fX = -pAcorn.m_vVel.fX;
						}


					}

					// X is offset by the tree position, and Y is flipped to screen space.
					xForm.Set(pAcorn.m_fAngle,pAcorn.m_fScale,pAcorn.m_fScale,pAcorn.m_vPos.fX + vOffset.fX,vOffset.fY - pAcorn.m_vPos.fY,0.0f,null);
					pBuff.DrawSprite(xForm,m_pUI.GetIcon((int)EUIIcon.TreeAcorn),uiCol,19.0f);
				}

			}
		}

		// --------------------------
		//
		// Tree sprite definition.
		//
		// --------------------------
		SSpriteFrame[]					g_aTreeFrames = new SSpriteFrame[]{ 
								new SSpriteFrame(0,494,512,76,256,76 ),			// canopy
								new SSpriteFrame(75,289,362,205,181,205 ),
								new SSpriteFrame(75,75,45,160,181,160),	
								new SSpriteFrame(400,75,41,160,-144,160),			
								new SSpriteFrame(98,590,312,128,158,128),		// acorns L/B
								new SSpriteFrame(80,735,352,16,176,8),			// cap
								new SSpriteFrame(98,762,312,60,158,30),		// stick	
								new SSpriteFrame(0,0,40,488,21,244),		// lvl 1		
								new SSpriteFrame(42,0,26,72,13,36),			// lvl 2
								new SSpriteFrame(144,888,136,134,50,126),		// bush1
								new SSpriteFrame(8,888,132,134,90,126),			// bush2
								new SSpriteFrame(280,970,52,50,19,46),			// bush3
								new SSpriteFrame(336,970,52,50,19,46),			// bush4								

		};


		//
		// Local Data
		//
		CButtonState           m_xOKButton;
        CButtonState           m_xExitButton;
        /// <summary>
        /// Copy with blending off, used only by trunk frame 4.
        /// </summary>
        CMaterial			m_TreeMtlOpaque;
        CMaterial			m_TreeMtlAlpha;
		CSpriteSet			m_aTreeSprites;

		CMaterial			m_xBackgroundMaterial;
		CSpriteDef			m_xBackgroundSprite;

		/// <summary>
		/// Scroll as a 0..1 fraction of m_fScrollDist.
		/// </summary>
		float				m_fScroll;

		float				m_fTreeHeight;
		float				m_fAcornBase;
		/// <summary>
		/// Fill height as drawn, which eases up during ScrollToTop; the target holds the full
		/// value.
		/// </summary>
		float				m_fAcornLevel;
		float				m_fTargetAcornLevel;
		float				m_fMaxAcornLevel;
		float				m_fScrollDist;
		float				m_fTreeX;
		bool				m_bResetSeasonalFX;

		EProgTreeState		m_eState;
		/// <summary>
		/// Reused by each state as its own countdown from 1.
		/// </summary>
		float				m_fStateTimer;
		int					m_iTotalStatLines;
		int					m_iCurrentStatLine;
		CTouchScroller		m_xTreeScroller;

		int					m_iMaxAcorns;	// maximum acorns on tree
		/// <summary>
		/// Rises by one per landed acorn in post-level mode.
		/// </summary>
		int					m_iTotalAcornsToDisplay;
		int					m_iTotalLevelAcorns;

		string[]			m_astrStatName;
		string[]			m_astrStatValue;
		/// <summary>
		/// Per-line slide amount: 1 is off to the right, 0 is in place.
		/// </summary>
		float[]				m_afStatLineAnim;
		/// <summary>
		/// Per-line pop from 1 down to 0 that drives font size and particles.
		/// </summary>
		float[]				m_afStatLineBounce;
		int[]				m_aiStatValue;
		int[]				m_aiStatValueTarget;
		/// <summary>
		/// Lines whose value counts up on this visit.
		/// </summary>
		bool[]				m_abStatValueChanged;


		/// <summary>
		/// -1 until the first RenderTotalAcorns call.
		/// </summary>
		float				m_fAcornX;
		float				m_fAcornCountX;

		float				m_fAnimTimer;
		/// <summary>
		/// Tick pitch, scaled by 1.02 on each increment.
		/// </summary>
		float				m_fSoundPitch;
		float				m_fTextAnimDist;

		CProgressTreeAcorn[]	m_aAcorns;
		CProgressTreeThreshold[] m_aThresholds;
		int						m_iNumThresholds;

		bool					m_bIsBossLevel;

		/// <summary>
		/// Level that Exit stores as current.
		/// </summary>
		int						m_iNextLevel;
		CParticleEmitter		m_pScoreParticles;

        /// <summary>
        /// Vertical offset applied to all stat and total text.
        /// </summary>
        float m_fYOffset;
	}
}
