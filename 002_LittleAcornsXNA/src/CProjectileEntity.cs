/*
 * Moves a spinning shot each step, optionally pulling it down by gravity, and ends its life when
 * it hits a player, an active enemy or a solid tile. It owns a private CEnemy record only to reuse
 * the enemy state and player-collision logic. Update reports false once anything is hit, so
 * CEntityManager unlinks it from the entity list.
 */
using TwoDeeXNA;

namespace LittleAcornsXNA
{
	public class CProjectileEntity : CEntity
	{
		protected EProjectileType	m_eType;
		protected EProjectileSprite	m_eSprite;
		protected CEntity			m_pSpawner;

		protected SVector2D			m_vVel;
		protected float				m_fRot;
		protected float				m_fRotVel;

		protected CSpriteDef[]		m_axSprites;

		/// <summary>
		/// Spin rate starts between 440 and 640 per time unit. The constructor calls Init itself,
		/// so Init needs m_Manager to be set by the base constructor.
		/// </summary>
		public CProjectileEntity( CEntityManager mgr, EProjectileType eType, 
			SVector2D vPos, SVector2D vVel, CEntity pSpawner )
			: base( mgr, null )
		{
			m_vPos = vPos;
			m_vVel = vVel;
			m_eType	= eType;
			m_eSprite = EProjectileSprite.PeaShooter;
			m_fRot	= 0;
			m_fRotVel = 440 + CMath.RandomFloat() * 200;
			m_pSpawner = pSpawner;
			m_eEntityType = EEntityTypeID.Projectile;

			m_Enemy = new CEnemy();

			if( eType == EProjectileType.BirdEgg ){
				m_eSprite = EProjectileSprite.BirdEgg;
			}

			SetCollisionBounds( 4.0f, 4.0f, 4.0f, 4.0f );

			Init();
		}

		public override void Init()
		{
			m_Enemy.Init( this );
			// Taken off the active enemy list so that it does not appear in the active-enemy loop
			// that Update walks.
			m_Enemy.RemoveFromActiveList();

			m_axSprites = new CSpriteDef[(int)EProjectileSprite.Count];
			for( int i = 0 ; i < m_axSprites.Length ; i++ )
				m_axSprites[i] = new CSpriteDef();
			
			// Each slot in m_axSprites takes the frame with the same index from
			// g_aProjectileFrames. Slot 1 takes its frame from the bird enemy texture.
			m_axSprites[0].Init( m_Manager.GetEntityMaterial( EEntityTexture.Projectiles ),
				g_aProjectileFrames[0] );

			m_axSprites[1].Init( m_Manager.GetEntityMaterial( EEntityTexture.EnemyBird ),
				g_aProjectileFrames[1] );
		}

		/// <summary>
		/// Both KillInvuln and PlayerDamaged end the shot. Only PlayerDamaged plays the splat and
		/// emits particles at vPos. Any other result returns false.
		/// </summary>
		private bool CollTest( EPlayerEnemyCollision eColl, SVector2D vPos ){
			if( eColl == EPlayerEnemyCollision.KillInvuln ||
				 eColl == EPlayerEnemyCollision.PlayerDamaged )
			{
				if( eColl != EPlayerEnemyCollision.KillInvuln ){
					CGameSounds.Play( EGameSound.ProjectileSplat, 1.0f, 1.0f, m_vPos );

					new CParticleEmitterEntity( m_Manager, 
						m_Manager.GetParticleDef( EParticleDef.PoisonSmall ), vPos );
				}
				return true;
			}
			return false;
		}

		public override bool Update( float fTimeStep )
		{
			bool bCollided = false;

			// When the enemy state is not Active, nothing moves and the method returns true, so
			// the shot stays alive.
			if( m_Enemy.GetState() == EnemyState.Active )
			{
				SVector2D vLastPos = m_vPos;

				m_vPos += m_vVel * fTimeStep;

				m_fRot += m_fRotVel * fTimeStep;

				// fall for the angry birds!
				if( m_eType == EProjectileType.BirdEgg ){
					// Eggs gain 375 units of downward speed per time unit.
					m_vVel.fY += 60.0f * 6.25f * fTimeStep;
				}
				

				// perform collision test with the player
				if( m_bVisCheck )
				{
					EPlayerEnemyCollision eAct = m_Manager.GetPlayer().EnemyCollisionTest( this, false, true );
					// The second player is tested only if the first player reported no hit.
					bCollided = CollTest( eAct, vLastPos );

					if( !bCollided && m_Manager.GetSecondPlayer() != null ){
						eAct = m_Manager.GetSecondPlayer().EnemyCollisionTest( this, false, true );
						bCollided = CollTest( eAct, vLastPos );
					}

					// perform collision test with all other enemies
					int iNumEnemies = CEnemy.GetNumActiveEnemies();
					// The loop stops at the first hit. The spawner is skipped, and touching a
					// BabySquirrel neither kills it nor stops the shot.
					for( int i = 0 ; i < iNumEnemies && !bCollided ; i++ )
					{
						CEnemy enemy = CEnemy.GetActiveEnemy( i );
						CEntity entEnemy = enemy.GetEntity();

						if( entEnemy != m_pSpawner )
						{
							if( CollisionTest( entEnemy ) ) 
							{
								if( entEnemy.GetTypeID() != EEntityTypeID.BabySquirrel ){
									bCollided = true;
									enemy.SetDead( true );
								}
							}
						}
					}
				}

				CTileMap map = m_Manager.GetMap();
				int iTileX = 0, iTileY = 0;
				map.GetTileCoords( ref iTileX, ref iTileY, m_vPos );

				int iTile = map.GetTile( iTileX, iTileY );
				CTileDef tileDef = map.GetTileDef( iTile );
				if( tileDef.m_bCollidable )
				{
					// A jump-through tile stops the shot only while fY is positive, so a rising
					// shot passes through it.
					if( !tileDef.m_bJumpThrough || m_vVel.fY > 0 )
					{
						bCollided = true;
						CGameSounds.Play( EGameSound.ProjectileSplat, 1.0f, 1.0f, m_vPos );

						new CParticleEmitterEntity( m_Manager, 
							m_Manager.GetParticleDef( EParticleDef.PoisonSmall ), vLastPos );
					}
				}
			}

			return !bCollided;
		}

		public override void Render()
		{
			CRenderBuffer buf = m_Manager.GetSceneRenderBuffer( 0 );
			CXForm2D xForm = CXForm2D.GetTempInstance();
			CXForm2D.GetTempInstance();

			xForm.Set( m_fRot, 1.0f, 1.0f, m_vPos.fX, m_vPos.fY, 0.0f, null );
			
			buf.DrawSprite( xForm, m_axSprites[(int)m_eSprite], 0xFFFFFFFF, EntityDepth.Projectile );
		}

		/// <summary>
		/// Both frames are 32x32 with their pivot at the centre, at (16,16).
		/// </summary>
		private static SSpriteFrame[]	g_aProjectileFrames = 
		{
			new SSpriteFrame( 0, 0, 32, 32, 16, 16 ),
			new SSpriteFrame( 0, 96, 32, 32, 16, 16 ),
		};

	};
}
