/*
 * Runs one player-controlled squirrel: a state machine (Spawning, Active, Exiting, Drowning,
 * Cannon, Portal, Dying, Dead) for movement, grappling, power-ups, enemy contact and drawing. Each
 * frame, PreUpdate clears the look-at data and picks the nearest grapple point. Outside code then
 * feeds input through SetButtonsPressed and reports nearby items through LookAtTarget. Update runs
 * UpdatePhysics, UpdatePowerups and UpdateControls in the Active state, then animation, timers and
 * particles. Render draws the body through the custom squirrel renderer, then the rope, expiring
 * power-up icons and particles. Init must run first, because it allocates every array, material
 * and emitter the other methods use.
 */
using System;
using System.Linq;
using TwoDeeXNA;
using Microsoft.Xna.Framework;

namespace LittleAcornsXNA
{
    /// <summary>
    /// Positive Y points down here: gravity adds to m_vVel.fY and jumps set it negative. Every
    /// offset below follows that rule.
    /// </summary>
    public class CPlayerEntity : CPhysicalEntity
    { 
        /// <summary>
        /// bSecondPlayer only changes presentation: hurt sound pitch, rope material, render Z bias
        /// and the renderer's second-player flag.
        /// </summary>
        public CPlayerEntity
        (
	        CEntityManager mgr, CEntityInstanceData inst,
	        bool bSecondPlayer = false
        ) : base(mgr, inst)
        {
            m_bSecondPlayer = bSecondPlayer;
        }

        /// <summary>
        /// Resets every per-life field and builds the sprites, materials, emitters and combo
        /// arrays. The player starts in Spawning with the state timer at 1 and m_bIntroHold set, so
        /// it waits until TriggerIntro is called.
        /// </summary>
        public override void Init ()
        {

            // Moves the start position 4 units up, since negative Y is up.
            m_vPos.fY -= 4.0f;

            SetCollisionBounds(23, 23, 66, 0);

            m_xRenderData = new CSquirrelRenderInfo();

            m_fVisCheckRadius = 64;

            // Point 32 units above the feet. It is the rope anchor, the grapple distance origin,
            // the particle spawn point and the pivot for the power-up glow.
            m_vCentreOffset = new SVector2D(0, -32.0f);

            m_bPrevLeft = m_bPrevRight = m_bPrevJump = false;
            m_bLeft = m_bRight = m_bJump = false;

            m_bJumpHeld = false;
            m_fJumpHeldTime = 0;

            m_fDamageTimer = 0;

            m_fKnockBackAnim = 0;
            m_fKnockBackDirection = 1;

            m_fPoisonStrength = 0;

            m_bBigJump = false;

            m_bOnIce = false;

            // Render lifts the body by 500*sin(timer*pi/2) while spawning. With the timer at 1 the
            // squirrel is drawn 500 units up, and it drops to its true position as the timer
            // reaches 0.
            m_eState = EPlayerState.Spawning;
            m_fStateTimer = 1;

            m_bDoExitMask = false;

            m_bIntroHold = true;

            m_bDrowned = false;
            // The drown timer multiplies colour and alpha in Render and RenderRope, so 1 means
            // fully visible.
            m_fDrownTimer = 1;

            m_fDeathTimer = 0;

            m_bDrowned = false;

            m_fDeathYOfs = 0;

            // One entry per EPlayerPowerUp value below Max, indexed by casting the enum.
            m_aPowerUps = new SPowerUp[(int)EPlayerPowerUp.Max];
            for (int i = 0; i < (int)EPlayerPowerUp.Max; i++)
            {
                m_aPowerUps[i] = new SPowerUp();

                m_aPowerUps[i].fTimer = 0;
                m_aPowerUps[i].bVisible = false;
                m_aPowerUps[i].fDiscardTimer = 0;
            }

            m_bInvincible = false;
            m_bSuperJump = false;
            m_bSuperJumping = false;
            m_fSuperSpeedLerp = 0;
            m_fPowerUpEffectTimer = 0;

            m_fMultipleJumpOnSlackTimer = 0;
            m_fDestructablockCooldown = 0;

            m_fOverallBrightness = 1;
            // Scale 0 keeps the body invisible while the intro hold lasts. The Spawning block sets
            // it to 1 only after TriggerIntro.
            m_fOverallScale = 0;

            m_fDirection = 1;

            m_fBodyStretch = 0;
            m_fBodyStretchVel = 0;

            m_fWalkCycle = 0;
            m_fWalkCycleBlend = 0;

            m_fTailJumpOffset = 0;

            m_fTimeAirborne = 0;

            m_fSquishTimer = 0;

            m_MainSprites = new CSpriteSet();
            m_MainSprites.Init
            (
	            m_Manager.GetEntityMaterial(EEntityTexture.Player),
	            s_aSquirrelFrames,
	            (int)EPlayerSprite.Count
            );

            // The clone gets stencil-write mode. Render uses it to draw the exit mask rectangle
            // while the player walks out.
            m_MaskMaterial = m_Manager.GetSceneRenderBuffer(0).GetUntexturedMaterial().Clone();
            m_MaskMaterial.m_eStencilMode = EStencilMode.Write;

            m_xGrappleSprite = new CSpriteDef();
            m_xGrappleSprite.Init
            (
	            m_Manager.GetEntityMaterial(EEntityTexture.Rope),
	            30, 4, 30, 24, 45, 20
            );

            m_xPowerupEffectSprite = new CSpriteDef();
            m_xPowerupEffectSprite.Init
            (
	            m_Manager.GetEntityMaterial(EEntityTexture.Glow),
	            0, 0, 32, 32, 16, 16
            );

            // Additive copy of the player material, placed on sprite 0. The back-flip and cannon
            // trail copies are drawn with that sprite.
            m_AdditiveMaterial = m_Manager.GetEntityMaterial(EEntityTexture.Player).Clone();
            m_AdditiveMaterial.m_eBlendMode = EBlendMode.Add;

            m_MainSprites.Get(0).pMaterial = m_AdditiveMaterial;

            m_bHasExited = false;
            m_fExitXOfs = 0;

            m_ClosestGrapplePoint = null;
            m_CurrentGrapplePoint = null;
            m_fCurrentGrappleDist = 0;
            m_fGrappleAccScale = 1.0f;

            m_fBackFlip = 0;
            m_fBackFlipCount = 1;
            m_fBackFlipDir = 0;

            m_fSwingRotationBlend = 0;

            m_fGrappleAnim = 0;

            m_fRopeDropRatio = 0;
            m_fRopeDropBlend = 0;

            m_CurrentPortal = null;
            m_CurrentCannon = null;

            // Acorn and dust emitters fire bursts through Trigger. Snow, power-up and cannon-smoke
            // emitters run continuously, switched by spawn-rate scale.
            m_AcornParticles = new CParticleEmitter(m_Manager, m_Manager.GetParticleDef(EParticleDef.Acorn), m_vPos);
            m_DustParticles = new CParticleEmitter(m_Manager, m_Manager.GetParticleDef(EParticleDef.LandingDust), m_vPos);
            m_SnowParticles = new CParticleEmitter(m_Manager, m_Manager.GetParticleDef(EParticleDef.SnowSpray), m_vPos);
            m_PowerUpParticles = new CParticleEmitter(m_Manager, m_Manager.GetParticleDef(EParticleDef.PowerUp), m_vPos);
            m_CannonSmokeParticles = new CParticleEmitter(m_Manager, m_Manager.GetParticleDef(EParticleDef.PowerUp), m_vPos);

            // These three start with no spawning. Update and UpdatePhysics raise the rate each
            // frame only while their effect applies.
            m_SnowParticles.SetSpawnRateScale(0);
            m_PowerUpParticles.SetSpawnRateScale(0);
            m_CannonSmokeParticles.SetSpawnRateScale(0);

            m_iGrappleComboCount = 0;
            m_iInvincibleKillCombo = 0;
            m_iJumpOnKillCombo = 0;
            m_iMovingPlatformComboCount = 0;
            m_iSpringComboCount = 0;

            m_fSlideBackwardsDist = 0;

            m_vLookDir = new SVector2D(0, 0);
            // Start look target, far away down and to the right. PreUpdate replaces it on the
            // first frame.
            m_vLookTarget = new SVector2D(m_vPos + new SVector2D(10000, 10000));
            m_fLookTargetScore = 0;

            m_xBlinker = new CBlinker();

            // Filled each frame by LookAtTarget. Each is indexed by an EPlayerLookAt value below
            // Count.
            m_afClosestCollectable = new float[(int)EPlayerLookAt.Count];
            m_avClosestCollectableOfs = new SVector2D[(int)EPlayerLookAt.Count];

            m_avRopePoints = new SVector2D[k_iNumRopePoints];

            // Each combo array holds distinct entities up to its cap of 5. The spring array shares
            // the moving-platform cap.
            m_aGrappleCombo = new CEntity[MaxGrappleCombo];
            m_aMovingPlatformCombo = new CMovingPlatformEntity[MaxMovingPlatformCombo];
            m_aSpringCombo = new CMovingPlatformEntity[MaxMovingPlatformCombo];
        }

        /// <summary>
        /// Must run before this frame's LookAtTarget calls. It resets the default look target to
        /// 100 units ahead in the facing direction with score float.MaxValue, so any reported
        /// target replaces it. It then chooses this player's closest grapple point.
        /// </summary>
        public override void PreUpdate(float fTimeStep)
        {
            m_vLookTarget = m_vPos;
            m_vLookTarget.fX += m_fDirection*100.0f;
            m_fLookTargetScore = float.MaxValue;

            // float.MaxValue marks a type as having no candidate yet. GetClosestCollectableDist
            // returns it until a LookAtTarget call for that type.
            for (int i=0; i<(int)EPlayerLookAt.Count; i++)
            {
                m_afClosestCollectable[i] = float.MaxValue;
                m_avClosestCollectableOfs[i] = new SVector2D(0, 0);
            }

            base.PreUpdate(fTimeStep);

            int iNum = CGrapplePointEntity.GetCount();
            float fClosestDist = float.MaxValue;
            CGrapplePointEntity pClosest = null;
            SVector2D vCentredPos = m_vPos + m_vCentreOffset;
            for (int i = 0; i < iNum; i++)
            {
                CGrapplePointEntity pTarget = CGrapplePointEntity.Get(i);
                SVector2D vOfs = vCentredPos - pTarget.GetPosition();
                float fLenSq = vOfs.MagnitudeSquared();
                // Compares squared lengths, so no square root is needed. Points beyond
                // MaxGrappleDist are never candidates.
                if (fLenSq < PlayerConstants.MaxGrappleDist * PlayerConstants.MaxGrappleDist)
                {
                    // vOfs runs from the point to the head, so a positive X means the point lies
                    // left of the player. Halving X when the player holds toward the point makes
                    // it rank nearer. Example: a point 100 left scores 10000 normally but 2500
                    // with left held.
                    if (vOfs.fX > 0 && m_bLeft == true)
                    {
                        vOfs.fX *= 0.5f;
                    }

                    if (vOfs.fX < 0 && m_bRight == true)
                    {
                        vOfs.fX *= 0.5f;
                    }

                    float fDist = vOfs.MagnitudeSquared();
                    // The vOfs.fY > -128 test rejects points more than 128 units below the head
                    // centre. The strict < keeps the first point found when two distances tie.
                    if (vOfs.MagnitudeSquared() < fClosestDist && vOfs.fY > -128)
                    {
                        fClosestDist = fDist;
                        pClosest = pTarget;
                    }
                }

                // A point's active flag is rebuilt every frame. It stays on if any player has it
                // as closest or current. This player's m_ClosestGrapplePoint still holds last
                // frame's choice during this loop, which is why the new choice is forced active
                // afterwards.
                bool bTargeted = false;

                for (int j=0; j<m_Manager.GetNumPlayers(); j++)
                {
                    CPlayerEntity pPlayer = m_Manager.GetPlayer(j);
                    if (pTarget == pPlayer.GetClosestGrapplePoint() || pTarget == pPlayer.GetCurrentGrapplePoint())
                    {
                        bTargeted = true;
                        break;
                    }
                }

                pTarget.SetActive(bTargeted);
            }

            if ( pClosest != null )
            {
                pClosest.SetActive(true);
                m_ClosestGrapplePoint = pClosest;
            }
            else
            {
                m_ClosestGrapplePoint = null;
            }
        }

        /// <summary>
        /// Returns true in every path. An Inactive player skips all state logic but still runs the
        /// damage timer, particle and cooldown updates at the end.
        /// </summary>
        public override bool Update(float fTimeStep)
        {
            // Destructible blocks break only while the invincibility power-up is on or a back flip
            // is under way.
            m_bCanBreakDestructableBlocks = m_bInvincible || m_fBackFlip > 0;

            if (IsInactive() == false)
            {
                // The order matters. Physics sets m_bOnGround from this frame's tile collisions,
                // then UpdatePowerups refreshes the power-up flags, then UpdateControls reads
                // both. Velocity changes made by controls take effect in the next frame's physics.
                if (m_eState == EPlayerState.Active)
                {
	                UpdatePhysics(fTimeStep);
	                UpdatePowerups(fTimeStep);
	                UpdateControls(fTimeStep);

                    CExitEntity pExit = m_Manager.GetExit();
                    if (pExit != null && pExit.IsOpen() == true)
                    {
                        // The exit only works while the level timer is above 0. Once it does, the
                        // player must be within 8 units of the exit position, checked with a
                        // squared distance against 64.
                        if (m_Manager.GetLevelData().GetTimer() > 0)
                        {
                            m_vExitPos = pExit.GetPosition();
                            SVector2D vExitOfs = m_vPos - m_vExitPos;
                            if (vExitOfs.MagnitudeSquared() < 8.0f * 8.0f)
                            {
                                CGameSounds.Play(EGameSound.LevelCompleted);

                                m_vExitFromPos = m_vPos;
                                m_eState = EPlayerState.Exiting;
                                // State timer 2 drives the two-phase exit in the Exiting block
                                // below. The state checks are separate ifs, so that block already
                                // runs this frame.
                                m_fStateTimer = 2.0f;
                            }
                        }
                    }


                    // Water is tested at a point 30 units above the feet. m_bDrowned stops the
                    // splash from firing again.
                    SVector2D vTestPos = m_vPos + new SVector2D( 0, -30.0f );
                    if (m_bDrowned == false && CWaterEntity.PointInWater(vTestPos) == true)
                    {
                        m_bDrowned = true;
                        m_fDrownTimer = 1;
                        m_fStateTimer = 1;

                        // Dropping the grapple point lets the rope retract through the
                        // m_fGrappleAnim decay in UpdatePhysics.
                        m_CurrentGrapplePoint = null;

                        new CParticleEmitterEntity
                        (
	                        m_Manager,
	                        m_Manager.GetParticleDef(EParticleDef.BigSplashA),
	                        m_vPos
                        );

                        new CParticleEmitterEntity
                        (
	                        m_Manager,
	                        m_Manager.GetParticleDef(EParticleDef.BigSplashB),
	                        m_vPos
                        );

                        m_eState = EPlayerState.Drowning;

                        CGameSounds.Play( EGameSound.Splash );
                    }
                }

                if (m_eState == EPlayerState.Spawning)
                {
	                // Physics runs even during the intro hold, so the body settles on the ground
	                // under the scaled-to-zero sprite.
	                UpdatePhysics(fTimeStep);
	
	                if (m_bIntroHold == false)
	                {
                        // At 2 per second the drop from timer 1 to 0 takes 0.5 s. m_bOnGround is
                        // held false until landing so the walk and stretch animation treat it as
                        // airborne.
                        m_fStateTimer -= fTimeStep * 2.0f;
		
                        m_fOverallScale = 1;
                        m_fOverallBrightness = 1;

		                m_bOnGround = false;
		
		                if (m_fStateTimer <= 0)
		                {
                            m_fStateTimer = 0;
			                m_eState = EPlayerState.Active;
			
			                m_bOnGround = true;
			                // The negative stretch velocity starts the landing squash spring in
			                // UpdateAnimation.
			                m_fBodyStretchVel = -60.0f;
			                m_fSquishTimer = 1;

                            CGameSounds.Play( EGameSound.Land );

			                m_DustParticles.SetPosition(m_vPos);
			                m_DustParticles.Trigger();
		                }
	                }
                }
                if (m_eState == EPlayerState.Exiting)
                {
                    m_bOnGround = true;

                    // Keeps the walk cycle moving and wrapped to 0..1 while the player is moved by
                    // script instead of physics.
                    m_fWalkCycle += fTimeStep;
                    if (m_fWalkCycle > 1)
                    {
                        m_fWalkCycle--;
                    }
                    if (m_fWalkCycle < 0)
                    {
                        m_fWalkCycle++;
                    }

                    // Phase 1: timer 2 down to 1 at 3 per second. fQuant is 0 at timer 2 and
                    // reaches 1 at timer 1.5, so the player slides onto the exit in the first half
                    // and holds there.
                    if (m_fStateTimer > 1)
                    {
                        float t = CMath.SmoothStep(m_fStateTimer - 1.0f);
                        float fQuant = 1.0f - CMath.SmoothStep(CMath.Clamp((m_fStateTimer - 1.5f) * 2.0f, 0, 1));
                        m_vPos = m_vExitFromPos.Lerp(m_vExitPos, fQuant);

                        m_fStateTimer -= fTimeStep * 3;
                    }
                    else
                    {
                        // Phase 2: timer 1 down to -0.5 at 1 per second. The render X offset grows
                        // toward 85 units as the timer falls, and the exit mask draws. HasExited
                        // turns true once the timer drops below -0.5.
                        float fVel = 1.0f - CMath.SmoothStep(m_fStateTimer);

                        m_fDirection = 1;
                        m_fExitXOfs = CMath.Lerp(0, 85.0f, fVel);

                        m_fStateTimer -= fTimeStep;

                        m_bDoExitMask = true;

                        if (m_fStateTimer < -0.5f)
                        {
                            m_bHasExited = true;
                        }
                    }

                    // Brightness is timer/2 clamped to 0..1: 1 at timer 2, 0.5 at timer 1 and 0
                    // from timer 0 on.
                    m_fOverallBrightness = CMath.Clamp(m_fStateTimer * 0.5f, 0, 1);
                }
                if (m_eState == EPlayerState.Drowning)
                {
                    UpdatePhysics(fTimeStep);

                    // The alpha fade ends in a third of a second. The state timer falls at 1.6 per
                    // second, so Dead follows 0.625 s after the splash.
                    m_fDrownTimer = CMath.Max(0.0f, m_fDrownTimer - 3.0f * fTimeStep);
                    m_fStateTimer = CMath.Max(0.0f, m_fStateTimer - fTimeStep * 1.6f);
                    if (m_fStateTimer <= 0.0f)
                    {
                        m_eState = EPlayerState.Dead;
                    }
                }
                // The cannon owns motion in this state. The player is invincible, follows the
                // cannon's position, and keeps 60% of the cannon's velocity. It faces along the
                // velocity's X sign.
                if (m_eState == EPlayerState.Cannon)
                {
                    m_CurrentGrapplePoint = null;
                    m_fGrappleAnim = CMath.Max(0.0f, m_fGrappleAnim - fTimeStep * 3.0f);

                    m_bInvincible = true;
                    m_vTargetPos = m_CurrentCannon.GetPlayerPos();
                    // On landing the player takes the cannon's full velocity and returns to Active
                    // at normal scale without invincibility.
                    if (m_CurrentCannon.GetPlayerLanded() == true)
                    {
                        m_vVel = m_CurrentCannon.GetPlayerVelocity();
                        m_eState = EPlayerState.Active;

                        m_CurrentCannon = null;

                        m_fOverallScale = 1;
                        m_bInvincible = false;
                    }
                    else
                    {
                        m_vVel = m_CurrentCannon.GetPlayerVelocity() * 0.6f;
                        m_fOverallScale = m_CurrentCannon.GetPlayerScale();
                        m_fOverallRotation = m_CurrentCannon.GetPlayerAngle();
                        if (m_vVel.fX > 0)
                        {
                            m_fDirection = 1;
                        }
                        else
                        {
                            m_fDirection = -1;
                        }
                    }

                    // true tells UpdatePhysics to skip gravity and velocity integration and use
                    // the m_vTargetPos set from the cannon above.
                    UpdatePhysics(fTimeStep, true);
                }
                // The portal places the player directly with no physics. This state ends only
                // through TriggerPortal(null).
                if (m_eState == EPlayerState.Portal)
                {
                    m_CurrentGrapplePoint = null;
                    m_fGrappleAnim = CMath.Max(0.0f, m_fGrappleAnim - fTimeStep * 3.0f);

                    m_bInvincible = true;
                    m_vPos = m_CurrentPortal.GetPlayerPos();
                    m_fOverallScale = m_CurrentPortal.GetPlayerScale();
                    m_fOverallRotation = m_CurrentPortal.GetPlayerRotation();
                }
                if (m_eState == EPlayerState.Dying)
                {
                    // Death timer rises to 1 and state timer falls, both at 0.65 per second, so a
                    // dying player with timer 1 reaches Dead after about 1.54 s.
                    m_fDeathTimer = CMath.Min(m_fDeathTimer + 0.65f * fTimeStep, 1.0f);
                    m_fStateTimer = CMath.Max(0.0f, m_fStateTimer - fTimeStep * 0.65f);
                    m_fGrappleAnim = CMath.Max(0.0f, m_fGrappleAnim - fTimeStep * 3.0f);

                    m_bOnGround = true;

                    if (m_fStateTimer <= 0)
                    {
                        m_eState = EPlayerState.Dead;
                    }
                }

                UpdateAnimation(fTimeStep);
            
                // Discard timers count down in every non-Inactive state, so an expired power-up
                // icon finishes its tumble even during exit or death.
                for (int i=0; i<(int)EPlayerPowerUp.Max; i++)
                {
                    if (m_aPowerUps[i].fDiscardTimer > 0.0f)
                    {
                        m_aPowerUps[i].fDiscardTimer = CMath.Max(0.0f, m_aPowerUps[i].fDiscardTimer - fTimeStep);
                    }
                }
            }

            if ( m_fDamageTimer > 0 )
            {
                // The damage timer is frozen while dying, so the poison tint holds.
                if (IsDying() == false)
                {
                    m_fDamageTimer = CMath.Max(m_fDamageTimer - fTimeStep * PlayerConstants.DamageEffectDurationScale, 0.0f);
                }
                // Poison strength stays at 1 until the damage timer falls below 0.25, then fades
                // linearly. Example: timer 0.1 gives 0.4. Jumping is locked out while the timer
                // exceeds 0.8.
                m_fPoisonStrength = CMath.Min(1.0f, m_fDamageTimer * 4);
                m_bPoisonJumpLockout = (m_fDamageTimer > 0.8f);
            }
            else
            {
                m_fPoisonStrength = 0;
                m_bPoisonJumpLockout = false;
            }

            if (m_fMultipleJumpOnSlackTimer > 0)
            {
                m_fMultipleJumpOnSlackTimer = CMath.Max(0, m_fMultipleJumpOnSlackTimer - fTimeStep);
            }

            SVector2D vHeadPos = m_vPos + m_vCentreOffset;


            m_CannonSmokeParticles.SetPosition(vHeadPos);
            // m_CurrentCannon is read only in the Cannon state, where it has been set by
            // EnemyCollisionTest.
            m_CannonSmokeParticles.SetSpawnRateScale( m_eState == EPlayerState.Cannon ? m_CurrentCannon.GetInFlightScale() : 0);
            m_CannonSmokeParticles.Update(fTimeStep, 1.0f);

            // Power-up sparkles spawn only in the Active state while a jump, speed or
            // invincibility effect is on.
            bool bHasPowerup = (m_bSuperJump || m_bInvincible || m_fSuperSpeedLerp > 0) && IsActive();

            m_PowerUpParticles.SetPosition(vHeadPos);
            m_PowerUpParticles.SetSpawnRateScale(bHasPowerup ? 1.0f : 0.0f);
            m_PowerUpParticles.Update(fTimeStep, 1.0f);

            m_DustParticles.Update(fTimeStep, 1.0f);
            m_SnowParticles.Update(fTimeStep, 1.0f);
            m_AcornParticles.Update(fTimeStep, 1.0f);

            m_fDestructablockCooldown = CMath.Max(0, m_fDestructablockCooldown - fTimeStep);

            return true;
        }

        /// <summary>
        /// Turns the held buttons into horizontal acceleration, friction, speed limits, jumps and
        /// grapple grabs. It runs after UpdatePhysics, so m_bOnGround reflects this frame's
        /// collisions.
        /// </summary>
        protected void UpdateControls(float fTimeStep)
        {
            float fAcc = PlayerConstants.AccelerationSpeed;
            float fFricAcc = PlayerConstants.DecelerationSpeed;

            // Max speed blends toward the poisoned limit by poison strength, then scales by the
            // speed power-up blend. Example: poison 0 with full speed blend gives
            // MaxSpeed*SuperSpeedMultiplier.
            float fMaxSpeed = CMath.Lerp(PlayerConstants.MaxSpeed, PlayerConstants.PoisonedMaxSpeed, m_fPoisonStrength);

            float fSpeedMul = CMath.Lerp(1.0f, PlayerConstants.SuperSpeedMultiplier, m_fSuperSpeedLerp);
            fMaxSpeed *= fSpeedMul;


            m_bOnIce = false;
            // Ice only counts while grounded. IsOnIce probes the tiles under the collision bounds.
            m_bOnIce = (m_bOnGround == true && IsOnIce());
            if ( m_bOnIce == true )
            {
                // Ice cuts acceleration to 20% and friction to 5%, so the squirrel slides.
                float fIceMul = 0.2f;
                fAcc *= fIceMul;
                fFricAcc *= 0.05f;

                // Adds up distance moved against the facing direction while on ice. Any forward
                // step or leaving ice resets it to 0.
                float fDeltaX = m_vPos.fX - m_vPrevPos.fX;

                if ( fDeltaX * m_fDirection < 0 )
                {
                    m_fSlideBackwardsDist += CMath.FAbs(fDeltaX);
                }
                else
                {
                    m_fSlideBackwardsDist = 0;
                }
            }
            else
            {
                m_fSlideBackwardsDist = 0;
            }

            if ( m_bOnGround == false )
            {
                // In the air, acceleration scales by JumpControlScale and airborne time grows.
                // UpdatePhysics reads that time next frame to decide on landing effects.
                fAcc *= PlayerConstants.JumpControlScale;
                m_fTimeAirborne += fTimeStep;
            }
            else
            {
                // Any grounded frame ends the grapple combo.
                m_iGrappleComboCount = 0;
                m_fTimeAirborne = 0;

                // The spring combo survives only while standing on a spring. The moving-platform
                // combo survives only on a non-spring platform.
                if ( m_CurrentMovingPlatform == null || m_CurrentMovingPlatform.IsSpring() == false )
                {
                    m_iSpringComboCount = 0;
                }

                if ( m_CurrentMovingPlatform == null || m_CurrentMovingPlatform.IsSpring() == true )
                {
                    m_iMovingPlatformComboCount = 0;
                }
                else
                {
                    // bFound is true when the platform is not yet in the combo list. Only distinct
                    // platforms are added, up to MaxMovingPlatformCombo. The third distinct one
                    // reports progress.
                    bool bFound = true;
                    for ( int i=0; i<m_iMovingPlatformComboCount; i++ )
                    {
                        if ( m_aMovingPlatformCombo[i] == m_CurrentMovingPlatform )
                        {
                            bFound = false;
                        }
                    }

                    if ( bFound == true && m_iMovingPlatformComboCount < MaxMovingPlatformCombo )
                    {
                        m_aMovingPlatformCombo[m_iMovingPlatformComboCount] = m_CurrentMovingPlatform;
                        m_iMovingPlatformComboCount++;

                        if ( m_iMovingPlatformComboCount == 3 )
                        {
                            CAchievements.ReportProgress(EAchievement.EAchi_Elevators, 1);
                        }
                    }
                }
            }

            if (m_CurrentGrapplePoint == null )
            {
                m_fGrappleAccScale = 1;
            }
            else
            {
                // Swinging clears both platform combos and scales acceleration by
                // RopeAccelerationScale.
                m_iSpringComboCount = 0;
                m_iMovingPlatformComboCount = 0;

                m_fGrappleAccScale = PlayerConstants.RopeAccelerationScale;
                // Only input along the current swing direction is kept. Pushing against the motion
                // is dropped for this frame, which changes the m_bPrevLeft and m_bPrevRight values
                // stored by the next SetButtonsPressed.
                if ( m_vVel.fX > 0 )
                {
                    m_bLeft = false;
                }
                if ( m_vVel.fX < 0 )
                {
                    m_bRight = false;
                }
            }

            // Poison cuts acceleration down to 20% at full strength.
            float fPoisonMul = CMath.Lerp(1.0f, 0.2f, m_fPoisonStrength);
            float fFinalAcc = m_fGrappleAccScale*fPoisonMul;

            if ( m_bLeft == true )
            {
                m_vVel.fX -= fTimeStep * fAcc * fFinalAcc;
                // Facing is frozen during a back flip. On ice it follows the button at once.
                // Elsewhere it waits until velocity has actually crossed ±0.01 in the pressed
                // direction.
                if (m_fBackFlip <= 0)
                {
                    if (m_bOnIce == true || m_vVel.fX < -0.01f)
                    {
                        m_fDirection = -1;
                    }
                }
            }
            if (m_bRight == true)
            {
                m_vVel.fX += fTimeStep * fAcc * fFinalAcc;
                if (m_fBackFlip <= 0)
                {
                    if (m_bOnIce == true || m_vVel.fX > 0.01f)
                    {
                        m_fDirection = 1;
                    }
                }
            }

            // Friction, air drag and the speed cap apply only when not swinging or when grounded.
            // A rope swing can therefore exceed fMaxSpeed.
            if (m_CurrentGrapplePoint == null || m_bOnGround == true)
            {
                if (m_bLeft == false && m_bRight == false)
                {
                    if (m_bOnGround == false)
                    {
                        // Air drag shrinks as m_fBackFlip nears 1, so a fresh flip keeps its
                        // horizontal speed.
                        m_vVel.fX *= (1.0f - PlayerConstants.AirResistanceScale*(1 - m_fBackFlip)*fTimeStep);
                    }
                    else
                    {
                        // Ground friction moves velocity toward 0 and stops at 0 instead of
                        // reversing it.
                        if (m_vVel.fX > 0)
                        {
                            m_vVel.fX -= fTimeStep * fFricAcc;
                            if (m_vVel.fX < 0) m_vVel.fX = 0;
                        }
                        if (m_vVel.fX < 0)
                        {
                            m_vVel.fX += fTimeStep * fFricAcc;
                            if (m_vVel.fX > 0) m_vVel.fX = 0;
                        }
                    }
                }

                if (m_vVel.fX > fMaxSpeed)
                {
                    m_vVel.fX = fMaxSpeed;
                }
                if (m_vVel.fX < -fMaxSpeed)
                {
                    m_vVel.fX = -fMaxSpeed;
                }
            }

            // Ground jumps need the jump press to be under 0.125 s old, so holding jump through a
            // landing does not bounce again. A jump off a rope needs a fresh press, detected with
            // m_bPrevJump.
            if (m_bJump == true && m_bPoisonJumpLockout == false)
            {
                if (m_bOnGround == true || m_CurrentGrapplePoint != null)
                {
                    if ((m_CurrentGrapplePoint != null && m_bPrevJump == false ) || (m_CurrentGrapplePoint == null && m_fJumpHeldTime < 0.125f))
                    {
                        bool bSpring = (m_CurrentMovingPlatform != null && m_CurrentMovingPlatform.IsSpring() == true);

                        if (m_CurrentGrapplePoint == null && bSpring == true)
                        {
                            // Jumping while standing on a spring hands over to TriggerSpringJump.
                            TriggerSpringJump();
                        }
                        else
                        {
                            // Adds the platform's last per-frame displacement as a velocity, so a
                            // jump keeps the platform's horizontal motion.
                            m_vVel.fX += m_vPrevMovingPlatformDelta.fX / fTimeStep;

                            float fPreVeloc = m_vVel.Magnitude();

                            CGameSounds.Play( EGameSound.Jump );

                            if (m_CurrentGrapplePoint == null)
                            {
                                float fMul = m_bSuperJump || bSpring ? PlayerConstants.SuperJumpMultiplier : 1.0f;
                                // A ground jump sets a fixed upward speed. The jump power-up
                                // scales it by SuperJumpMultiplier and marks the jump as a super
                                // jump.
                                m_vVel.fY = -PlayerConstants.JumpVelocity*fMul;

                                m_bSuperJumping = m_bSuperJump;
                            }
                            else
                            {
                                float fMul = 1.0f;
                                // A rope release keeps a quarter of the vertical velocity and adds
                                // the normal jump impulse. If the speed before the jump exceeded
                                // BackflipThreshold, it starts a back flip toward the horizontal
                                // velocity's sign.
                                m_vVel.fY = m_vVel.fY * 0.25f-PlayerConstants.JumpVelocity*fMul;

                                m_bSuperJumping = true;

                                if (fPreVeloc > PlayerConstants.BackflipThreshold)
                                {
                                    m_fBackFlip = 1.0f;
                                    m_fBackFlipCount = 1.0f;
                                    m_fBackFlipDir = m_vVel.fX > 0.0f ? +1 : -1;
                                }
                            }

                            CAchievements.ReportProgress(EAchievement.EAchi_JollyJumper, 1);

                            m_CurrentGrapplePoint = null;

                            // m_bJumpHeld blocks grabbing a grapple point until jump is released.
                            // m_bBigJump is cleared so a short tap gives a low hop.
                            m_bJumpHeld = true;

                            m_bBigJump = false;
                        }
                    }
                }
                else if (m_ClosestGrapplePoint != null && m_CurrentGrapplePoint == null && m_fGrappleAnim <= 0.0f && m_bJumpHeld == false )
                {
                    // A grab happens in the air with jump pressed, when a closest point exists, no
                    // rope is attached, the rope animation has fully retracted, and jump was not
                    // held over from a jump.
                    CGameSounds.Play( EGameSound.Grapple );

                    m_CurrentGrapplePoint = m_ClosestGrapplePoint;
                    SVector2D vGrab = m_vPos + m_vCentreOffset;
                    SVector2D vTarget = m_CurrentGrapplePoint.GetPosition();
                    vGrab -= vTarget;
                    // Rope length is the current head-to-point distance, never shorter than
                    // MinGrappleLength. UpdatePhysics eases any length above MaxGrappleLength down
                    // toward it.
                    m_fCurrentGrappleDist = CMath.Max(vGrab.Magnitude(), PlayerConstants.MinGrappleLength);

                    m_fRopeDropRatio = 0;
                    m_fRopeDropBlend = 0;

                    CAchievements.ReportProgress(EAchievement.EAchi_GrappleMaster, 1);

                    // Reports progress when any of the three timed power-ups has more than 1 s
                    // left at the moment of grabbing.
                    if (m_aPowerUps[(int)EPlayerPowerUp.Invincibility].fTimer > 1.0f ||
                        m_aPowerUps[(int)EPlayerPowerUp.Speed].fTimer > 1.0f ||
                        m_aPowerUps[(int)EPlayerPowerUp.Jump].fTimer > 1.0f)
                    {
                        CAchievements.ReportProgress(EAchievement.EAchi_SparkleMotion, 1);
                    }

                    // Counts distinct grapple points grabbed without touching ground. The fifth
                    // distinct one reports the combo.
                    bool bFound = true;
                    for ( int i=0; i<m_iGrappleComboCount; i++ )
                    {
                        if ( m_aGrappleCombo[i] == m_CurrentGrapplePoint )
                        {
                            bFound = false;
                        }
                    }

                    if ( bFound == true && m_iGrappleComboCount < MaxGrappleCombo )
                    {
                        m_aGrappleCombo[m_iGrappleComboCount] = m_CurrentGrapplePoint;
                        m_iGrappleComboCount++;

                        if ( m_iGrappleComboCount == MaxGrappleCombo )
                        {
                            CAchievements.ReportProgress(EAchievement.EAchi_GrappleCombo, 1);
                        }
                    }
                }
            }
            else
            {
                // Releasing jump, or being under poison lockout, clears the held state and timer,
                // which re-arms both ground jumps and grabs.
                m_bJumpHeld = false;
                m_fJumpHeldTime = 0;
            }

            if (m_bJump == true)
            {
                // Holding jump past 0.2 s makes it a big jump. Otherwise releasing jump while
                // rising adds SmallJumpGravity, cutting the jump short.
                m_fJumpHeldTime += fTimeStep;
                if (m_fJumpHeldTime > 0.2f)
                {
                    m_bBigJump = true;
                }
            }

            if (m_CurrentGrapplePoint == null && m_vVel.fY < 0 && m_bJump == false && m_bBigJump == false)
            {
                m_vVel.fY += fTimeStep * PlayerConstants.SmallJumpGravity;
            }
        }

        /// <summary>
        /// Works out the next position from velocity, applies the rope constraint, resolves tile
        /// collisions and updates ground state, walk cycle and landing effects. When
        /// bEntityControlled is true the caller must have set m_vTargetPos already.
        /// </summary>
        protected void UpdatePhysics(float fTimeStep, bool bEntityControlled = false)
        {
            SVector2D vPreUpdatePos = m_vPos;

            if (bEntityControlled == false)
            {
                if (m_CurrentGrapplePoint != null && m_bOnGround == false)
                {
                    // A hanging rope uses GrapplingGravity. Grounded or free play uses normal
                    // gravity, and either way the fall speed is capped at MaxFallSpeed.
                    m_vVel.fY += fTimeStep * PlayerConstants.GrapplingGravity;
                }
                else
                {
                    m_vVel.fY += fTimeStep * PlayerConstants.Gravity;
                }

                if (m_vVel.fY > PlayerConstants.MaxFallSpeed)
                {
                    m_vVel.fY = PlayerConstants.MaxFallSpeed;
                }

                // m_vTargetPos is the proposed position for this step. The rope code below
                // corrects it before DoTileCollisions runs.
                m_vTargetPos = m_vPos + m_vVel * fTimeStep;
            }

            if (m_CurrentGrapplePoint != null)
            {
                m_bSuperJumping = false;
                
                // If the grapple point moved down since last frame, the player is dragged down by
                // the same amount. Upward motion is not passed on.
                SVector2D vMotion = m_CurrentGrapplePoint.GetPosition() - m_CurrentGrapplePoint.GetPrevPos();
                if (vMotion.fY > 0)
                {
                    m_vTargetPos.fY += vMotion.fY;
                }

                // vNormal points from the grapple point to the head, and fDist is their distance,
                // measured at the proposed position.
                SVector2D vCurrent = m_vTargetPos + m_vCentreOffset;
                SVector2D vTarget = m_CurrentGrapplePoint.GetPosition();
                SVector2D vDiff =  vCurrent - vTarget;
                SVector2D vNormal = vDiff;
                float fDist = vNormal.Normalize();

                if ( m_fCurrentGrappleDist > PlayerConstants.MaxGrappleLength )
                {
                    m_fCurrentGrappleDist = CMath.Lerp(m_fCurrentGrappleDist, PlayerConstants.MaxGrappleLength, fTimeStep * 4);
                }

                const float fTransitionBufferDist = 16;
                float fDiffDist = fDist - m_fCurrentGrappleDist;
                // A rope stretched more than 16 units past its length while standing on a moving
                // platform is released instead of yanking the player off.
                if (fDiffDist > fTransitionBufferDist && m_bOnMovingPlatform == true)
                {

                    m_CurrentGrapplePoint = null;
                }
                else
                {
                    // The rope is one-sided and only acts when stretched. Velocity keeps just its
                    // tangential part, then the head is pulled back onto the circle of rope
                    // length. Example: length 100 with the head 110 directly below gives vOfs
                    // (0,-10), moving the target up 10.
                    if (fDiffDist > 0)
                    {
                        float fVeloc = m_vVel.Magnitude();

                        SVector2D vTangent = new SVector2D(vNormal.fY, -vNormal.fX);
                        SVector2D vDir = m_vVel; vDir.Normalize();

                        float fAngle = vDir.fX * vTangent.fX + vDir.fY * vTangent.fY;
                        m_vVel = vTangent * fVeloc * fAngle;

                        SVector2D vPos = vNormal * m_fCurrentGrappleDist;

                        SVector2D vOfs = vPos - vDiff;
                        m_vTargetPos += vOfs;
                    }

                    // The anchor position is latched, so RenderRope can still draw the retracting
                    // rope after the point is released.
                    m_vGrapplePos = m_CurrentGrapplePoint.GetPosition();
                    // The rope extends in about 1/7 s at 7 per second and retracts in 1/3 s at 3
                    // per second.
                    m_fGrappleAnim = CMath.Min(1.0f, m_fGrappleAnim + fTimeStep * 7);
                }
            }
            else
            {
                m_fGrappleAnim = CMath.Max(0.0f, m_fGrappleAnim - fTimeStep * 3.0f);
            }

            DoTileCollisions(fTimeStep);

            m_bOnGround = m_bBottomCollision;

            // Side hits stop horizontal motion. A bottom hit removes only downward speed and a top
            // hit only upward speed, so a jump starting on the ground is kept.
            if (m_bRightCollision == true || m_bLeftCollision == true)
            {
                m_vVel.fX = 0;
            }

            if (m_bBottomCollision == true && m_vVel.fY > 0)
            {
                m_vVel.fY = 0;
            }

            if (m_bTopCollision == true)
            {
                if (m_vVel.fY < 0)
                {
                    m_vVel.fY = 0;
                }

                // Two probes sit 16 units above the top of the bounds, at the left edge (vHitTop)
                // and the right edge (vHitRight).
                SVector2D vHitLeft = m_vPos;
                vHitLeft.fY += m_Bounds.fY0 - 16.0f;

                SVector2D vHitTop;
                SVector2D vHitRight = vHitTop = vHitLeft;
                vHitTop.fX += m_Bounds.fX0;
                vHitRight.fX += m_Bounds.fX1;

                CTileMap pMap = m_Manager.GetMap();
                int iTileTop = m_Manager.GetTileAt(vHitTop);
                int iTileRight = m_Manager.GetTileAt(vHitRight);

                const int iToggleSwitchTile = (int)ESpecialTile.ToggleblockOn;

                //Primitive physics to allow players to smash toggle
                //switches if they jump right up beneath them.
                if (iTileTop == iToggleSwitchTile || iTileRight == iToggleSwitchTile)
                {
                    // The toggle fires when one probe tile is the toggle tile and each probe tile
                    // is either the toggle tile, non-collidable or jump-through. A solid tile over
                    // either edge blocks it.
                    bool bTopBlock = (iTileTop == iToggleSwitchTile ||
                                      (pMap.GetTileDef(iTileTop).m_bCollidable == false ||
                                       pMap.GetTileDef(iTileTop).m_bJumpThrough == true));

                    bool bSideBlock = (iTileRight == iToggleSwitchTile ||
                                       (pMap.GetTileDef(iTileRight).m_bCollidable == false ||
                                        pMap.GetTileDef(iTileRight).m_bJumpThrough == true));

                    if (bTopBlock == true)
                    {
                        if (bSideBlock == true)
                        {
                            CToggleBlockEntity.Toggle();
                        }
                    }
                }
            }

            // Landing ends the jump-on kill combo and the super-jump flag.
            if (m_bOnGround == true)
            {
                m_iJumpOnKillCombo = 0;

                m_bSuperJumping = false;

                if (m_bOnIce == true)
                {
                    // On ice the walk cycle runs at ±2.25 per second from the buttons, not from
                    // distance moved. Snow sprays 35 units behind the facing direction only while
                    // a button is held.
                    float fCycle = 0;
                    if (m_bLeft == true) fCycle = -2.25f;
                    if (m_bRight == true) fCycle = 2.25f;

                    m_fWalkCycle += fCycle * fTimeStep;

                    SVector2D vPartPos = m_vPos + new SVector2D(m_fDirection * -35, 0);
                    m_SnowParticles.SetPosition(vPartPos);
                    m_SnowParticles.SetDefConstantVelocityX(m_fDirection * -75);
                    m_SnowParticles.SetSpawnRateScale(fCycle != 0 ? 1 : 0);
                }
                else
                {
                    // Elsewhere the cycle moves by distance: 100 units of travel advances it
                    // 0.475.
                    m_fWalkCycle += ((m_vPos.fX - vPreUpdatePos.fX) * 0.00475f);
                    m_SnowParticles.SetSpawnRateScale(0);
                }

                // One wrap per frame keeps the cycle in 0..1 when a step changes it by less than
                // 1.
                if (m_fWalkCycle > 1)
                {
                    m_fWalkCycle--;
                }
                if (m_fWalkCycle < 0)
                {
                    m_fWalkCycle++;
                }

                // m_fTimeAirborne still holds last frame's air time here, because UpdateControls
                // resets it after physics. Landings after more than 0.05 s in the air play sound,
                // dust and squish, except onto moving platforms or while drowned.
                if ( m_fTimeAirborne > 0.05f && m_bOnMovingPlatform == false && m_bDrowned == false )
                {
                    CGameSounds.Play( EGameSound.Land );

                    m_DustParticles.SetPosition(m_vPos);
                    m_DustParticles.Trigger();
                    m_fSquishTimer = 1;
                }
            }
            else
            {
                m_SnowParticles.SetSpawnRateScale(0);
            }
        }


        /// <summary>
        /// Eases the visual values Render passes to the renderer: stretch, walk blend, tail offset
        /// and overall rotation. The back flip and knockback timers also count down here.
        /// </summary>
        protected void UpdateAnimation(float fTimeStep)
        {
            m_xBlinker.Update(fTimeStep);

            m_fPowerUpEffectTimer = CMath.Max(0, m_fPowerUpEffectTimer - fTimeStep * 1.5f);

            // Squish lasts 1/6 s after any landing or stomp and keeps the ground stretch spring
            // running briefly in the air.
            m_fSquishTimer = CMath.Max(0, m_fSquishTimer - fTimeStep * 6.0f);

            if (IsDying() == true)
            {
                m_fWalkCycleBlend = CMath.Lerp(m_fWalkCycleBlend, 0, fTimeStep * 4);
                m_fBodyStretch = CMath.Lerp(m_fBodyStretch, 0, fTimeStep * 4);
                m_fTailJumpOffset = CMath.Lerp(m_fTailJumpOffset, 0, fTimeStep * 4);
            }
            else
            {

                if (m_bOnGround == true || m_fSquishTimer > 0)
                {
                    // Damped spring: stretch decays at 8 per second toward 0 and is pushed by
                    // m_fBodyStretchVel, which itself decays at 12 per second.
                    m_fBodyStretch *= 1.0f - 8 * fTimeStep;
                    m_fBodyStretch += m_fBodyStretchVel * fTimeStep;

                    m_fBodyStretchVel *= (1.0f - 12 * fTimeStep);
                }
                else
                {
                    // Airborne stretch grows with upward speed and is capped at 0.75. Example:
                    // rising at 300 gives 0.75 and at 150 gives 0.375. Falling or swinging gives
                    // 0.
                    float fStretching = 0.75f*CMath.Clamp(-m_vVel.fY * 2.5f / 750.0f, 0, 1.0f);
                    if (IsSwinging() == true)
                    {
                        fStretching = 0;
                    }

                    float fLerp = fTimeStep * 10;

                    m_fBodyStretch = CMath.Lerp(m_fBodyStretch, fStretching, fLerp);
                    // Preloads the landing squash: -10 when rising, down to -45 for a fast fall.
                    // Falling at 400 gives -30.
                    m_fBodyStretchVel = -10 + CMath.Clamp(-m_vVel.fY * 0.05f, -35, 0);
                }

                // Walking blends in only while grounded and moving faster than 1 unit per second.
                if (m_bOnGround == true && CMath.FAbs(m_vVel.fX) > 1.0f)
                {
                    m_fWalkCycleBlend = CMath.Lerp(m_fWalkCycleBlend, 1.0f, fTimeStep * 5);
                }
                else
                {
                    m_fWalkCycleBlend = CMath.Lerp(m_fWalkCycleBlend, 0.0f, fTimeStep * 3);
                }

                if (m_bOnGround == true)
                {
                    m_fTailJumpOffset = CMath.Lerp(m_fTailJumpOffset, 0, fTimeStep * 3);
                }
                else
                {
                    // Tail target is clamped to -1..0.325. Rising at 500 gives the 0.325 cap,
                    // falling at 500 gives -1.
                    float fTailTarget = CMath.Clamp(-m_vVel.fY * 0.002f, -1, 0.325f);
                    m_fTailJumpOffset = CMath.Lerp(m_fTailJumpOffset, fTailTarget, fTimeStep * 6);
                }

            }
            
            float fAerialRotation = 0;
            if (IsSwinging() == true)
            {
                // Swing tilt opposes horizontal velocity, so 200 units per second gives -7. It
                // fades in and out at 6 per second.
                fAerialRotation = -m_vVel.fX * 0.035f;
            }

            if (IsSwinging() == true && m_bOnGround == false)
            {
                m_fSwingRotationBlend = CMath.Min(m_fSwingRotationBlend + fTimeStep * 6.0f, 1);
            }
            else
            {
                m_fSwingRotationBlend = CMath.Max(m_fSwingRotationBlend - fTimeStep * 6.0f, 0);
            }

            // Cannon and portal states set m_fOverallRotation themselves, so it is not rebuilt
            // here.
            if (IsEntityControlled() == false)
            {
                m_fOverallRotation = fAerialRotation * m_fSwingRotationBlend;
            }

            if (m_fBackFlip > 0)
            {
                // The flip counts down 1 to 0 at 1.5 per second, in about 0.67 s. With count 1 the
                // eased angle sweeps 360 to 0, negated for a positive flip direction, and adds
                // onto the swing tilt.
                m_fBackFlip = CMath.Max(0, m_fBackFlip - fTimeStep * 1.5f);

                float fAngle = CMath.SmoothStep(m_fBackFlip / m_fBackFlipCount) * m_fBackFlipCount * 360.0f;
                if (m_fBackFlipDir > 0)
                {
                    fAngle = -fAngle;
                }

                m_fOverallRotation += fAngle;
            }

            if (m_fKnockBackAnim > 0)
            {
                // Knockback tilt starts at 15 times the knockback direction and eases out in 0.4
                // s.
                m_fKnockBackAnim = CMath.Max(m_fKnockBackAnim - fTimeStep * 2.5f, 0);

                float fAngle = m_fKnockBackDirection * m_fKnockBackAnim * 15;
                m_fOverallRotation -= fAngle;
            }
        }

        /// <summary>
        /// Nothing is drawn while Inactive or Dead. Every other state draws the body, trails, rope,
        /// discarded icons and particles.
        /// </summary>
        public override void Render()
        {
            if (IsInactive() == true || IsDead() == true)
            {
                return;
            }

            CRenderBuffer pBuffer = m_Manager.GetSceneRenderBuffer(0);
            CCustomSquirrel pCustomize = CGame.GetInstance().GetCustomSquirrel();

            SVector2D vRenderPos = m_vPos;
            if (m_eState == EPlayerState.Spawning)
            {
                // Spawn drop: timer 1 draws 500 units up, timer 0.5 about 354, timer 0 at the true
                // position.
                float t = m_fStateTimer * CMath.HALF_PI;
                float s = 500;
                vRenderPos.fY -= s * CMath.Sin(t);
            }

            if (m_eState == EPlayerState.Exiting)
            {
                vRenderPos.fX += m_fExitXOfs;
            }

            float fDrownLerp = 1;
            if (m_bDrowned == true)
            {
                fDrownLerp = m_fDrownTimer;
            }

            uint uCol = 0xFFFFFFFF;

            float fCol = m_fOverallBrightness * fDrownLerp;
            float fSuperBrightness = m_fOverallBrightness;

            // At full brightness, invincibility pulses the green and blue channels between 0.5 and
            // 1 by sin(20 t) while red stays.
            if (m_fOverallBrightness >= 1 && m_aPowerUps[(int)EPlayerPowerUp.Invincibility].fTimer > 0)
            {
                float fTime = m_aPowerUps[(int)EPlayerPowerUp.Invincibility].fTimer;
                fSuperBrightness = 0.5f + 0.5f * (0.5f * (CMath.Sin(fTime * 20) + 1.0f));
            }

            if (m_fPoisonStrength > 0)
            {
                // Poison scales red and blue by 1 - strength, so full poison draws the body in
                // green only. Alpha always follows the drown fade.
                float fLerp = 1 - m_fPoisonStrength;
                uCol = CRender.RGBA(fLerp * fSuperBrightness * fCol, 1.0f * fSuperBrightness * fCol, fLerp * fSuperBrightness * fCol, fDrownLerp);
            }
            else
            {
                uCol = CRender.RGBA(fCol, fSuperBrightness*fCol, fSuperBrightness*fCol, fDrownLerp);
            }

            float fScaleX = m_fOverallScale;
            float fScaleY = m_fOverallScale;

            // The sprite is mirrored when facing right, with m_fDirection > 0.
            if (m_fDirection > 0)
            {
                fScaleX = -fScaleX;
            }

            // The eye direction is the vector to the look target shifted 45 units down,
            // normalised, and mirrored with the sprite. It eases in at 4 times the frame step.
            SVector2D vEyesTarget = m_vLookTarget - m_vPos;
            vEyesTarget.fY += 45;
            vEyesTarget.Normalize();
            if (m_fDirection > 0)
            {
                vEyesTarget.fX = -vEyesTarget.fX;
            }

            m_vLookDir = m_vLookDir.Lerp(vEyesTarget, CBase.GetTimeStep()*4.0f);

            // While exiting, a 128 by 175 stencil rectangle is written just right of the exit. The
            // body is then drawn with stencil testing through bStencilTest.
            if (m_bDoExitMask == true)
            {
                CExitEntity pExit = m_Manager.GetExit();
                if (pExit != null)
                {
                    float fX = pExit.GetPosition().fX + 24;
                    float fY = pExit.GetPosition().fY;

                    const float fHeight = 175.0f;
                    pBuffer.DrawRect(m_MaskMaterial, fX, fY-fHeight + 4, 128.0f, fHeight, 0xFFFFFFFF, 10);
                }
            }

            m_xRenderData.vRenderPos = vRenderPos;
            m_xRenderData.vCentreOffset = m_vCentreOffset;
            m_xRenderData.vLookDir = m_vLookDir;
            m_xRenderData.fOverallRotation = m_fOverallRotation;
            m_xRenderData.fOverallScaleX = fScaleX;
            m_xRenderData.fOverallScaleY = fScaleY;
            m_xRenderData.fWalkCycle = m_fWalkCycle;
            m_xRenderData.fWalkCycleBlend = m_fWalkCycleBlend;
            m_xRenderData.uCol = uCol;
            m_xRenderData.fTailJumpOffset = m_fTailJumpOffset;
            m_xRenderData.fBodyStretch = m_fBodyStretch;
            m_xRenderData.bBlink = m_xBlinker.Blink();

            m_xRenderData.bCough = m_bPoisonJumpLockout;

            m_xRenderData.bSuperJump = m_aPowerUps[(int)EPlayerPowerUp.Jump].bVisible;
            m_xRenderData.bSuperSpeed = m_aPowerUps[(int)EPlayerPowerUp.Speed].bVisible;
            m_xRenderData.bInvincible = m_aPowerUps[(int)EPlayerPowerUp.Invincibility].bVisible;

            // The second player gets a Z bias of 1 so overlapping squirrels sort consistently.
            m_xRenderData.fZBias = m_bSecondPlayer ? 1.0f : 0.0f;

            m_xRenderData.bSecondPlayer = m_bSecondPlayer;
            m_xRenderData.bStencilTest = m_bDoExitMask;

            // The returned body transform is the parent for the flip and cannon trail copies
            // below.
            CXForm2D pBody = pCustomize.Render(pBuffer, m_xRenderData);

            // The glow runs over about 0.67 s. Scale grows from 4 to 8, alpha rises along a sine
            // to 1 at the halfway point then falls linearly to 0, and it turns 45 degrees with
            // facing.
            if (m_fPowerUpEffectTimer > 0)
            {
                m_xfRotation.Set(m_fOverallRotation, 1, 1, vRenderPos.fX + m_vCentreOffset.fX, vRenderPos.fY + m_vCentreOffset.fY);

                float fPowerUpLerp = 1 - m_fPowerUpEffectTimer;
                float fPowerUpScale = 4 + 4 * fPowerUpLerp;
                float fPowerUpAlpha;
                if (fPowerUpLerp < 0.5f)
                {
                    fPowerUpAlpha = CMath.Sin(fPowerUpLerp * CMath.Pi());
                }
                else
                {
                    fPowerUpAlpha = 1 - CMath.Max(0, (fPowerUpLerp - 0.5f)*2);
                }
                uCol = CRender.RGBA(fPowerUpAlpha * 1.0f, fPowerUpAlpha * 0.75f, fPowerUpAlpha * 0.75f, 1);
                
                // The glow is chained to m_xfRotation, so it turns with the body around the head
                // centre.
                m_xfGlow.Set(fPowerUpLerp * 45 * m_fDirection, fPowerUpScale * m_fDirection, fPowerUpScale, 0, 0, 0, m_xfRotation);

                pBuffer.DrawSprite(m_xfGlow, m_xPowerupEffectSprite, uCol, 7.85f);
            }

            // Two skewed additive copies of sprite 0 trail the body. Alpha is sin(flip*pi),
            // peaking halfway through the flip, and the skew sign combines flip direction and
            // facing.
            if (m_fBackFlip > 0)
            {
                float fBodyTrailBlend = CMath.Sin(m_fBackFlip * CMath.Pi());
                uCol = CRender.RGBA(1, 0.4f, 0.2f, fBodyTrailBlend * 1.0f);

                float fSkew = m_fBackFlipDir * m_fDirection;

                m_xfFlipTrail.Set(0, -fSkew, 1, fSkew * 26, -60, 0, pBody);
                pBuffer.DrawSprite(m_xfFlipTrail, m_MainSprites.Get(0), uCol, 8.0f);

                m_xfFlipTrail.Set(0, fSkew, -1, fSkew * -26, -10, 0, pBody);
                pBuffer.DrawSprite(m_xfFlipTrail, m_MainSprites.Get(0), uCol, 8.0f);
            }

            // Same trail pair during cannon flight, with alpha from the cannon's in-flight scale.
            if (m_eState == EPlayerState.Cannon)
            {
                float fBodyTrailBlend = m_CurrentCannon.GetInFlightScale();
                uint uTrailCol = CRender.RGBA(1, 0.4f, 0.2f, fBodyTrailBlend * 1.0f);

                CXForm2D xform = CXForm2D.GetTempInstance();

                float t = m_fDirection;

                xform.Set(0, -t, 1, t * 26, -60, 0, pBody);
                pBuffer.DrawSprite(xform, m_MainSprites.Get(0), uTrailCol, 8.0f);

                xform.Set(0, t, -1, t * -26, -10, 0, pBody);
                pBuffer.DrawSprite(xform, m_MainSprites.Get(0), uTrailCol, 8.0f);
            }

            RenderRope();
            RenderDiscardedPowerups();
            RenderParticles();
        }

        /// <summary>
        /// Draws each expired power-up icon into scene buffer 1 as it tumbles away over its 1 s
        /// discard timer. The Time power-up is skipped since it never gets a discard timer.
        /// </summary>
        protected void RenderDiscardedPowerups()
        {
            CRenderBuffer pBuffer = m_Manager.GetSceneRenderBuffer(1);

            for (int i=0; i<(int)EPlayerPowerUp.Max; i++)
            {
                if (i == (int)EPlayerPowerUp.Time)
                {
                    continue;
                }

                if ( m_aPowerUps[i].fDiscardTimer > 0.0f )
                {
                    float fFade = m_aPowerUps[i].fDiscardTimer;
                    uint uCol = CRender.RGBA(fFade, fFade, fFade, fFade);

                    SVector2D vPos = m_aPowerUps[i].vDiscardPos;
                    // The icon starts 55 units above the player's feet and drifts 80 units down
                    // and 80 sideways, away from the facing at expiry. It spins a full turn as
                    // fFade goes from 1 to 0.
                    vPos.fY  += (CMath.BounceIn(fFade)-1) * -256;
                    vPos.fY += (1-fFade) * 80;
                    vPos.fX += (1-fFade) * 80 * -m_aPowerUps[i].fDiscardFlip;
                    float fAngle = (1.0f-m_aPowerUps[i].fDiscardTimer) * 360;

                    CXForm2D xf = CXForm2D.GetTempInstance();
                    xf.Set(fAngle, -m_aPowerUps[i].fDiscardFlip, 1, vPos.fX, vPos.fY);

                    // Sprite 0 is the trail sprite, so power-up icon i uses sprite 1+i.
                    // Invincibility draws at depth 7.75 and the others at 8.25.
                    if (i == (int)EPlayerPowerUp.Invincibility)
                    {
                        pBuffer.DrawSprite(xf, m_MainSprites.Get(1+i), uCol, 7.75f);
                    }
                    else
                    {
                        pBuffer.DrawSprite(xf, m_MainSprites.Get(1+i), uCol, 8.25f);
                    }
                }
            }
        }

        protected void RenderParticles()
        {
            CRenderBuffer pBuffer = m_Manager.GetSceneRenderBuffer(0);

            m_CannonSmokeParticles.Render(pBuffer);
            m_PowerUpParticles.Render(pBuffer);
            m_DustParticles.Render(pBuffer);
            m_AcornParticles.Render(pBuffer);
            m_SnowParticles.Render(pBuffer);
        }

        /// <summary>
        /// Draws the rope whenever m_fGrappleAnim is above 0, including while it retracts after
        /// release. Points are spaced along base-to-end with a sine-shaped sag.
        /// </summary>
        protected void RenderRope()
        {
            CRenderBuffer pBuffer = m_Manager.GetSceneRenderBuffer(0);

            float fDrownLerp = 1;
            if (m_bDrowned == true)
            {
                fDrownLerp = m_fDrownTimer;
            }

            uint uCol = CRender.RGBA(m_fOverallBrightness, m_fOverallBrightness, m_fOverallBrightness, fDrownLerp);

            if (m_fGrappleAnim > 0.0f)
            {
                float fTimeStep = CBase.GetTimeStep();

                SVector2D vBase = m_vPos + m_vCentreOffset;
                SVector2D vEnd = m_vGrapplePos;

                vBase.fY += m_fDeathYOfs;

                SVector2D vRope = vEnd - vBase;
                float fRopeLength = m_fCurrentGrappleDist;

                // When fully extended, the sag ratio is current distance over rope length, less
                // 0.075 times the squared horizontal part of the direction. Taut and vertical
                // gives 1 and no sag. Vertical at 80% gives 0.8, a sag of 0.14 of the length. Taut
                // and horizontal gives 0.925.
                if (m_fGrappleAnim >= 1.0f)
                {
                    m_fRopeDropRatio = vRope.Magnitude() / fRopeLength;
                    vRope.Normalize();
                    m_fRopeDropRatio -= CMath.FAbs(vRope.fX * vRope.fX) * 0.075f;

                    // The sag blends in and out at 8 per second, so it only appears after the rope
                    // has finished extending.
                    m_fRopeDropBlend = CMath.Min(m_fRopeDropBlend + fTimeStep * 8.0f, 1);
                }
                else
                {
                    m_fRopeDropBlend = CMath.Max(m_fRopeDropBlend - fTimeStep * 8.0f, 0);
                }

                float fMaxDrop = 0.7f*fRopeLength*(1-m_fRopeDropRatio)*m_fRopeDropBlend;
                // The end point slides from the head to the anchor with m_fGrappleAnim, which
                // animates firing and retracting.
                vEnd = vBase.Lerp(vEnd, m_fGrappleAnim);

                for ( int i=0; i<k_iNumRopePoints; i++ )
                {
                    // Sixteen points span f = 0..1. The sag peaks at the middle through sin(f*pi)
                    // and is 0 at both ends.
                    float f = (float)i*1.0f/(k_iNumRopePoints-1.0f);
                    m_avRopePoints[i] = vBase.Lerp(vEnd, f);
                    m_avRopePoints[i].fY += fMaxDrop * CMath.Sin(f*CMath.Pi());
                }

                // A released rope fades out over the last half of its retraction.
                if ( m_CurrentGrapplePoint == null)
                {
                    if ( m_fGrappleAnim < 0.5f )
                    {
                        float fFade = m_fGrappleAnim * 2;
                        uCol = CRender.RGBA(fFade, fFade, fFade, fFade);
                    }
                }

                CMaterial pRopeMat = m_Manager.GetRopeMaterial();
                if (m_bSecondPlayer == true)
                {
                    pRopeMat = m_Manager.GetEntityMaterial(EEntityTexture.RopePink);
                }

                m_xGrappleSprite.pMaterial = pRopeMat;

                pBuffer.DrawThickLine
                (
	                pRopeMat,
	                m_avRopePoints, k_iNumRopePoints,
	                22,
	                12.5f,
	                uCol,
	                0.075f, 0.425f,
                    0, m_fGrappleAnim * fRopeLength * 0.0325f
                );

                // Only the direction of vRope matters to the hook angle, so normalising it in one
                // branch does not change the result.
                float fRopeAngle = vRope.ToAngle();

                CXForm2D xform = CXForm2D.GetTempInstance();
                xform.Set(fRopeAngle, 1, 1, vEnd.fX, vEnd.fY);

                pBuffer.DrawSprite(xform, m_xGrappleSprite, uCol, 12.4f);
            }
        }

        /// <summary>
        /// Expected once per frame before Update. The stored previous values let UpdateControls and
        /// PreUpdate detect fresh presses, such as the rope jump needing m_bJump true with
        /// m_bPrevJump false.
        /// </summary>
        public void SetButtonsPressed(bool bLeft, bool bRight, bool bJump)
        {
            m_bPrevLeft = m_bLeft;
            m_bPrevRight = m_bRight;
            m_bPrevJump = m_bJump;
            m_bLeft = bLeft;
            m_bRight = bRight;
            m_bJump = bJump;
        }

        /// <summary>
        /// A new hit is accepted only once the damage timer is 0.5 or less, giving a grace period
        /// of about half the damage effect.
        /// </summary>
        public void TakeDamage(CEntity pEntity)
        {
            const float fGraceTime = 0.5f;
            if (m_fDamageTimer <= fGraceTime)
            {
                float pitch = m_bSecondPlayer ? 1.3f : 1.0f;
                CGameSounds.Play( EGameSound.Hurt, 1.0f, pitch );

                m_fDamageTimer = 1;
                m_fKnockBackAnim = 1;

                // Knockback is 250 units per second horizontally and 350 up. A player left of the
                // hitting entity is thrown left with knockback direction 1, otherwise right with
                // -1.
                m_vVel.fX = 250;
                m_vVel.fY = -350;

                SVector2D vHitPos = pEntity.GetPosition();

                if (m_vPos.fX < vHitPos.fX)
                {
                    m_vVel.fX = -m_vVel.fX;
                    m_fKnockBackDirection = 1;
                }
                else
                {
                    m_fKnockBackDirection = -1;
                }

                m_CurrentGrapplePoint = null;

                SpawnPoisonParticles();

                CRumble.Start(250);
            }
        }

        /// <summary>
        /// m_bInvincible comes from the invincibility power-up timer in UpdatePowerups. The Cannon
        /// and Portal blocks of Update also force it true.
        /// </summary>
        public bool IsInvincible()
        {
            if (IsActive() == false)
            {
                return false;
            }

            if (m_eState == EPlayerState.Cannon)
            {
                return true;
            }
            return m_bInvincible;
        }

        /// <summary>
        /// Resolves one overlap between the player and an enemy-like entity. Returns None when not
        /// Active or not overlapping. Otherwise the result is a stomp, damage to the player, or a
        /// kill by invincibility, each with its side effects applied here.
        /// </summary>
        public EPlayerEnemyCollision EnemyCollisionTest(CEntity pEnemy, bool bAllowJumpOns = true, bool bAllowInvinciKills = true)
        {
            if (IsActive() == false)
            {
                return EPlayerEnemyCollision.None;
            }

            bool bCollision = CollisionTest(pEnemy);
            if (bCollision == false)
            {
                return EPlayerEnemyCollision.None;
            }

            // A back flip protects the player without stomping. A cannon always counts as
            // protected, while bosses and projectiles never do.
            bool bIsCannon = (pEnemy.GetTypeID() == EEntityTypeID.Cannon);

            // bProtected: a backflip protects the player but does not make a stomp, and touching a
            // cannon always counts as protected. Bosses and projectiles are never protected.
            bool bProtected = m_fBackFlip > 0;
            if (bIsCannon == true)
            {
                bProtected = true;
            }

            CEnemy pEnemyComp = pEnemy.m_Enemy;
            if (pEnemyComp != null && pEnemyComp.IsABoss())
            {
                bProtected = false;
            }

            if (pEnemy.GetTypeID() == EEntityTypeID.Projectile)
            {
                bProtected = false;
            }

            bool bIsInvincible = (m_bInvincible == true ? true : bProtected);

            // A stomp needs falling speed, or the 1/15 s slack after a previous stomp, so one
            // bounce can land on several enemies.
            bool bJumpOn = ((m_vVel.fY > 0.0f) || (m_fMultipleJumpOnSlackTimer > 0.0f));

            float fPlayerBottom = m_vPos.fY + m_Bounds.fY1;
            float fEnemyTop = pEnemy.GetPosition().fY + pEnemy.GetCollisionBounds().fY0;

            float fThresholdDist = 28;
            // The feet must be no more than 28 units below the enemy's top edge. Example: enemy
            // top 480 allows player bottoms up to 508. The slack timer waives this test.
            if (fPlayerBottom > fEnemyTop + fThresholdDist && m_fMultipleJumpOnSlackTimer <= 0)
            {
                bJumpOn = false;
            }

            // While invincible or protected, enemies are killed on contact instead of stomped. A
            // cannon is still entered by landing on it.
            if (bAllowJumpOns == false || (bIsInvincible == true && bIsCannon == false))
            {
                bJumpOn = false;
            }

            if (bJumpOn == true)
            {
                m_fMultipleJumpOnSlackTimer = 1.0f/15.0f;

                m_fSquishTimer = 1;

                if (bIsCannon == true)
                {
                    // Landing on a cannon hands control to it. Update's Cannon block then reads
                    // m_CurrentCannon every frame.
                    m_eState = EPlayerState.Cannon;
                    m_CurrentCannon = pEnemy as CCannonEntity;
                }
                else
                {
                    SpawnKillParticles(pEnemy);

                    // A stomp bounces by JumpOffEnemyVelocity. m_bBigJump stops short-hop gravity
                    // from cutting the bounce, and the third stomp before landing reports a combo.
                    m_bBigJump = true;
                    m_vVel.fY = -PlayerConstants.JumpOffEnemyVelocity;

                    m_iJumpOnKillCombo++;
                    if (m_iJumpOnKillCombo == 3)
                    {
                        CAchievements.ReportProgress(EAchievement.EAchi_ComboKill, 1);
                    }
                }
                return EPlayerEnemyCollision.KillJumpOn;
            }

            if (bIsInvincible == false)
            {
                TakeDamage(pEnemy);
                return EPlayerEnemyCollision.PlayerDamaged;
            }

            if (bAllowInvinciKills == true )
            {
                if (pEnemy.GetTypeID() != EEntityTypeID.Projectile)
                {
                    // Invincible kills count toward the multi-kill report at 5, except
                    // projectiles.
                    m_iInvincibleKillCombo++;
                    if (m_iInvincibleKillCombo == 5)
                    {
                        CAchievements.ReportProgress(EAchievement.EAchi_MultiKill, 1);
                    }
                }

                SpawnKillParticles(pEnemy);

                return EPlayerEnemyCollision.KillInvuln;
            }

            return EPlayerEnemyCollision.None;
        }

        /// <summary>
        /// Spawns a kill effect at the centre of the enemy's collision bounds, raised 8 units.
        /// </summary>
        public void SpawnKillParticles(CEntity enemy)
        {
            SVector2D vPos = enemy.GetPosition();
            CCollisionRect aabb = enemy.GetCollisionBounds();
            SVector2D vSpawnPos = vPos;
            vSpawnPos.fX += 0.5f * (aabb.fX0+aabb.fX1);
            vSpawnPos.fY += 0.5f * (aabb.fY0 + aabb.fY1)-8;

            new CParticleEmitterEntity
            (
	            m_Manager,
	            m_Manager.GetParticleDef(EParticleDef.EnemyKill),
	            vSpawnPos
            );
        }

        public void SpawnPoisonParticles()
        {
            SVector2D vSpawnPos = m_vPos+m_vCentreOffset;

            new CParticleEmitterEntity
            (
	            m_Manager,
	            m_Manager.GetParticleDef(EParticleDef.Poison),
	            vSpawnPos
            );
        }

        /// <summary>
        /// Reuses the player's own acorn emitter, moved to the given point, so only the latest
        /// burst position is used.
        /// </summary>
        public void SpawnAcornParticles(SVector2D vPos)
        {
            m_AcornParticles.SetPosition(vPos);
            m_AcornParticles.Trigger();
        }

        /// <summary>
        /// The Time power-up adds 10 seconds to both the HUD count and the level timer and leaves
        /// no running timer, so it neither shows nor gets discarded. Other power-ups ducks music
        /// and run for PowerUpDuration, plus 4 s with the cheat active. All of them start the glow.
        /// </summary>
        public void TriggerPowerUp(EPlayerPowerUp ePower)
        {
            if (ePower == EPlayerPowerUp.Invincibility)
            {
                m_Manager.GetHUD().TriggerPopup(EHUDMessage.Invincible);
            }
            if (ePower == EPlayerPowerUp.Speed)
            {
                m_Manager.GetHUD().TriggerPopup(EHUDMessage.SuperSpeed);
            }
            if (ePower == EPlayerPowerUp.Jump)
            {
                m_Manager.GetHUD().TriggerPopup(EHUDMessage.SuperJump);
            }
            if (ePower == EPlayerPowerUp.Time)
            {
                m_Manager.GetHUD().TriggerPopup(EHUDMessage.ExtraTime);
                m_Manager.GetHUD().AddTimeCountUp(10);
                m_Manager.GetLevelData().AddTime(10);

                CGameSounds.Play( EGameSound.AddTime );

                m_aPowerUps[(int)ePower].fTimer = 0;
                m_fPowerUpEffectTimer = 1;

                return;
            }

            CGameSounds.DuckMusic(2.5f);
            CGameSounds.Play( EGameSound.PowerUp );

            m_aPowerUps[(int)ePower].fTimer = PlayerConstants.PowerUpDuration;

            if (CGame.GetInstance().GetGameData().BigFatCheatActive() == true)
            {
                m_aPowerUps[(int)ePower].fTimer += 4;
            }

            m_fPowerUpEffectTimer = 1;
        }

        /// <summary>
        /// Counts down each running power-up timer and plays warning sounds near the end. Expired
        /// icons start their tumble, and the derived flags that controls, rendering and collisions
        /// read are rebuilt.
        /// </summary>
        protected void UpdatePowerups(float fTimeStep)
        {
            for (int i = 0; i < (int)EPlayerPowerUp.Max; i++)
            {
                if (m_aPowerUps[i].fTimer > 0)
                {
                    float fOldTimer = m_aPowerUps[i].fTimer;
                    m_aPowerUps[i].fTimer = CMath.Max(0, m_aPowerUps[i].fTimer - fTimeStep);

                    // An icon shows while more than 2 s remain. Below that bVisible keeps its last
                    // value until expiry.
                    if (m_aPowerUps[i].fTimer > 2.0f)
                    {
                        m_aPowerUps[i].bVisible = true;
                    }
                    else
                    {
                        float fTimer = m_aPowerUps[i].fTimer;
                        // Warning points at 0, 0.3 up to 1.5 s fire once each when the timer
                        // crosses them, even in a long frame. Crossing 0 plays a pop at pitch 0.5,
                        // the others a power-down sound at pitch 0.9 to 1.7.
                        for (int j=0; j<6; j++)
                        {
                            float t = j * 0.3f;
                            if (fTimer <= t && fOldTimer > t)
                            {
                                if (j == 0)
                                {
                                    CGameSounds.Play( EGameSound.EnemyPop, 1.0f, 0.5f );
                                }
                                else
                                {
                                    CGameSounds.Play( EGameSound.PowerDown, 1.0f, 0.7f + j*0.2f );
                                }
                            }
                        }
                    }

                    if (m_aPowerUps[i].fTimer <= 0)
                    {
                        if (i == 2)
                        {
                            m_iInvincibleKillCombo = 0;
                        }

                        m_aPowerUps[i].bVisible = false;

                        if (i != (int)EPlayerPowerUp.Time)
                        {
                            m_aPowerUps[i].fDiscardTimer = 1;
                            // The icon starts 55 units above the feet and drifts against the
                            // facing at expiry.
                            m_aPowerUps[i].vDiscardPos = m_vPos - new SVector2D(0, 55);
                            m_aPowerUps[i].fDiscardFlip = m_fDirection;
                        }
                    }
                }
            }

            m_bSuperJump = (m_aPowerUps[(int)EPlayerPowerUp.Jump].fTimer > 0);
            // Speed blend is twice the remaining time of index 0, capped at 1. It stays full until
            // the last 0.5 s, so 0.25 s left gives 0.5.
            m_fSuperSpeedLerp = CMath.Min(1, m_aPowerUps[0].fTimer * 2);
            m_bInvincible = (m_aPowerUps[(int)EPlayerPowerUp.Invincibility].fTimer > 0);
        }

        /// <summary>
        /// Probes 4 units under the feet at both edges of the bounds. With solid tiles under both
        /// edges, the centre point decides. Otherwise ice under either edge counts, which covers
        /// standing half over a gap.
        /// </summary>
        protected bool IsOnIce()
        {
            SVector2D vLeft;
            SVector2D vPos = m_vPos;
            vPos.fY += 4;
            SVector2D vRight = vLeft = vPos;
            vLeft.fX += m_Bounds.fX0;
            vRight.fX += m_Bounds.fX1;

            bool bSolidLeft = m_Manager.IsTileSolidAt(vLeft);
            bool bSolidRight = m_Manager.IsTileSolidAt(vRight);

            if (bSolidLeft == true && bSolidRight == true)
            {
                return CIceEntity.PointInIce(vPos);
            }

            bool bOnIceLeft = CIceEntity.PointInIce(vLeft);
            bool bOnIceRight = CIceEntity.PointInIce(vRight);

            return (bOnIceLeft == true || bOnIceRight == true);
        }


        /// <summary>
        /// A spring jump is 1.4 times the normal jump with a back flip in the facing direction. It
        /// is marked big so short-hop gravity stays off. Clearing m_bJumpHeld allows a grapple grab
        /// during the spring jump without releasing jump.
        /// </summary>
        public void TriggerSpringJump()
        {
            CGameSounds.Play( EGameSound.Jump );

            float fMul = 1.4f;
            m_vVel.fY = -PlayerConstants.JumpVelocity*fMul;

            m_fBackFlip = 1.0f;
            m_fBackFlipCount = 1.0f;
            m_fBackFlipDir = m_fDirection;

            m_bJumpHeld = false;
            m_bBigJump = true;

            m_bSuperJumping = true;

            if ( m_CurrentMovingPlatform != null )
            {
                // Counts distinct springs touched without other ground or a rope in between. The
                // third reports progress.
                bool bFound = true;
                for ( int i=0; i<m_iSpringComboCount; i++ )
                {
                    if ( m_aSpringCombo[i] == m_CurrentMovingPlatform )
                    {
                        bFound = false;
                    }
                }

                if ( bFound == true && m_iSpringComboCount < MaxMovingPlatformCombo )
                {
                    m_aSpringCombo[m_iSpringComboCount] = m_CurrentMovingPlatform;
                    m_iSpringComboCount++;

                    if ( m_iSpringComboCount == 3 )
                    {
                        CAchievements.ReportProgress(EAchievement.EAchi_Pinball, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Called per candidate after PreUpdate. Records the nearest offset per type, and the look
        /// target with the lowest distance over type weight. Example: with weights 2.5 and 1, a
        /// weighted item 250 away scores 100 and beats a plain one 150 away.
        /// </summary>
        public void LookAtTarget(SVector2D vPos, EPlayerLookAt eType)
        {
            SVector2D vOfs = vPos - m_vPos;
            float fDist = vOfs.Magnitude();
            int iType = (int)eType;
            if (fDist < m_afClosestCollectable[iType])
            {
                m_afClosestCollectable[iType] = fDist;
                m_avClosestCollectableOfs[iType] = vOfs;
            }

            float fScore = fDist / s_afLookAtWeighting[iType];
            if (fScore < m_fLookTargetScore)
            {
                m_vLookTarget = vPos;
                m_fLookTargetScore = fScore;
            }
        }

        /// <summary>
        /// Cuts the whole velocity to 65% and starts a 0.35 s cooldown that Update counts down.
        /// </summary>
        public void ApplyDestructablockSlowDown()
        {
            m_vVel *= 0.65f;
            m_fDestructablockCooldown = 0.35f;
        }

        /// <summary>
        /// A non-null portal captures the player only from the Active state and returns true. A
        /// null portal releases a player in the Portal state with a 300 upward velocity, normal
        /// scale and no invincibility. Every other path, including release, returns false.
        /// </summary>
        public bool TriggerPortal(CPortalEntity portal)
        {
            if (portal != null)
            {
                if (m_eState == EPlayerState.Active)
                {
                    m_eState = EPlayerState.Portal;
                    m_CurrentPortal = portal;
                    return true;
                }
            }
            else
            {
                if (m_eState == EPlayerState.Portal)
                {
                    m_eState = EPlayerState.Active;
                    m_CurrentPortal = null;
                    m_vVel = new SVector2D(0.0f, -300f);
                    m_fOverallScale = 1.0f;
                    m_bInvincible = false;
                }
            }

            return false;
        }

        public bool IsActive() { return (m_eState == EPlayerState.Active); }
        public bool IsInactive() { return (m_eState == EPlayerState.Inactive); }
        public bool IsSpawning() { return (m_eState == EPlayerState.Spawning); }
        public bool IsExiting() { return (m_eState == EPlayerState.Exiting); }
        public bool IsDrowning() { return (m_eState == EPlayerState.Drowning); }
        public bool IsDying() { return (m_eState == EPlayerState.Dying); }
        public bool IsDead() { return (m_eState == EPlayerState.Dead); }
        /// <summary>
        /// Swinging means attached to a grapple point, whether or not the player is on the ground.
        /// </summary>
        public bool IsSwinging() { return (m_CurrentGrapplePoint != null); }
        public bool IsSuperJumping() { return (m_bSuperJumping); }
        public bool IsDrowned() { return (m_bDrowned); }

        public bool IsOnGround() { return (m_bOnGround); }

        /// <summary>
        /// Cannon and Portal states move and rotate the player from outside, which is why
        /// UpdateAnimation leaves m_fOverallRotation alone then.
        /// </summary>
        public bool IsEntityControlled() { return (m_eState == EPlayerState.Cannon || m_eState == EPlayerState.Portal); }

        /// <summary>
        /// Releases the Spawning hold so the drop from above can begin.
        /// </summary>
        public void TriggerIntro() { m_bIntroHold = false; }
        public bool IntroHold() { return m_bIntroHold; }

        public bool CanTriggerSignpost() { return true; }
        public bool OnGround() { return m_bOnGround; }

        public bool HasExited() { return m_bHasExited; }

        /// <summary>
        /// float.MaxValue and a zero offset mean no LookAtTarget call for that type this frame.
        /// </summary>
        public float GetClosestCollectableDist(EPlayerLookAt eType) { return m_afClosestCollectable[(int)eType]; }
        public SVector2D GetClosestCollectableOfs(EPlayerLookAt eType) { return m_avClosestCollectableOfs[(int)eType]; }

        public CPortalEntity GetPortal() { return m_CurrentPortal; }
        public CGrapplePointEntity GetCurrentGrapplePoint() { return m_CurrentGrapplePoint; }
        public CGrapplePointEntity GetClosestGrapplePoint() { return m_ClosestGrapplePoint; }

        /// <summary>
        /// Transforms kept as fields and re-Set on each draw. m_xfGlow is parented to m_xfRotation
        /// so the glow turns about the head centre.
        /// </summary>
        CXForm2D m_xfFlipTrail = new CXForm2D();
        CXForm2D m_xfGlow = new CXForm2D();
        CXForm2D m_xfRotation = new CXForm2D();

        /* Data */
        protected CSquirrelRenderInfo m_xRenderData;

        //Ctrl
        protected bool m_bLeft;
        protected bool m_bPrevLeft;
        protected bool m_bRight;
        protected bool m_bPrevRight;
        protected bool m_bJump;
        protected bool m_bPrevJump;

        protected bool m_bJumpHeld;
        /// <summary>
        /// Seconds jump has been held, reset on release. A ground jump needs it under 0.125 s, and
        /// over 0.2 s sets m_bBigJump.
        /// </summary>
        protected float m_fJumpHeldTime;

        /// <summary>
        /// When false, releasing jump while rising adds SmallJumpGravity.
        /// </summary>
        protected bool m_bBigJump;

        //Environment
        protected bool m_bOnIce;

        //Render
        protected CSpriteSet m_MainSprites;
        protected CSpriteDef m_xGrappleSprite;
        protected CSpriteDef m_xPowerupEffectSprite;


        /// <summary>
        /// Applied to both axes in Render, with X negated when facing right. 0 hides the body.
        /// </summary>
        protected float m_fOverallScale;
        protected float m_fOverallBrightness;
        protected float m_fOverallRotation;

        //Exiting
        protected bool m_bHasExited;
        protected SVector2D m_vExitPos;
        protected SVector2D m_vExitFromPos;
        protected bool m_bIntroHold;

        //Drowning
        protected bool m_bDrowned;
        protected float m_fDrownTimer;

        //Dying
        protected float m_fDeathTimer;
        protected float m_fDeathYOfs;

        //Timers
        protected EPlayerState m_eState;
        /// <summary>
        /// Each state uses this differently: Spawning counts 1 to 0, Exiting 2 to -0.5, Drowning
        /// and Dying count down to 0 and then enter Dead.
        /// </summary>
        protected float m_fStateTimer;

        /// <summary>
        /// Time since leaving ground. It is 0 on every grounded frame of UpdateControls.
        /// </summary>
        protected float m_fTimeAirborne;

        /// <summary>
        /// Set in the last exit phase. Turns on the stencil mask rectangle and body stencil
        /// testing.
        /// </summary>
        protected bool m_bDoExitMask;
        protected float m_fExitXOfs;

        /// <summary>
        /// 1 when hit, counted down at DamageEffectDurationScale per second. Drives the grace
        /// period, poison strength and jump lockout.
        /// </summary>
        protected float m_fDamageTimer;
        protected float m_fKnockBackAnim;
        protected float m_fKnockBackDirection;

        protected float m_fPoisonStrength;
        protected bool m_bPoisonJumpLockout;

        /// <summary>
        /// Short window after a stomp in which further stomps count despite upward speed or deep
        /// overlap.
        /// </summary>
        protected float m_fMultipleJumpOnSlackTimer;

        //Powerups
        protected SPowerUp[] m_aPowerUps;
        protected bool m_bInvincible;
        protected bool m_bSuperJump;
        /// <summary>
        /// 0..1 blend for the speed multiplier, taken from power-up index 0.
        /// </summary>
        protected float m_fSuperSpeedLerp;

        //Animation
        protected float m_fDirection;
        protected float m_fBodyStretch;
        protected float m_fBodyStretchVel;

        /// <summary>
        /// Walk phase kept in 0..1 by single wraps.
        /// </summary>
        protected float m_fWalkCycle;
        protected float m_fWalkCycleBlend;

        protected float m_fTailJumpOffset;

        protected float m_fSquishTimer;

        protected CBlinker m_xBlinker;

        protected CMaterial m_AdditiveMaterial;
        protected CMaterial m_MaskMaterial;

        /// <summary>
        /// Frame 0 is the trail sprite and frames after it are power-up icons, addressed as 1+i by
        /// power-up index.
        /// </summary>
        protected static SSpriteFrame[] s_aSquirrelFrames =
        {
	        new SSpriteFrame(220, 84, 30, 40, 22, 10),
	        new SSpriteFrame(112, 0, 56, 31, 28, 22),
	        new SSpriteFrame(168, 54, 58, 28, 30, 17),
	        new SSpriteFrame(176, 0, 72, 43, 34, 25),
        };

        /// <summary>
        /// One weight per EPlayerLookAt value. Higher weights draw the eyes from farther away.
        /// </summary>
        private static float[] s_afLookAtWeighting =
        {
	        1.0f,
	        1.0f,
	        2.5f,
	        0.05f,
        };

        //Swing
        protected SVector2D m_vCentreOffset;

        //Anchors
        protected CGrapplePointEntity m_ClosestGrapplePoint;
        protected CGrapplePointEntity m_CurrentGrapplePoint;
        /// <summary>
        /// Current rope length, never below MinGrappleLength, eased toward MaxGrappleLength when
        /// longer.
        /// </summary>
        protected float m_fCurrentGrappleDist;
        protected float m_fGrappleAccScale;

        /// <summary>
        /// Back flip progress, 1 at start down to 0. Render uses it to fade the trail copies.
        /// </summary>
        protected float m_fBackFlip;
        protected float m_fBackFlipCount;

        protected float m_fBackFlipDir;

        protected float m_fSwingRotationBlend;

        /// <summary>
        /// Rope extension, 0 fully retracted to 1 fully out. A new grab needs it back at 0.
        /// </summary>
        protected float m_fGrappleAnim;
        protected SVector2D m_vGrapplePos;

        /// <summary>
        /// Sag ratio and its 0..1 blend, kept between frames so the sag eases in and out.
        /// </summary>
        protected float m_fRopeDropRatio;
        protected float m_fRopeDropBlend;

        //Cannons & Portals
        protected bool m_bSuperJumping;
        protected CPortalEntity m_CurrentPortal;
        protected CCannonEntity m_CurrentCannon;

        //Particles
        protected CParticleEmitter m_CannonSmokeParticles;
        protected CParticleEmitter m_AcornParticles;
        protected CParticleEmitter m_PowerUpParticles;
        protected CParticleEmitter m_DustParticles;
        protected CParticleEmitter m_SnowParticles;

        //Combos
        public const int MaxGrappleCombo = 5;
        public const int MaxMovingPlatformCombo = 5;

        protected int m_iGrappleComboCount;
        protected int m_iMovingPlatformComboCount;
        protected int m_iSpringComboCount;

        protected CEntity[] m_aGrappleCombo;
        protected CMovingPlatformEntity[] m_aMovingPlatformCombo;
        protected CMovingPlatformEntity[] m_aSpringCombo;

        protected float m_fPowerUpEffectTimer;

        protected int m_iInvincibleKillCombo;
        protected int m_iJumpOnKillCombo;

        /// <summary>
        /// Distance slid against the facing direction on ice, reset by any forward step or leaving
        /// ice.
        /// </summary>
        protected float m_fSlideBackwardsDist;

        /// <summary>
        /// Seconds left after a destructible-block slowdown.
        /// </summary>
        protected float m_fDestructablockCooldown;

        //Look at
        SVector2D m_vLookDir;
        /// <summary>
        /// Target the eyes follow and its score. PreUpdate resets them each frame.
        /// </summary>
        SVector2D m_vLookTarget;
        float m_fLookTargetScore;

        protected float[] m_afClosestCollectable;
        protected SVector2D[] m_avClosestCollectableOfs;

        /// <summary>
        /// Number of points along the drawn rope. The sag spacing divides by 15.
        /// </summary>
        protected const int k_iNumRopePoints = 16;
        protected SVector2D[] m_avRopePoints;

        protected bool m_bSecondPlayer;
    };
}
