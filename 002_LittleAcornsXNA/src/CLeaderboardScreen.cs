/*
 * Shows online leaderboards one board at a time, stepping through the five boards in m_Boards with
 * prev/next arrows and closing with OK. UpdateAndRender drives a per-frame state machine: Init
 * clears the list, Request starts an asynchronous fetch through CStats once it is idle, Waiting
 * polls for success, failure or timeout, ReceiveData takes the result, and Display scrolls and
 * draws it. Enter must run before each showing to reset the buttons, scroller, board index and
 * state. The entry list, scroll fraction and scroll distance are shared between the state machine
 * and RenderEntries.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
	/// <summary>
	/// Pairs the identifier passed to CStats.RequestLeaderboardEntries with the localiser key used
	/// for the on-screen title.
	/// </summary>
	public struct SBoard
	{
		public string boardID;
		public string boardLabel;

		public SBoard(string boardID, string boardLabel)
		{
			this.boardID = boardID;
			this.boardLabel = boardLabel;
		}
	}

	public class CLeaderboardScreen : CUIScreen
	{
		/// <summary>
		/// Compared against m_fTimeout, which accumulates fTimeStep only while in the Waiting
		/// state.
		/// </summary>
		private const float m_fTimeoutDuration = 360.0f;
		
		public CLeaderboardScreen(CUI pUI) : base(pUI)
		{
			m_xOKButton = new CButtonState();
			m_xPrevButton = new CButtonState();
			m_xNextButton = new CButtonState();
			m_xFilterMeButton = new CButtonState();
			m_xFilterTopButton = new CButtonState();
			m_xFilterFriendsButton = new CButtonState();
			m_xScroller = new CTouchScroller();
			// The touch area spans the full width and leaves a 100-unit band at the top and
			// bottom.
			m_xScroller.Init(CRender.Get2DLeftX(), CRender.Get2DTopY() + 100.0f, CRender.Get2DRightX(), CRender.Get2DBottomY() - 100.0f, false);
						
			m_ScrollMaterial = m_pUI.GetMaterial(EUITexture.ProgressTree).Clone();
			m_ScrollSprites = new CSpriteSet();
			m_ScrollSprites.Init(m_ScrollMaterial, g_aScrollFrames, 2);

			m_TitleMaterial = m_pUI.GetMaterial(EUITexture.XBLTitleBar).Clone();
			m_TitleSprite = new CSpriteDef();
			m_TitleSprite.Init(m_TitleMaterial, 0, 1, 1024, 512, 0, 0);

			m_fBasicHeight = m_pUI.GetFontSize(EUIFontSize.Larger);
			m_fEntryOffset = m_fBasicHeight;
			// Negative, so that raising m_fScroll from 0 to 1 moves the list upward. The starting
			// value covers ten rows, and ReceiveData recomputes it from the number of received
			// entries.
			m_fScrollDist = -1 * m_fBasicHeight * 10;

			m_StencilMaterial = CRender.Get2DRenderBuffer().GetUntexturedMaterial().Clone();
			// Writes to the stencil; RenderEntries draws the header band with it so that text
			// drawn with stencil enabled is masked there.
			m_StencilMaterial.m_eStencilMode = EStencilMode.Write;

			m_iBoardCount = m_Boards.Length;
			
			xWrapper = new CWordWrapper();
			xWrapper.Init(m_pMainFont, 800, m_pUI.GetFontSize(EUIFontSize.Normal), -0.1f, 0.2f);
		}
	
		public override void Enter()
		{
			m_fScroll = 0.0f;
			m_xOKButton.Reset();
			m_xPrevButton.Reset();
			m_xNextButton.Reset();
			m_xFilterMeButton.Reset();
			m_xFilterTopButton.Reset();
			m_xFilterFriendsButton.Reset();
			
			m_xScroller.Reset();

			m_iCurrentBoardIndex = 0;
			m_BoardState = BoardState.Init;
			m_fTimeout = 0;
			fTime = 0;
		}

		/// <summary>
		/// Number of entries asked for in each request, counted from m_startIndex.
		/// </summary>
		private int m_EntryCount = 100;

		private CTouchScroller m_xScroller;

		private CButtonState m_xOKButton;
		private CButtonState m_xPrevButton;
		private CButtonState m_xNextButton;
		
		private CButtonState m_xFilterMeButton;
		private CButtonState m_xFilterTopButton;
		private CButtonState m_xFilterFriendsButton;

		/// <summary>
		/// Frame 0 is the scrollbar track and frame 1 is its handle; the constructor loads exactly
		/// these two.
		/// </summary>
		private SSpriteFrame[] g_aScrollFrames =
		{
			// Blank
			new SSpriteFrame(0,   0, 40, 488, 21, 244),

			// Handle
			new SSpriteFrame(42,  0, 26, 72, 13, 36),
		};
		
		private CMaterial m_ScrollMaterial;
		private CSpriteSet m_ScrollSprites;
		private float m_fScroll;
		private float m_fScrollDist;
		private float m_fBasicHeight;
		private float m_fEntryOffset;
		private CMaterial m_TitleMaterial;
		private CSpriteDef m_TitleSprite;
		private CMaterial m_StencilMaterial;
		private List<CBoardEntry> m_EntryList;

		private int m_startIndex;

		private SBoard[] m_Boards = new SBoard[]
		{
			new SBoard("TotalAcorns", "LEADERBOARD_TOTALACORNS"), 
			new SBoard("Year1Time", "LEADERBOARD_Y1CLEARTIME"), 
			new SBoard("Year2Time", "LEADERBOARD_Y2CLEARTIME"), 
			new SBoard("Year3Time", "LEADERBOARD_Y3CLEARTIME"), 
			new SBoard("Year4Time", "LEADERBOARD_Y4CLEARTIME")
		};

		private BoardState m_BoardState;

		private int m_CurrentBoardSize;
		private int m_iCurrentBoardIndex;
		private int m_iBoardCount;

		private float m_fTimeout;

		public override void UpdateAndRender(float fTimeStep)
		{
			CRenderBuffer pRB = CRender.Get2DRenderBuffer();
			CXForm2D xForm = new CXForm2D();

			float fXMid = CRender.Get2DCentreX();

			// transition parms
			float fSlideDist = -230.0f;
			float fTransAlpha = 0;
			// The returned factor scales a 230-unit upward slide applied to the title bar, title
			// text and buttons. The out alpha fades the scrollbar, the entries and the wait text.
			float fTransYOfs = fSlideDist * TransitionAnim(0, 1, 0.0f, false, out fTransAlpha);
			
			// Render title sprite
			pRB.DrawSpriteRect(m_TitleSprite, CRender.Get2DLeftX(), CRender.Get2DTopY() + fTransYOfs, CRender.Get2DRightX(), 600, 0xffffffff);

			// The label is a localiser key. Outside en-US, en-GB and fr-FR, the four year boards
			// switch to the YEAR_0 to YEAR_3 keys, so Year2Time shows the text of YEAR_1.
			string t = m_Boards[m_iCurrentBoardIndex].boardLabel;

			// Case hack for first year
			if ((CLocaliser.CurrentLang != "en-US") &&
				(CLocaliser.CurrentLang != "en-GB") && 
				(CLocaliser.CurrentLang != "fr-FR"))
			{
				if (t == "LEADERBOARD_Y1CLEARTIME") t = "YEAR_0";
				if (t == "LEADERBOARD_Y2CLEARTIME") t = "YEAR_1";
				if (t == "LEADERBOARD_Y3CLEARTIME") t = "YEAR_2";
				if (t == "LEADERBOARD_Y4CLEARTIME") t = "YEAR_3";
			}

			string strText = CLocaliser.GetString(t);
			strText = strText.ToUpper();

			float fTextOffset = 90;

			// Render title text
			m_pUI.TitleEx(strText, CRender.Get2DCentreX() - fTextOffset, 50.0f + fTransYOfs, (int)CFont.ERenderFlags.Left | (int)CFont.ERenderFlags.Top);
			const float fOKArrowSize = 75.0f;
			// Scales the button offset with the screen's bottom Y. For example, a bottom Y of 768
			// gives 768 / 1024 × 75 = 56.25.
			float fArrowScale = CRender.Get2DBottomY() / 1024 * fOKArrowSize;

			// Render OK button
			bool pPressedOK	= m_pUI.ArrowButton(m_xOKButton, CRender.Get2DRightX() - fArrowScale - 50.0f, fTransYOfs + CRender.Get2DTopY() + fArrowScale + 5.0f, false, false, (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.VCenter);
			// Prev and Next are disabled unless the board is in Display and a neighbouring board
			// exists, so boards cannot be switched mid-fetch. The Max and Min below still clamp
			// the index to 0..count-1.
			bool pPressedPrev = m_pUI.ArrowButton(m_xPrevButton, CRender.Get2DCentreX() - 400.0f, fTransYOfs + 50.0f, true, ((m_iCurrentBoardIndex > 0) && (m_BoardState == BoardState.Display)) ? false : true, (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.VCenter);
			bool pPressedNext = m_pUI.ArrowButton(m_xNextButton, CRender.Get2DCentreX() + 220.0f, fTransYOfs + 50.0f, false, ((m_iCurrentBoardIndex < (m_iBoardCount - 1)) && (m_BoardState == BoardState.Display)) ? false : true, (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.VCenter);

			if (pPressedPrev)
			{
				m_iCurrentBoardIndex = CMath.Max(0, m_iCurrentBoardIndex - 1);
				// Returning to Init drops the current list and starts a fresh request on the next
				// frame.
				m_BoardState = BoardState.Init;
			}
			else if (pPressedNext)
			{
				m_iCurrentBoardIndex = CMath.Min(m_iBoardCount - 1, m_iCurrentBoardIndex + 1);
				m_BoardState = BoardState.Init;
			}

			if (pPressedOK)
			{
				m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.PopScreen);
			}

			// Scrollbar
			float fAlpha = CMath.Min(0.4f, fTransAlpha);
			// All four channels share the same value, capped at 0.4, so the bar never draws more
			// opaque than 0.4 even when fully faded in.
			uint nOverlayColour = CRender.RGBA(fAlpha, fAlpha, fAlpha, fAlpha);
			float fBarX = CRender.Get2DRightX() - 95.0f;
			float fBarY = CRender.Get2DMiddleY() + 50.0f;
						
			// Draw scrollbar
			xForm.Set(0, 1, 1, fBarX, fBarY, 0, null);
			pRB.DrawSprite(xForm, m_ScrollSprites.Get(0), nOverlayColour, 2);

			// Draw handle
			float fHandleY = (m_fScroll - 0.5f) * 416.0f;
			xForm.Set(0, 1, 1, fBarX, fBarY + fHandleY, 0, null);
			pRB.DrawSprite(xForm, m_ScrollSprites.Get(1), nOverlayColour, 0);

			SVector vPlain		= m_pUI.GetColour(EUIColour.PlainText);
			
			//board state			
			switch (m_BoardState)
			{
				// Init lasts one frame and draws no entries.
				case BoardState.Init:
				{
					m_EntryList = null;
					m_BoardState = BoardState.Request;
				}
				break;

				case BoardState.Request:
				{
					// While CStats is busy with another operation, the screen stays in Request and
					// retries every frame.
					if (!CStats.IsBusy())
					{
						// do the async call
						CStats.RequestLeaderboardEntries(m_Boards[m_iCurrentBoardIndex].boardID, m_startIndex, m_EntryCount);
						m_fTimeout = 0;
						m_BoardState = BoardState.Waiting;
					}
				}
				break;

				case BoardState.Waiting:
				{
					m_fTimeout += fTimeStep;

					// A finished result is checked before the timeout, so success or failure wins
					// even after 360 units have passed. The timeout only applies while CStats is
					// still busy.
					if (!CStats.IsBusy()
						&& CStats.LastOperationSucceeded())
					{
						m_BoardState = BoardState.ReceiveData; 
					}
					else if (!CStats.IsBusy()
						&& !CStats.LastOperationSucceeded())
					{
						m_BoardState = BoardState.Error;
					}
					else if (m_fTimeout >= m_fTimeoutDuration)
					{
						m_BoardState = BoardState.Error;
					}
					else
					{
						RenderEntries(pRB, fTransAlpha);

						// Only the Waiting branch that is still pending draws the spinner, so it
						// vanishes on the frame the result or timeout is detected.
						RenderWait(pRB, fTransAlpha, fTimeStep);
					}
				}
				break;

				case BoardState.ReceiveData:
				{
					object pOperationData = CStats.GetLastRequestData();
					List<CBoardEntry> pReceivedData = pOperationData as List < CBoardEntry > ;

					// An empty or non-list result leaves m_EntryList null, and Display then shows
					// no rows. A non-empty list resets scrolling and sets the scroll distance to
					// one row per entry; for example, 100 entries at a row height of 40 give
					// -4000.
					if (pReceivedData != null && 
						pReceivedData.Count > 0)
					{
						m_EntryList = pReceivedData;

						m_xScroller.Reset();
						m_fScroll = 0.0f;
						m_fScrollDist = -1 * m_fBasicHeight * m_EntryList.Count;
					}
					m_BoardState = BoardState.Display;
				}
				break;

				case BoardState.Display:
				{
					m_xScroller.Update(fTimeStep);
					// Dividing the scrolled pixels by the negative list height turns a drag into a
					// fraction of the list. With a distance of -4000, a scroll of -400 pixels adds
					// 0.1, and the clamp keeps the result in 0..1.
					m_fScroll = CMath.Clamp(m_fScroll + (m_xScroller.PixelsScrolled() / m_fScrollDist), 0, 1);
									
					RenderEntries(pRB, fTransAlpha);
				}
				break;

				case BoardState.Error:
				{
					SVector vText = m_pUI.GetColour(EUIColour.PlainText);
					
					string strText2 = CLocaliser.GetString("UI_LEADERBOARD_ERROR");
					// The wrapper was set up in the constructor with an 800-unit width and the
					// normal font size.
					xWrapper.Wrap(ref strText2);
					xWrapper.Render(CRender.Get2DCentreX(), CRender.Get2DMiddleY(), (uint)CFont.ERenderFlags.HCenter, ref vText, ref vText);
				}
				break;
			}			
		}
		private CWordWrapper xWrapper;

		/// <summary>
		/// Draws seven dots an eighth of a turn apart on a 24-unit circle, spinning at 3.5 radians
		/// per time unit. The first dot uses the title colour, and the eighth slot stays empty as a
		/// gap. fTime accumulates across calls and is reset in Enter.
		/// </summary>
		private void RenderWait(CRenderBuffer pRB, float fA, float fTimer)
		{			
			fTime += fTimer;
			
			// Normal text
			SVector vPlain = m_pUI.GetColour(EUIColour.PlainText);
			SVector vTitle = m_pUI.GetColour(EUIColour.TitleText);
			// Only the plain colour takes the transition alpha; the leading title-coloured dot
			// keeps its own alpha.
			vPlain.fW = fA;

			for (int i = 0; i < 7; i++)
			{
				float fMainR = -3.5f * fTime + i * (CMath.Pi() / 4);
				
				float fOX = CMath.Sin(fMainR) * 24;
				float fOY = CMath.Cos(fMainR) * 24;

				SVector rCol = (i == 0) ? vTitle: vPlain;
				m_pMainFont.RenderString(".", CRender.Get2DCentreX() + fOX, CRender.Get2DMiddleY() + fOY - 30.0f, m_pUI.GetFontSize(EUIFontSize.Normal), (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.VCenter, ref rCol);
			}

			m_pMainFont.RenderString(CLocaliser.GetString("UI_LEADERBOARD_WAIT"), CRender.Get2DCentreX(), CRender.Get2DMiddleY() + 30.0f, m_pUI.GetFontSize(EUIFontSize.Normal), (int)CFont.ERenderFlags.Left | (int)CFont.ERenderFlags.VCenter, ref vPlain);
		}

		private float fTime;

		/// <summary>
		/// Draws each entry's ID left-aligned and its value right-aligned, one row per
		/// m_fEntryOffset, shifted by the scroll position. The header band from the top down to
		/// 97.5 is written to the stencil first, and text is drawn with stencil enabled. It returns
		/// at once when there is no list.
		/// </summary>
		private void RenderEntries(CRenderBuffer pRB, float fA)
		{
			if (m_EntryList == null)
			{
				return;
			}

			// Stencil mask
			pRB.DrawRect(m_StencilMaterial, CRender.Get2DLeftX(), CRender.Get2DTopY(), CRender.Get2DRightX(), CRender.Get2DTopY() + 97.5f, 0xffffffff);

			// Normal text
			SVector vTitle = m_pUI.GetColour(EUIColour.TitleText);
			SVector vPlain = m_pUI.GetColour(EUIColour.PlainText);
			vTitle.fW = fA;
			vPlain.fW = fA;
		
			float fNameOffset = CRender.Get2DCentreX() - 380.0f;
			float fRankOffset = fNameOffset + 50.0f;
			float fScoreOffset = fNameOffset + 740.0f;
			
			// Row 0 starts 200 above the middle. At m_fScroll = 1 the list has moved up by its
			// full height, so the last row sits one row above that start.
			float fYOffset = CRender.Get2DMiddleY() - 200.0f + (m_fScroll * m_fScrollDist);
						
			m_pMainFont.SetStencil(true);
			
			int n = m_EntryList.Count;
			for (int i = 0; i < n; i++)
			{
				string strName = m_EntryList[i].ID;
				string strScore = "";
				
				CBoard pBoard = CStats.GetCurrentBoardData() as CBoard;
				// Boards keyed BestTimeLifeTime hold times in hundredths, so a value of 12345 is
				// formatted from 123.45. Any other or missing board shows the raw value.
				if (pBoard != null && pBoard.boardDef != null && pBoard.boardDef.Key == LeaderboardKey.BestTimeLifeTime)
				{
					CGameData.FormatTime(ref strScore, m_EntryList[i].Value / 100f, true);
				}
				else
				{
					strScore = m_EntryList[i].Value.ToString();
				}
				
				float fY = fYOffset + (i * m_fEntryOffset);
				
				// Rows below the bottom edge, or above 40 under the top, are skipped.
				if (fY > CRender.Get2DBottomY() || fY < (CRender.Get2DTopY() + 40.0f))
				{
					continue;
				}

				// render all entries, no ranking
				m_pMainFont.RenderString(strName, fRankOffset, fY, m_fBasicHeight, (int)CFont.ERenderFlags.Left | (int)CFont.ERenderFlags.Top, ref vPlain);
				m_pMainFont.RenderString(strScore, fScoreOffset, fY, m_fBasicHeight, (int)CFont.ERenderFlags.Right | (int)CFont.ERenderFlags.Top, ref vPlain);
			}
			
			m_pMainFont.SetStencil(false);
		}
	}
}
