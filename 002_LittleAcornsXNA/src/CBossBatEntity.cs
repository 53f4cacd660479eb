/*
 * Draws and animates a boss bat that follows its base path while weaving on a sine offset, and
 * that checks for collision with each player. Update runs the enemy helper first and moves the bat
 * only while it is Active, then eases a looping wing-flap sound toward a volume that falls off
 * with distance to the nearest player. Render builds a small transform hierarchy from one root
 * placed at the bat's position. The body, wings, eyes and fangs hang off that root, and the pupils
 * and fangs are parented to the eyes, so the pupils follow the nearest player.
 */
using System;
using System.Linq;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
	public class CBossBatEntity : CPathedEntity
	{
		/// <summary>
		/// Entries are indexed by EBossBatSprite values, so their order must match that
		/// enumeration, whose Count is passed to CSpriteSet.Init.
		/// </summary>
		static SSpriteFrame[] g_aBossBatFrames = new SSpriteFrame[]
		{
			new SSpriteFrame( 0, 0, 168, 180, 84, 96 ),		// Body
			new SSpriteFrame( 0,184,110, 70, 98, 40 ),		// Wing
			new SSpriteFrame(122,182,124, 46, 62, 23 ),		// Eyes
			new SSpriteFrame(140,230, 88, 25, 44, 12 ),		// Pupils
			new SSpriteFrame(170, 3, 80, 50, 40, 11 )		// Fangs
		};

		// Flap sound parameters
		protected float	m_fDirection;
		/// <summary>
		/// Current flap-loop volume in the range 0 to 1, eased toward a distance-based target on
		/// every Update.
		/// </summary>
		protected float	m_fFlapvolume;

		protected CSpriteSet m_xSprites;

		//===============================================
		//===============================================
		public		CBossBatEntity( CEntityManager mgr, CEntityInstanceData inst ) : base( mgr, inst )
		{
			SetCollisionBounds( 70, 70, 65, 65 );
			m_fVisCheckRadius		= 128;
			m_bHoldUntilPlayerSpawns= true;

			m_Enemy					= new CEnemy();
			m_Enemy.m_bIsABoss		= true;
		}
		//===============================================
		//===============================================
		public		override void Init()
		{
			m_Enemy.Init( this );
			Init( false );

			m_xSprites = new CSpriteSet();
			m_xSprites.Init( m_Manager.GetEntityMaterial( EEntityTexture.EnemyBossBat ), g_aBossBatFrames, (int)EBossBatSprite.Count );

			// A negative X scale on the placed instance starts the bat with a direction of -1.
			m_fDirection		= m_InstanceData.GetXForm().m_fXScale < 0 ? -1 : 1;

 			m_fFlapvolume	= 0;

			m_Manager.GetLevelData().SetBoss( this );
		}
		//===============================================
		//===============================================
		public override bool Update( float fTimeStep )
		{
			float fTargetFlapVolume = 0;

			// When the enemy helper reports false, Update returns false at once, skipping
			// movement, collision and sound.
			if ( !m_Enemy.InternalUpdate( fTimeStep ) )
				return false;

			if ( m_Enemy.GetState() == EnemyState.Active )
			{
				base.Update( fTimeStep );

				if ( m_bVisCheck )
				{
					// Different frequencies on each axis trace a looping figure of up to 64 units
					// either way around the path position.
					float fX		= 64 * CMath.Sin( GetAbsoluteTime() * 2.7f );
					float fY		= 64 * CMath.Cos( GetAbsoluteTime() * 1.9f );

					m_vPos.fX += fX;
					m_vPos.fY += fY;

					m_Manager.GetPlayer().EnemyCollisionTest( this, false, false );

					CPlayerEntity player2 = m_Manager.GetSecondPlayer();
					if ( player2 != null )
					{
						player2.EnemyCollisionTest	( this, false, false );
					}

					// Facing changes only when the bat has moved more than 1 unit horizontally
					// since the previous position, so small drift keeps the current direction.
					if ( m_vPos.fX > m_vPrevPos.fX + 1 )
						m_fDirection = -1;

					if ( m_vPos.fX < m_vPrevPos.fX - 1 )
						m_fDirection = 1;
				}

				// Distance based volume for the wing flaps
				SVector2D vPlayerPos	= m_Manager.GetNearestPlayer( m_vPos ).GetPosition();
				SVector2D vDiff			= m_vPos - vPlayerPos;
				float	fDist			= vDiff.Magnitude();

				// Full volume within 128 units and silent beyond 640, linear in between: at 384
				// units, 1 - 256/512 gives 0.5.
				fTargetFlapVolume= CMath.Clamp( 1.0f - (fDist-128) / 512, 0, 1 );
			}

			// Volume fades out at 8 per second but in at only 4 per second; at a 1/60 step that is
			// about 0.13 down or 0.067 up per frame. When not Active, the target stays 0 and the
			// loop fades out.
			if ( m_fFlapvolume > fTargetFlapVolume )
				m_fFlapvolume = CMath.Max( fTargetFlapVolume, m_fFlapvolume - fTimeStep * 8.0f );
			else
				m_fFlapvolume = CMath.Min( fTargetFlapVolume, m_fFlapvolume + fTimeStep * 4.0f );

			if ( m_fFlapvolume > 0 )
			{
				// The object's hash code is the loop key, which gives each bat instance its own
				// looping sound.
				CGameSounds.Loop( EGameSound.BatFlap, (uint)GetHashCode(), m_fFlapvolume, 1 );
			}

			return true;
		}
		//===============================================
		//===============================================
		public		override void Render()
		{
			CRenderBuffer rb = m_Manager.GetSceneRenderBuffer( 0 );

			m_fDirection		= 1;

			// Get into a nice animation cycle
			float fWingBob		= 5 * CMath.Sin( GetAbsoluteTime() * 2 );
			float fWingFlap		= CMath.Sin( GetAbsoluteTime() * 3 );

			// 'Look at' the player
			SVector2D vPlayerPos= m_Manager.GetNearestPlayer( m_vPos ).GetPosition();

			SVector2D vDirToViewer = vPlayerPos - m_vPos;
			vDirToViewer.Normalize();

			float fOffsetX		= vDirToViewer.fX * 19;
			// The X offset spans -19 to 19, and the Y offset is the doubled direction clamped to
			// [-1, 1], then scaled to -5 to 5.
			float fOffsetY		= CMath.Clamp( vDirToViewer.fY * 2, -1, 1 ) * 5;

			if ( m_fDirection < 0 )
				fOffsetX *= -1;

			float fScale		= 0.05f * CMath.Sin( GetAbsoluteTime() * 6 );

			CXForm2D	xMatrix			= CXForm2D.GetTempInstance();
			CXForm2D	xMatrixBody		= CXForm2D.GetTempInstance();
			CXForm2D	xMatrixEyes		= CXForm2D.GetTempInstance();
			CXForm2D	xMatrixWings	= CXForm2D.GetTempInstance();
			CXForm2D	xMatrixFangs	= CXForm2D.GetTempInstance();
			CXForm2D	xMatrixPupils	= CXForm2D.GetTempInstance();

			// Root rotation combines the idle bob with the enemy's death spin, so every child part
			// turns with it.
			xMatrix.Set( fWingBob + m_Enemy.m_fDeathSpin, m_fDirection, 1, m_vPos.fX, m_vPos.fY, 0, (CXForm2D)null );

			// Body
			xMatrixBody.Set( 0, 1 + fScale, 1 - fScale, 0, 0, 0, xMatrix );

			// Eyes
			xMatrixEyes.Set( -fWingBob*0.3f, 1, 1, fOffsetX * 1.5f, 36, 0, xMatrix );

			// Pupils
			xMatrixPupils.Set( 0, 1, 1, fOffsetX, fOffsetY+5, 0, xMatrixEyes );

			// Fangs
			xMatrixFangs.Set( 0, 1, 1, 0, 5, 0, xMatrixEyes );

			// The wing swings up to 40 either way, fast, and the second wing reuses the matrix
			// with the opposite angle.
			float fFrontWingRot = CMath.Sin( GetAbsoluteTime() * 25 ) * 40;

			xMatrixWings.Set( fFrontWingRot, 1, 1, -65, 0, 0, xMatrix );

			rb.DrawSprite( xMatrixWings, m_xSprites.Get( (int)EBossBatSprite.Wing ), m_Enemy.m_uCol, -0.5f );

			fFrontWingRot *= -1;

			// An X scale of -1 mirrors the wing sprite onto the other side of the body.
			xMatrixWings.Set( fFrontWingRot, -1, 1, 65, 0, 0, xMatrix );

			rb.DrawSprite( xMatrixWings, m_xSprites.Get( (int)EBossBatSprite.Wing ), m_Enemy.m_uCol, -0.5f );

			rb.DrawSprite( xMatrixBody, m_xSprites.Get( (int)EBossBatSprite.Body ), m_Enemy.m_uCol, -0.5f );

			// Fangs
			rb.DrawSprite( xMatrixFangs, m_xSprites.Get( (int)EBossBatSprite.Fangs ), m_Enemy.m_uCol, -0.5f );


			// While the blinker is on, the eyes are drawn black and the pupils are skipped.
			if ( m_Enemy.m_xBlinker.Blink() )
			{
				rb.DrawSprite( xMatrixEyes, m_xSprites.Get( (int)EBossBatSprite.Eyes ), 0xff000000, -0.5f );
			}
			else
			{
				rb.DrawSprite( xMatrixEyes, m_xSprites.Get( (int)EBossBatSprite.Eyes ), m_Enemy.m_uCol, -0.5f );
				rb.DrawSprite( xMatrixPupils, m_xSprites.Get( (int)EBossBatSprite.Pupils ), m_Enemy.m_uCol, -0.5f );
			}
		}
	}
}
