/*
 * Drives and draws a one-sprite enemy that never moves itself. Init must run first to set up
 * m_Enemy and load the sprite set. Update lets m_Enemy run, then kills the enemy on a stomp or
 * invulnerable hit from the first player only. Render draws the single body frame, mirrored to
 * match the placed instance and turned by the death spin.
 */
using Microsoft.Xna.Framework;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public class CGhostEntity : CEntity
    {
        protected float m_fDirection;
        protected CSpriteSet m_xSprites;
        private static SSpriteFrame[] g_aGhostFrames =  new SSpriteFrame[]
        {
            new SSpriteFrame( 0, 0, 74, 76, 37, 38 )
        };

        public CGhostEntity( CEntityManager mgr, CEntityInstanceData inst ) : base( mgr, inst )
        {
            SetCollisionBounds( 28, 28, 28, 28 );
            m_Enemy = new CEnemy();
        }

        public override void Init()
        {
            m_Enemy.Init( this );

            m_xSprites = new CSpriteSet();
            m_xSprites.Init( m_Manager.GetEntityMaterial( EEntityTexture.EnemyBee ), g_aGhostFrames, (int)EGhostSprite.Count );
            // A negative instance X scale gives -1, which Render uses directly as the X scale, so
            // a mirrored placement draws mirrored.
            m_fDirection = ( m_InstanceData.GetXForm().m_fXScale < 0 ) ? -1 : 1;
        }

        public override bool Update( float fTimeStep )
        {
            if( !m_Enemy.InternalUpdate( fTimeStep ) )
                return false;

            if( m_Enemy.GetState() == EnemyState.Active )
            {
                if( m_bVisCheck == true )
                {
                    // Only the first player is tested, and only while the enemy is Active and
                    // passes the visibility check.
                    EPlayerEnemyCollision eRetVal = m_Manager.GetPlayer().EnemyCollisionTest( this, true, true );
                    if( eRetVal == EPlayerEnemyCollision.KillJumpOn || eRetVal == EPlayerEnemyCollision.KillInvuln )
                        m_Enemy.SetDead( false );
                }
            }

            return true;
        }

        public override void Render()
        {
            CRenderBuffer RB = m_Manager.GetSceneRenderBuffer( 0 );

            CXForm2D xForm = CXForm2D.GetTempInstance();	
            CXForm2D xFormBody = CXForm2D.GetTempInstance();
            xForm.Set( m_Enemy.m_fDeathSpin, m_fDirection, 1, m_vPos.fX, m_vPos.fY, 0, null );
            xFormBody.Set( 0, 1.0f, 1.0f, 0, 0, 0, xForm );

            RB.DrawSprite( xFormBody, m_xSprites.Get( (int)EGhostSprite.Body ), 0xffffffff, 10.01f );
        }

    }
}
