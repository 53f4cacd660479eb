/*
 * Tracks achievements for the game: a static table of definitions indexed by EAchievement,
 * per-achievement progress and sync flags held in CGameData, posting through CStats, and an
 * on-screen popup queue. Init must store the game data before any method that reads achievement
 * state. ReportProgress raises local progress and, at the target, marks the entry out of sync and
 * queues a popup. Update, called every frame, starts at most one post at a time and waits for
 * CStats to finish before marking that entry in sync. RenderPopups advances and draws the front of
 * the popup queue, so popup timing depends on it being called each frame.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Storage;
using TwoDeeXNA;
#endregion

namespace LittleAcornsXNA
{
	public class CAchievements
	{
		/// <summary>
		/// Game data that owns each achievement's progress and sync flag; all methods except
		/// GetAchievementDef, GetTotalPoints and RenderPopups read it, so Init must run first.
		/// </summary>
		protected static CGameData			s_pGameData;
		/// <summary>
		/// Raised after a post succeeds to show that saved achievement state has changed; nothing
		/// in this class clears it.
		/// </summary>
		protected static bool				s_bNeedsToSave;
		/// <summary>
		/// Which achievement the outstanding post belongs to, so Update can mark the right entry in
		/// sync when CStats finishes.
		/// </summary>
		protected static EAchievement		s_eCurrentAchievement;
		/// <summary>
		/// True from a successful ReportAchievementProgress call until CStats is no longer busy;
		/// while it is set, Update starts no new post.
		/// </summary>
		protected static bool				s_bPosting;
		/// <summary>
		/// Seconds left before posting may start again; Update lowers it by the time step and
		/// clamps it at zero.
		/// </summary>
		protected static float				s_fRetryTimer = 0.0f;

		// Popup queue for "Achievement Completed!"
		protected static int[]				s_asPopupQueue = new int[20];
		/// <summary>
		/// Number of filled queue entries; entry 0 is the popup on screen and the rest wait in
		/// order. Once 20 are queued, further unlocks get no popup.
		/// </summary>
		protected static int				s_iNumQueuedPopups = 0;
		/// <summary>
		/// Runs from 1 down to 0 for the popup on screen; RenderPopups lowers it by 0.35 per second
		/// of time step, so each popup lasts about 2.9 seconds.
		/// </summary>
		protected static float				s_fPopupTimer = 0.0f;
		/// <summary>
		/// One sprite definition reused for every piece of the popup; RenderPopups re-initialises
		/// it before each draw.
		/// </summary>
		protected static CSpriteDef			s_xPopUpSprite = new CSpriteDef();

		// Data ---------------------------------------
		protected static CAchievementDef[] s_aAchiDefs =
		{
			//                                             Progress
			//          ID String                Name    Desc	Locked    Target  Points hidden		Category
			new CAchievementDef("Year1",                CLocaliser.GetString("ACHIEVEMENT_NAME_9"), CLocaliser.GetString("ACHIEVEMENT_DESC_9"), CLocaliser.GetString("ACHIEVEMENT_LOCKED_DESC_9"), 20, 10, false,  (int)ECollectionCategory.Year1 ),
			new CAchievementDef("Year2",                CLocaliser.GetString("ACHIEVEMENT_NAME_10"), CLocaliser.GetString("ACHIEVEMENT_DESC_10"), CLocaliser.GetString("ACHIEVEMENT_LOCKED_DESC_10"), 20, 10, false,  (int)ECollectionCategory.Year1 ),
			new CAchievementDef("Year3",                CLocaliser.GetString("ACHIEVEMENT_NAME_11"), CLocaliser.GetString("ACHIEVEMENT_DESC_11"), CLocaliser.GetString("ACHIEVEMENT_LOCKED_DESC_11"), 20, 10, false,  (int)ECollectionCategory.Year1 ),
			new CAchievementDef("Year4",                CLocaliser.GetString("ACHIEVEMENT_NAME_12"), CLocaliser.GetString("ACHIEVEMENT_DESC_12"), CLocaliser.GetString("ACHIEVEMENT_LOCKED_DESC_12"), 20, 10, false,  (int)ECollectionCategory.Year1 ),
			new CAchievementDef("Year1FullClear",       CLocaliser.GetString("ACHIEVEMENT_NAME_13"), CLocaliser.GetString("ACHIEVEMENT_DESC_13"), CLocaliser.GetString("ACHIEVEMENT_LOCKED_DESC_13"), 20, 10, false,  (int)ECollectionCategory.Year2 ),
			new CAchievementDef("Year2FullClear",       CLocaliser.GetString("ACHIEVEMENT_NAME_14"), CLocaliser.GetString("ACHIEVEMENT_DESC_14"), CLocaliser.GetString("ACHIEVEMENT_LOCKED_DESC_14"), 20, 10, false,  (int)ECollectionCategory.Year2 ),
			new CAchievementDef("Year3FullClear",       CLocaliser.GetString("ACHIEVEMENT_NAME_15"), CLocaliser.GetString("ACHIEVEMENT_DESC_15"), CLocaliser.GetString("ACHIEVEMENT_LOCKED_DESC_15"), 20, 10, false,  (int)ECollectionCategory.Year2 ),
			new CAchievementDef("Year4FullClear",       CLocaliser.GetString("ACHIEVEMENT_NAME_16"), CLocaliser.GetString("ACHIEVEMENT_DESC_16"), CLocaliser.GetString("ACHIEVEMENT_LOCKED_DESC_16"), 20, 10, false,  (int)ECollectionCategory.Year2 ),
			new CAchievementDef("Perfectionist",        CLocaliser.GetString("ACHIEVEMENT_NAME_17"), CLocaliser.GetString("ACHIEVEMENT_DESC_17"), CLocaliser.GetString("ACHIEVEMENT_LOCKED_DESC_17"), 60, 10, true,  (int)ECollectionCategory.Year2 ),
			new CAchievementDef("HourPlayed",           CLocaliser.GetString("ACHIEVEMENT_NAME_19"), CLocaliser.GetString("ACHIEVEMENT_DESC_19"), CLocaliser.GetString("ACHIEVEMENT_LOCKED_DESC_19"), 3600, 10, false, (int)default(ECollectionCategory) ),
			new CAchievementDef("GrappleCombo",         CLocaliser.GetString("ACHIEVEMENT_NAME_21"), CLocaliser.GetString("ACHIEVEMENT_DESC_21"), CLocaliser.GetString("ACHIEVEMENT_LOCKED_DESC_21"),    1, 10, false,  (int)ECollectionCategory.Year2 ),
			new CAchievementDef("GrappleMaster",        CLocaliser.GetString("ACHIEVEMENT_NAME_22"), CLocaliser.GetString("ACHIEVEMENT_DESC_22"), CLocaliser.GetString("ACHIEVEMENT_LOCKED_DESC_22"), 1000, 10, false,  (int)ECollectionCategory.Year2 ),
			new CAchievementDef("JollyJumper",          CLocaliser.GetString("ACHIEVEMENT_NAME_20"), CLocaliser.GetString("ACHIEVEMENT_DESC_20"), CLocaliser.GetString("ACHIEVEMENT_LOCKED_DESC_20"), 2500, 10, false,  (int)ECollectionCategory.Year2 ),
			new CAchievementDef("FruitFrenzy",          CLocaliser.GetString("ACHIEVEMENT_NAME_23"), CLocaliser.GetString("ACHIEVEMENT_DESC_23"), CLocaliser.GetString("ACHIEVEMENT_LOCKED_DESC_23"),  100, 10, false,  (int)ECollectionCategory.Year2 ),
			new CAchievementDef("ComboKill",            CLocaliser.GetString("ACHIEVEMENT_NAME_24"), CLocaliser.GetString("ACHIEVEMENT_DESC_24"), CLocaliser.GetString("ACHIEVEMENT_LOCKED_DESC_24"),    1, 10, false, (int)ECollectionCategory.Year2 ),
			new CAchievementDef("MultiKill",            CLocaliser.GetString("ACHIEVEMENT_NAME_25"), CLocaliser.GetString("ACHIEVEMENT_DESC_25"), CLocaliser.GetString("ACHIEVEMENT_LOCKED_DESC_25"),    1, 10, false,  (int)ECollectionCategory.Year1 ),
			new CAchievementDef("Pinball",              CLocaliser.GetString("ACHIEVEMENT_NAME_27"), CLocaliser.GetString("ACHIEVEMENT_DESC_27"), CLocaliser.GetString("ACHIEVEMENT_LOCKED_DESC_27"),    1, 10, false,  (int)ECollectionCategory.Year1 ),
			new CAchievementDef("Elevators",            CLocaliser.GetString("ACHIEVEMENT_NAME_28"), CLocaliser.GetString("ACHIEVEMENT_DESC_28"), CLocaliser.GetString("ACHIEVEMENT_LOCKED_DESC_28"),    1, 10, false,  (int)ECollectionCategory.Year1 ),
			new CAchievementDef("SparkleMotion",        CLocaliser.GetString("ACHIEVEMENT_NAME_30"), CLocaliser.GetString("ACHIEVEMENT_DESC_30"), CLocaliser.GetString("ACHIEVEMENT_LOCKED_DESC_30"),    1, 10, false,  (int)ECollectionCategory.Year1 ),
			new CAchievementDef("NiceCatch",            CLocaliser.GetString("ACHIEVEMENT_NAME_32"), CLocaliser.GetString("ACHIEVEMENT_DESC_32"), CLocaliser.GetString("ACHIEVEMENT_LOCKED_DESC_32"),    1, 10, false,  (int)ECollectionCategory.Year2 ),
		};

		//=====================================================================
		/// Init
		/// </summary>
		public static void Init(CGameData pGameData)
		{
			// Only stores the reference; the definitions table is already built when the class's
			// static fields are initialised, with its strings fetched from CLocaliser at that
			// point.
			s_pGameData = pGameData;
		}

		//=====================================================================
		public static CAchievementDef GetAchievementDef(EAchievement eAchi)
		{
			// The table is indexed by the enum's integer value, so the order of entries in
			// s_aAchiDefs must match EAchievement; a value past the last entry throws
			// IndexOutOfRangeException.
			return s_aAchiDefs[(int)eAchi];
		}

		//=====================================================================
		/// GetTotalPoints
		/// </summary>
		public static int GetTotalPoints()
		{
			// Sums the points of every definition whatever its state: with the 20 entries at 10
			// points each this returns 200.
			int iTotalPoints = 0;

			for (int iAchi = 0; iAchi < s_aAchiDefs.Length; iAchi++)
			{
				iTotalPoints += s_aAchiDefs[iAchi].iPoints;
			}

			return iTotalPoints;
		}

		//=====================================================================
		/// GetAwardedPoints
		/// </summary>
		public static int GetAwardedPoints()
		{
			int iAwardedPoints = 0;

			for (int iAchi = 0; iAchi < s_aAchiDefs.Length; iAchi++)
			{
				CAchievementState state = s_pGameData.GetAchievementState((EAchievement)iAchi);

				// An entry counts once local progress reaches its target, whether or not Update
				// has posted it yet.
				bool bUnlocked = state.iLocalProgress >= s_aAchiDefs[iAchi].iTargetProgress;

				if (bUnlocked)
				{
					iAwardedPoints += s_aAchiDefs[iAchi].iPoints;
				}

			}

			return iAwardedPoints;
		}

		//=====================================================================
		public static void Update(float fTimeStep, bool bAllowPosting)
		{
			// The cooldown keeps ticking even while a post is in flight.
			s_fRetryTimer = CMath.Max(0.0f, s_fRetryTimer - fTimeStep);

			// The first branch finishes an outstanding post and the second looks for a new one, so
			// there is never more than one post in flight.
			if (s_bPosting)
			{
				if (!CStats.IsBusy())
				{
					// A failed post leaves bInSync false, so the same entry is picked up again
					// once the retry timer reaches zero.
					s_bPosting = false;

					if (CStats.LastOperationSucceeded())
					{
						CAchievementState state = s_pGameData.GetAchievementState(s_eCurrentAchievement);
						state.bInSync = true;
						s_bNeedsToSave = true;
					}
					else
					{
						s_fRetryTimer = 15.0f; // Don't resend failed achievements for 15 secs before re-check

					}
				}
			}
			else if( bAllowPosting && s_pGameData.IsFullVersion() && !CStats.IsBusy() && s_fRetryTimer <= 0.0f )
			{
				// See what needs to be sent
				for (int iAchi = 0; iAchi < (int)EAchievement.NUM_ACHIEVEMENTS; iAchi++)
				{
					CAchievementState state = s_pGameData.GetAchievementState((EAchievement)iAchi);
					// The !s_bPosting test stops this loop from starting a second post after one
					// was started earlier in the same pass; entries already in sync are skipped.
					if (!state.bInSync && !s_bPosting)
					{
						int iTotalProgress	= s_aAchiDefs[iAchi].iTargetProgress;
						// Integer percentage of the target: with target 3600 and progress 3599
						// this gives 359900 / 3600 = 99, so only the full target yields 100.
						int iPercent		= (state.iLocalProgress * 100 ) / iTotalProgress;
						// Keeps anything below its target from being sent as 100.
						if (state.iLocalProgress < iTotalProgress && iPercent == 100)
						{
							iPercent = 99;
						}

						// Entries below 100 percent are skipped here and stay out of sync.
						if (iPercent == 100)
						{
							// The live system only uploads achievements with 100% no matter what we say.
							if (CStats.ReportAchievementProgress(s_aAchiDefs[iAchi].szID, iPercent ) )
							{
								// Only a call that returned true marks a post as outstanding; on
								// false the loop moves on to the next out-of-sync entry.
								s_bPosting = true;
								s_eCurrentAchievement = (EAchievement)iAchi;
							}
						}
					}
				}
			}

		}

		/// ========================================================
		/// ReportProgress
		/// ========================================================
		public static void ReportProgress(EAchievement eAchi, int iProgressCount = 1, bool bAbsolute = false )
		{
			// By default iProgressCount is added to current progress; with bAbsolute it replaces
			// it.
			CAchievementState state = s_pGameData.GetAchievementState(eAchi);
			CAchievementDef def = s_aAchiDefs[(int)eAchi];

			bool bReportable = s_pGameData.IsFullVersion();

			// Progress only moves forward, and stops at the target.
			int iProgress = CMath.Min(bAbsolute ? iProgressCount : state.iLocalProgress + iProgressCount, def.iTargetProgress);
			// Example with target 20 and progress 18: adding 5 gives Min(23, 20) = 20, which is
			// stored and unlocks; any later call computes 20 again and returns here, so each
			// achievement is unlocked and queued only once. An absolute value below current
			// progress also returns here.
			if (iProgress <= state.iLocalProgress)
			{
				return;
			}

			state.iLocalProgress = iProgress;

			// Reaching the target unlocks it: Update posts it once the game is the full version,
			// and only the full version announces it.
			if (iProgress >= def.iTargetProgress)
			{
				// Update only considers entries whose bInSync is false.
				state.bInSync = false;

				// With the queue full the unlock still counts, but no popup is shown for it.
				if (bReportable && s_iNumQueuedPopups < s_asPopupQueue.Length)
				{
					// Only a popup added to an empty queue starts the timer and sound; later ones
					// wait until RenderPopups moves them to the front.
					if (s_iNumQueuedPopups == 0)
					{
						s_fPopupTimer = 1.0f;
						CGameSounds.Play(EGameSound.Achievement, 1.0f, 1.0f);
					}
					s_asPopupQueue[s_iNumQueuedPopups++] = (int)eAchi;
				}
			}
		}

		//============================================================================
		public static void RenderPopups()
		{
			// With nothing queued the timer is left alone and nothing is drawn.
			if (s_iNumQueuedPopups == 0)
			{
				return;
			}

			// The timer advances here, in the render call, from the engine's time step rather than
			// a parameter.
			float fTimeStep = CBase.GetTimeStep();

			s_fPopupTimer -= fTimeStep * 0.35f;

			// fAlpha drives the slide, not transparency: from timer 1 to 0.9 it falls from 1 to 0,
			// stays 0 in between, and climbs from 0 to 1 as the timer goes from 0.1 to 0. Example:
			// timer 0.95 gives (0.95 - 0.9) / 0.1 = 0.5.
			float fAlpha = 0.0f;
			if (s_fPopupTimer > 0.9f)
			{
				fAlpha = (s_fPopupTimer-0.9f) / 0.1f;
			}
			if (s_fPopupTimer < 0.1f)
			{
				fAlpha = (0.1f-s_fPopupTimer) / 0.1f;
			}

			// The loop form copes with a timer that has passed zero: each pass drops the front
			// entry by shifting the rest down one, then restarts the timer at 1 and plays the
			// sound for the next popup.
			while (s_fPopupTimer <= 0.0f)
			{
				s_iNumQueuedPopups--;

				if(s_iNumQueuedPopups == 0)
				{
					s_fPopupTimer = 0.0f;
					// Returning here skips drawing in the frame where the last popup ends.
					return;
				}

				for (int i=0;i<s_iNumQueuedPopups;i++)
				{
					s_asPopupQueue[i] = s_asPopupQueue[i+1];
				}

				s_fPopupTimer = 1.0f;
				CGameSounds.Play(EGameSound.Achievement, 1.0f, 1.0f);
			}

			int iPopup = s_asPopupQueue[0];

			CUI ui = CGame.GetInstance().GetUI();

			CMaterial mat = ui.GetMaterial(EUITexture.AchievementPopup);
			CRenderBuffer rb = CRender.Get2DRenderBuffer();

			float fCentreX = CRender.Get2DCentreX();

			// With fAlpha 0 the popup sits at height 50; as SmoothStep(fAlpha) grows the height
			// drops by up to 120, giving the slide at the start and end of each popup.
			float height = 50.0f - CMath.SmoothStep(fAlpha) * 120.0f;

			// Banner drawn from a 420 by 64 region of the popup texture at the screen centre.
			s_xPopUpSprite.Init(mat, 0, 0, 420, 64, 210, 32 );
			CXForm2D xform = CXForm2D.GetTempInstance();
			xform.Set(0.0f, 1.0f, 1.0f, fCentreX, height);
			rb.DrawSprite( xform, s_xPopUpSprite, 0xffffffff, -150.0f );

			SVector col = new SVector(1.0f, 1.0f, 1.0f, 1.0f);

			CFont font = ui.GetFont();
			float fFontSize = ui.GetFontSize(EUIFontSize.Normal) - 3;
			string sText = s_aAchiDefs[iPopup].szShortName;
			// The text's measured width is used below to place the icon and rays to its left.
			float fTextX = font.GetStringLength(sText, fFontSize);
			float fOffset = 17.0f;
			// Text is centred fOffset to the right of screen centre, leaving room for the icon.
			ui.GetFont().RenderString(sText, fCentreX + fOffset, height, fFontSize, (int)CFont.ERenderFlags.HCenter | (int)CFont.ERenderFlags.VCenter, ref col, -155.0f);

			s_xPopUpSprite.Init(mat, 466, 6, 46, 50, 477, 32);
			// Icon sits half the text width left of centre, minus fOffset, so it lines up just
			// left of the shifted text.
			xform.Set(0.0f, 1.0f, 1.0f, fCentreX - fTextX * 0.5f - fOffset, height);
			rb.DrawSprite(xform, s_xPopUpSprite, 0xffffffff, -155.0f);

			mat = ui.GetMaterial(EUITexture.MiniRays);

			s_xPopUpSprite.Init(mat, 0, 0, 128, 128, 64, 64);
			// Rays sit 12 units right of the icon position and their rotation follows
			// s_fPopupTimer times 300, so they turn as the popup plays.
			xform.Set(s_fPopupTimer * 300.0f, 1.0f, 1.0f, fCentreX - fTextX * 0.5f + 12.0f - fOffset, height);
			rb.DrawSprite(xform, s_xPopUpSprite, 0x50FFFFFF, -160.0f);
		}

		//=====================================================================
		/// GetDebugStatusString
		/// </summary>
		public static String GetDebugStatusString()
		{
			String st;

			int iNumOutOfSync = 0;
			// Stays -1 when every entry is in sync.
			int iFirstToSync = -1;
			for (int i=0;i<(int)EAchievement.NUM_ACHIEVEMENTS;i++)
			{
				CAchievementState state = s_pGameData.GetAchievementState((EAchievement)i);
				if (!state.bInSync)
				{
					// Counts entries not yet in sync.
					iNumOutOfSync++;
					if (iFirstToSync < 0)
					{
						iFirstToSync = i;
					}
				}
			}

			// Example output: "3 to sync, first: 5 (Posting)".
			st = String.Format("{0} to sync, first: {1} {2}", iNumOutOfSync, iFirstToSync, (s_bPosting ? "(Posting)" : "(Inactive)"));

			return st;
		}
	}
}
