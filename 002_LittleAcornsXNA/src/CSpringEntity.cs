/*
 * A moving platform that rests at a fixed point and, when the nearest player is riding it, bounces
 * on a fading oscillation and launches that player once early in each bounce. PreUpdate replaces
 * the path movement completely, placing the platform from the spring timer alone. Render draws the
 * platform and a spring sprite stretched between the platform and a fixed base. IsSpring returning
 * true makes the base Init skip the path mesh.
 */
using System.Linq;
using TwoDeeXNA;
namespace LittleAcornsXNA
{
	class CSpringEntity : CMovingPlatformEntity
	{
		private SVector2D		m_vRestPos;
		private CSpriteDef		m_xPlatformSprite;
		private CSpriteDef		m_xSpringSprite;
		private float			m_fSpringTimer;

		public CSpringEntity ( CEntityManager mgr, CEntityInstanceData inst ) :
			base ( mgr, inst ) {
			m_xPlatformSprite = new CSpriteDef();
			m_xSpringSprite = new CSpriteDef();
			m_xPlatformSprite.Init ( m_Manager.GetEntityMaterial ( EEntityTexture.Spring ), 8, 0, 112, 35, 64, 2 );
			m_xSpringSprite.Init ( m_Manager.GetEntityMaterial ( EEntityTexture.Spring ), 34, 35, 60, 35, 64, 64 );
		}

		public override void Init() {
			base.Init();
			SetCollisionBounds ( 51, 51, -2, 32 );
			// The rest point is 47 units above the placed position.
			m_vRestPos = m_vPos + new SVector2D ( 0, -47 );
			m_fSpringTimer = 0;
			m_fVisCheckRadius = 80;
		}

		public override void PreUpdate ( float fTimeStep ) {
			// The timer falls from 1 at twice the frame time, so a bounce lasts half a second.
			if ( m_fSpringTimer > 0 ) {
				float fOldSpringTimer = m_fSpringTimer;
				m_fSpringTimer = CMath.Max ( 0, m_fSpringTimer - ( fTimeStep * 2.0f ) );
				const float kfTriggerBounceTime = 0.875f;
				// Checking the crossing of 0.875 fires the jump once per bounce, 1/16 second after
				// it starts, and only for a grounded player.
				if ( m_fSpringTimer < kfTriggerBounceTime && fOldSpringTimer >= kfTriggerBounceTime ) {
					CPlayerEntity Player = m_Manager.GetNearestPlayer ( m_vPos );
					if ( Player.IsOnGround() ) {
						Player.TriggerSpringJump();
					}
				}
			} else {
				// A new bounce starts only after the last one has reached 0 and while the nearest
				// player is on this platform.
				if ( m_Manager.GetNearestPlayer ( m_vPos ).GetCurrentMovingPlatform() == this ) {
					m_fSpringTimer = 1.0f;
				}
			}
			// Base PreUpdate is not called and base Update does nothing because Init chose
			// PreUpdate, so the path motion never moves the spring.
			m_vPrevPos = m_vPos;
			m_vPos = m_vRestPos;
			// The offset runs two full oscillations as the amplitude shrinks to 0: at timer 0.875
			// it is 0.875 * 35 * Sin(0.5 pi), about 30.6 units below rest.
			m_vPos.fY += m_fSpringTimer * 35.0f * CMath.Sin ( ( 1.0f - m_fSpringTimer ) * 4.0f * CMath.Pi() );
		}

		public override bool Update ( float fTimeStep ) {
			base.Update ( fTimeStep );
			return true;
		}

		public override void Render() {
			const float kfPlatformSpriteDepth = EntityDepth.Spring;
			const float kfSpringSpriteDepth = 9;
			CRenderBuffer sceneBuffer = m_Manager.GetSceneRenderBuffer ( 0 ); 
			CXForm2D xfPlatform = CXForm2D.GetTempInstance();
			xfPlatform.Set ( 0, 1, 1, m_vPos.fX, m_vPos.fY );
			sceneBuffer.DrawSprite ( xfPlatform, m_xPlatformSprite, uint.MaxValue, kfPlatformSpriteDepth );
			float fSpringEndY = 20;
			float fSpringNaturalLength = 30;
			// The length works out to rest Y + 30 - platform Y, so at rest it is 30 and the scale
			// 30 / 34 is about 0.88.
			float fSpringLength = ( m_vRestPos.fY + fSpringEndY + fSpringNaturalLength ) - ( m_vPos.fY + fSpringEndY );
			float fSpringScale = fSpringLength / 34.0f;
			CXForm2D xfSpring = xfPlatform;
			// The spring's anchor stays fixed at rest Y + 50 while only its vertical scale follows
			// the platform.
			xfSpring.Set ( 0, 1, fSpringScale, m_vPos.fX, m_vRestPos.fY + fSpringEndY + fSpringNaturalLength );
			sceneBuffer.DrawSprite ( xfSpring, m_xSpringSprite, uint.MaxValue, kfSpringSpriteDepth  );
		}

		public override bool IsSpring() {
			return true;
		}
	}
}
