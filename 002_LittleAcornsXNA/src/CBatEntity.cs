/*
 * A bat enemy that hangs asleep at its spawn point and wakes when the nearest player comes close.
 * It then swoops toward and past the player, and flies home to sleep once the player is far and
 * the bat has strayed. Update first runs the shared CEnemy step and steers only while that enemy
 * is Active. Steering chains three smoothings: the goal m_vTargetTarget, a trailing m_vTarget that
 * eases toward it, and a velocity that eases toward a capped speed aimed at m_vTarget. Render uses
 * m_fSleepLerp, m_vTarget and m_bSleeping to blend an upside-down, wings-folded sleep pose into
 * the flying pose.
 */
using System;
using System.Linq;

using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public class CBatEntity : CEntity
    {
        /// <summary>
        /// Distances in world units. The wake distance is also used to decide when a homeward bat
        /// resumes the chase.
        /// </summary>
        float g_BatWakeDistance = 320.0f;
        float g_ChaseDistance = 224.0f;
        /// <summary>
        /// Leash radius around m_vOrigin. Inside it the bat keeps chasing even when the player is
        /// far away.
        /// </summary>
        float g_fChaseRange = 640.0f;
        float g_fBatSpeed = 352.0f;

        protected bool m_bSleeping;
        protected bool m_bGoingHome;
        /// <summary>
        /// Either -1 or +1, taken from the sign of the placed instance's X scale. Render passes it
        /// as the root X scale to mirror the sprite.
        /// </summary>
        protected float m_fDirection;
        /// <summary>
        /// 0 means the flying pose and 1 means the sleeping pose. It moves at 2 per second, so a
        /// full transition takes half a second.
        /// </summary>
        protected float m_fSleepLerp;
        protected CSpriteSet m_xSprites;
        protected SVector2D m_vOrigin;
        protected SVector2D m_vVel;
        protected SVector2D m_vTarget;
        /// <summary>
        /// The goal point. m_vTarget trails it so that retargeting never snaps.
        /// </summary>
        protected SVector2D m_vTargetTarget;
        protected float m_fFlapvolume;
        static SSpriteFrame[] g_aBatFrames =
	    {
		    new SSpriteFrame(  0,   0, 64, 64 , 32, 32  ),
		    new SSpriteFrame(  0,  66, 38, 26 , 36, 14  ),
		    new SSpriteFrame( 36,  66, 26, 22 , 14,  4  ),
		    new SSpriteFrame(  0,  92, 46, 20 , 23,  9  ),
		    new SSpriteFrame(  0, 114, 46, 12 , 23,  6  ),
	    };
        public CBatEntity(CEntityManager mgr, CEntityInstanceData inst) : base(mgr, inst)
	    {
            SetCollisionBounds(22.0f,22.0f,22.0f,22.0f);
		    m_xSprites = new CSpriteSet();
		    m_Enemy = new CEnemy();
	    }
        public override void Init()
	    {
		    m_Enemy.Init(this);
		    // Frame table order must match the EBatSprite indices that Render uses.
		    m_xSprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.EnemyBat),g_aBatFrames,(int)EBatSprite.Count);

		    m_fDirection	= m_InstanceData.GetXForm().m_fXScale<0.0f ? -1.0f : 1.0f;
		    m_vOrigin		= m_vPos;
		    m_fSleepLerp	= 1.0f;
		    m_bSleeping		= true;
		    m_bGoingHome	= false;
		    m_vVel			= new SVector2D(0.0f,0.0f);
		    m_vTarget		= m_vTargetTarget = m_vPos;
		    m_fFlapvolume	= 0.0f;
	    }
        public override bool Update(float fTimeStep)
	    {
		    float	fFlapVolume		= 0.0f;

		    // A false result ends this update before the flap sound. It happens once the dying arc
		    // finishes or right after a water death.
		    if (!m_Enemy.InternalUpdate(fTimeStep))
			    return false;

		    if (m_Enemy.GetState()==EnemyState.Active)
		    {
			    CPlayerEntity pPlayer			= m_Manager.GetNearestPlayer(m_vPos);
			    SVector2D	vPlayerTopCorner	= pPlayer.GetPosition();
			    // The bat aims 80 units toward negative Y from the player's position, not at the
			    // position itself.
			    vPlayerTopCorner.fY				-= 80.0f;
			    SVector2D	vDelta				= vPlayerTopCorner - m_vPos;
			    float	fPlayerDist				= vDelta.Magnitude();

			    // When m_bVisCheck is clear, nothing in this block runs: no collision test, no
			    // waking, and a sleeping bat stops drifting home.
			    if (m_bVisCheck)
			    {
				    EPlayerEnemyCollision	eInteractType = pPlayer.EnemyCollisionTest(this, true, true);

				    if (eInteractType == EPlayerEnemyCollision.KillJumpOn || eInteractType == EPlayerEnemyCollision.KillInvuln)
					    m_Enemy.SetDead();

				    if (m_bSleeping)
				    {
					    if (fPlayerDist < g_BatWakeDistance && pPlayer.IsActive())
					    {
						    m_bGoingHome	= false;
						    m_bSleeping		= false;
						    // On waking the bat first drops: its target is 100 units toward
						    // positive Y and it starts with a velocity of 120 in that direction.
						    m_vTarget		= (m_vPos + new SVector2D(0.0f,100.0f));
						    m_vVel			= new SVector2D(0.0f,120.0f);
					    }
					    m_fSleepLerp		= CMath.Min(1.0f,m_fSleepLerp+fTimeStep*2.0f);
					    // While asleep, the bat eases back onto its exact spawn point at a rate of
					    // 4 per second.
					    m_vPos				= (m_vPos).Lerp(m_vOrigin, fTimeStep*4.0f);
				    }
			    }

			    if (!m_bSleeping)
			    {
				    m_fSleepLerp			= CMath.Max(0.0f, m_fSleepLerp-fTimeStep*2.0f);

				    SVector2D vDeltaOrigin	= m_vPos - m_vOrigin;
				    float fDistOrigin		= vDeltaOrigin.Magnitude();

				    bool bForcedToChase;
				    // This is hysteresis. A homeward bat re-engages only if the player is within
				    // 320 and the bat is within 480 of home. A chasing bat keeps chasing while the
				    // player is within 224 or the bat is within 640 of home.
				    if (m_bGoingHome)
					    bForcedToChase = fPlayerDist < g_BatWakeDistance && fDistOrigin < g_fChaseRange * 0.75f;
				    else
					    bForcedToChase = fPlayerDist < g_ChaseDistance || fDistOrigin < g_fChaseRange;

				    if (bForcedToChase)
				    {
					    m_bGoingHome = false;
					    m_vTargetTarget = vPlayerTopCorner;

					    SVector2D vDelta2 = vPlayerTopCorner - m_vPos;
					    // The goal is the aim point reflected through itself from the bat, so the
					    // bat flies past. For example, with the bat at (0,0) and the aim point at
					    // (100,0), the goal becomes (200,0).
					    m_vTargetTarget += vDelta2;	// overshoot
				    }
				    else
				    {
					    m_bGoingHome = true;
					    m_vTargetTarget = m_vOrigin;
				    }

				    m_vTarget				= m_vTarget.Lerp(m_vTargetTarget, fTimeStep);

				    SVector2D	vDelta3		= m_vTarget-m_vPos;
				    // If either component is exactly zero, the vector is left as it is and the
				    // distance is taken as 1. Otherwise the distance is the value Normalize
				    // returns.
				    float	fDistToDest	= 1.0f;

				    if (vDelta3.fX != 0.0f && vDelta3.fY != 0.0f)
					    fDistToDest = vDelta3.Normalize();

				    // Reaching within 3 units of home puts the bat to sleep. The next frame it
				    // snaps toward m_vOrigin through the sleeping branch.
				    if (fDistToDest < 3.0f && m_bGoingHome)
					    m_bSleeping		= true;

				    float	fSpeed		= g_fBatSpeed * m_InstanceData.GetSpeed();
				    // Speed ramps down inside 16 units. For example, at 8 units the bat flies at
				    // half of 352 times the instance speed.
				    if (fDistToDest < 16.0f)
					    fSpeed			*= fDistToDest / 16.0f;

				    vDelta3				*= fSpeed;
				    // Velocity only eases toward the desired value at rate 2 per second, which
				    // gives the bat inertia and curved swoops.
				    m_vVel				= m_vVel.Lerp(vDelta3, fTimeStep*2.0f);

				    m_vPos				+= m_vVel * fTimeStep;

				    SVector2D	vPlayerDelta= pPlayer.GetPosition() - m_vPos;
				    float	fPlayerGap		= vPlayerDelta.Magnitude();
				
				
				    // Flap loudness follows the true player position. A gap of 48 gives full
				    // volume, 208 gives half, and 368 or more gives silence.
				    fFlapVolume				= CMath.Clamp(1.0f-(fPlayerGap-48.0f)/(320.0f),0.0f,1.0f);
			    }
		    }

		    // Volume falls at 8 per second and rises at 4 per second toward this frame's goal. The
		    // goal is 0 while asleep or not Active.
		    if (m_fFlapvolume > fFlapVolume)
			    m_fFlapvolume	= CMath.Max(fFlapVolume, m_fFlapvolume - fTimeStep * 8.0f);
		    else
			    m_fFlapvolume	= CMath.Min(fFlapVolume, m_fFlapvolume + fTimeStep * 4.0f);

		    if (m_fFlapvolume > 0.0f)
			    CGameSounds.Loop(EGameSound.BatFlap, (UInt32)GetHashCode(), m_fFlapvolume, 1.0f);
		    return true;
	    }
        public override void Render()
	    {
		    // Dying bats go to buffer 0 and live bats to buffer 1.
		    CRenderBuffer	pRender		= m_Manager.GetSceneRenderBuffer(m_Enemy.GetState()==EnemyState.Dying?0:1);
		    float		fBodyRot	= 5.0f*CMath.Sin(GetAbsoluteTime()*3.0f);

		    CXForm2D	pRootMat	= CXForm2D.GetTempInstance();
		    CXForm2D	pMat0		= CXForm2D.GetTempInstance();
		    CXForm2D	pPupilsMat	= CXForm2D.GetTempInstance();
		    CXForm2D	pFangsMat	= CXForm2D.GetTempInstance();
		    CXForm2D	pWingsMat	= CXForm2D.GetTempInstance();
		    CXForm2D	pBody		= CXForm2D.GetTempInstance();

		    // Sleep turns the whole bat by up to 180 degrees so it hangs inverted, eased by
		    // SmoothStep.
		    float		fSleepRot	= CMath.SmoothStep(m_fSleepLerp)*180.0f;
		    pRootMat.Set(fBodyRot+m_Enemy.m_fDeathSpin+fSleepRot, m_fDirection, 1.0f, m_vPos.fX, m_vPos.fY, 0.0f, null);

		    SVector2D				vTargetDir	= m_vTarget-m_vPos;

		    vTargetDir					= vTargetDir.Lerp(new SVector2D(0.0f,1.0f),m_fSleepLerp);		// head faces downwards when sleeping
		    // The head turn scales with the horizontal offset. A target 30 units to the right
		    // gives 60 × 0.06 = 3.6, within the ±6 clamp.
		    vTargetDir.fX				*= 2.0f;								// X component of target width scales head angle
		    float	fTargetTurn			= CMath.Clamp(vTargetDir.fX*0.06f, -6.0f, 6.0f);		// Head turn to face target

		    vTargetDir			.Normalize();
		    vTargetDir					= vTargetDir.Lerp(new SVector2D(0.0f,1.0f),m_fSleepLerp);		// head faces downwards when sleeping
		    float	fBodyTilt			= CMath.Clamp(vTargetDir.fX*2.0f, -1.0f, 1.0f)*5.0f;	// horiztonal component of target affected body offset and side of rotation
		    float	fBodyTilt2			= CMath.Clamp(vTargetDir.fY*2.0f, -1.0f, 1.0f)*4.0f;	// vertical component of target affects body offset

		    // The tilt is flipped for a mirrored bat, because the root X scale already mirrors the
		    // offset.
		    if (m_fDirection < 0.0f)
			    fBodyTilt			= -fBodyTilt;

		    float	fWingExpand			= 0.05f* CMath.Sin(GetAbsoluteTime()*6.0f);
		    pBody.Set(0.0f,1.0f-fWingExpand,1.0f+fWingExpand,0.0f,0.0f,0.0f, pRootMat); 
		    pMat0.Set(-fBodyRot*0.5f,1.0f,1.0f,fTargetTurn,10.0f,0.0f, pRootMat); 
		    pPupilsMat.Set(0.0f,1.0f,1.0f,fBodyTilt,fBodyTilt2,0.0f, pMat0); 
		    pFangsMat.Set(0.0f,1.0f,1.0f,0.0f,4.0f,0.0f, pMat0); 

		    float	fWingFlapSpeed		= m_bSleeping ? 20.0f : 40.0f;
		    float	fWingRot			= 35.0f*CMath.Sin(GetAbsoluteTime()*fWingFlapSpeed);		// body wings flap while flying
		    // At full sleep the wings hold a fixed 70 degrees instead of flapping.
		    fWingRot					= CMath.Lerp(fWingRot, 70.0f, m_fSleepLerp);					// while folded by side, wings extend forwards-backwards

		    pWingsMat.Set(fWingRot,1.0f,1.0f,-22.0f,1.0f,0.0f, pRootMat ); 
		    float	fOrder			= EntityDepth.Enemy;
		    pRender.DrawSprite( pWingsMat, m_xSprites.Get((int)EBatSprite.Wing), m_Enemy.m_uCol,fOrder);
		    // The second wing mirrors the first: negated angle, X scale of -1 and the opposite
		    // offset.
		    pWingsMat.Set(-fWingRot,-1.0f,1.0f,22.0f,1.0f,0.0f, pRootMat ); 
		    pRender.DrawSprite( pWingsMat, m_xSprites.Get((int)EBatSprite.Wing), m_Enemy.m_uCol,fOrder);

		    pRender.DrawSprite( pBody, m_xSprites.Get((int)EBatSprite.Body), m_Enemy.m_uCol,fOrder);
		    pRender.DrawSprite( pFangsMat, m_xSprites.Get((int)EBatSprite.Fangs), m_Enemy.m_uCol,fOrder);
		    // While asleep, the eyes use a fixed colour instead of the enemy tint.
		    pRender.DrawSprite( pMat0, m_xSprites.Get((int)EBatSprite.Eyes), m_bSleeping ? (0xff000000) : (m_Enemy.m_uCol),fOrder);
		    pRender.DrawSprite( pPupilsMat, m_xSprites.Get((int)EBatSprite.Pupils), m_Enemy.m_uCol,fOrder);
	    }
    }
}
