/*
 * Drives and draws a caterpillar ground enemy built from a row of body-segment sprites. Init must
 * run before Update or Render, since it loads the sprite set, creates the landing-dust emitter and
 * sets facing from the placed instance's mirroring. Each Update lets m_Enemy run its own state
 * logic, then runs the ground-enemy base update, then tests players for a stomp or invulnerable
 * kill and raises dust on landing. Render rebuilds a transform hierarchy from the walk cycle each
 * frame, and AdjustAttachedPickup reads the same walk fields so that a carried pickup bobs with
 * the body.
 */
using System;
using Microsoft.Xna.Framework;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public class CCaterpillarEntity : CGroundEnemyEntity
    {
        protected CSpriteSet            m_xSprites;
        /// <summary>
        /// Created in Init at the entity's position. Update and Render both call it without a null
        /// check, so neither may run before Init.
        /// </summary>
        protected CParticleEmitter      m_pDustParticles;

        /// <summary>
        /// Frames are indexed by ECaterpillarSprite, and the count passed to Init is
        /// ECaterpillarSprite.Count.
        /// </summary>
        private SSpriteFrame[] g_aCaterpillarFrames =  new SSpriteFrame[]
        {
            new SSpriteFrame( 12, 20, 36, 44, 18, 42 ),
            new SSpriteFrame( 48, 21, 20, 43, 10, 41 ),
            new SSpriteFrame( 68, 22, 20, 42, 10, 40 ),
            new SSpriteFrame( 88, 24, 20, 40, 10, 38 ),
            new SSpriteFrame( 108, 26, 20, 38, 10, 36 ),
            new SSpriteFrame( 8, 0, 36, 18, 18, 11 ),
            new SSpriteFrame( 44, 4, 28, 10, 22, 5 ),
            new SSpriteFrame( 89, 0, 16, 26, 11, 20 ),
            new SSpriteFrame( 109, 0, 16, 26, 3, 20 )
        };

        /// <summary>
        /// The constructor records bounds, visibility radius and speed from the placed instance.
        /// Init replaces these collision bounds with 40, 40, 30, 0, so the constructor values hold
        /// only until Init runs.
        /// </summary>
        public CCaterpillarEntity( CEntityManager mgr, CEntityInstanceData inst ) : base( mgr, inst )
        {
            SetCollisionBounds( 28, 28, 28, 28 );
            m_fVisCheckRadius = 64;
            m_fSpeed = inst.GetSpeed();

            m_xSprites = new CSpriteSet();
        }

        public override void Init()
        {
            // Order matters: m_Enemy is set up first, then the base. m_fSpeedScale is assigned
            // after base.Init, so this value overrides anything the base sets.
            m_Enemy.Init( this );
            base.Init();
            m_fSpeedScale = 80;
            m_xSprites.Init( m_Manager.GetEntityMaterial( EEntityTexture.EnemyCaterpillar ), g_aCaterpillarFrames, (int)ECaterpillarSprite.Count );

            // A negative X scale on the placed instance gives direction 1. Render draws with X
            // scale -m_fDirection, so a mirrored placement draws mirrored (-1) and an unmirrored
            // one draws unmirrored.
            m_fDirection = ( m_InstanceData.GetXForm().m_fXScale < 0 ) ? 1 : -1;
            m_fJumpVelocity = 0;

            m_pDustParticles = new CParticleEmitter( m_Manager, m_Manager.GetParticleDef( EParticleDef.LandingDust ), m_vPos );

            SetCollisionBounds( 40, 40, 30, 0 );
        }

        public override bool Update( float fTimeStep )
        {
            // If the enemy's own update returns false, this returns false at once. That skips the
            // base movement, the collision tests and the dust emitter update.
            if( !m_Enemy.InternalUpdate( fTimeStep ) )
                return false;

            base.Update( fTimeStep );
            if( m_Enemy.GetState() == EnemyState.Active )
            {
                // Collision is tested only while the visibility check passes. A KillJumpOn or
                // KillInvuln result from a player calls SetDead(false); other results change
                // nothing here.
                if( m_bVisCheck == true )
                {
                    EPlayerEnemyCollision eRetVal = m_Manager.GetPlayer().EnemyCollisionTest( this, true, true );
                    if( eRetVal == EPlayerEnemyCollision.KillJumpOn || eRetVal == EPlayerEnemyCollision.KillInvuln )
                        m_Enemy.SetDead( false );

                    // The second player is skipped once the enemy is Dying, so a kill by the first
                    // player is not tested again.
                    if( m_Enemy.GetState() != EnemyState.Dying )
                    {
                        CPlayerEntity player2 = m_Manager.GetSecondPlayer();
                        if( player2 != null )
                        {
                            eRetVal = player2.EnemyCollisionTest( this, true, true );
                            if( eRetVal == EPlayerEnemyCollision.KillJumpOn || eRetVal == EPlayerEnemyCollision.KillInvuln )
                                m_Enemy.SetDead( false );
                        }
                    }
                }

                // This is read after base.Update for the current step. Dust fires when the
                // caterpillar is on the ground while its airborne timer is above 0.1 s, so hops of
                // 0.1 s or less raise no dust.
                if( m_bOnGround == true && m_fTimeAirborne > 0.1f )
                {
                    m_pDustParticles.SetPosition( m_vPos );
                    m_pDustParticles.Trigger();
                }
            }
            // The emitter is advanced on every Update that gets this far, even when the enemy is
            // not Active, so dust already emitted keeps animating while the enemy dies.
            m_pDustParticles.Update( fTimeStep, 1.0f );
            return true;
        }

        public override void Render()
        {
                // The following two lines tie the animation to the movement
                m_fWalkCycleBlend = 1.0f;
                m_fBodyStretch = 0;

		CRenderBuffer RB = m_Manager.GetSceneRenderBuffer( 0 );

		CXForm2D xForm = CXForm2D.GetTempInstance();	
		CXForm2D xFormHead = CXForm2D.GetTempInstance();
		CXForm2D xFormSeg = CXForm2D.GetTempInstance();
		CXForm2D xFormEyes = CXForm2D.GetTempInstance();
                CXForm2D xFormPupils = CXForm2D.GetTempInstance();
                CXForm2D xFormAntenna = CXForm2D.GetTempInstance();

                float height = 30;

                float dy = CMath.SmoothStep( m_fJumpTimer );	// jump deformation

                // walk cycle
                float wa = 6.0f * m_fWalkCycleBlend * CMath.Cos( m_fWalkCycle * CMath.Pi() * 6 );

                // point head at player
                SVector2D vPlayer = m_Manager.GetNearestPlayer( m_vPos ).GetPosition();
                // lookDir is normalised and then doubled, so its X lies in -2..2 and the clamp
                // saturates once the normalised X reaches 0.5. atPlayer therefore spans -3..3; for
                // example, a normalised X of 0.25 becomes 0.5 and gives 1.5.
                SVector2D lookDir = vPlayer - m_vPos;
                lookDir.Normalize();
                lookDir *= 2;
                float atPlayer = 3.0f * CMath.Clamp( lookDir.fX, -1.0f, 1.0f );
                float atPlayer2 = 2.0f;

                // make sure body faces movement direction
                if( m_fDirection > 0 )
                    atPlayer = -atPlayer;

                // The body's X scale of -m_fDirection mirrors every child transform. atPlayer is
                // negated above for direction > 0, so the pupils still shift toward the player on
                // screen. The root sits height units above m_vPos and xFormHead offsets back by
                // height, so at zero spin the body lands on m_vPos, and the death spin turns it
                // about the point above.
                xForm.Set( m_Enemy.m_fDeathSpin, -m_fDirection, 1.0f, m_vPos.fX, m_vPos.fY - height, 0, null );
                xFormHead.Set( 0, 1, 1, 0, height, 0, xForm );

                float legOffA = ( 1.0f - 0.3f * m_fBodyStretch ) * ( -20.0f + 4.0f * CMath.Cos( m_fWalkCycle * CMath.Pi() * 6 ) );
                float legOffB = ( 1.0f - 0.3f * m_fBodyStretch ) * ( 20.0f + 4.0f * CMath.Cos( ( m_fWalkCycle + 0.25f ) * CMath.Pi() * 6 ) );
                // firstSeg follows a sine and lastSeg a cosine, a quarter cycle apart. The span
                // lastSeg - firstSeg = 60 + 6cos + 6sin therefore varies between about 51.5 and
                // 68.5. At walk cycle 0 the two ends are -22 and 44.
                float firstSeg = -22 - 6.0f * CMath.Sin( m_fWalkCycle * CMath.Pi() * 6 );
                float lastSeg = 38 + 6.0f * CMath.Cos( m_fWalkCycle * CMath.Pi() * 6 );
            	for( int i = 0; i <= 6; i++ )
            	{
            		// fr runs from 1 at i = 0 down to 1/7 at i = 6, so segments are placed from
            		// lastSeg toward firstSeg without reaching it. At walk cycle 0, i = 0 sits at
            		// 44 and i = 6 at -22 + 66/7, about -12.6; the head segment is drawn
            		// separately at firstSeg - 9.
            		float fr = 1.0f - (float)i / 7;
                        float xOff = CMath.Lerp( firstSeg, lastSeg, fr );
    			
                        // Indexed by i, so the far-end segments use BodySeg4 and the one nearest
                        // the head uses BodySeg1. The array length must stay 7 to match the loop
                        // range 0..6.
                        ECaterpillarSprite [] aSegTypes = new ECaterpillarSprite[]
                        {
                            ECaterpillarSprite.BodySeg4,
                            ECaterpillarSprite.BodySeg4,
                            ECaterpillarSprite.BodySeg3, 
                            ECaterpillarSprite.BodySeg3, 
                            ECaterpillarSprite.BodySeg2, 
                            ECaterpillarSprite.BodySeg2,
                            ECaterpillarSprite.BodySeg1
                        }; 
            		
                        // Adding fr * 0.225 to the phase gives each segment a different offset, so
                        // the squash wave runs along the body rather than pulsing every segment
                        // together.
                        float segJ = 0.06f * m_fWalkCycleBlend * CMath.Cos( ( fr * 0.225f + m_fWalkCycle ) * CMath.Pi() * 6 );
                        // Because Render fixes stretch at 0 and blend at 1, the scales reduce to X
                        // = 1 - segJ/2 and Y = 1 + segJ. For example, segJ = 0.06 gives 0.97 by
                        // 1.06.
                        float segScaleX = 1.0f - m_fBodyStretch * 0.15f - segJ * 0.5f;
                        float segScaleY = 1.0f + m_fBodyStretch * 0.30f + segJ ;
                        xFormSeg.Set( 0, segScaleX, segScaleY, xOff, 0, 0, xFormHead );
                        RB.DrawSprite( xFormSeg, m_xSprites.Get( (int)aSegTypes[ i ] ), m_Enemy.m_uCol, EntityDepth.Enemy );
                    }

                    // head end: front segment and antennae
                    float segj = 0.06f * m_fWalkCycleBlend * CMath.Cos( ( 0 + m_fWalkCycle ) * CMath.Pi() * 6 );
                    // This is the same squash as the loop with fr = 0. segScaleYt also sets the
                    // antenna and eye heights, so they rise and fall with the head segment.
                    float segScaleXt = 1.0f - m_fBodyStretch * 0.15f - segj * 0.5f;
                    float segScaleYt = 1.0f + m_fBodyStretch * 0.30f + segj ;
                    float headX = firstSeg - 9;
                    xFormSeg.Set( 0, segScaleXt, segScaleYt, headX, 0, 0, xFormHead );
                    // The antennae sit 6 units either side of headX - 2 and rotate by +wa and -wa,
                    // up to 6 each way, so they sway in opposite directions. They are drawn before
                    // the head segment.
                    xFormAntenna.Set( wa, 1, 1, headX - 2 - 6, -segScaleYt * 40, 0, xFormHead );
                    RB.DrawSprite( xFormAntenna, m_xSprites.Get( (int)ECaterpillarSprite.AntennaL ), m_Enemy.m_uCol, EntityDepth.Enemy );
                    xFormAntenna.Set( -wa, 1, 1, headX - 2 + 6, -segScaleYt * 40, 0, xFormHead );
                    RB.DrawSprite( xFormAntenna, m_xSprites.Get( (int)ECaterpillarSprite.AntennaR ), m_Enemy.m_uCol, EntityDepth.Enemy );
                    RB.DrawSprite( xFormSeg, m_xSprites.Get( (int)ECaterpillarSprite.BodySeg1 ), m_Enemy.m_uCol, EntityDepth.Enemy );

		// Head
                xFormEyes.Set( 0, 1, 1, headX - 7, segScaleYt * -22, 0, xFormHead );
                // The pupils are children of the eyes. Their X shifts by atPlayer + 6 (3..9), and
                // their Y is fixed at atPlayer2 - 2, which is 0.
                xFormPupils.Set( 0, 1, 1, atPlayer + 6, atPlayer2 - 2, 0, xFormEyes );

                // While blinking, the eyes use a fixed colour instead of the enemy tint and the
                // pupils are not drawn.
                if( m_Enemy.m_xBlinker.Blink() )
                    RB.DrawSprite( xFormEyes, m_xSprites.Get( (int)ECaterpillarSprite.Eyes ), 0xff000000, EntityDepth.Enemy );
                else
                {
                    RB.DrawSprite( xFormEyes, m_xSprites.Get( (int)ECaterpillarSprite.Eyes ), m_Enemy.m_uCol, EntityDepth.Enemy );
                    RB.DrawSprite( xFormPupils, m_xSprites.Get( (int)ECaterpillarSprite.Pupils ), m_Enemy.m_uCol, EntityDepth.Enemy );
                }

        	m_pDustParticles.Render( RB );
        }

        public override void AdjustAttachedPickup( ref SVector2D rvPos, ref float rfRot )
        {
                // Uses the walk fields Render sets, with a small fixed phase of 3/53.33 ≈ 0.056,
                // so the pickup sways by up to 2 in X. With stretch 0 its Y lands 46 to 50 above
                // m_vPos, and it tilts 10 against the facing direction.
                float segj = 2.0f * m_fWalkCycleBlend * CMath.Cos( ( 3.0f / 53.3333333333f + m_fWalkCycle ) * CMath.Pi() * 6 );
                rfRot = -m_fDirection * 10;
                rvPos = m_vPos;
                rvPos.fX += segj; 
                rvPos.fY -= 48 + segj + m_fBodyStretch * 16;
        }

    }
}
