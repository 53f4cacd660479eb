/*
 * Shows one screen over the loading-screen backdrop with a single arrow button. Pressing the
 * button exits the UI, with an exit code chosen by whether the intro was opened from the options
 * screen. Enter resets the button, so it should run before the first UpdateAndRender.
 */
using TwoDeeXNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace LittleAcornsXNA
{
	public class CIntroControlsScreen : CUIScreen
	{
		public CIntroControlsScreen(CUI pUI) : base(pUI)
		{
			m_xOKButton = new CButtonState();
		}

		public override void Enter()
		{
			m_xOKButton.Reset();
		}

		public override void UpdateAndRender(float fTimeStep)
		{
			float x = CRender.Get2DCentreX();
			float y;
			float yOffset;
			float fOffsetRange = 230;
			
			SVector vBodyColour = m_pUI.GetColour(EUIColour.PlainText);
			SVector vTitleColour = m_pUI.GetColour(EUIColour.TitleText);

			//Handle the screen transitioning in.
			yOffset = -fOffsetRange * TransitionAnim(0, 1, 0, false);
			m_BGMaterial = CGame.GetInstance().GetLoadingScreenMaterial();
			float _InnerFadeValue = GetFadeValue();
			// The backdrop is tinted by the fade value: black at 0 and untinted at 1.
			CGame.GetInstance().RenderLoadingScreen(m_BGMaterial, CRender.RGBA(_InnerFadeValue, _InnerFadeValue, _InnerFadeValue, 1.0f));

			//Render bottom buttons.
			float yBottomButtons = CRender.Get2DBottomY();
			yOffset = fOffsetRange * TransitionAnim(0, 1, 0, false, out y);
			const float fOFFSET_FROM_RIGHT = 80;
			// The button sits 80 units in from the right and bottom edges and is shifted by the
			// transition offset, so it slides in with the screen.
			bool bGotBack = m_pUI.ArrowButton(m_xOKButton, CRender.Get2DRightX() - fOFFSET_FROM_RIGHT, yBottomButtons - fOFFSET_FROM_RIGHT + yOffset, false, false, (int)EUIIcon.Arrow);
			
			if(bGotBack)
			{
				// Both branches exit the UI; only the exit code differs.
				if(CGame.GetInstance().WasIntroFromOptionsScreen())
				{
					m_pUI.SetExitCode(EUIExitCode.QuitToTitleScreen);
					m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
				}
				else //After/mid level.
				{
					m_pUI.SetExitCode(EUIExitCode.StartLevel);
					m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
				}
			}
		}

		private CMaterial m_BGMaterial;
		private CButtonState m_xOKButton;
	}
}
