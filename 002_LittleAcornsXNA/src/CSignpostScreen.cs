/*
 * Shows a tutorial signpost: a picture chosen by the UI, a pulsing ghost sprite beside it,
 * localised captions laid over the picture, and an OK arrow that resumes play. Enter loads the
 * picture into the FrontEndTemp asset group and builds a material and sprite for it.
 * UpdateAndRender draws everything each frame, and Exit flushes that group. Captions are picked by
 * matching the picture's filename against s_aLocStrings, so one picture can carry several
 * captions.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
	public class CSignpostScreen : CUIScreen
	{
		public CSignpostScreen(CUI pUI) : base(pUI)
		{
			m_xOKButton = new CButtonState();

			m_IconSprite = new CSpriteDef();

			// no icon required - it's an ordinary background
			m_xGhostSprite = new CSpriteDef();
						
			m_xGhostSprite.Init(m_pUI.GetMaterial(EUITexture.SignpostGhost), 
				38, 46, 88, 80, 98, 94);
		}
	
		public override void Enter()
		{
			m_xOKButton.Reset();
			m_fAnimTimer = 0.0f;

			m_pIconTexture = null;

			string	strFilename = "";
			m_strFile = m_pUI.GetSignpostIconFilename();
			// The filename from the UI is looked up under the ui\tutorials folder.
			strFilename = string.Format("ui\\tutorials\\{0}", m_strFile);

			m_pIconTexture = CTexture.LoadTexture(EAssetGroup.FrontEndTemp , strFilename);

			// build a sprite and material to draw the loaded texture with
			m_IconMaterial = new CMaterial();
			m_IconMaterial.m_bUWrap = m_IconMaterial.m_bVWrap = false;
			m_IconMaterial.m_eBlendMode = EBlendMode.Standard;
			m_IconMaterial.m_Texture = m_pIconTexture;
			
			m_IconSprite.Init(m_IconMaterial,
				0, 132, 512, 380, 256, 282);
		}

		public override void Exit()
		{
			// Flushing the group releases the icon texture that Enter loaded into it.
			CAssetManager.FlushGroup(EAssetGroup.FrontEndTemp);
		}

		public override void UpdateAndRender(float fTimeStep)
		{
			float fXMid = CRender.Get2DCentreX();
			float fMiddleY = CRender.Get2DMiddleY();
			m_fAnimTimer += fTimeStep;

			const float fSlideDist = 100;

			// While m_pIconTexture is null, nothing is drawn, including the OK button.
			if (m_pIconTexture != null)
			{
				SVector vPlain		= m_pUI.GetColour(EUIColour.PlainText);
				SVector vTitle		= m_pUI.GetColour(EUIColour.TitleText);

				CRenderBuffer pRB = CRender.Get2DRenderBuffer();

				// render the top section
				CXForm2D xForm = new CXForm2D();
				float fYMid = fMiddleY - 60.0f;
				// Tiles transition
				float fTileTransitionDistance = (800.0f * TransitionAnim(0, 1, 0.0f, true));
				
				// wobble!
				const float afWH = 0.0f;
				
				// Wiggle
				float fWiggleX = (CMath.Sin(m_fAnimTimer * 2.0f) + CMath.Sin(m_fAnimTimer * 3.3f)) * 2.5f;
				float fWiggleY = CMath.Sin(m_fAnimTimer * 2.1f) * 0.0f;
				float fWiggleRot = CMath.Cos(m_fAnimTimer * 3.2f) * 5.0f;
				// Pulses between 0.2 and 0.5 (0.2 + 0.3 × a value in 0..1), then is scaled by the
				// screen's fade value.
				float fAlpha = 0.2f + 0.30f * (0.5f * (CMath.Sin(m_fAnimTimer * 3.5f) + 1.0f ) );
				fAlpha = fAlpha * GetFadeValue();

				// translation and build a transform
				uint pColour = CRender.RGBA(fAlpha, fAlpha, fAlpha, fAlpha);
				xForm.Set(fWiggleRot, 1, 1, (fXMid - 246.0f) + fTileTransitionDistance + fWiggleX, fWiggleY + fYMid + afWH + 250.0f, 0.0f, null);

				pRB.DrawSprite(xForm, m_xGhostSprite, pColour, 0);

				if (m_pIconTexture != null)
				{
					uint pColour2 = unchecked((uint)-1);
					xForm.Set(0.0f, 1, 1, fXMid + fTileTransitionDistance, fYMid + afWH, 0.0f, null);
					pRB.DrawSprite(xForm, m_IconSprite, pColour2, 0);
					int n = s_aLocStrings.Length;

					for (int i = 0; i < n; i++)
					{
						if (s_aLocStrings[i].strScreen == m_strFile)
						{
							CFont font = m_pUI.GetFont();

							// Captions are placed relative to the picture's corner at (fXMid -
							// 248, fYMid - 131) plus the table offset. The rotated transform is
							// applied globally, so the text is drawn at 0,0 and the transform is
							// cleared afterwards.
							float fCaptionX = fTileTransitionDistance + fXMid - 248 + s_aLocStrings[i].fX;
							float fCaptionY = afWH + fYMid - 131 + s_aLocStrings[i].fY;
							float maxH = s_aLocStrings[i].fMaxH * 1.25f;

							SVector tcol = new SVector(0.95f, 0.8f, 0.4f, 1.0f);
							xForm.Set(s_aLocStrings[i].fRot, 1, 1, fCaptionX, fCaptionY, 0.0f, null);
							CRender.Set2DXForm(xForm);


							string tstr = CLocaliser.GetString(s_aLocStrings[i].strTextID);
							// Height starts at 1.25 × fMaxH and shrinks in proportion when the
							// text is too wide. For example, a measured length of 560 against a
							// maximum width of 280 halves the height.
							float tlen = font.GetStringLength(tstr, maxH);
							if (tlen > s_aLocStrings[i].fMaxW)
							{
								// too wide, reduce size
								maxH *= s_aLocStrings[i].fMaxW / tlen;
							}

							font.RenderString(tstr, 0, 0, maxH, (int)CFont.ERenderFlags.Left | (int)CFont.ERenderFlags.Top, ref tcol);
							CRender.Set2DXForm(null);
						}
					}

				}

				fYMid = CRender.Get2DBottomY() - 90;

				// transition distance for the button
				float fTransOffset = 0;
				
				// The OK button slides down by up to 100 units scaled by the transition factor.
				float fSlideDistBottom = fSlideDist * TransitionAnim(0, 1, 0.0f, false, out fTransOffset);
				
				float fArrowSize = 80;
				bool pPressedNext = m_pUI.ArrowButton(m_xOKButton, CRender.Get2DRightX() - fArrowSize, CRender.Get2DBottomY() - fArrowSize + fSlideDistBottom, false, false, (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.VCenter);
				if (pPressedNext)
				{
					// The exit code must be set before exiting so the caller sees Resume.
					m_pUI.SetExitCode(EUIExitCode.Resume);
					m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
				}
			}
		}

		private CButtonState m_xOKButton;
		CSpriteDef m_xGhostSprite;

		float m_fAnimTimer;

		CTexture m_pIconTexture;
		CMaterial m_IconMaterial;
		CSpriteDef m_IconSprite;
		string m_strFile;

		/// <summary>
		/// One caption: the picture filename it belongs to, its localiser key, its offset and
		/// rotation relative to the picture, and its maximum width and base height.
		/// </summary>
		private struct SSignpostLocText
		{
			public string strScreen;
			public string strTextID;
			public float fX, fY, fRot;
			public float fMaxW, fMaxH;

			public SSignpostLocText(string strScreen, string strTextID, float fX, float fY, float fRot, float fMaxW, float fMaxH)
			{
				this.strScreen = strScreen;
				this.strTextID = strTextID;
				this.fX = fX;
				this.fY = fY;
				this.fRot = fRot;
				this.fMaxW = fMaxW;
				this.fMaxH = fMaxH;
			}
		};

		private static SSignpostLocText[] s_aLocStrings =
		{
			new SSignpostLocText("acorns.png",    "UI_TUTORIAL_TICKTOCK",      184, 86, -5,     280, 65 ),
			new SSignpostLocText("fruit.png",     "UI_TUTORIAL_COSTUMES",      242, 70, -3,     450, 65 ),
			new SSignpostLocText("enemies.png",   "UI_TUTORIAL_JUMPON",        242, 135, -18,   450, 60 ),
			new SSignpostLocText("powerups.png",  "UI_TUTORIAL_POWERUPS",      242, 70, -3,     450, 65 ),
			new SSignpostLocText("babies.png",    "UI_TUTORIAL_BABIES",        242, 85,  3,     450, 65 ),
			new SSignpostLocText("grappling.png", "UI_TUTORIAL_GRAPPLEJUMP",   137, 127,-14,    205, 50 ),
			new SSignpostLocText("grappling.png", "UI_TUTORIAL_GRAPPLEGRAB",   363, 228, -3,    215, 50 ),
			new SSignpostLocText("bossrace.png",  "UI_TUTORIAL_BOSSRACE",      354, 82, -5,     256, 65 ),
			new SSignpostLocText("breakable.png", "UI_TUTORIAL_SMASH",         320, 65,  8,     325, 65 ),
			new SSignpostLocText("toggle.png",    "UI_TUTORIAL_TOGGLE",        250, 42,  3,     290, 60 ),
		};
	}
}
