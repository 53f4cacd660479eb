/*
 * Runs the chapter and level selection screen. Each frame it draws the arrow, bumper and button
 * prompts and handles arrow, bumper and keyboard input. It also draws a grid of four season rows
 * by five stages for every chapter lying within one unit of the scrolled position. It relies on
 * Enter having run first: Enter resets the buttons, picks the starting chapter and level from the
 * game data, and builds the per-chapter info strings that the grid header reads. The selection is
 * held both in iCurrentLevel and in the game data's current level, and ChangeLevelSelection keeps
 * the two together. A chapter change sets m_iTargetChapter at once while m_fCurrentChapter scrolls
 * toward it, which slides the grids sideways.
 */
using Microsoft.Xna.Framework;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
	public class CLevelSelectScreen : CUIScreen
	{
		/// <summary>
		/// Seconds the selected level's name stays in the grid header after a selection change,
		/// before the chapter info string replaces it.
		/// </summary>
		public const float LEVEL_NAME_TIME = 3.0f;

		CButtonState m_xContinueButton;
		CButtonState m_xBackButton;
		CButtonState m_xLeftArrow;
		CButtonState m_xRightArrow;
		CSpriteSheet m_xButtonSprites;

		/// <summary>
		/// Chapter chosen with the arrows or bumpers, kept in the range 0 to 3 by the arrow and key
		/// checks.
		/// </summary>
		int m_iTargetChapter;
		/// <summary>
		/// Scroll position that eases toward m_iTargetChapter. Its fractional part decides which
		/// grids are drawn and how far each one is slid.
		/// </summary>
		float m_fCurrentChapter;
		/// <summary>
		/// Wraps within [0, 1) and drives the pulse rings around recently unlocked levels.
		/// </summary>
		float m_fPulseTimer;
		/// <summary>
		/// Counts down to zero. While it is above zero the header shows the current level's name
		/// instead of the chapter info.
		/// </summary>
		float m_fLevelNameTimer;

		/// <summary>
		/// One string per chapter, built by CreateChapterInfoStrings when the screen is entered.
		/// </summary>
		string[] m_aszChapterInfoString;

		float m_fXOffset;
		float m_fYOffset;

		/// <summary>
		/// Selected level index, mirrored in the game data by ChangeLevelSelection.
		/// </summary>
		int iCurrentLevel;
		/// <summary>
		/// Screen position of the selected cell, saved while drawing it. Keyboard navigation steps
		/// from this point to the neighbouring cell.
		/// </summary>
		float fCurrX;
		float fCurrY;

		public CLevelSelectScreen( CUI pUI ) : base(pUI)
		{
			m_xContinueButton	= new CButtonState();
			m_xBackButton		= new CButtonState();
			m_xLeftArrow		= new CButtonState();
			m_xRightArrow		= new CButtonState();

			// Load in the UI art.

			CMaterial pButtonsMaterial		= pUI.GetMaterial( EUITexture.LevelSelectButtons );

			m_xButtonSprites = new CSpriteSheet();
			m_xButtonSprites.Init( pButtonsMaterial, 3, 128, 80, 64, 40 );

			m_aszChapterInfoString = new string[4];

			// Works out to a tenth of the bottom coordinate. For example, a bottom of 720 gives
			// 72, then 52 after the next line.
			m_fYOffset = (CRender.Get2DBottomY() - CRender.Get2DBottomY() * 0.8f)/2.0f;		// Hack city to lift it up in Chinese.
			m_fYOffset -= 20.0f;															// More hack city for the new chapter icon.
			m_fXOffset = (CRender.Get2DRightX() - CRender.Get2DRightX() * 0.8f)/2.0f;		// Help ameliorate horizontal differences in controller input.
		}

		public override bool ShowBuyIcon()
		{
			return true;
		}

		public override void Enter()
		{
			m_xContinueButton.Reset();
			m_xBackButton.Reset();
			m_xLeftArrow.Reset();
			m_xRightArrow.Reset();

			// The starting chapter comes from the current level unless a target level overrides it
			// below.
			m_iTargetChapter		= m_pUI.GetGameData().GetCurrentChapter();
			m_fCurrentChapter		= m_iTargetChapter;

			// Check for a target level.
			CGameData pGameData		= m_pUI.GetGameData();

			int iTargetLevel		= pGameData.GetTargetLevel();
			// The current level is switched to the target so its chapter can be read. If the
			// target level does not exist, the old level is restored, but the chapter is still
			// taken from the target.
			if ( iTargetLevel >= 0 )
			{
				int iOldLevel = pGameData.GetCurrentLevel();
				pGameData.SetCurrentLevel( iTargetLevel );
				m_iTargetChapter = pGameData.GetCurrentChapter();
				if ( !pGameData.LevelExists( iTargetLevel ) )
				{
					pGameData.SetCurrentLevel( iOldLevel );
				}
			}

			iCurrentLevel			= pGameData.GetCurrentLevel();

			m_fPulseTimer			= 0.0f;
			// Starts with the level name showing in the header.
			m_fLevelNameTimer		= LEVEL_NAME_TIME;

			CreateChapterInfoStrings();

			m_pUI.DisableButtonMaps();
		}

		public override void Exit()
		{
		}

		public override void UpdateAndRender( float fTimeStep )
		{
			CRenderBuffer pRenderBuffer = CRender.Get2DRenderBuffer();
			SVector vTextColour = m_pUI.GetColour( EUIColour.PlainText );

			// Wraps around every second. For example, 0.95 plus a 0.1 step gives 0.05.
			m_fPulseTimer			= CMath.FMod( m_fPulseTimer + fTimeStep, 1.0f );
			m_fLevelNameTimer		= CMath.Max( 0.0f, m_fLevelNameTimer - fTimeStep );

			// Offsets due to animation transition.

			float fCentreX	= CRender.Get2DCentreX();

			// Move the season icon.

			float fYD;
			float fIconOffsetY = 230.0f;
			float fArrowOffsetX = 355.0f;
			float fBottomY	= CRender.Get2DBottomY();
			// Slides the arrows and bumper icons upward by up to 230 units as the transition value
			// grows.
			float fAnim		= TransitionAnim( 0, 1, 0.0f, false );
			float fYOffset	= -fIconOffsetY * fAnim;

			// Left/right buttons.

			bool bClickedLeftArrow	= m_pUI.ArrowButton( m_xLeftArrow, CRender.Get2DCentreX() - fArrowOffsetX, 72.0f + m_fYOffset + fYOffset, true, m_iTargetChapter <= 0, (int)EUIIcon.Arrow );
			// The left arrow is disabled at chapter 0 and the right arrow at chapter 3.
			bool bClickedRightArrow = m_pUI.ArrowButton( m_xRightArrow, CRender.Get2DCentreX() + fArrowOffsetX, 72.0f + m_fYOffset + fYOffset, false, m_iTargetChapter >= 3, (int)EUIIcon.Arrow );

			// Up / down / back icons.

			CXForm2D pXFormCtrlIcon = CXForm2D.GetTempInstance();
			float fScale			= 0.4f;
			pXFormCtrlIcon.Set( 0.0f, fScale, fScale, CRender.Get2DCentreX() - 420.0f, 110.0f + m_fYOffset + fYOffset, 0.0f );
			pRenderBuffer.DrawSprite( pXFormCtrlIcon, m_pUI.GetIcon( (int)EUIIcon.XboxBumperL ), uint.MaxValue, 0.0f );
			pXFormCtrlIcon.Set( 0.0f, fScale, fScale, CRender.Get2DCentreX() + 420.0f, 110.0f + m_fYOffset + fYOffset, 0.0f );
			pRenderBuffer.DrawSprite( pXFormCtrlIcon, m_pUI.GetIcon( (int)EUIIcon.XboxBumperR ), uint.MaxValue, 0.0f );

			// Allow keyboard controls.

			if ( m_iTargetChapter > 0 && CInput.KeyPressed( EKeys.ActionLBumper ) )
			{
				bClickedLeftArrow = true;
			}
			if ( ( m_iTargetChapter < 3 ) && CInput.KeyPressed( EKeys.ActionRBumper ) )
			{
				bClickedRightArrow = true;
			}

			// Ok / back icons.

			float fIconX	= CRender.Get2DRightX() - m_fXOffset - 25.0f;
			float fIconY	= CRender.Get2DBottomY() - m_fYOffset - 95.0f;
			fScale			= 0.5f;
			pXFormCtrlIcon.Set( 0.0f, fScale, fScale, fIconX, fIconY, 0.0f );
			pRenderBuffer.DrawSprite( pXFormCtrlIcon, m_pUI.GetIcon( (int)EUIIcon.XboxButtonA ), uint.MaxValue, 0.0f );
			pXFormCtrlIcon.Set( 0.0f, fScale, fScale, fIconX, fIconY + 52.5f, 0.0f );
			pRenderBuffer.DrawSprite( pXFormCtrlIcon, m_pUI.GetIcon( (int)EUIIcon.XboxButtonB ), uint.MaxValue, 0.0f );
			m_pMainFont.RenderString( CLocaliser.GetString( "UI_GENERAL_OK" ), fIconX - 30.0f, fIconY, m_pUI.GetFontSize( EUIFontSize.Small ), (int)CFont.ERenderFlags.Right | (int)CFont.ERenderFlags.Top, ref vTextColour );
			m_pMainFont.RenderString( CLocaliser.GetString( "UI_GENERAL_BACK" ), fIconX - 30.0f, fIconY + 52.5f, m_pUI.GetFontSize( EUIFontSize.Small ), (int)CFont.ERenderFlags.Right | (int)CFont.ERenderFlags.Top, ref vTextColour );

			// Left takes priority over right when both fire in the same frame. Zeroing the name
			// timer shows the chapter info, unless ChangeLevelSelection restarts the timer below.
			if ( bClickedLeftArrow )
			{
				if ( m_iTargetChapter > 0 )
				{
					m_iTargetChapter--;
					m_fLevelNameTimer = 0.0f;

					// Nothing is selected if the new chapter's first level is locked. The old
					// selection stays and only the view scrolls.
					if ( m_pUI.GetGameData().LevelUnlocked( m_pUI.GetGameData().LevelFromChapterSeasonStage( m_iTargetChapter, 0, 0 ) ) )
					{
						// Keeps the current level if it already belongs to the new chapter.
						// Otherwise the first stage of the first season is selected.
						if ( m_pUI.GetGameData().GetChapter( m_pUI.GetGameData().GetCurrentLevel() ) == m_iTargetChapter )
						{
							iCurrentLevel = m_pUI.GetGameData().GetCurrentLevel();
						}
						else
						{
							// Select first level.
							iCurrentLevel = m_pUI.GetGameData().LevelFromChapterSeasonStage( m_iTargetChapter, 0, 0 );
						}
						ChangeLevelSelection( iCurrentLevel );
					}
				}
			}
			else if ( bClickedRightArrow )
			{
				// Only the full version may move right. Otherwise the Buy screen is pushed instead
				// of changing chapter.
				if ( m_pUI.GetGameData().IsFullVersion() )
				{
					if ( m_iTargetChapter < 3 )
					{
						m_iTargetChapter++;
						m_fLevelNameTimer = 0.0f;

						if ( m_pUI.GetGameData().LevelUnlocked( m_pUI.GetGameData().LevelFromChapterSeasonStage( m_iTargetChapter, 0, 0 ) ) )
						{
							if ( m_pUI.GetGameData().GetChapter( m_pUI.GetGameData().GetCurrentLevel() ) == m_iTargetChapter )
							{
								iCurrentLevel = m_pUI.GetGameData().GetCurrentLevel();
							}
							else
							{
								// Select first level.
								iCurrentLevel = m_pUI.GetGameData().LevelFromChapterSeasonStage( m_iTargetChapter, 0, 0 );
							}
							ChangeLevelSelection( iCurrentLevel );
						}
					}
				}
				else
				{
					m_pUI.ActivateScreen( EUIScreen.Buy, EUIActivateType.PushScreen );
				}
			}

			// Update season offset.

			if ( GetFadeValue() >= 1.0f )
			{
				float fDest = m_iTargetChapter;
				float fSpeed = 1.5f;

				if ( m_fCurrentChapter > fDest )
				{
					m_fCurrentChapter = CMath.Max( fDest, m_fCurrentChapter - (fTimeStep * fSpeed) );
				}
				if ( m_fCurrentChapter < fDest )
				{
					m_fCurrentChapter = CMath.Min( fDest, m_fCurrentChapter + (fTimeStep * fSpeed) );
				}
			}

			// Flip back to dest.

			fYOffset	= fIconOffsetY * TransitionAnim( 0, 1, 0.0f, false, out fYD );		// Lower offset.

			// Render the level grids.

			bool bStartLevelEarly	= CInput.KeyPressed( EKeys.ActionA );
			bool bBackToMap			= CInput.KeyPressed( EKeys.ActionB );

			// Draws each chapter whose offset lies strictly between -1 and 1. For example, a
			// scroll position of 1.3 draws chapter 1 at offset 0.3 and chapter 2 at offset -0.7.
			for ( int i = 0; i < 4; i++ )
			{
				float fOffset = m_fCurrentChapter - i;

				if ( fOffset > -1.0f && fOffset < 1.0f )
				{
					bStartLevelEarly	|= UpdateAndRenderSeasonGrid( i, fOffset, CanAcceptInput() );
				}
			}

			bool bIAPButtonPressed		= m_pUI.IAPButtonPressed();
			bool bBuyButtonPressed		= m_pUI.BuyButtonPressed();

			// Only one action is taken per frame, in this priority: shop, buy, start level, back.
			if ( bIAPButtonPressed )
			{
				m_pUI.ActivateScreen( EUIScreen.Shop, EUIActivateType.PushScreen );
			}
			else if ( bBuyButtonPressed )
			{
				m_pUI.ActivateScreen( EUIScreen.Buy, EUIActivateType.PushScreen );
			}
			else if ( bStartLevelEarly )
			{
				// The exit code is set before exiting so the start-level request goes out with the
				// exit, and the recently unlocked markers are cleared once the level is launched.
				m_pUI.SetExitCode( EUIExitCode.StartLevel );
				m_pUI.ActivateScreen( EUIScreen.None, EUIActivateType.Exit );
				m_pUI.GetGameData().ClearRecentlyUnlockedLevels();
			}
			else if ( bBackToMap )
			{
				m_pUI.ActivateScreen( EUIScreen.None, EUIActivateType.PopScreen );
			}
		}

		#region HELPERS

		/// <summary>
		/// Draws one chapter's header and grid at the given scroll offset and handles picking a
		/// cell. Returns true when the already-selected, unlocked level is picked again, either by
		/// tap or by keyboard.
		/// </summary>
		bool UpdateAndRenderSeasonGrid( int iChapter, float fOffset, bool bAcceptInput )
		{
			string[] pszSeasonNames =
			{
				CLocaliser.GetString( "YEAR_0" ),
				CLocaliser.GetString( "YEAR_1" ),
				CLocaliser.GetString( "YEAR_2" ),
				CLocaliser.GetString( "YEAR_3" ),
				CLocaliser.GetString( "YEAR_4" ),
			};

			CGameData pGameData = m_pUI.GetGameData();
			bool bStartLevel = false;

			SVector vTitleColour	= m_pUI.GetColour( EUIColour.TitleText );
			SVector vTextColour		= m_pUI.GetColour( EUIColour.PlainText );

			CRenderBuffer pRenderBuffer = CRender.Get2DRenderBuffer();

			uint uCellColour = uint.MaxValue;

			bool bNewChapter		= iChapter >= 4 && !m_pUI.GetGameData().LevelUnlocked( iChapter * 20 );

			// Only the grid nearest the centre draws the header. An offset of exactly -0.5 is
			// excluded and 0.5 is included, so only one grid qualifies at a time.
			if ( fOffset > -0.5f && fOffset <= 0.5f )
			{
				// Draw season name.

				int iTotalAcorns		= m_pUI.GetGameData().GetTotalCollectedAcorns( iChapter );
				int iMaxAcorns			= m_pUI.GetGameData().GetMaxAcorns( iChapter );

				float fTitleOffsetX		= 155.0f * 2.0f;
				float fOffsetY			= 230.0f;

				float fCX				= CRender.Get2DCentreX();
				float fLX				= CRender.Get2DLeftX();
				float fRX				= CRender.Get2DRightX();

				float fAnim				= TransitionAnim( 0, 1, 0.0f, false );
				float fYOffset			= -fOffsetY * fAnim;

				if ( bNewChapter )
				{
					m_pTitleFont.RenderString( CLocaliser.GetString( "UI_LEVEL_CONSTRUCTION_TITLE" ), fCX, 78 + m_fYOffset + fYOffset, m_pUI.GetFontSize( EUIFontSize.Large ), (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.Top, ref vTextColour );
				}
				else
				{
					m_pTitleFont.RenderString( pszSeasonNames[iChapter], fCX - fTitleOffsetX, 78 + m_fYOffset + fYOffset, m_pUI.GetFontSize( EUIFontSize.Large ), (int)CFont.ERenderFlags.Left | (int)CFont.ERenderFlags.Top, ref vTextColour );
				}

				// Draw info.

				if ( m_fLevelNameTimer > 0.0f )
				{
					string szText = "";
					int iLevel = pGameData.GetCurrentLevel();
					int iC = pGameData.GetChapter( iLevel );
					int iSe = pGameData.GetSeason( iLevel );
					int iSt = pGameData.GetStage( iLevel );

					// Indices are shown one-based. For example, chapter 0, season 2, stage 4 reads
					// as "1.3.5: name".
					szText = string.Format( "{0}.{1}.{2}: {3}", iC + 1, iSe + 1, iSt + 1, pGameData.GetCurrentLevelName() );

					m_pMainFont.RenderString( szText, fCX, 145 + m_fYOffset + fYOffset, m_pUI.GetFontSize( EUIFontSize.Normal ), (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.Top, ref vTextColour );
				}
				else
				{
					m_pMainFont.RenderString( m_aszChapterInfoString[iChapter], fCX, 145 + m_fYOffset + fYOffset, m_pUI.GetFontSize( EUIFontSize.Normal ), (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.Top, ref vTitleColour );
				}

				if ( !bNewChapter )
				{
					string szAcornCount1 = "";
					string szAcornCount2 = "";

					szAcornCount1 = string.Format( "{0}", iTotalAcorns );
					szAcornCount2 = string.Format( "/{0}", iMaxAcorns );

					// The "/max" part is right-aligned at fX. The collected count is right-aligned
					// so it ends where "/max" begins, and the acorn icon sits 30 units left of
					// both.
					float fLen1 = m_pMainFont.GetStringLength( szAcornCount1, m_pUI.GetFontSize(EUIFontSize.Larger) );
					float fLen2 = m_pMainFont.GetStringLength( szAcornCount2, m_pUI.GetFontSize(EUIFontSize.Normal) );

					float fX = fCX + fTitleOffsetX;
					m_pMainFont.RenderString( szAcornCount1, fX - fLen2, 79 + m_fYOffset + fYOffset, m_pUI.GetFontSize( EUIFontSize.Larger ), (int)CFont.ERenderFlags.Right | (int)CFont.ERenderFlags.Top, ref vTitleColour );
					m_pMainFont.RenderString( szAcornCount2, fX, 85 + m_fYOffset + fYOffset, m_pUI.GetFontSize( EUIFontSize.Normal ), (int)CFont.ERenderFlags.Right | (int)CFont.ERenderFlags.Top, ref vTitleColour );

					CXForm2D pXForm = new CXForm2D();
					pXForm.Set( 0, 1.0f, 1.0f, fX - fLen2 - fLen1 - 30.0f, 78f + m_fYOffset + fYOffset, 0.0f );
					pRenderBuffer.DrawSprite( pXForm, m_pUI.GetIcon( (int)EUIIcon.SmallAcorn ), vTextColour.ToARGB(), 0 );

				}
			}

			// Calculate show/hide offset.

			float fOffs				= fOffset > 0.0f ? CMath.SmoothStep(fOffset) : -CMath.SmoothStep(-fOffset);
			float fOffsetX			= -fOffs * CRender.Get2DRightX();

			// Columns are 133 apart, so the five cells sit 199.5 and 66.5 left of centre, and
			// 66.5, 199.5 and 332.5 right of centre.
			float fGridLeftX		= fOffsetX + CRender.Get2DCentreX() - 133*1.5f;
			float fBottomY			= CRender.Get2DMiddleY() - 0.0f - 72 * 1.5f;

			float fTextX			= CRender.Get2DCentreX() - 133*2.5f;

			string[] aszSeasonNames =
			{
				CLocaliser.GetString( "SEASON_0" ),
				CLocaliser.GetString( "SEASON_1" ),
				CLocaliser.GetString( "SEASON_2" ),
				CLocaliser.GetString( "SEASON_3" ),
			};
			
			// Draw each row.

			STouch sTouch = CInput.GetTouch(0);
			// Touch input counts only on a tap. Keyboard navigation below can turn input back on.
			if ( !sTouch.bTap )
			{
				bAcceptInput = false;	// Disable spurious level selection if the buttons are clicked.
			}

			if ( bNewChapter )
			{
				float fCX = CRender.Get2DCentreX();
				float fY = CRender.Get2DMiddleY() - 20.0f;
				fY += m_fYOffset;

				float fAlpha = 0.0f;
				TransitionAnim( 0, 1, 0.0f, true, out fAlpha );
				vTitleColour.fW = fAlpha;
				vTextColour.fW = fAlpha;

				m_pUI.GetFont().RenderString( CLocaliser.GetString( "UI_LEVEL_CONSTRUCTION_1" ), fOffsetX + fCX, fY - 24.0f, 50.0f, (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.Top, ref vTitleColour );
				m_pUI.GetFont().RenderString( CLocaliser.GetString( "UI_LEVEL_CONSTRUCTION_2" ), fOffsetX + fCX, fY + 24.0f, 35.0f, (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.Top, ref vTextColour );
			}
			else
			{
				for ( int j = 0; j < 4; j++ )
				{
					float fY = fBottomY + m_fYOffset + j * 72;
	
					float fAlpha = 0.0f;
					// Each row gets its own fade alpha from the transition.
					TransitionAnim( j, 4, 0.7f, true, out fAlpha );
					vTitleColour.fW = fAlpha;

					m_pUI.GetFont().RenderString( aszSeasonNames[j], fOffsetX + fTextX - 64, fY, 30.0f, (int)CFont.ERenderFlags.Left | (int)CFont.ERenderFlags.Top, ref vTitleColour );
	
					for ( int k = 0; k < 5; k++ )
					{
						CXForm2D pXForm = new CXForm2D();
	
						bool bCurrentLevel			= false;
						float fAnimScale			= 1.0f;
						float fLeftX				= fGridLeftX + k * 133;
						int iIndex					= pGameData.LevelFromChapterSeasonStage( iChapter, j, k );
	
						bool bLevelExists			= pGameData.LevelExists( iIndex );
						bool bLevelUnlocked			= pGameData.LevelUnlocked( iIndex );

						// A level that does not exist is drawn and handled as locked.
						if ( !bLevelExists )
						{
							bLevelUnlocked = false;
						}

						// Sprite cell 2 means locked (drawn at a quarter of the alpha), 1 means
						// unlocked and 0 means selected. The selected cell overrides the other
						// two.
						int iSpriteIndex = 2;
						if ( bLevelUnlocked )
						{
							iSpriteIndex = 1;
						}
						else
						{
							fAnimScale *= 0.25f;
						}
						if ( iIndex == iCurrentLevel )
						{
							bCurrentLevel = true;
							iSpriteIndex = 0;

							fCurrX = fLeftX;
							fCurrY = fY;
						}
	
						vTextColour.fW = fAlpha * fAnimScale;
						vTitleColour.fW = fAlpha * fAnimScale;
						// All four channels equal the alpha, so the cell fades as a whole.
						uCellColour					= CRender.RGBA( fAlpha * fAnimScale, fAlpha * fAnimScale, fAlpha * fAnimScale, fAlpha * fAnimScale );

						pXForm.Set( 0, 1.0f, 1.0f, fLeftX, fY, 0.0f );
						pRenderBuffer.DrawSprite( pXForm, m_xButtonSprites, iSpriteIndex, uCellColour, 9.0f );
	
						// Draws three rings a third of a period apart. Each ring fades from 0.6
						// times alpha to zero while its scale grows with the square of its phase,
						// up to 1.6 wide and 2.1 tall. For example, a timer of 0.8 gives the
						// second ring phase 0.133, brightness 0.52 times alpha and a scale of
						// about 1.011 by 1.02.
						if ( pGameData.LevelRecentlyUnlocked( iIndex ) )
						{
							if ( bLevelUnlocked )
							{
								// Pulse.
								for ( int i = 0; i < 3; i++ )
								{
									float fPulseTime = m_fPulseTimer;
									fPulseTime += i * 0.3333f;
									fPulseTime = CMath.FMod(fPulseTime, 1.0f);

									float fPulse = fAlpha * (0.6f * (1.0f-fPulseTime));
									fPulseTime *= fPulseTime;

									pXForm.Set( 0, 1.0f + fPulseTime * 0.6f, 1.0f + fPulseTime * 1.1f, fLeftX, fY, 0.0f );
									pRenderBuffer.DrawSprite( pXForm, m_xButtonSprites, 1, CRender.RGBA( fPulse, fPulse, fPulse, 0.0f ), 50.0f );
								}
							}
						}
	
						if ( bLevelExists )
						{
							// Text.
							string szText			= "";
							szText = string.Format( "{0}", k+1 );

							if ( bLevelUnlocked )
							{
								// Stages 1 to 4 show their number. The fifth stage shows an icon
								// instead: the level-construction icon in seasons 0 to 2 and the
								// new-season icon in season 3.
								if ( k < 4 )
								{
									if ( bCurrentLevel )
									{
										m_pUI.GetFont().RenderString( szText, fLeftX + 32, fY + 1, m_pUI.GetFontSize( EUIFontSize.Normal ), (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.Top, ref vTitleColour );
									}
									else
									{
										m_pUI.GetFont().RenderString( szText, fLeftX + 32, fY + 1, m_pUI.GetFontSize( EUIFontSize.Normal ), (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.Top, ref vTextColour );
									}
								}
								else		// Check for new season icon.
								{
									SVector vW = new SVector( fAlpha, fAlpha, fAlpha, fAlpha );
									pXForm.Set( 0, 1.0f, 1.0f, fLeftX + 32, fY + 2, 0.0f );
									bool bIsLevelCon = j < 3;
									pRenderBuffer.DrawSprite( pXForm, m_pUI.GetIcon( bIsLevelCon ? (int)EUIIcon.LevelConstructionSmall : (int)EUIIcon.NewSeasonSmall ), vW.ToARGB(), -50.0f );
								}
								

								// Draw result icons.

								SVector vColour				= new SVector( 1.0f, 1.0f, 1.0f, fAlpha );
								CXForm2D pIcon				= new CXForm2D();
								float fIconTop				= fY + 3.0f;
								float fIconX				= fLeftX - 30.0f;
								float fIconOffs				= 15.0f;
	
								// Result icons are packed left to right, 15 units apart, starting
								// 30 left of the cell, and only the earned ones are drawn.
								if ( pGameData.LevelCleared( iIndex ) )
								{
									pIcon.Set( 0, fAlpha, fAlpha, fIconX, fIconTop, 0.0f );
									pRenderBuffer.DrawSprite( pIcon, m_pUI.GetIcon( (int)EUIIcon.LevelAcornCollected ), vColour.ToARGB(), -50.0f );
									fIconX += fIconOffs;
								}
								if ( pGameData.LevelFruitCleared( iIndex ) )
								{
									pIcon.Set( 0, fAlpha, fAlpha, fIconX, fIconTop, 0.0f );
									pRenderBuffer.DrawSprite( pIcon, m_pUI.GetIcon( (int)EUIIcon.LevelMedal ), vColour.ToARGB(), -50.0f );
									fIconX += fIconOffs;
								}
								if ( pGameData.LevelParred( iIndex ) )
								{
									pIcon.Set( 0, fAlpha, fAlpha, fIconX, fIconTop, 0.0f );
									pRenderBuffer.DrawSprite( pIcon, m_pUI.GetIcon( (int)EUIIcon.LevelTimer ), vColour.ToARGB(), -50.0f );
								}
							}
						}
	
						// Only allow the current chapter to be navigable.
						SVector2D vCursorMove		= new SVector2D();
						bool bKeyboardMove			= false;
						if ( CInput.KeyPressed( EKeys.Up ) )
						{
							bKeyboardMove = true;
							vCursorMove.fY = -1.0f;
						}
						else if ( CInput.KeyPressed( EKeys.Down ) )
						{
							bKeyboardMove = true;
							vCursorMove.fY = +1.0f;
						}
						if ( CInput.KeyPressed( EKeys.Left ) )
						{
							bKeyboardMove = true;
							vCursorMove.fX = -1.0f;
						}
						else if ( CInput.KeyPressed( EKeys.Right ) )
						{
							bKeyboardMove = true;
							vCursorMove.fX = +1.0f;
						}
						if ( bKeyboardMove )
						{
							bAcceptInput = true;
							// The synthetic touch point lands one step from the saved selected
							// cell. A step of 128 against the 133 column spacing falls 5 off the
							// neighbour's centre, and a step of 80 against the 72 row spacing
							// falls 8 off, both inside the 64 by 40 hit box. This runs once for
							// every cell drawn, so each cell tests the same point.
							sTouch.vCurrPos.fX	= fCurrX + (vCursorMove.fX * 128);
							sTouch.vCurrPos.fY	= fCurrY + (vCursorMove.fY *  80);
						}
						if ( bAcceptInput )
						{
							if ( bLevelExists )
							{
								if ( bLevelUnlocked )
								{
									float fSizeX			= 64;
									float fSizeY			= 40;

									// The hit box reaches 64 units either side of the cell
									// position horizontally and 40 vertically. Hitting a different
									// unlocked cell selects it, and hitting the selected cell
									// starts it.
									if ( sTouch.vCurrPos.fX > fLeftX-fSizeX && sTouch.vCurrPos.fX < fLeftX+fSizeX && 
										sTouch.vCurrPos.fY > fY-fSizeY && sTouch.vCurrPos.fY < fY+fSizeY ) 
									{
										if ( iIndex != iCurrentLevel )
										{
											ChangeLevelSelection( iIndex );
										}
										else
										{
											CGameSounds.Play( EGameSound.Select );
											bStartLevel = true;
										}
									}
								}
							}
						}
					}
				}
			}

			return bStartLevel;
		}

		/// <summary>
		/// Updates both copies of the selection, restarts the level-name display and plays the
		/// navigate sound.
		/// </summary>
		void ChangeLevelSelection( int iLevel )
		{
			iCurrentLevel = iLevel;
			m_pUI.GetGameData().SetCurrentLevel( iLevel );
			m_fLevelNameTimer = LEVEL_NAME_TIME;
			CGameSounds.Play( EGameSound.Navigate );
		}

		/// <summary>
		/// Builds a header string for each of the four chapters. An unlocked chapter with a
		/// recorded total clear time shows that time. An unlocked chapter without one shows
		/// unlocked and cleared counts. A locked chapter shows how many more acorns are needed.
		/// </summary>
		void CreateChapterInfoStrings()
		{
			for ( int iCh = 0; iCh < 4; iCh++ )
			{
				CGameData pGameData = m_pUI.GetGameData();

				int iF = pGameData.LevelFromChapterSeasonStage( iCh, 0, 0 );
				if ( pGameData.LevelUnlocked( iF ) )
				{
					float fTotalClearTime = pGameData.GetTotalClearTime( iCh );
					if ( fTotalClearTime > 0.0f )
					{
						// Got a set total time. Display it.
						string szTimeTaken = "";
						CGameData.FormatTime( ref szTimeTaken, fTotalClearTime, true );
						m_aszChapterInfoString[iCh] = string.Format( CLocaliser.GetString( "UI_LEVEL_INFO_1" ), szTimeTaken );
					}
					else
					{
						// Every chapter is counted as 4 seasons by 5 stages, so both counts are
						// shown out of 20.
						int iTotalLevels = 4 * 5;
						int iCompleted = 0;
						int iTotal = 0;
						for ( int iSe = 0; iSe < 4; iSe++ )
						{
							for ( int iSt = 0; iSt < 5; iSt++ )
							{
								iF = pGameData.LevelFromChapterSeasonStage( iCh, iSe, iSt );
								if ( pGameData.LevelCleared( iF ) )
								{
									iCompleted++;
								}
								if ( pGameData.LevelUnlocked( iF ) )
								{
									iTotal++;
								}
							}
						}
						m_aszChapterInfoString[iCh] = string.Format( CLocaliser.GetString( "UI_LEVEL_INFO_2" ), iTotal, iTotalLevels, iCompleted, iTotalLevels );
					}
				}
				else
				{
					// Season locked. Calculate acorns required to unlock.
					if ( iCh >= 4 )
					{
						m_aszChapterInfoString[iCh] = "";
						continue;
					}

					// The target is the previous chapter's unlock threshold, and chapter 0 needs
					// none. For example, a threshold of 50 with 35 acorns collected shows 15.
					int iTargetAcorns		= (iCh == 0) ? 0 : pGameData.GetNextChapterUnlockThreshold( iCh - 1 );
					int iCurrAcorns			= pGameData.GetOverallTotalCollectedAcorns();

					m_aszChapterInfoString[iCh]	= string.Format( CLocaliser.GetString( "UI_LEVEL_INFO_3" ), iTargetAcorns - iCurrAcorns );
				}
			}
		}

		#endregion
	}
}
