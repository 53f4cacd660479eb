/*
 * Lists the game's achievements with their earned state, fetched asynchronously from the signed-in
 * gamer's online profile, in a touch-scrolled column below a title bar. Enter rebuilds the list
 * from the local definitions and states and puts the screen in the Init state. Each
 * UpdateAndRender then drives a small state machine: Init starts the request once stats report
 * idle and authenticated, WaitingForLive shows a spinner until the callback or the timeout,
 * Display draws the list, and Error shows a wrapped message. The callback marks matching entries
 * earned and sums the gamer score. Scrolling is kept as a 0..1 fraction in m_fScroll, which both
 * the list offset and the scroll bar thumb read.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

using TwoDeeXNA;

namespace LittleAcornsXNA
{
    // Achievement screen
    public class CAchievementScreen : CUIScreen
    {
        // Constructor
        public CAchievementScreen(CUI pUI) : base(pUI)
        {
            m_xOKButton = new CButtonState();
            m_xScroller = new CTouchScroller();
            // The scroller spans the full screen width and the height from 100 below the top to
            // 100 above the bottom.
            m_xScroller.Init(CRender.Get2DLeftX(), CRender.Get2DTopY() + 100.0f, CRender.Get2DRightX(), CRender.Get2DBottomY() - 100.0f, false);

            m_ScrollMaterial = m_pUI.GetMaterial(EUITexture.ProgressTree).Clone();
            m_ScrollSprites = new CSpriteSet();
            m_ScrollSprites.Init(m_ScrollMaterial, g_aScrollFrames, 2);    

            m_IconMaterial = m_pUI.GetMaterial(EUITexture.Achievements).Clone();
            m_IconMaterial.m_eStencilMode = EStencilMode.Off;
            m_IconSprites = new CSpriteSet();
            m_IconSprites.Init(m_IconMaterial, g_aIconFrames, 5);

            m_TitleMaterial = m_pUI.GetMaterial(EUITexture.XBLTitleBar).Clone();
            m_TitleSprite = new CSpriteDef();
            m_TitleSprite.Init(m_TitleMaterial, 0.0f, 1.0f, 1024.0f, 512.0f, 0.0f, 0.0f);

            m_fBasicHeight = m_pUI.GetFontSize(EUIFontSize.Small);
            m_fDescriptionHeight = m_pUI.GetFontSize(EUIFontSize.Smaller);
            // Each row is a name line, plus a description line, plus a 10-pixel gap (m_fAdjust).
            // The field initialiser sets m_fAdjust before this body runs. RenderAchievements lays
            // rows out at this pitch.
            m_fAchiOffset = (m_fBasicHeight + m_fDescriptionHeight) + m_fAdjust;

            // This is the initial scroll range for twenty rows. Enter recomputes it from the real
            // list count.
            m_fScrollDist = -1.0f * (m_fBasicHeight + m_fDescriptionHeight) * 20.0f;

            m_StencilMaterial = CRender.Get2DRenderBuffer().GetUntexturedMaterial().Clone();
            // This material is drawn over the top 97.5-pixel band in UpdateAndRender with stencil
            // writing on. The list text is later rendered with the font's stencil flag set.
            m_StencilMaterial.m_eStencilMode = EStencilMode.Write;

            m_AchievementList = new List<SAchievement>(20);
            m_GamerScore = 0;

            xWrapper = new CWordWrapper();
            // Used only for the error message, wrapped at 800 pixels wide in the Normal font size.
            xWrapper.Init(m_pMainFont, 800.0f, m_pUI.GetFontSize(EUIFontSize.Normal), -0.1f, 0.2f);
        }
        public override void Enter()
        {
            m_fScroll = 0.0f;
            m_xOKButton.Reset();
            m_xScroller.Reset();

            // The list is rebuilt on every entry, so earned flags from a previous visit are
            // dropped until the new request answers.
            m_AchievementList.Clear();

            for (int i = 0; i < (int)EAchievement.NUM_ACHIEVEMENTS; i++)
            {
                CAchievementDef xDef = CAchievements.GetAchievementDef((EAchievement)i);
                CAchievementState xState = m_pUI.GetGameData().GetAchievementState((EAchievement)i);

                if (xDef != null && xState != null)
                {
                    // Because bTrueAchievement is fixed at true, any definition marked bHidden is
                    // left out of the list. Visible ones are added whether or not they are earned.
                    bool bTrueAchievement = true;
                    bool bKnownAchievement = !(xDef.bHidden && bTrueAchievement);

                    if (bKnownAchievement)
                    {
                        SAchievement xAch = new SAchievement();
                        xAch.AchievementDef = xDef;
                        xAch.State = xState;
                        m_AchievementList.Add(xAch);
                    }
                }
            }
            // The scroll distance is negative, so the list moves up by the rows beyond the first
            // six. For example, 10 rows at a 50-pixel pitch give -200, and a PixelsScrolled of
            // -100 then adds 0.5 to m_fScroll.
            m_fScrollDist = -1.0f * m_fAchiOffset * (m_AchievementList.Count - 6);
            m_GamerScore = 0;
            m_fTimeout = 0.0f;
            // Init makes UpdateAndRender start a fresh request, with the timeout and the gamer
            // score counted from zero.
            m_ScreenState = EAchievementScreenState.Init;
        }
        public override void Exit()
        {
        }

        /// <summary>
        /// Completion callback for BeginGetAchievements, which receives the gamer as its async
        /// state. If that state is not a SignedInGamer, the method returns and the screen stays in
        /// WaitingForLive until the timeout moves it to Error.
        /// </summary>
        private void SignedInGamer_GetAchievementsCallback(IAsyncResult result)
        {
            SignedInGamer signedingamer = result.AsyncState as SignedInGamer;
            if (signedingamer == null)
            {
                return;
            }
            try
            {
                // Any exception from ending the request or walking the collection sends the screen
                // to Error instead of Display.
                achievementCollection = signedingamer.EndGetAchievements(result);

                int iNumAchievements = achievementCollection.Count;

                foreach (Achievement xAch in achievementCollection)
                {
                    if (xAch.IsEarned)
                    {
                        int iAchIndex = -1;
                        // Entries are matched by comparing the definition ID to the achievement
                        // key. The scan does not stop at a match, so with duplicate IDs the last
                        // match is marked.
                        for (int i = 0; i < m_AchievementList.Count; i++)
                        {
                            if (m_AchievementList[i].AchievementDef.szID == xAch.Key)
                            {
                                iAchIndex = i;
                            }
                        }
                        if (iAchIndex >= 0)
                        {
                            // The entry is copied out, changed and written back. If SAchievement
                            // is a value type, setting bEarned directly through the list indexer
                            // would not compile.
                            SAchievement xKnownAch = m_AchievementList[iAchIndex];
                            xKnownAch.bEarned = true;
                            m_AchievementList[iAchIndex] = xKnownAch;
                        }
                        // Points are added for every earned achievement in the collection,
                        // including any with no entry in the list.
                        m_GamerScore += xAch.GamerScore;
                    }
                }
                m_ScreenState = EAchievementScreenState.Display;
            }
            catch (Exception)
            {
                m_ScreenState = EAchievementScreenState.Error;
            }
        }

        private const float m_fTimeoutDuration = 360.0f;

        // Update and render
        public override void UpdateAndRender(float fTimeStep)
        {
            if (m_ScreenState == EAchievementScreenState.Display)
            {
                m_xScroller.Update(fTimeStep);
            }
            // The scroller only advances in Display, but its pixel delta is folded into m_fScroll
            // every frame and clamped to 0..1, where 0 shows the top of the list.
            m_fScroll = CMath.Clamp(m_fScroll + m_xScroller.PixelsScrolled() / m_fScrollDist, 0.0f, 1.0f);

            CRenderBuffer pRB = CRender.Get2DRenderBuffer();
            CXForm2D xForm = CXForm2D.GetTempInstance();
            float fRX = CRender.Get2DCentreX();

            float fAnim, fScrollAnim;
            float fTitleHeight = 230.0f;
            float fTitleOffset = 240.0f;

            // title bar
            fScrollAnim = -fTitleHeight * TransitionAnim(0, 1, 0.0f, false, out fAnim);
            // The title bar moves up by 230 times the transition value. fAnim from the same call
            // becomes the fade for the rest of the screen.
            pRB.DrawSpriteRect(m_TitleSprite, CRender.Get2DLeftX(), CRender.Get2DTopY() + fScrollAnim, CRender.Get2DRightX(), 600, 0xFFFFFFFF, 0.0f);
            CRender.RGBA(fAnim, fAnim, fAnim, fAnim);

            // rest of the anim values
            SVector xColour = (m_pUI.GetColour(EUIColour.PlainText));

            m_pUI.TitleEx(CLocaliser.GetString("UI_ACHIEVEMENTS_TITLE"), fRX - fTitleOffset, fScrollAnim + 50.0f, (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.VCenter);

            // The offset for the top-right controls scales Get2DBottomY against 1024. A bottom of
            // 768 gives 56.25.
            float fOKButtonOffs = (CRender.Get2DBottomY() / 1024.0f) * 75.0f;
            bool bOK = m_pUI.ArrowButton(m_xOKButton, CRender.Get2DRightX() - fOKButtonOffs - 50.0f, CRender.Get2DTopY() + fOKButtonOffs + 5.0f + fScrollAnim, false, false);
            // The gamer score is shown as earned over total points, right-aligned to the left of
            // the score icon drawn next.
            m_pMainFont.RenderString(String.Format("{0}/{1}", m_GamerScore, CAchievements.GetTotalPoints()), CRender.Get2DRightX() - fOKButtonOffs - 185.0f, CRender.Get2DTopY() + fOKButtonOffs - 17.5f + fScrollAnim, m_pUI.GetFontSize(EUIFontSize.Button), (int)CFont.ERenderFlags.Right, ref xColour);
            xForm.Set(0.0f, 1.0f, 1.0f, CRender.Get2DRightX() - fOKButtonOffs - 155.0f, CRender.Get2DTopY() + fOKButtonOffs + 5.0f + fScrollAnim, 0.0f, null);
            pRB.DrawSprite(xForm, m_IconSprites.Get((int)EIconSprite.GScore), xColour.ToARGB(), 0.0f);

            // render the scroll bar thinggers
            float fMaxAnim = CMath.Min(0.4f, fAnim);
            // The scroll bar track and thumb fade in with the transition but are capped at 40%
            // opacity.
            uint uAlpha = CRender.RGBA(fMaxAnim, fMaxAnim, fMaxAnim, fMaxAnim);
            float fLogX = CRender.Get2DRightX() - 96.0f;
            float fLogY = CRender.Get2DMiddleY() + 50.0f;

            xForm.Set(0.0f, 1.0f, 1.0f, fLogX, fLogY, 0.0f, null);
            pRB.DrawSprite(xForm, m_ScrollSprites.Get(0), uAlpha, 2.0f);

            // The thumb's offset from the track centre runs from -208 at m_fScroll 0 to +208 at
            // m_fScroll 1.
            float fScrollerPosY = (m_fScroll - 0.5f) * (416.0f);
            xForm.Set(0.0f, 1.0f, 1.0f, fLogX, fLogY + fScrollerPosY, 0.0f, null);
            pRB.DrawSprite(xForm, m_ScrollSprites.Get(1), uAlpha, 0.0f);

            // Stencil Quad
            pRB.DrawRect(m_StencilMaterial, CRender.Get2DLeftX(), CRender.Get2DTopY(), CRender.Get2DRightX(), CRender.Get2DTopY() + 97.5f, uint.MaxValue, 0.0f);

            // Runs one step of the fetch state machine. Init has no timeout and waits here until
            // stats are idle and authenticated.
            switch (m_ScreenState)
            {
                case EAchievementScreenState.Init:
                    if (!CStats.IsBusy() && CStats.IsAuthenticated())
                    {
                        // Only the gamer at PlayerIndex.One is queried. If that slot has no
                        // signed-in gamer, the screen goes straight to Error.
                        SignedInGamer signedIngamer = Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[PlayerIndex.One];
                        if (signedIngamer != null)
                        {
                            signedIngamer.BeginGetAchievements(new AsyncCallback(this.SignedInGamer_GetAchievementsCallback), signedIngamer);
                            m_ScreenState = EAchievementScreenState.WaitingForLive;
                        }
                        else
                        {
                            m_ScreenState = EAchievementScreenState.Error;
                        }
                    }
                    break;
                case EAchievementScreenState.WaitingForLive:
                    // Waiting time accumulates frame by frame. Once it reaches 360, the state
                    // becomes Error.
                    m_fTimeout += fTimeStep;
                    
                    if (m_fTimeout >= m_fTimeoutDuration)
                    {
                        m_ScreenState = EAchievementScreenState.Error;
                    }
                    else
                    {
                        RenderWait(pRB, fAnim, fTimeStep);
                    }
                    break;
                case EAchievementScreenState.Display:
                    RenderAchievements(pRB, fAnim);
                    break;
                case EAchievementScreenState.Error:
					{
						// The error state reuses the leaderboard error string, wrapped and centred
						// on screen.
						string text = CLocaliser.GetString("UI_LEADERBOARD_ERROR");
						xWrapper.Wrap(ref text);
						xWrapper.Render(CRender.Get2DCentreX(), CRender.Get2DMiddleY(), (uint)CFont.ERenderFlags.HCenter | (uint)CFont.ERenderFlags.VCenter, ref xColour, ref xColour);
						break;
					}
            }

            // The arrow button is polled in every state, so the screen can be left while still
            // waiting.
            if (bOK)
            {
                m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.PopScreen);
            }
        }

        /// <summary>
        /// Draws the visible rows of m_AchievementList, shifted by the current scroll. fA fades the
        /// icons and text together.
        /// </summary>
        public void RenderAchievements(CRenderBuffer pRB, float fA)
        {
            // The icon and name column starts 360 left of centre (the value of
            // m_fTimeoutDuration). The right-aligned points column sits 720 to the right of that.
            float fIconOffset = CRender.Get2DCentreX() - m_fTimeoutDuration;
            float fPointsOffset = fIconOffset + 720; 
            float fBaseHeight = CRender.Get2DMiddleY() - 200.0f;

            uint uTextColour = CRender.RGBA(fA, fA, fA, fA);

            SVector xBasicColour = (m_pUI.GetColour(EUIColour.PlainText));
            SVector xHighlightColour = m_pUI.GetColour(EUIColour.TitleText);
            SVector xLockedColour = m_pUI.GetColour(EUIColour.GreyedText);

            float fScrollY = m_fScroll * m_fScrollDist;

            // The font stencil flag is on only for the list rows and is turned off again after the
            // loop.
            m_pMainFont.SetStencil(true);

            CXForm2D xForm = CXForm2D.GetTempInstance();

            int iSize = m_AchievementList.Count;
            for (int i = 0; i < iSize; ++i)
            {
                CAchievementDef xDef = m_AchievementList[i].AchievementDef;
                CAchievementState xState = m_AchievementList[i].State;

                if (xDef != null && xState != null)
                {
                    // Row i sits i pitches below a base 200 above the middle. It then moves by
                    // m_fScroll times the negative scroll distance, so scrolling pushes rows up.
                    float fPosY = (fBaseHeight + (i * m_fAchiOffset)) + fScrollY;

                    // early out for things you can't see
                    bool bPastBottom = fPosY > CRender.Get2DBottomY();
                    // Rows whose top is past the bottom edge, or within 40 of the top, are skipped
                    // entirely rather than partly drawn.
                    bool bPastTop = fPosY < (CRender.Get2DTopY() + 40.0f);
                    if (!(bPastBottom || bPastTop))
                    {
                        // which icon to use
                        int iIcon = m_AchievementList[i].bEarned ? xDef.iIcon : 3;

                        string szDesc = (iIcon == 3) ? xDef.szLockedDesc : xDef.szDescription;
                        string szAchievementScore = String.Format("{0}", xDef.iPoints);
                        SVector xNameColour = (iIcon == 3) ? xLockedColour : xHighlightColour;
                        SVector xPtsColour = (iIcon == 3) ? xLockedColour : xBasicColour;
                        SVector xDescColour = xBasicColour;
                        xNameColour.fW = fA;
                        xPtsColour.fW = fA;
                        xDescColour.fW = fA;

                        // icon
                        xForm.Set(0.0f, 0.9f, 0.9f, fIconOffset - 50.0f, fPosY + 16.0f + 15.0f, 0.0f, null);
                        pRB.DrawSprite(xForm, m_IconSprites.Get(iIcon), uTextColour, 0.0f);

                        // text
                        m_pMainFont.RenderString(xDef.szShortName, fIconOffset, fPosY, m_fBasicHeight, (int)(CFont.ERenderFlags.Left), ref xNameColour);
                        m_pMainFont.RenderString(szAchievementScore, fPointsOffset, fPosY, m_fBasicHeight, (int)(CFont.ERenderFlags.Right), ref xPtsColour);
                        float fDescriptionHeight = m_fDescriptionHeight;
                        // For Russian, descriptions are drawn 6 larger than the Smaller font size.
                        if (CLocaliser.CurrentLang == "ru-RU")
                        {
                            fDescriptionHeight += 6.0f;
                        }
                        m_pMainFont.RenderString(szDesc, fIconOffset, fPosY + m_fBasicHeight, fDescriptionHeight, (int)(CFont.ERenderFlags.Left), ref xDescColour);

                        // point icon
                        xForm.Set(0.0f, 0.8f, 0.8f, fPointsOffset + 27.0f, fPosY + 17.5f, 0.0f, null);
                        // The points icon colour has its RGB multiplied by its own alpha, so it
                        // darkens as it fades.
                        SVector xDarkDude = xPtsColour;
                        xDarkDude.fX *= xPtsColour.fW;
                        xDarkDude.fY *= xPtsColour.fW;
                        xDarkDude.fZ *= xPtsColour.fW;
                        pRB.DrawSprite(xForm, m_IconSprites.Get((int)EIconSprite.GScore), xDarkDude.ToARGB(), 0.0f);
                    }
                }
            }
            m_pMainFont.SetStencil(false);
        }

        /// <summary>
        /// Draws the wait spinner: seven dots on a 24-pixel circle, pi/4 apart so one of eight
        /// slots stays empty, turning at -3.5 radians per unit of fTime. Dot 0 uses the highlight
        /// colour.
        /// </summary>
        private void RenderWait(CRenderBuffer pRB, float fA, float fTimer)
        {

            // fTime only grows while waiting and is never reset, so on a later visit the spinner
            // resumes from its last angle.
            fTime += fTimer;

            SVector xBasicColour = (m_pUI.GetColour(EUIColour.PlainText));
            SVector xHighlightColour = m_pUI.GetColour(EUIColour.TitleText);

            xBasicColour.fW = fA;

            for (int i = 0; i < 7; i++)
            {
                float angle = -3.5f * fTime + i * CMath.Pi() / 4.0f;
                float xOffset = CMath.Sin(angle) * 24.0f;
                float yOffset = CMath.Cos(angle) * 24.0f;
                SVector vColour = (i == 0) ? xHighlightColour : xBasicColour;
                m_pMainFont.RenderString(".", CRender.Get2DCentreX() + xOffset, CRender.Get2DMiddleY() + yOffset - 30.0f, m_pUI.GetFontSize(EUIFontSize.Normal), (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.VCenter, ref vColour);
            }


            m_pMainFont.RenderString(CLocaliser.GetString("UI_LEADERBOARD_WAIT"), CRender.Get2DCentreX(), CRender.Get2DMiddleY() + 30.0f, m_pUI.GetFontSize(EUIFontSize.Normal), (int)CFont.ERenderFlags.HCenter, ref xBasicColour);
        }

        // Data
        private CButtonState m_xOKButton;
        private CTouchScroller m_xScroller;

        private CMaterial m_ScrollMaterial;
        private CSpriteSet m_ScrollSprites;
        /// <summary>
        /// Scroll position as a 0..1 fraction of m_fScrollDist.
        /// </summary>
        private float m_fScroll;
        private float m_fScrollDist;

        private float m_fBasicHeight;
        private float m_fDescriptionHeight;
        private float m_fAchiOffset;
        private float m_fAdjust = 10.0f;

        private CMaterial m_TitleMaterial;
        private CSpriteDef m_TitleSprite;

        private CMaterial m_IconMaterial;
        private CSpriteSet m_IconSprites;

        private CMaterial m_StencilMaterial;

        /// <summary>
        /// Frames 0 to 3 are 74-pixel icons stacked down the texture and centred on their pivot.
        /// The fifth frame is a smaller 42 by 44 image.
        /// </summary>
        private SSpriteFrame[] g_aIconFrames = new SSpriteFrame[]{
            new SSpriteFrame(0, 0, 74, 74, 37, 37),
            new SSpriteFrame(0, 74, 74, 74, 37, 37),
            new SSpriteFrame(0, 148, 74, 74, 37, 37),
            new SSpriteFrame(0, 222, 74, 74, 37, 37),
            new SSpriteFrame(0, 310, 42, 44, 20, 22)
        };

        /// <summary>
        /// Frame 0 is the scroll bar track (40 by 488) and frame 1 is the thumb (26 by 72), each
        /// pivoted near its centre.
        /// </summary>
        private SSpriteFrame[] g_aScrollFrames = new SSpriteFrame[]{
            new SSpriteFrame(0, 0, 40, 488, 21, 244),
            new SSpriteFrame(42, 0, 26, 72, 13, 36),
        };
 
        private List<SAchievement> m_AchievementList;
        private AchievementCollection achievementCollection;
        private int m_GamerScore;

        private EAchievementScreenState m_ScreenState;
        private float m_fTimeout;
        private float fTime;
        private CWordWrapper xWrapper;
    }
}
