using TwoDeeXNA;

namespace LittleAcornsXNA
{
    /// <summary>
    /// Hedgehog enemy: walks along the ground, turns at walls and command tiles, and dies when
    /// the player lands on it or touches it while invincible.
    /// </summary>
    public class CHedgehogEntity : CGroundEnemyEntity
    {
        protected CSpriteSet            m_xSprites;
        protected CParticleEmitter      m_pDustParticles;

        /// <summary>
        /// Frames are indexed by EHedgehogSprite, and the count passed to Init is
        /// EHedgehogSprite.Count.
        /// </summary>
        private static SSpriteFrame[] g_aHedgehogFrames = new SSpriteFrame[]
        {
            new SSpriteFrame(  0,  0, 64, 48, 32, 46 ),    // Body
            new SSpriteFrame( 64,  0, 30, 14, 15,  7 ),    // Eyes
            new SSpriteFrame( 64, 16, 30, 14, 15,  7 ),    // Eyes (blink)
            new SSpriteFrame( 64, 32, 20,  8, 10,  4 ),    // Pupils
        };

        public CHedgehogEntity( CEntityManager mgr, CEntityInstanceData inst ) : base( mgr, inst )
        {
            SetCollisionBounds( 28, 28, 28, 28 );
            m_fVisCheckRadius = 64;
            m_fSpeed = inst.GetSpeed();

            m_xSprites = new CSpriteSet();
        }

        public override void Init()
        {
            // The enemy is initialised before base.Init, as in the other ground enemies.
            m_Enemy.Init( this );
            base.Init();
            m_fSpeedScale = 80;
            m_xSprites.Init( m_Manager.GetEntityMaterial( EEntityTexture.EnemyHedgehog ), g_aHedgehogFrames, (int)EHedgehogSprite.Count );

            // A negative placed X scale gives a positive direction, as for the caterpillar.
            m_fDirection = ( m_InstanceData.GetXForm().m_fXScale < 0 ) ? 1 : -1;
            m_fJumpVelocity = 0;

            m_pDustParticles = new CParticleEmitter( m_Manager, m_Manager.GetParticleDef( EParticleDef.LandingDust ), m_vPos );

            SetCollisionBounds( 28, 28, 36, 0 );
        }

        public override bool Update( float fTimeStep )
        {
            if( !m_Enemy.InternalUpdate( fTimeStep ) )
                return false;

            base.Update( fTimeStep );
            if( m_Enemy.GetState() == EnemyState.Active )
            {
                if( m_bVisCheck == true )
                {
                    EPlayerEnemyCollision eRetVal = m_Manager.GetPlayer().EnemyCollisionTest( this, true, true );
                    if( eRetVal == EPlayerEnemyCollision.KillJumpOn || eRetVal == EPlayerEnemyCollision.KillInvuln )
                        m_Enemy.SetDead( false );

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

                // Dust when landing after more than 0.1 s in the air.
                if( m_bOnGround == true && m_fTimeAirborne > 0.1f )
                {
                    m_pDustParticles.SetPosition( m_vPos );
                    m_pDustParticles.Trigger();
                }
            }
            m_pDustParticles.Update( fTimeStep, 1.0f );
            return true;
        }

        public override void Render()
        {
            CRenderBuffer RB = m_Manager.GetSceneRenderBuffer( 0 );

            CXForm2D xForm = CXForm2D.GetTempInstance();
            CXForm2D xFormBody = CXForm2D.GetTempInstance();
            CXForm2D xFormEyes = CXForm2D.GetTempInstance();
            CXForm2D xFormPupils = CXForm2D.GetTempInstance();

            // Waddle: the body rocks and bobs with the walk cycle, and squashes with the stretch.
            float fRock = 5.0f * m_fWalkCycleBlend * CMath.Sin( m_fWalkCycle * CMath.Pi() * 6 );
            float fBob = 2.0f * m_fWalkCycleBlend * CMath.FAbs( CMath.Cos( m_fWalkCycle * CMath.Pi() * 6 ) );
            float fScaleX = 1.0f - m_fBodyStretch * 0.15f;
            float fScaleY = 1.0f + m_fBodyStretch * 0.30f;

            // Look at the nearest player.
            SVector2D vPlayer = m_Manager.GetNearestPlayer( m_vPos ).GetPosition();
            SVector2D lookDir = vPlayer - m_vPos;
            lookDir.Normalize();
            float fLookX = 3.0f * CMath.Clamp( lookDir.fX, -1.0f, 1.0f );
            float fLookY = 2.0f * CMath.Clamp( lookDir.fY, -1.0f, 1.0f );

            // The pupils sit in the flipped space, so undo the flip for the look direction.
            if( m_fDirection > 0 )
                fLookX = -fLookX;

            xForm.Set( m_Enemy.m_fDeathSpin, -m_fDirection, 1.0f, m_vPos.fX, m_vPos.fY - 24, 0, null );
            xFormBody.Set( fRock, fScaleX, fScaleY, 0, 24 - fBob, 0, xForm );
            xFormEyes.Set( 0, 1, 1, -18, -26, 0, xFormBody );
            xFormPupils.Set( 0, 1, 1, fLookX, fLookY, 0, xFormEyes );

            RB.DrawSprite( xFormBody, m_xSprites.Get( (int)EHedgehogSprite.Body ), m_Enemy.m_uCol, EntityDepth.Enemy );

            if( m_Enemy.m_xBlinker.Blink() )
            {
                RB.DrawSprite( xFormEyes, m_xSprites.Get( (int)EHedgehogSprite.EyesBlink ), m_Enemy.m_uCol, EntityDepth.Enemy );
            }
            else
            {
                RB.DrawSprite( xFormEyes, m_xSprites.Get( (int)EHedgehogSprite.Eyes ), m_Enemy.m_uCol, EntityDepth.Enemy );
                RB.DrawSprite( xFormPupils, m_xSprites.Get( (int)EHedgehogSprite.Pupils ), m_Enemy.m_uCol, EntityDepth.Enemy );
            }

            m_pDustParticles.Render( RB );
        }

        public override void AdjustAttachedPickup( ref SVector2D rvPos, ref float rfRot )
        {
            // A carried pickup rides on the back and rocks with the body.
            rfRot = -m_fDirection * 5.0f * m_fWalkCycleBlend * CMath.Sin( m_fWalkCycle * CMath.Pi() * 6 );
            rvPos = m_vPos;
            rvPos.fY -= 56 + m_fBodyStretch * 16;
        }
    }
}
