/*
 * Moves players between linked portals. In Idle the portal checks every player. A player for whom
 * IsEntityControlled is false, and who comes within trigger range of an armed portal that has a
 * link, is handed this portal. The portal then runs a one-second Entering phase that shrinks and
 * spins, followed by a one-second Exiting phase at the link target that grows and unspins, and
 * finally releases the player.
 */
using TwoDeeXNA;

namespace LittleAcornsXNA
{
	public class CPortalEntity : CEntity
	{
		public CPortalEntity(CEntityManager mgr, CEntityInstanceData inst) : base(mgr, inst)
		{
			m_xSprites = new CSpriteSet();
			m_xSprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.Portal), s_aPortalFrames, (int)EPortalSprite.Count);
			m_eState = EPortalState.Idle;
			m_fPlayerCentreHeight = -35;
		}

		public override void Init()
		{
			// Starts unarmed; Idle arms it only once no player is inside the cooldown radius, so a
			// player already standing on it is not sent through straight away.
			m_bTriggerable = false;
			m_fSpin = 0;
			m_fScale = 0;
		}

		public override bool Update(float fTimeStep)
		{
			switch(m_eState)
			{
				case EPortalState.Entering:
				{
					m_fStateTimer -= fTimeStep;
					m_fScale = m_fStateTimer;
					m_fSpin = CMath.EaseIn(1.0f - m_fStateTimer) * 360 * 2;
					if(m_fStateTimer <= 0)
					{
						m_fStateTimer = 1.0f;
						m_eState = EPortalState.Exiting;
					}
					break;
				}
				case EPortalState.Exiting:
				{
					m_fStateTimer -= fTimeStep;
					m_fScale = 1.0f - m_fStateTimer;
					m_fSpin = CMath.EaseIn(m_fStateTimer) * 360 * 2;
					if(m_fStateTimer <= 0)
					{
						m_fStateTimer = 1.0f;
						m_eState = EPortalState.Idle;

						//Pop players out of the portals.
						for(int i = 0; i < m_Manager.GetNumPlayers(); ++i)
						{
							CPlayerEntity player = m_Manager.GetPlayer(i);
							if(player.GetPortal() == this)
							{
								player.TriggerPortal(null);
							}
						}
					}
					break;
				}
				case EPortalState.Idle:
				default:
				{
					bool bNonePlayerTooClose = true;
					for(int i = 0; i < m_Manager.GetNumPlayers(); ++i)
					{
						CPlayerEntity player = m_Manager.GetPlayer(i);
						// Measures from the player's position offset by m_fPlayerCentreHeight (-35
						// in Y) rather than from the raw position.
						SVector2D vPDist = player.GetPosition() + new SVector2D(0, m_fPlayerCentreHeight);
						vPDist -= m_vPos;
						float fDistSq = vPDist.MagnitudeSquared();
						const float fTriggerRange = 48;
						const float fCoolDownRange = 56;
						// Squared distances avoid a square root. The trigger range of 48 is
						// tighter than the cooldown range of 56, so a player must get past 56
						// before the portal re-arms.
						bool bPlayerTooClose = fDistSq < (fTriggerRange * fTriggerRange);

						//If trigger zone is available, and there is a valid endpoint, then let the player go through.
						if(!player.IsEntityControlled() && m_bTriggerable)
						{
							// Recorded for each eligible player, but once one player triggers,
							// m_bTriggerable goes false below, so later players in the loop skip
							// this and the value stays the triggering player's.
							m_vStartPos = player.GetPosition();
							if(bPlayerTooClose && m_LinkTarget != null)
							{
								player.TriggerPortal(this);
								m_fStateTimer = 1.0f;
								m_fScale = 1.0f;
								m_fSpin = 0;
								m_eState = EPortalState.Entering;
							}
						}

						//If the player is inside the zone, flag the trigger here as not usable.
						if(bPlayerTooClose)
						{
							m_bTriggerable = false;
						}

						if(fDistSq <= (fCoolDownRange * fCoolDownRange))
						{
							bNonePlayerTooClose = false;
						}
					} //for(int i = 0; i < m_Manager.GetNumPlayers(); ++i) end.

					//Once all players are outside the zones, trigger zone can be re-enabled.
					if(bNonePlayerTooClose)
					{
						m_bTriggerable = true;
					}
					break;
				}
			} //switch(m_eState) end.

			return true;
		}

		public SVector2D GetPlayerPos()
		{
			SVector2D vPlayerPos = m_vPos;
			
			if(m_eState == EPortalState.Exiting)
			{
				vPlayerPos = m_LinkTarget.GetPosition();
			}

			// With a centre height of -35 and a scale of 1 this adds 35 to Y, undoing the centre
			// offset; as the scale shrinks, the offset shrinks with it.
			vPlayerPos.fY -= m_fPlayerCentreHeight * m_fScale;

			if(m_eState == EPortalState.Entering)
			{
				const float fSCALE_TIME = 0.5f;
				// Weight on m_vStartPos: a timer of 1.0 gives 1, 0.75 gives 0.5 before smoothing,
				// and 0.5 or below gives 0, so the player slides onto the portal during the first
				// half second.
				float fLerpScale = CMath.Clamp((m_fStateTimer - fSCALE_TIME) * (1.0f / fSCALE_TIME), 0, 1);
				fLerpScale = CMath.SmoothStep(fLerpScale);

				vPlayerPos = vPlayerPos.Lerp(m_vStartPos, fLerpScale);
			}
			
			return vPlayerPos;
		}

		public float GetPlayerScale()
		{
			return m_fScale;
		}

		public float GetPlayerRotation()
		{
			return m_fSpin;
		}

		public override void Render()
		{
			CRenderBuffer buffer = m_Manager.GetSceneRenderBuffer(0);
			CXForm2D xform = CXForm2D.GetTempInstance();
			float fTime = m_Manager.GetAbsoluteTime();

			//Three spinning circles.
			for(int i = 0; i < 3; ++i)
			{
				const float fThirdCircle = 0.333f;
				float fSinTime = 0.3f;
				float fAngleOffset = fThirdCircle * i;
				// The three rings are a third of a cycle apart, so their rotations are 120 degrees
				// apart. Each life phase repeats every 1/0.3, about 3.3 seconds, with scale
				// growing from 0.25 to 1.25 and alpha following a sine hump that peaks at 0.85.
				float fRotation = fTime * 50 + fAngleOffset * 360;
				float fLifeTime = CMath.FMod((fTime * fSinTime) + fAngleOffset, 1);
				float fAlpha = 0.85f * CMath.Sin(fLifeTime * CMath.Pi());

				uint iColour = CRender.RGBA(fAlpha, fAlpha, fAlpha, fAlpha);

				xform.Set(fRotation, fLifeTime + 0.25f, fLifeTime + 0.25f, m_vPos.fX, m_vPos.fY);
				buffer.DrawSprite(xform, m_xSprites.Get(0), iColour, 9.5f);
			}
		}

		public SVector2D m_vStartPos;
		public CSpriteSet m_xSprites;
		public EPortalState m_eState;
		public float m_fStateTimer;
		public bool m_bTriggerable;
		public float m_fPlayerCentreHeight;
		public float m_fSpin;
		public float m_fScale;

		private static SSpriteFrame[] s_aPortalFrames = new SSpriteFrame[]
		{
			new SSpriteFrame(0, 0, 128, 128, 64, 64),
		};
	}
}
