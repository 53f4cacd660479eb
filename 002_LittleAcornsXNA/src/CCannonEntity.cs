/*
 * A cannon that captures a player who jumps onto it, pulls them in, swings its barrel and fires
 * them along a fixed arc to a linked entity. Init computes the arc once: its origin, target, sine
 * phase range, height, flight time, and the launch and landing angles. Update advances a state
 * machine: Idle goes to Loading on a jump-on, then Aiming, then Firing, then back to Idle. The
 * GetPlayer* queries turn the current state and timers into the carried player's position,
 * velocity, scale and angle. Render draws the barrel squash, the base, the firing smoke and, in
 * debug, the arc.
 */
using System.Linq;

using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public class CCannonEntity : CEntity
    {
        static SSpriteFrame[] s_aCannonFrames =
	    {
            //000	Cannon.png
		    new SSpriteFrame( 0, 0,   104, 66,  33, 33 ),
		    new SSpriteFrame( 0, 68,   82, 60,  40, 22  ),
		    new SSpriteFrame( 80, 76,  48, 52, 24, 26  ),
	    };

        /// <summary>
        /// The state machine runs Idle → Loading → Aiming → Firing → Idle. m_fStateTimer is reused
        /// with a different meaning in each state.
        /// </summary>
        ECannonState m_eCannonState;
        float m_fStateTimer;
        /// <summary>
        /// The barrel pivot sits this far toward negative Y from m_vPos.
        /// </summary>
        float m_fPivotHeight;
        CSpriteSet	m_xSprites;
        /// <summary>
        /// Where the capturing player stood. GetPlayerPos pulls the player from here into the
        /// barrel.
        /// </summary>
        SVector2D m_vPlayerStartPos;
        float m_fBarrelAngle;
	    /// <summary>
	    /// The arc's baseline. Its X starts at the source, and its Y is the larger Y of source and
	    /// target.
	    /// </summary>
	    SVector2D	m_vOrigin;
	    SVector2D	m_vSource;
	    SVector2D	m_vTarget;
	    float	m_fLaunchAngle;
	    /// <summary>
	    /// The arc's Y follows sin(phase) as phase runs from m_fPhase0 to m_fPhase1 across the
	    /// flight.
	    /// </summary>
	    float	m_fPhase0;
	    float	m_fPhase1;
	    float	m_fParabolaHeight;
	    float	m_fFlightTime;
	    float	m_fFlightTimer;
	    /// <summary>
	    /// Whole turns the player spins by landing, in multiples of 360.
	    /// </summary>
	    float	m_fLandingAngle;
	    float	m_fSuckTimer;
	    float	m_fSmokeTimer;

        /// <summary>
        /// One distance factor per smoke puff, indexed by angle step plus 3.
        /// </summary>
        static float[]	s_afSmokeScale	= {0.6f, 0.8f, 0.9f, 1.0f, 0.9f, 0.8f, 0.6f};


        public CCannonEntity(CEntityManager mgr, CEntityInstanceData inst) : base(mgr, inst)
	    {
		    m_xSprites = new CSpriteSet();
		    m_xSprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.Cannon),s_aCannonFrames,(int)ECannonSprite.Count);
	    }
        public override void Init()
        {
            SetCollisionBounds(10.0f, 10.0f, 60.0f, -50.0f);

            m_fPivotHeight = 34.0f;

		    m_fSuckTimer	= 0.0f;

		    // The launch point is the barrel pivot, not the base position.
		    m_vSource = m_vPos;	// relative and orginally snapped
		    m_vSource.fY -= m_fPivotHeight;
		    m_eCannonState = ECannonState.Idle;
		    m_fBarrelAngle	= 0.0f;
		    m_fStateTimer   = 0.0f;

		    m_fFlightTimer	= 0;
		    m_fFlightTime	= 0;
		    m_fLaunchAngle	= 40.0f;

		    m_fSmokeTimer	= 0.0f;

		    // Default target to me. Nice safe option without disincluding myself.
		    if (m_LinkTarget == null)
		    {
			    // With no link, the cannon targets itself, so the arc lands back where it started.
			    m_LinkTarget	= this;
		    }
		    else
		    {
			    // Resolving the target's own links lets a two-hop chain be followed below.
			    m_LinkTarget.ResolveLinks();
		    }
		    CEntity pTargetLink = m_LinkTarget.GetLinkTarget();
		    // If the linked entity links on again, the cannon flies to that second entity, and the
		    // first one serves only as a height marker (see the custom height branch).
		    CEntity pTarget	= pTargetLink != null ? pTargetLink : m_LinkTarget;

		    m_vTarget			= pTarget.GetPosition();
		    m_vOrigin			= m_vSource;
		    if (pTarget.GetTypeID() == EEntityTypeID.Cannon)
		    {
			    // When the target is another cannon, the arc aims at that cannon's pivot rather
			    // than its base.
			    m_vTarget.fY-=m_fPivotHeight;				// special case - linked to another cannon
		    }

		    // By default the peak clears the smaller endpoint Y by half the horizontal span.
		    // Example: source Y 500, target Y 400, dx 300 gives 400 − 150 = 250.
		    float	fMaxHeight		= CMath.Min(m_vSource.fY, m_vTarget.fY)-CMath.FAbs(m_vSource.fX-m_vTarget.fX)*0.5f;		// arc should start at least this high

		    if (pTargetLink!=null)
			    fMaxHeight		= m_LinkTarget.GetPosition().fY;										// custom cannon heights

		    // orient curve such that its highest point is closest to either source or target, allows a cannon to be placed roughly level with a landing platform
		    if (m_vTarget.fY > m_vSource.fY)
			    m_vOrigin.fY	= m_vTarget.fY;

		    // Continuing the example, the origin Y stays 500, so the height is 500 − 250 = 250.
		    m_fParabolaHeight	= m_vOrigin.fY - fMaxHeight;

		    // A height marker at or past the origin Y would give no rise, so 128 is used instead.
		    if (m_fParabolaHeight<=0.0f)
			    m_fParabolaHeight= 128.0f;

		    // The phase range makes the sine end at the lower endpoint's relative height. Example:
		    // h = (500−400)/250 = 0.4 and phase1 = π − asin(0.4), so the final Y is 500 − 0.4 ×
		    // 250 = 400, the target.
		    if (m_vTarget.fY<=m_vSource.fY)
		    {
			    m_fPhase0		= 0.0f;
			    float	h		= (m_vSource.fY - m_vTarget.fY) / m_fParabolaHeight;
			    m_fPhase1		= (CMath.Pi() - CMath.ASin(h));
		    }
		    else
		    {
			    float	h		= (m_vTarget.fY - m_vSource.fY) / m_fParabolaHeight;
			    m_fPhase0		= CMath.ASin(h);
			    m_fPhase1		= CMath.Pi();
		    }

		    // Each endpoint contributes the square root of its rise to the peak. Example: √250 ≈
		    // 15.8 and √150 ≈ 12.2, so the flight time is 28 × 0.03 ≈ 0.84 seconds.
		    float	fSqrt0		= CMath.Sqrt(m_vSource.fY - m_vOrigin.fY + m_fParabolaHeight);				// duration proportional to sqrt of height
		    float	fSqrt1		= CMath.Sqrt(m_vTarget.fY - m_vOrigin.fY + m_fParabolaHeight);
		    m_fFlightTime		= (fSqrt0+fSqrt1)*0.03f;

		    SVector2D	vInitVel= GetTrajectoryVelocity(0.0f);
		    // The barrel and the player start at the direction of the arc's initial tangent.
		    m_fLaunchAngle		= vInitVel.ToAngle();

		    // One full spin per whole half second of flight. Example: 0.84 / 0.5 truncates to 1,
		    // giving 360, which is negated when flying toward +X.
		    m_fLandingAngle		= 360.0f * (int)(m_fFlightTime/0.5f);
		    if (m_vTarget.fX>m_vSource.fX)
			    m_fLandingAngle	= -m_fLandingAngle;
        }

        public override bool Update(float fTimeStep)
	    {
		    switch (m_eCannonState)
		    {
			    case ECannonState.Loading:
				    // The suck timer falls from 1 to 0 at 3 per second, so loading takes about a
				    // third of a second.
				    m_fSuckTimer = CMath.Max((m_fSuckTimer - fTimeStep * 3.0f),0.0f);
				    if (m_fSuckTimer <= 0.0f)
				    {
					    m_eCannonState	= ECannonState.Aiming;
					    m_fStateTimer	= 1.0f;
				    }
				    break;

			    case ECannonState.Aiming:
				    m_fStateTimer		= CMath.Max(0.0f, m_fStateTimer-fTimeStep*3.0f);
				    // The barrel eases from 0 to the launch angle over a third of a second.
				    m_fBarrelAngle		= CMath.Lerp(0.0f, m_fLaunchAngle,CMath.SmoothStep(1.0f-m_fStateTimer));

				    if (m_fStateTimer<=0.0f)
				    {
					    m_eCannonState	= ECannonState.Firing;
					    m_fStateTimer	= 1.0f;
					    m_fFlightTimer	= 0.0f;

					    CGameSounds.Play(EGameSound.EnemyPop,1.0f,0.6f);
					    m_fSmokeTimer	= 1.0f;
				    }
				    break;

			    case ECannonState.Firing:
				    m_fFlightTimer		+= fTimeStep;
				    m_fStateTimer		= CMath.Max(0.0f, m_fStateTimer-fTimeStep*4.0f);
				    // Clamping the timer makes Idle report the exact landing point through
				    // GetPlayerPos.
				    if (m_fFlightTimer > m_fFlightTime)
				    {
					    m_fFlightTimer	= m_fFlightTime;
					    m_eCannonState	= ECannonState.Idle;
					    m_fStateTimer	= 1.0f;
				    }
				    break;

			    case ECannonState.Idle:
			    default:
				    m_fStateTimer		= CMath.Max(0.0f, m_fStateTimer-fTimeStep);
				    // After a landing, the state timer starts at 1, so the barrel relaxes from the
				    // launch angle back to 0 over one second.
				    m_fBarrelAngle		= CMath.Lerp(0.0f, m_fLaunchAngle,CMath.SmoothStep(m_fStateTimer));		// e.g. after player has landed
				    {
					    // The first player is tested first. The second player is only checked when
					    // the first is not jumping on.
					    EPlayerEnemyCollision	eInteractType = m_Manager.GetPlayer().EnemyCollisionTest(this, true, false);
					    if (eInteractType==EPlayerEnemyCollision.KillJumpOn)
					    {
						    m_fSuckTimer	= 1.0f;
						    m_eCannonState= ECannonState.Loading;
						    m_vPlayerStartPos = m_Manager.GetPlayer().GetPosition(); 
					    }
					    else
					    {
                            CPlayerEntity pSecondPlayer = m_Manager.GetSecondPlayer();
                            if (pSecondPlayer != null)
                            {
                                eInteractType = pSecondPlayer.EnemyCollisionTest(this, true, false);
                                if (eInteractType == EPlayerEnemyCollision.KillJumpOn)
                                {
                                    m_fSuckTimer = 1.0f;
                                    m_eCannonState = ECannonState.Loading;
                                    m_vPlayerStartPos = pSecondPlayer.GetPosition(); 
                                }
                            }
					    }
				    }
				    break;
		    }

		    m_fSmokeTimer = CMath.Max(0.0f, m_fSmokeTimer-fTimeStep);
		    return true;
	    }

        /// <summary>
        /// In Loading and Aiming, the player moves from the start position into the pivot. A suck
        /// timer of 1 leaves them at the start, and 0.5 or less places them at the pivot, so during
        /// Aiming they sit in the barrel.
        /// </summary>
        public SVector2D GetPlayerPos()
	    {
		    SVector2D	vPos		= m_vPlayerStartPos;
		    if (m_eCannonState == ECannonState.Loading || m_eCannonState == ECannonState.Aiming)
		    {
			    float	fT			= CMath.SmoothStep(CMath.Clamp((m_fSuckTimer-0.5f)*2.0f,0.0f,1.0f));
			    vPos				= m_vSource.Lerp(m_vPlayerStartPos, fT);
		    }
		    if (m_eCannonState == ECannonState.Firing || m_eCannonState == ECannonState.Idle)
		    {
			    // Idle also returns an arc point: the landing point after a shot, or the start of
			    // the arc before the first shot.
			    vPos				= GetPointOnTrajectory(m_fFlightTimer/m_fFlightTime);
		    }
		    return vPos;
	    }
        /// <summary>
        /// The velocity is zero until the cannon fires. In Firing and Idle it is measured per unit
        /// of arc progress, not per second.
        /// </summary>
        public SVector2D GetPlayerVelocity()
	    {
		    SVector2D	vVel		= new SVector2D(0.0f,0.0f);
		    if (m_eCannonState == ECannonState.Firing || m_eCannonState == ECannonState.Idle)
		    {
			    vVel				= GetTrajectoryVelocity(m_fFlightTimer/m_fFlightTime);
		    }
		    return vVel;
	    }
        /// <summary>
        /// During Loading the player shrinks with the suck timer; during Aiming it is 0. While
        /// Firing the player grows from 0.5 to full size over the first 0.125 seconds.
        /// </summary>
        public float GetPlayerScale()
	    {
		    float fScale = 1.0f;
		    if (m_eCannonState == ECannonState.Aiming || m_eCannonState == ECannonState.Loading)
		    {
			    fScale				= m_fSuckTimer;
		    }
		    if (m_eCannonState == ECannonState.Firing)
		    {
			    fScale				= CMath.Clamp(0.5f+m_fFlightTimer*4.0f,0.0f, 1.0f);
		    }
		    return fScale;
	    }
	    public float GetPlayerAngle()
	    {
		    float	fTime		=CMath.EaseIn(m_fFlightTimer/m_fFlightTime);
		    return CMath.Lerp(m_fLaunchAngle, m_fLandingAngle, fTime);
	    }
	    public bool GetPlayerLanded()
	    {
		    return m_eCannonState == ECannonState.Idle;
	    }
	    /// <summary>
	    /// Returns 1 until the last third of a second of flight, then falls linearly to 0 at
	    /// landing. It is 0 outside Firing.
	    /// </summary>
	    public float GetInFlightScale()
	    {
		    if (m_eCannonState == ECannonState.Firing)
		    {
			    float fScale		= 1.0f;
			    float fTimeLeft		= (m_fFlightTime-m_fFlightTimer)*3.0f;
			    const float fThreshold	= 1.0f/3.0f;
			    if (fTimeLeft <fThreshold)
				    fTimeLeft	= CMath.Max(fTimeLeft,0.0f);
			    fScale				= fTimeLeft;

			    return CMath.Clamp(fScale, 0.0f, 1.0f);
		    }
		    return 0.0f;
	    }

        /// <summary>
        /// X moves linearly with fT while Y follows the sine of the interpolated phase, measured
        /// from the origin baseline.
        /// </summary>
        public SVector2D GetPointOnTrajectory(float fT)
	    {
		    SVector2D	vPoint;
		    float	fPhase	= CMath.Lerp(m_fPhase0,m_fPhase1,fT);
		    float	s		= CMath.Sin(fPhase);
		    vPoint.fX		= CMath.Lerp(m_vOrigin.fX, m_vTarget.fX, fT);
		    vPoint.fY		= m_vOrigin.fY - s*m_fParabolaHeight;
		    return vPoint;
	    }
	    /// <summary>
	    /// This is a central difference over fT ± 0.05, clipped to [0,1]. It divides by the actual
	    /// span, so the ends use a one-sided step of 0.05.
	    /// </summary>
	    public SVector2D GetTrajectoryVelocity(float fT)
	    {
		    float	f0		= fT-0.05f;
		    float	f1		= fT+0.05f;
		    if (f0<0.0f) f0 = 0.0f;
		    if (f1>1.0f) f1 = 1.0f;
		    SVector2D vDelta= GetPointOnTrajectory(f1) - GetPointOnTrajectory(f0);
		    vDelta.fX		/= (f1-f0);
		    vDelta.fY		/= (f1-f0);
		    return vDelta;
	    }

        public override void Render()
	    {
		    const uint	uWhite = 0xffffffff;

		    CRenderBuffer		pRender			= m_Manager.GetSceneRenderBuffer(0);
		    CXForm2D	pXformRoot		= CXForm2D.GetTempInstance();
		    CXForm2D	pXformBarrel	= CXForm2D.GetTempInstance();

		    // The squash peaks at a suck timer of 0.5, giving an X scale of 0.8 and a Y scale of
		    // 1.6.
		    float	fSuckLerp		= CMath.Sin(m_fSuckTimer*CMath.Pi());
		    float	fSuckXScale		= 1.0f - fSuckLerp*0.2f;
		    float	fSuckYScale		= 1.0f + fSuckLerp*0.6f;

		    if (m_eCannonState==ECannonState.Firing)
		    {
			    // Just after firing, the barrel bulges, and the bulge decays with the state timer
			    // at 4 per second.
			    fSuckXScale		+= m_fStateTimer*0.2f;
			    fSuckYScale		+= m_fStateTimer*0.35f;
		    }

		    pXformRoot.Set(0.0f,1.0f,1.0f,m_vPos.fX, m_vPos.fY-m_fPivotHeight,0.0f, null);
		    pXformBarrel.Set(m_fBarrelAngle-90.0f, fSuckXScale, fSuckYScale, 0.0f,0.0f,0.0f,pXformRoot);

		    pRender	.DrawSprite(pXformBarrel, m_xSprites.Get((int)ECannonSprite.Barrel), uWhite,7.8f);
		    pRender	.DrawSprite(pXformRoot, m_xSprites.Get((int)ECannonSprite.Base),uWhite,7.8f);

		    if (m_fSmokeTimer>0.0f)
		    {
			    CXForm2D pXformSmoke	= CXForm2D.GetTempInstance();
			    uint	uSmokeLerp	= CRender.RGBA(m_fSmokeTimer, m_fSmokeTimer, m_fSmokeTimer, m_fSmokeTimer);
			    // Seven puffs spread from −75 to +75 degrees in 25-degree steps. They start 60
			    // units along the barrel and travel up to 220 units times their factor as the
			    // timer runs out, shrinking and fading as they go.
			    for (int i=-3;i<=3;i++)
			    {
				    float	fAngle		= CMath.DegToRad(i*25.0f);
				    float	fDist		= s_afSmokeScale[i+3]*((1.0f-m_fSmokeTimer)*220.0f);
				    float	fX			= 60.0f + fDist * CMath.Cos(fAngle);
				    float	fY			= 0.0f + fDist * CMath.Sin(fAngle);
				    float	fOri		= fAngle + fDist;
				    float	fScale		= m_fSmokeTimer;
				
				    pXformSmoke.Set(fOri, fScale, fScale, fX,fY,0.0f,pXformBarrel);
				    pRender.DrawSprite(pXformSmoke, m_xSprites.Get((int)ECannonSprite.Smoke),uSmokeLerp, 8.1f);
			    }
		    }

		    if (CBase.ShowDebugOutput())
		    {
			    const int	iMaxSteps	= 32;
			    const uint	col			= 0x55773322;
			    // Draws the arc as 32 straight segments.
			    for (int i=0;i<iMaxSteps;i++)
			    {
				    float	fT0			= i/(float)iMaxSteps;
				    float	fT1			= (i+1)/(float)iMaxSteps;
				    pRender.DrawLine(GetPointOnTrajectory(fT0), GetPointOnTrajectory(fT1), col, 0.0f);
			    }
		    }
	    }
    }
}
