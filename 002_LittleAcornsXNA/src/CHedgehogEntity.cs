using TwoDeeXNA;

namespace LittleAcornsXNA
{
    /// <summary>
    /// Hedgehog enemy: walks along the ground, turns at walls and command tiles, and dies when
    /// the player lands on it or touches it while invincible.
    /// </summary>
    public class CHedgehogEntity : CCaterpillarEntity
    {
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
        }

        /// <summary>
        /// Walks, turns, kills and throws dust as the caterpillar does; only its sprites and
        /// collision bounds are its own.
        /// </summary>
        public override void Init()
        {
            base.Init();
            m_xSprites.Init( m_Manager.GetEntityMaterial( EEntityTexture.EnemyHedgehog ), g_aHedgehogFrames, (int)EHedgehogSprite.Count );

            SetCollisionBounds( 28, 28, 36, 0 );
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
