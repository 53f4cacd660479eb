/*
 * Keeps the running tally for one level: totals and collected counts for each pickup kind, hit
 * points, a countdown timer with bonus time, a record flag, and references to the player, second
 * player, exit and boss entities. Reset clears the tally. Init resets it and then loads the
 * current level's time limit and par time from the game data, after which gameplay code counts
 * pickups and ticks the timer. The results screen reads the timer and added time back to work out
 * how long the level took.
 */
using TwoDeeXNA;

namespace LittleAcornsXNA
{
	public class CLevelData
	{
		public CLevelData()
		{
			Reset();
		}

		/// <summary>
		/// Hit points restart at 3. m_SecondPlayer and m_vSpawnPos are not touched here, so they
		/// keep earlier values until they are set again.
		/// </summary>
		public void Reset()
		{
			m_iTotalCollectables = 0;
			m_iCollectedCollectables = 0;
			m_iTotalAcorns = 0;
			m_iCollectedAcorns = 0;
			m_iTotalBabySquirrels = 0;
			m_iCollectedBabySquirrels = 0;
			m_iTotalFruit = 0;
			m_iCollectedFruit = 0;
			m_iDamageCount = 0;
			m_iHitpoints = 3;
			m_fLevelTime = 0;
			m_fParTime = 0;
			m_fCurrentTime = 0;
			m_fTotalTimePenalties = 0;
			m_fAddedTime = 0;
			m_bAcornRecord = false;
			m_bTimeRecord = false;
			m_Player = null;
			m_Exit = null;
			m_Boss = null;
		}

		public void Init(CGameData gameData)
		{
			// Reset has to come first, or it would zero the limits loaded below.
			Reset();
			int iLevel = gameData.GetCurrentLevel();
			m_fCurrentTime = gameData.GetLevelTimeLimit(iLevel);
			m_fParTime = gameData.GetLevelParTime(iLevel);
		}

		/// <summary>
		/// Clamps at zero, so the timer never goes negative and IsTimeOut stays true once zero is
		/// reached.
		/// </summary>
		public void DecTimer(float fTimeStep)
		{
			m_fCurrentTime = m_fCurrentTime - fTimeStep;
			if(m_fCurrentTime < 0)
			{
				m_fCurrentTime = 0;
			}
		}

		public void SetPlayer(CPlayerEntity player)
		{
			m_Player = player;
			// The spawn position is taken when the player is registered, so it is wherever the
			// entity stands at that moment.
			m_vSpawnPos = player.GetPosition();
		}

		public void SetSecondPlayer(CPlayerEntity player)
		{
			m_SecondPlayer = player;
		}

		public void SetExit(CExitEntity exit)
		{
			m_Exit = exit;
		}

		public void SetBoss(CEntity boss)
		{
			m_Boss = boss;
		}
		
		public void IncTotalAcorns()
		{
			m_iTotalAcorns++;
		}

		public void IncTotalCollectables()
		{
			m_iTotalCollectables++;
		}

		public void IncTotalBabySquirrels()
		{
			m_iTotalBabySquirrels++;
		}

		public void IncCollectedAcorns()
		{
			m_iCollectedAcorns++;
		}

		public void IncCollectedCollectables()
		{
			m_iCollectedCollectables++;
		}

		public void IncCollectedBabySquirrels()
		{
			m_iCollectedBabySquirrels++;
		}

		public void IncTotalFruit()
		{
			m_iTotalFruit++;
		}

		public void IncCollectedFruit()
		{
			m_iCollectedFruit++;
		}

		public int GetCollectedAcorns()
		{
			return m_iCollectedAcorns;
		}

		public int GetTotalAcorns()
		{
			return m_iTotalAcorns;
		}
		public int GetCollectedFruit()
		{
			return m_iCollectedFruit;
		}

		public int GetTotalFruit()
		{
			return m_iTotalFruit;
		}

		public int GetCollectedBabySquirrels()
		{
			return m_iCollectedBabySquirrels;
		}

		public int GetTotalBabySquirrels()
		{
			return m_iTotalBabySquirrels;
		}

		public CPlayerEntity GetPlayer()
		{
			return m_Player;
		}

		public CPlayerEntity GetSecondPlayer()
		{
			return m_SecondPlayer;
		}

		public CExitEntity GetExit()
		{
			return m_Exit;
		}

		public CEntity GetBoss()
		{
			return m_Boss;
		}

		public SVector2D GetPlayerSpawnPos()
		{
			return m_vSpawnPos;
		}

		public float GetTimer()
		{
			return m_fCurrentTime;
		}

		public float GetAddedTime()
		{
			return m_fAddedTime;
		}

		public bool IsTimeOut()
		{
			return m_fCurrentTime <= 0;
		}

		/// <summary>
		/// Bonus time goes onto the countdown and also into its own total, because time taken is
		/// limit minus remaining plus added: a limit of 120 with 40 left and 10 added gives 90.
		/// </summary>
		public void AddTime(float fTime)
		{
			m_fCurrentTime += fTime;
			m_fAddedTime += fTime;
		}

		public void FlagTimeRecord()
		{
			m_bTimeRecord = true;
		}

		public bool IsTimeRecord()
		{
			return m_bTimeRecord;
		}

		public void AddHitPoint()
		{
			m_iHitpoints++;
		}

		public void DecHitPoints()
		{
			m_iHitpoints--;
		}

		public int GetHitPoints()
		{
			return m_iHitpoints;
		}

		protected int m_iTotalCollectables;
		protected int m_iCollectedCollectables;
		protected int m_iTotalAcorns;
		protected int m_iCollectedAcorns;
		protected int m_iTotalBabySquirrels;
		protected int m_iCollectedBabySquirrels;
		protected int m_iTotalFruit;
		protected int m_iCollectedFruit;
		protected int m_iDamageCount;
		protected int m_iHitpoints;
		protected float m_fLevelTime;
		protected float m_fParTime;
		protected float m_fCurrentTime;
		protected float m_fTotalTimePenalties;
		protected float m_fAddedTime;
		protected bool m_bAcornRecord;
		protected bool m_bTimeRecord;
		protected CPlayerEntity m_Player;
		protected CPlayerEntity m_SecondPlayer;
		protected CExitEntity m_Exit;
		protected CEntity m_Boss;
		protected SVector2D m_vSpawnPos;
	};
}
