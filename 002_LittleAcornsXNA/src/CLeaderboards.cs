/*
 * Keeps each leaderboard's best local score and posts out-of-sync boards to the stats service one
 * at a time. UpdateScores folds the latest save data into the per-board CLeaderboardState and
 * marks changed boards unsynced. Update is called each frame: it starts a post for one unsynced
 * board, then polls CStats until it is idle and marks that board synced only if its score did not
 * move meanwhile. Init must run first, since both methods read the CGameData stored there, and a
 * failed post blocks new posts for 15 seconds.
 */
using System.Linq;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
public class CLeaderboardState
{
	/// <summary>
	/// Best score on this device; on time boards it is hundredths of a second, and 0 means no time
	/// yet.
	/// </summary>
	public int iLocalScore;
	
	/// <summary>
	/// Starts true, so a fresh board is not posted until UpdateScores records a score for it.
	/// </summary>
	public bool bInSync;
	
	public CLeaderboardState()
	{
		iLocalScore=0;
		bInSync = true;
	}
}


public class CLeaderboards
{
	public static void Init( CGameData pGameData )
	{
		s_pGameData = pGameData;
	}

	public static void Update( float fTimeStep, bool bAllowPosting=true )
	{
		// Clamped at zero so the retry check below can compare against zero.
		s_fRetryTimer = CMath.Max( 0.0f, s_fRetryTimer-fTimeStep );

	
		if ( s_bPosting )
		{
			// check status - if no longer posting, clear disabled flag
			if ( !CStats.IsBusy() )
			{
				s_bPosting = false;
				
				if ( CStats.LastOperationSucceeded() )
				{
					CLeaderboardState pState = s_pGameData.GetLeaderboardState( s_eCurrentLeaderboard );
					// Only the board that was being posted is marked synced, and only if its
					// score has not changed since the post began.
					pState.bInSync = ( pState.iLocalScore==s_iPostingScore );
				}
				else
				{
					// system was busy, wait 15s before allowing another attempt
					s_fRetryTimer = 15.0f;
				}
			}
		}
		else if ( bAllowPosting && s_pGameData.IsFullVersion() && CStats.IsAuthenticated() && !CStats.IsBusy() && s_fRetryTimer<=0.0f )
		{	
			// find most important out of sync leaderboard
			for ( int iLeaderboard=0; iLeaderboard<(int)ELeaderboard.NUM_LEADERBOARDS; ++iLeaderboard )
			{
				CLeaderboardState pState = s_pGameData.GetLeaderboardState( (ELeaderboard)iLeaderboard );
				// Once a report call is accepted, s_bPosting is true and the remaining boards are
				// skipped, so at most one post starts per call, lowest index first.
				if ( !pState.bInSync && !s_bPosting )
				{
					int iScore = pState.iLocalScore;
					
					// Board 0 is posted even at zero; every other board needs a positive value,
					// since 0 there means no clear time.
					if ( iLeaderboard>0 && iScore<=0 ) { continue; }
					
					if ( CStats.ReportLeaderboardScore( g_strLeaderboardIDS[iLeaderboard], iScore ) )
					{
						s_bPosting = true;
						s_eCurrentLeaderboard = (ELeaderboard)iLeaderboard;
						s_iPostingScore = iScore;
					}
				}
			}
		}
	}
	
	public static void UpdateScores()
	{
		// update total
		int iScore = s_pGameData.GetOverallTotalCollectedAcorns();
		CLeaderboardState pState = s_pGameData.GetLeaderboardState( ELeaderboard.TotalAcorns );
		if ( pState!=null && iScore>pState.iLocalScore )
		{
			pState.iLocalScore = iScore;
			pState.bInSync = false;
		}
		
		// update world times
		for ( int iWorld=0; iWorld<CGameData.NumChapters; ++iWorld )
		{
			// Relies on the yearly time boards following Year1Time consecutively in ELeaderboard,
			// one per chapter.
			pState = s_pGameData.GetLeaderboardState( (ELeaderboard)((int)ELeaderboard.Year1Time+iWorld) );
			float fTime = s_pGameData.GetTotalClearTime( iWorld );
			if ( fTime>0.0f )
			{
				// Seconds become truncated hundredths: 83.456 s gives 8345.
				int iTime = (int)(fTime*100.0f);
				
				// lower is better
				if ( iTime<pState.iLocalScore || pState.iLocalScore<=0 )
				{
					pState.iLocalScore = iTime;
					pState.bInSync = false;
				}
			}
		}
	}
	
	public static string GetDebugStatusString()
	{
		return "";
	}
	
	protected static CGameData						s_pGameData = null;
	
	/// <summary>
	/// NUM_LEADERBOARDS serves as the no-board value until a post starts.
	/// </summary>
	protected static ELeaderboard					s_eCurrentLeaderboard = ELeaderboard.NUM_LEADERBOARDS;
	
	protected static bool							s_bPosting = false;
	
	private static int								s_iPostingScore = 0;
	
	protected static float							s_fRetryTimer = 0.0f;
	
	/// <summary>
	/// Indexed by ELeaderboard value, so the order must match the enum.
	/// </summary>
	public static string[]							g_strLeaderboardIDS = new string[]
	{	
		"TotalAcorns",
		"Year1Time",
		"Year2Time",
		"Year3Time",
		"Year4Time",	
	};
}

} // namespace LittleAcornsXNA
