/*
 * Shows the end-of-level results. Enter works out the time used and whether the level earned a
 * fruit clear or a par-time finish. Each frame, UpdateAndRender draws the title, time and record
 * lines, three buttons and an optional customization prompt, and turns a press into a UI exit
 * code. A fixed pool of star particles is filled once, on the first frame the fade-in completes,
 * with stars, acorns or fruit depending on the result; after that the particles are moved and
 * drawn every frame, after the rest of the screen.
 */
using System.Text;
using TwoDeeXNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LittleAcornsXNA
{
	public class CResultsScreen : CUIScreen
	{
		/// <summary>
		/// Size of the particle pool; any spawn requests beyond the free slots go unfilled.
		/// </summary>
		public const int MAX_STAR_PARTICLES = 128;

		public CResultsScreen(CUI pUI) : base(pUI)
		{
			m_xContinueButton = new CButtonState();
			m_xReplayButton = new CButtonState();
			m_xExitButton = new CButtonState();

			m_aStars = new CStarParticle[MAX_STAR_PARTICLES];
			for(int i = 0; i < MAX_STAR_PARTICLES; ++i)
			{
				m_aStars[i] = new CStarParticle();
			}
		}

		public override void Enter()
		{
			m_xContinueButton.Reset();
			m_xReplayButton.Reset();
			m_xExitButton.Reset();

			//Initialize results information.
			CLevelData levelData = m_pUI.GetLevelData();
			CGameData gameData = m_pUI.GetGameData();
			int iLevel = gameData.GetCurrentLevel();
			// m_fTimer counts seconds since Enter for the swinging squirrel. m_fTime, set just
			// below, is the time used: a limit of 120 with 30 remaining and 15 added gives 105.
			m_fTimer = 0;
			m_bCustomizationUnlocked = gameData.CustomizationUnlocked();
			//  A higher time value means the player did worse is how this value works.
			m_fTime = gameData.GetLevelTimeLimit(iLevel) - levelData.GetTimer() + levelData.GetAddedTime();
			m_fCustomizationBubbleFade = 0;
			// With no fruit in the level, 0 >= 0 makes this true, so such a level counts as a
			// fruit clear.
			m_bFruitClear = (levelData.GetCollectedFruit() >= levelData.GetTotalFruit());
			m_bSpeedySquirrel = (m_fTime <= gameData.GetLevelInfo(iLevel).fParTime);
			m_bSpawnedStars = false;

			//Timer before we can access the customization page.
			if(m_bFruitClear && m_pUI.GetGameData().ShowCustomizationHintBubble())
			{
				// The bubble alpha is this value times 2, clamped to 1, so the bubble stays fully
				// visible for 4 seconds and then fades out over the last half second.
				m_fCustomizationBubbleFade = 4.5f;
			}

			//Can't clear fruit/speedy in a coop game, so hide that.
			if(CGame.GetInstance().IsCoopGame())
			{
				// Clearing both flags sends the star burst and the main text to the acorn or boss
				// case.
				m_bSpeedySquirrel = m_bFruitClear = false;
			}

			ResetStars();

			m_pUI.SetCurrentButton(m_xContinueButton);
		}

		public override void UpdateAndRender(float fTimeStep)
		{
			//Obtain some resources.
			float x = CRender.Get2DCentreX();
			float y;
			float yOffset;
			float fOffsetRange = 230;
			SVector vBodyColour = m_pUI.GetColour(EUIColour.PlainText);
			SVector vTitleColour = m_pUI.GetColour(EUIColour.TitleText);
			CLevelData levelData = m_pUI.GetLevelData();
			CGameData gameData = m_pUI.GetGameData();
			int iLevel = gameData.GetCurrentLevel();
			m_fTimer += fTimeStep;

			//Do star/confetti spawning.
			if(!m_bSpawnedStars && GetFadeValue() >= 1)
			{
				// A speedy finish wins over a fruit clear: a par-time finish gets 200 star
				// requests even if all the fruit was taken.
				if(m_bSpeedySquirrel)
				{
					CGameSounds.Play(EGameSound.Congrats2);

					//Apple and star.
					SpawnStars(false, false);
				}
				else if(!m_bFruitClear)
				{
					CGameSounds.Play(EGameSound.Congrats0);

					//Just acorns.
					SpawnStars(true, false);
				}
				else
				{
					CGameSounds.Play(EGameSound.Congrats1);
					
					//Fruit.
					SpawnStars(false, true);
				}

				// Set after spawning, so the burst happens once per Enter.
				m_bSpawnedStars = true;
			}

			//Prepare things to display.
			string strMainText = "";
			string strStatus0 = "";
			string strStatus1 = "";
			string strStatusValue = "";
			string strTemp = "";

			//Handle main text.
			if(m_bSpeedySquirrel)
			{
				// Title priority: speedy, then fruit clear, then boss level, then plain acorns.
				strMainText = CLocaliser.GetString("UI_RESULTS_SPEEDY");
			}
			else if(m_bFruitClear)
			{
				strMainText = CLocaliser.GetString("UI_RESULTS_FRUITFINISH");
			}
			else if(gameData.CurrentLevelIsBoss())
			{
				strMainText = CLocaliser.GetString("UI_RESULTS_BOSS");
			}
			else
			{
				strMainText = CLocaliser.GetString("UI_RESULTS_ACORNS");
			}

			//Manage what info is displayed.
			ECustomizeElement newUnlock = gameData.GetCustomizationUnlocked();
			// A newly unlocked customization item replaces the par and best-time lines with the
			// clear time and an unlocked/total count naming the item. In coop with no unlock, all
			// three status strings stay empty.
			if(newUnlock != ECustomizeElement.None)
			{
				CGameData.FormatTime(ref strTemp, m_fTime, true);
				strStatus0 = string.Format(CLocaliser.GetString("UI_RESULTS_CLEARTIME"), strTemp);

				CCustomizeElement unlockElement = CCustomSquirrel.GetElement(newUnlock);
				strStatus1 = CLocaliser.GetString("UI_RESULTS_UNLOCK");
				strStatusValue = string.Format("{0}/{1}: '{2}'", m_pUI.GetGameData().GetNumAccessoriesUnlocked(), m_pUI.GetGameData().GetNumUnlockableAccessories(), unlockElement.strName);
			}
			//Display progression information if this is not a coop game
			else if(!CGame.GetInstance().IsCoopGame()) 
			{
				CGameData.FormatTime(ref strTemp, m_pUI.GetGameData().GetLevelInfo(iLevel).fParTime, true);
				strStatus0 = string.Format(CLocaliser.GetString("UI_RESULTS_SPEEDRUN"), strTemp);

				CGameData.FormatTime(ref strTemp, m_fTime, true);
				strStatus1 = string.Format(CLocaliser.GetString("UI_RESULTS_CLEARTIME"), strTemp);

				// Only one value is shown: a new record wins over a fruit clear, which wins over
				// the stored best time.
				if(levelData.IsTimeRecord())
				{
					strStatusValue = CLocaliser.GetString("UI_RESULTS_NEWRECORD");
				}
				else if(m_bFruitClear)
				{
					strStatusValue = CLocaliser.GetString("UI_RESULTS_FRUITCLEARED");
				}
				else
				{
					CGameData.FormatTime(ref strTemp, gameData.GetLevelState(iLevel).fBestTime, true);
					strStatusValue = string.Format(CLocaliser.GetString("UI_RESULTS_BEST"), strTemp);
				}
			}

			//Handle the screen transitioning in.
			yOffset = -fOffsetRange * TransitionAnim(0, 1, 0, false);

			//Render title and level name.
			float titleHeight = yOffset + 180;
			m_pUI.Title(strMainText, 120 + yOffset);
			m_pMainFont.RenderString(m_pUI.GetGameData().GetCurrentLevelName(), x, titleHeight, m_pUI.GetFontSize(EUIFontSize.Normal), (int)CFont.ERenderFlags.HCenter, ref vTitleColour);
			m_pMainFont.RenderString(strStatus0, x, titleHeight + 40, m_pUI.GetFontSize(EUIFontSize.Normal), (int)CFont.ERenderFlags.HCenter, ref vBodyColour);

			//Render text indicating if there was a new record.
			float textY = CRender.Get2DMiddleY() + 30;

			if(m_bSpeedySquirrel || levelData.IsTimeRecord())
			{
				// sin(fade*0.75π)/sin(0.75π) overshoots: it peaks near 1.41 at a fade of 2/3 and
				// settles at 1 when the fade reaches 1, which gives the record text a pop. The
				// other branch climbs straight to 1.
				float fArcEnd = CMath.Pi() * 0.75f;
				float fDenom = 1 / CMath.Sin(fArcEnd);
				yOffset = CMath.Sin(GetUnsmoothedFadeValue() * fArcEnd) * fDenom;
			}
			else
			{
				float fArcEnd = CMath.Pi() * 0.5f;
				float fDenom = 1 / CMath.Sin(fArcEnd);
				yOffset = CMath.Sin(GetUnsmoothedFadeValue() * fArcEnd) * fDenom;
			}

			// Text alpha is full by half the fade, so the text is readable before the scale pop
			// ends.
			vBodyColour.fW = vTitleColour.fW = CMath.Min(1.0f, GetUnsmoothedFadeValue() * 2);
			CXForm2D xform = new CXForm2D();
			xform.Set(0, yOffset, yOffset, x, textY);
			CRender.Set2DXForm(xform);
			m_pMainFont.RenderString(strStatus1, 0, -30, m_pUI.GetFontSize(EUIFontSize.Larger), (int)CFont.ERenderFlags.HCenter, ref vBodyColour);
			m_pMainFont.RenderString(strStatusValue, 0, 30, m_pUI.GetFontSize(EUIFontSize.Larger), (int)CFont.ERenderFlags.HCenter, ref vTitleColour);
			// Clears the transform so the buttons and other later drawing are not scaled.
			CRender.Set2DXForm(null);

			//Render bottom buttons.
			float yBottomButtons = CRender.Get2DBottomY() - 115;
			float fButtonHeight = 86;
			float fButtonWidth = 260;
			float fButtonPadding = 270;
			yOffset = fOffsetRange * TransitionAnim(0, 1, 0, false, out y);

			bool bExitPressed = m_pUI.Button(m_xExitButton, CLocaliser.GetString("UI_GENERAL_EXIT"), x - fButtonPadding, yBottomButtons + yOffset, fButtonWidth, fButtonHeight, y, (uint)EUIButtonFlags.Cross);
			bool bReplayPressed = m_pUI.Button(m_xReplayButton, CLocaliser.GetString("UI_GENERAL_RETRY"), x, yBottomButtons + yOffset, fButtonWidth, fButtonHeight, y, (uint)EUIButtonFlags.Left);
			// The buttons sit 270 apart around the centre; each call both draws its button and
			// reports a press for this frame.
			bool bContinuePressed = m_pUI.Button(m_xContinueButton, CLocaliser.GetString("UI_GENERAL_CONTINUE"), x + fButtonPadding, yBottomButtons + yOffset, fButtonWidth, fButtonHeight, y, (uint)EUIButtonFlags.Right);

			//If customization has been flagged as unlockable, render a button to do that.
			bool bCustomizeButtonPressed = false;			
			if(m_bCustomizationUnlocked)
			{
				const float CUSTOMIZE_ICON_NUDGE_RANGE = 220f;
				// At a fade of 0 the squirrel sits 220*0.85, about 187 units, right of its resting
				// spot, and it slides in as the fade reaches 1.
				float iconoffset = (1.0f - GetFadeValue()) * CUSTOMIZE_ICON_NUDGE_RANGE;
				float rbar_customizeX = CRender.Get2DRightX() - 120;
				rbar_customizeX = CRender.Get2DRightX() * 0.8f - 40;
				float conf_buttonHeight = 295f;
				float conf_buttonY = CRender.Get2DTopY() - 40f;
				SVector2D conf_buttonPos = new SVector2D(rbar_customizeX + iconoffset * 0.85f, conf_buttonY);

				// Counts down to zero and stays there; it starts at 0 unless Enter set it for the
				// hint bubble.
				m_fCustomizationBubbleFade = CMath.Max(m_fCustomizationBubbleFade - fTimeStep, 0);
				float fCustomizationAlpha = CMath.Clamp(m_fCustomizationBubbleFade * 2, 0, 1);
				bCustomizeButtonPressed = m_pUI.UpdateAndRenderSwingingSquirrel(m_fTimer, conf_buttonPos, conf_buttonHeight, 0.5f, fCustomizationAlpha, true);
			}

			//Handle exit codes if the user has gone somewhere.
			if(bCustomizeButtonPressed)
			{
				// Presses are checked in a fixed order, so if several land in one frame, customize
				// wins, then retry, continue and exit.
				m_pUI.SetExitCode(EUIExitCode.ToCustomizeScreen);
				m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
			}
			else if(bReplayPressed)
			{
				m_pUI.SetExitCode(EUIExitCode.Restart);
				m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
			}
			else if(bContinuePressed)
			{
				// Continue goes to the buy screen when the game data asks for it, and to the
				// progress tree otherwise.
				if(m_pUI.GetGameData().DisplayBuyScreen())
				{
					m_pUI.SetExitCode(EUIExitCode.BuyScreen);
				}
				else
				{
					m_pUI.SetExitCode(EUIExitCode.ToProgressTree);
				}
				m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
			}
			else if(bExitPressed)
			{
				m_pUI.SetExitCode(EUIExitCode.QuitToLevelSelect);
				m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
			}

			//Now render stars and such.
			UpdateAndRenderStars(fTimeStep);
		}

		/// <summary>
		/// Zeroing the life frees every slot; SpawnStars reuses any slot whose life is at or below
		/// zero.
		/// </summary>
		void ResetStars()
		{
			for(int i = 0; i < MAX_STAR_PARTICLES; ++i)
			{
				m_aStars[i].fLife = 0;
			}
		}

		/// <summary>
		/// Life starts between 1.0 and 1.2 and drops by 0.2 per second. A particle therefore waits
		/// hidden for up to a second, fades in between 1.0 and 0.9, and is drawn for about 5
		/// seconds until its life reaches 0.
		/// </summary>
		void UpdateAndRenderStars(float fTimeStep)
		{
			CRenderBuffer xBuffer = CRender.Get2DRenderBuffer();
			CXForm2D xform = new CXForm2D();
			float fAlpha = GetUnsmoothedFadeValue();
			SVector colour = new SVector(fAlpha, fAlpha, fAlpha, fAlpha);
			uint iColour = colour.ToARGB();

			//Update and render the stars.
			for(int i = 0; i < MAX_STAR_PARTICLES; ++i)
			{
				CStarParticle particle = m_aStars[i];
				
				if(particle.fLife > 0)
				{
					//Fade particles in as they become visible.
					if(particle.fLife <= 1)
					{
						uint iThisColour = iColour;
						if(particle.fLife > 0.9f)
						{
							// Example: a fade of 1 and a life of 0.95 give an alpha of 1*(1-0.5) =
							// 0.5; at a life of 0.9 the particle is fully opaque.
							float fThisAlpha = fAlpha * (1 - ((particle.fLife - 0.9f) / 0.1f));
							colour = new SVector(fThisAlpha, fThisAlpha, fThisAlpha, fThisAlpha);
							iThisColour = colour.ToARGB();
						}

						// Motion only advances while a particle is visible, so hidden particles
						// keep their spawn position. Y velocity gains 500 per second, which works
						// against the -250 launch.
						particle.vPos += particle.vVel * fTimeStep;
						particle.fRot += particle.fRotVel * fTimeStep;
						particle.vVel.fY += fTimeStep * 500;

						CSpriteDef icon = m_pUI.GetIcon(particle.iType);
						xform.Set(particle.fRot, particle.fScale, particle.fScale, particle.vPos.fX, particle.vPos.fY, 15);
						xBuffer.DrawSprite(xform, icon, iThisColour, 0);
					}

					particle.fLife -= particle.fDecay * fTimeStep;
				}
			}
		}

		void SpawnStars(bool bAcorns, bool bFruit)
		{
			float particleRadius = 160;

			//Where particles explode from.
			float fmiddleX = CRender.Get2DCentreX();
			float fEmiiterY = CRender.Get2DTopY() + 90;

			//Spawn particles.
			int iNumStars = bAcorns ? 45 : bFruit ? 45 : 200;

			// Stars get 200 requests, and acorns and fruit get 45 each. Each request takes the
			// first free slot, so at most 128 particles exist and any later requests find no slot.
			for(int i = 0; i < iNumStars; ++i)
			{
				for(int j = 0; j < MAX_STAR_PARTICLES; ++j)
				{
					if(m_aStars[j].fLife <= 0)
					{
						//Position around the emitter depending on angle.
						float fEmitterAngle = CMath.RandomFloat() * CMath.Pi() * 2;
						float sinAngle = CMath.Sin(fEmitterAngle);
						float cosAngle = CMath.Cos(fEmitterAngle);

						CStarParticle particle = m_aStars[j];

						//Lifetime.
						particle.fLife = 1.0f + 0.2f * CMath.RandomFloat();
						particle.fDecay = 0.2f; 

						//Position and rotation.
						particle.vPos.fX = fmiddleX + sinAngle * particleRadius;
						particle.vPos.fY = fEmiiterY + cosAngle * 40;

						particle.fRot = CMath.RandomFloat() * 360;
						particle.fRotVel = CMath.Lerp(-360, 360, CMath.RandomFloat());


						//Velocity
						float fVelMagnitude = 30 + CMath.RandomFloat() * 300;
						particle.vVel.fX = 0.5f * sinAngle * fVelMagnitude;
						particle.vVel.fY = -250 + cosAngle * fVelMagnitude;

						//Scale
						particle.fScale = 0.5f + CMath.RandomFloat() * 0.5f;

						//How the stars are spawned determines types of particles to spawn.
						if(bFruit)
						{
							// The fruit icon cycles through five kinds by slot index, not by
							// request number.
							particle.iType = (int)EUIIcon.Fruit1 + (j % 5);
							break;
						}
						else if(i < 10)
						{
							// Outside fruit mode, the first 10 requests get big icons and the rest
							// get small ones.
							particle.iType = bAcorns ? (int)EUIIcon.BigAcorn : (int)EUIIcon.BigStar;
							break;
						}
						else
						{
							particle.iType = bAcorns ? (int)EUIIcon.SmallAcorn : (int)EUIIcon.SmallStar;
							break;
						}
					}
				}
			}
		}

		private CButtonState m_xContinueButton;
		private CButtonState m_xReplayButton;
		private CButtonState m_xExitButton;
		private float m_fTime;
		private bool m_bFruitClear;
		private bool m_bSpeedySquirrel;
		private bool m_bSpawnedStars;
		private float m_fTimer;
		private bool m_bCustomizationUnlocked;
		private float m_fCustomizationBubbleFade;
		private CStarParticle[] m_aStars;
	};
}
