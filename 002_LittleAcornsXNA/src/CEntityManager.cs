using System;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
	public class CEntityManager
	{
		protected CGame m_Game;
		protected CGameData m_GameData;
		protected CLevelData m_LevelData;

		protected CEntity m_EntityList;
		protected CLevel m_Level;
		protected CTileMap m_Map;
		protected float		m_fAbsoluteTime;

		protected CSpriteSheet	m_EntityParticleSprites;
		protected CSpriteSheet	m_EntityParticleSpritesBrownRubble;
		protected CMaterial		m_xRopeMaterial;

		protected SParticleEmitterDef[]	m_aParticleDefs;

		protected CMaterial[]	m_aEntityMaterials = new CMaterial[(int)EEntityTexture.Count];
		protected CRenderBuffer[] m_aSceneRenderBuffers = new CRenderBuffer[2];

		static SEntityTexture[]	s_aEntityTextures = 
		{
			new SEntityTexture( "entities/mrsquirrel_spritesheet.png",
				EBlendMode.Premultiplied ),

			
			new SEntityTexture( "entities/mrsquirrel_accessories.png",
				EBlendMode.Premultiplied ),

			
			new SEntityTexture( "entities/mrsquirrel_exitmask.png",
				EBlendMode.Multiply ),

			
			new SEntityTexture( "entities/mrsSquirrel_spritesheet.png",
				EBlendMode.Premultiplied ),

			new SEntityTexture( "entities/pickups.png",
				EBlendMode.Premultiplied ),

			
			new SEntityTexture( "entities/glow.png",
				EBlendMode.Add ),

			new SEntityTexture( "entities/powerupglow.png",
				EBlendMode.Add ),

			new SEntityTexture( "entities/moving_platform.png",
				EBlendMode.Multiply ),

			new SEntityTexture( "entities/exit.png",
				EBlendMode.Premultiplied ),

			new SEntityTexture( "entities/exitswirl.png",
				EBlendMode.Add ),

			new SEntityTexture( "entities/grapplepoint.png",
				EBlendMode.Premultiplied ),

			new SEntityTexture( "entities/projectiles.png",
				EBlendMode.Premultiplied, true ),

			new SEntityTexture( "entities/seasonalparticles.png",
				EBlendMode.Premultiplied ),

			new SEntityTexture( "entities/entityparticles.png",
				EBlendMode.Premultiplied ),

			new SEntityTexture( "entities/water.png",
				EBlendMode.Multiply, true ),

			new SEntityTexture( "entities/signpostghost.png",
				EBlendMode.Multiply ),
			
			new SEntityTexture( "entities/ghostlyeffect.png",
				EBlendMode.Premultiplied, true ),


			new SEntityTexture( "entities/babysquirrel.png",
				EBlendMode.Premultiplied, true ),


			new SEntityTexture( "entities/icyoverlay.png",
				EBlendMode.Premultiplied ),

			// spring
			new SEntityTexture( "entities/spring.png",
				EBlendMode.Premultiplied ),

			// path groove
			new SEntityTexture( "entities/pathgroove.png",
				EBlendMode.Premultiplied, true ),

			new SEntityTexture( "entities/fragments.png",
				EBlendMode.Premultiplied ),

			new SEntityTexture( "entities/fragments_brown.png",
				EBlendMode.Premultiplied ),

			new SEntityTexture( "entities/arrowsign.png",
				EBlendMode.Premultiplied ),

			new SEntityTexture( "entities/enemies/conker.png",
				EBlendMode.Premultiplied ),

			new SEntityTexture( "entities/cannon.png",
				EBlendMode.Premultiplied ),

			new SEntityTexture( "entities/portal.png",
				EBlendMode.Premultiplied ),

			new SEntityTexture( "entities/ropes/rope.png",
				EBlendMode.Premultiplied, true),

			new SEntityTexture( "entities/ropes/rope_pink.png",
								EBlendMode.Premultiplied, true),

			new SEntityTexture( "entities/ropes/rope_snake.png",
								EBlendMode.Premultiplied, true),

			new SEntityTexture( "entities/ropes/rope_rainbow.png",
								EBlendMode.Premultiplied, true),

			new SEntityTexture( "entities/ropes/rope_bling.png",
								EBlendMode.Premultiplied, true),
			
			new SEntityTexture( "entities/ropes/rope_retro.png",
					EBlendMode.Premultiplied, true),

			new SEntityTexture( "entities/ropes/rope_mech.png",
					EBlendMode.Premultiplied, true),

			new SEntityTexture( "entities/ropes/rope_pirate.png",
					EBlendMode.Premultiplied, true),

			new SEntityTexture( "entities/enemies/spider.png",
								EBlendMode.Premultiplied, true),

			new SEntityTexture( "entities/enemies/bee.png",
								EBlendMode.Premultiplied, true),

			new SEntityTexture( "entities/enemies/bird.png",
								EBlendMode.Premultiplied, true),

			new SEntityTexture( "entities/enemies/bat.png",
								EBlendMode.Premultiplied, true),

			new SEntityTexture( "entities/enemies/raccoon.png",
								EBlendMode.Premultiplied, true),

			new SEntityTexture( "entities/enemies/hedgehog.png",
								EBlendMode.Premultiplied, true),

			new SEntityTexture( "entities/enemies/caterpillar.png",
								EBlendMode.Premultiplied, true),

			new SEntityTexture( "entities/enemies/fishy.png",
								EBlendMode.Premultiplied, true),

			new SEntityTexture( "entities/enemies/gator.png",
								EBlendMode.Premultiplied),

			new SEntityTexture( "entities/enemies/wrecking_ball.png",
								EBlendMode.Premultiplied),

			new SEntityTexture( "entities/enemies/mole.png",
								EBlendMode.Premultiplied),

			new SEntityTexture( "entities/enemies/bosses/bee.png",
								EBlendMode.Premultiplied, true),

			new SEntityTexture( "entities/enemies/bosses/bat.png",
								EBlendMode.Premultiplied, true),

			new SEntityTexture( "entities/enemies/bosses/spider.png",
								EBlendMode.Premultiplied, true)
		};

		public CEntityManager( CGame game, CLevelData leveldata, CGameData gamedata )
		{
			m_Game = game;
			m_GameData = gamedata;
			m_LevelData = leveldata;

			for ( int i = 0 ; i < s_aEntityTextures.Length ; i++ )
			{
				m_aEntityMaterials[i] = new CMaterial();
				
				m_aEntityMaterials[i].m_bUWrap = s_aEntityTextures[i].m_bUVWrap;
				m_aEntityMaterials[i].m_bVWrap = s_aEntityTextures[i].m_bUVWrap;
				
				m_aEntityMaterials[i].m_eBlendMode = s_aEntityTextures[i].m_eBlendMode;

				m_aEntityMaterials[i].m_Texture = CTexture.LoadTexture( EAssetGroup.Permanent, 
					s_aEntityTextures[i].m_strFileName, true );
			}

			InitParticleDefs();
		}

		public void Reset()
		{
			m_EntityList = null;
			m_Level = null;
			m_Map = null;

			CEntity ent, next;

			for( ent = m_EntityList ; ent != null ; ent = next )
			{
				next			= ent.m_Next;
				ent.m_Next		= null;
				ent.m_Prev		= null;
				ent.m_LinkTarget = null;
				ent.m_Manager	= null;
			}

			m_EntityList = null;

			m_fAbsoluteTime = 0;

			CEnemy.Reset();
			CMovingPlatformEntity.Reset();
			CGrapplePointEntity.Reset();
			CWaterEntity.Reset();
			CDestructableBlockEntity.Reset();
			CIceEntity.Reset();
			CToggleBlockEntity.Reset();
		}

		public void SetupLevel( CLevel level )
		{
			Reset();

			m_Level = level;
			m_Map = level.GetTileMap();

			m_aSceneRenderBuffers[0] = m_Game.GetSceneRenderBuffer( 0 );
			m_aSceneRenderBuffers[1] = m_Game.GetSceneRenderBuffer( 1 );

			SetupMap();

			for( int i = 0 ; i < m_Level.GetNumEntities() ; i++ )
			{
				SpawnEntity( m_Level.GetEntity( i ) );
			}

			new CSeasonalFXEntity( this, null );

			LinkAndInitEntities();
		}

		protected void SetupMap()
		{
			int iWidth = m_Map.GetMapWidth();
			int iHeight = m_Map.GetMapHeight();

			// make the hoops invisible when not in debug mode
			if( !CBase.ShowDebugOutput() )
			{
				m_Map.GetTileDef( 20 ).m_bVisible = false;
				m_Map.GetTileDef( 21 ).m_bVisible = false;
				m_Map.GetTileDef( 23 ).m_bVisible = false;
				m_Map.GetTileDef( 22 ).m_bVisible = false;
			}
			
			for( int mapY = 0 ; mapY < iHeight ; ++mapY )
			{
				for( int mapX = 0 ; mapX < iWidth ; ++mapX )
				{
					// need to handle special colllison tiles
					int tile = m_Map.GetTile( mapX, mapY );

					if( tile == 5 ) // dissolving platform
					{
						new CDissolvingPlatformEntity( this, null, mapX, mapY );
						// change the tile to just regular platform
						m_Map.SetTile( mapX, mapY, 4, true );
					}

					if( tile == 3 )
					{
						new CDestructableBlockEntity( this, null, mapX, mapY );
					}

					if( tile == 19 || tile == 18 ){
						new CToggleBlockEntity( this, null, mapX, mapY, ( tile == 19 ? true : false ) );
					}

					// replace the pipes randomly with variants
					int speckle = ( ( mapX >> 1 ) + ( mapY >> 1 ) ) & 3;
					if( speckle == 3 ) {
						speckle = 1;
					}
					speckle += CMath.RandomInt() % 4;

					if( tile >= 6 && tile < 12 )
					{
						int baseTile = 6 + speckle;
						m_Map.SetTile( mapX, mapY, baseTile, true );
					}

					if( tile >= 12 && tile < 18 )
					{
						int baseTile = 12 + speckle;
						m_Map.SetTile( mapX, mapY, baseTile, true );
					}
				}
			}

			m_Map.BuildChunks();
		}

		private void SpawnEntity( CEntityInstanceData inst )
		{
			int id = inst.GetTypeID();
			CEntity ent = null;

			switch( (EEntityTypeID)id )
			{
				case EEntityTypeID.SpawnPoint:
				{
					CPlayerEntity player = new CPlayerEntity( this, inst, false );
					m_LevelData.SetPlayer( player );
					ent = player;

					if( CGame.GetInstance().IsCoopGame() ){
						CPlayerEntity player2 = new CPlayerEntity( this, inst, true );
						player2.SetTypeID( (EEntityTypeID)id );
						m_LevelData.SetSecondPlayer( player2 );
					}
				}
				break;

				case EEntityTypeID.PickupAcorn:
				case EEntityTypeID.PickupFruit1:
				case EEntityTypeID.PickupFruit2:
				case EEntityTypeID.PickupFruit3:
				case EEntityTypeID.PickupFruit4:
				case EEntityTypeID.PickupFruit5:
				case EEntityTypeID.PickupSpeed:
				case EEntityTypeID.PickupInvincibility:
				case EEntityTypeID.PickupSuperJump:
				case EEntityTypeID.PickupTime:
				{
					EPickup type = (id == (int)EEntityTypeID.PickupTime)
						? EPickup.Time
						: ((EPickup)( id - (int)EEntityTypeID.PickupAcorn ));
					ent = new CPickupEntity( this, inst, type );
					m_LevelData.IncTotalCollectables();

					if( id == (int)EEntityTypeID.PickupAcorn ){
						m_LevelData.IncTotalAcorns();
					}

					if( id >= (int)EEntityTypeID.PickupFruit1 && id <= (int)EEntityTypeID.PickupFruit5 ){
						m_LevelData.IncTotalFruit();
					}
				}
				break;

				case EEntityTypeID.Marker:
					ent = new CMarkerEntity( this, inst );
					break;

				case EEntityTypeID.MovingPlatform:
					ent = new CMovingPlatformEntity( this, inst );
					break;

				case EEntityTypeID.Exit:
				{
					CExitEntity exit = new CExitEntity( this, inst );
					m_LevelData.SetExit( exit );
					ent = exit;
				}
				break;

				case EEntityTypeID.GrapplePoint:
					ent = new CGrapplePointEntity( this, inst );
					break;

				case EEntityTypeID.EnemyBee:
				case EEntityTypeID.EnemySpider:
				case EEntityTypeID.EnemyHedgehog:
				case EEntityTypeID.EnemyBird:
				case EEntityTypeID.EnemyBat:
				case EEntityTypeID.EnemyRaccoon:
				case EEntityTypeID.EnemyGhost:
				case EEntityTypeID.Boss1:
				case EEntityTypeID.Boss2:
				case EEntityTypeID.Boss3:
				case EEntityTypeID.Boss4:
				case EEntityTypeID.BabySquirrel:
				case EEntityTypeID.EnemyCaterpillar:
				case EEntityTypeID.EnemyCactus:
				case EEntityTypeID.EnemyFish:
				case EEntityTypeID.EnemyUnused:
				case EEntityTypeID.EnemyConkerRaccoon:
				case EEntityTypeID.EnemyCroc:
				case EEntityTypeID.EnemyMole:
				case EEntityTypeID.EnemyWreckingBall:
				case EEntityTypeID.EnemyFrog:
					ent = CEnemy.Create( this, inst );
					break;

				case EEntityTypeID.Water:
					ent = new CWaterEntity( this, inst );
					break;

				case EEntityTypeID.Signpost:
					ent = new CSignpostEntity( this, inst );
					break;

				case EEntityTypeID.Ice:
					ent = new CIceEntity( this, inst );
					break;

				case EEntityTypeID.Spring:
					ent = new CSpringEntity( this, inst ); 
					break;

				case EEntityTypeID.ArrowSign:
					ent = new CArrowSignEntity( this, inst );
					break;

				case EEntityTypeID.Cannon:
					ent = new CCannonEntity( this, inst );
					break;

				case EEntityTypeID.Portal:
					ent = new CPortalEntity( this, inst );
					break;

				default:
					break;
			}

			if( ent != null )
				ent.SetTypeID( (EEntityTypeID)id );
		}

		protected void LinkAndInitEntities()
		{
			CEntity ent, next;

			for( ent = m_EntityList ; ent != null ; ent = next )
			{
				next = ent.m_Next;

				ent.ResolveLinks();
				ent.Init();
			}
		}

		public void PreUpdate( float fTimeStep )
		{
			CEntity ent, next;

			for( ent = m_EntityList ; ent != null ; ent = next )
			{
				next = ent.m_Next;
										
				ent.PreUpdate( fTimeStep );
			}
		}

		public void Update( float fTimestep )
		{
			CRender.GetTwoDeeMin();
			CRender.GetTwoDeeMax();

			CEntity ent, next;

			for( ent = m_EntityList ; ent != null ; ent = next )
			{
				next = ent.m_Next;

				ent.GetVisCheckRadius();

				// just set vischeck to true for 640 x 480 test machines
				ent.SetVisCheck( true );

				bool bAlive = ent.Update( fTimestep );
#if !DISABLE_CULL
				if( !bAlive )
				{
					if( ent.m_Prev != null )
					{
						ent.m_Prev.m_Next = next;

						if( next != null )
						{	
							next.m_Prev = ent.m_Prev;
						}
					}
					else
					{
						m_EntityList = next;

						if( next != null )
						{
							next.m_Prev = null;
						}
					}

					ent.m_Next = null;
					ent.m_Prev = null;
					ent.m_LinkTarget = null;
					ent.m_Manager = null;
				}
#endif
			}

			m_fAbsoluteTime += fTimestep;
		}

		public void Render()
		{
			CRender.GetTwoDeeMin();
			CRender.GetTwoDeeMax();

			CEntity ent, next;

			for( ent = m_EntityList ; ent != null ; ent = next )
			{
				next = ent.m_Next;

				if( ent.GetVisCheck() )
				{
					ent.Render();
				}

				if( CBase.ShowDebugOutput() )
				{
					ent.DebugRender();
				}
			}

			for( ent = m_EntityList ; ent != null ; ent = next )
			{
				next = ent.m_Next;

				if( ent.GetVisCheck() )
				{
					ent.RenderLate();
				}
			}
		}

		public CEntity FindEntityByUID( int iUID )
		{
			CEntity ent, next;

			for( ent = m_EntityList ; ent != null ; ent = next )
			{
				next = ent.m_Next;
										
				if( ent.GetUID() == iUID )
				{
					return ent;
				}
			}

			return null;
		}

		public void AddEntity( CEntity ent ) 
		{ 
			int iUpdatePriority =  ent.GetUpdatePriority();

			if( m_EntityList == null || ( m_EntityList.GetUpdatePriority() <= iUpdatePriority ) )
			{
				if( m_EntityList != null )
				{
					m_EntityList.m_Prev = ent;
				}

				ent.m_Next = m_EntityList;
				ent.m_Prev = null;
				m_EntityList = ent;
			}
			else
			{
				CEntity entCur, entNext;

				for( entCur = m_EntityList ; entCur != null ; entCur = entNext )
				{
					entNext = entCur.m_Next;

					if( entNext == null || ( entNext.GetUpdatePriority() <= iUpdatePriority ) )
					{
						ent.m_Next = entNext;
						ent.m_Prev = entCur;

						entCur.m_Next = ent;

						if( entNext != null )
						{
							entNext.m_Prev = ent;
						}

						break;
					}
				}				
			}
		}
		
		protected void InitParticleDefs()
		{
			m_EntityParticleSprites = new CSpriteSheet();
			m_EntityParticleSprites.Init( GetEntityMaterial( EEntityTexture.EntityParticles ),
				16, 32, 32, -1, -1 );

			m_EntityParticleSpritesBrownRubble = new CSpriteSheet();
			m_EntityParticleSpritesBrownRubble.Init( GetEntityMaterial( EEntityTexture.FragmentsBrown ),
				8, 32, 32, -1, -1 );

			m_aParticleDefs = new SParticleEmitterDef[(int)EParticleDef.Count];

			CParticleDefs.InitDirtFragmentParticles( ref m_aParticleDefs[(int)EParticleDef.DirtFragments],
							m_EntityParticleSpritesBrownRubble );

			CParticleDefs.InitAcornParticles( ref m_aParticleDefs[(int)EParticleDef.Acorn],
							m_EntityParticleSprites );

			CParticleDefs.InitDustParticles( ref m_aParticleDefs[(int)EParticleDef.LandingDust],
							m_EntityParticleSprites );

			CParticleDefs.InitSnowParticles( ref m_aParticleDefs[(int)EParticleDef.SnowSpray],
							m_EntityParticleSprites );

			CParticleDefs.InitPowerUpParticles( ref m_aParticleDefs[(int)EParticleDef.PowerUp],
							m_EntityParticleSprites );

			CParticleDefs.InitHUDParticles( ref m_aParticleDefs[(int)EParticleDef.HUDPopup],
							m_EntityParticleSprites );

			CParticleDefs.InitPoisonParticles( ref m_aParticleDefs[(int)EParticleDef.PoisonSmall],
							m_EntityParticleSprites );

			CParticleDefs.InitSplatParticles( ref m_aParticleDefs[(int)EParticleDef.Poison],
							m_EntityParticleSprites );

			CParticleDefs.InitSplatParticles( ref m_aParticleDefs[(int)EParticleDef.ShotImpact],
							m_EntityParticleSprites );

			CParticleDefs.InitKillParticles( ref m_aParticleDefs[(int)EParticleDef.EnemyKill],
							m_EntityParticleSprites );

			CParticleDefs.InitToggleParticles( ref m_aParticleDefs[(int)EParticleDef.Toggle],
							m_EntityParticleSprites );

			CParticleDefs.InitBreakDustParticles( ref m_aParticleDefs[(int)EParticleDef.Dust],
							m_EntityParticleSprites );

			CParticleDefs.InitFruitParticles( ref m_aParticleDefs[(int)EParticleDef.Fruit],
							m_EntityParticleSprites );

			CParticleDefs.InitBabyParticles( ref m_aParticleDefs[(int)EParticleDef.Baby],
							m_EntityParticleSprites );

			CParticleDefs.InitProgTreeParticles( ref m_aParticleDefs[(int)EParticleDef.ProgTreeStars],
							m_EntityParticleSprites );

			CParticleDefs.InitSmallSplashParticles( ref m_aParticleDefs[(int)EParticleDef.SmallSplash],
				m_EntityParticleSprites );

			CParticleDefs.InitBigSplashAParticles( ref m_aParticleDefs[(int)EParticleDef.BigSplashA],
				m_EntityParticleSprites );

			CParticleDefs.InitBigSplashBParticles( ref m_aParticleDefs[(int)EParticleDef.BigSplashB],
				m_EntityParticleSprites );
		}

		public SParticleEmitterDef GetParticleDef( EParticleDef eDef )
		{
			return m_aParticleDefs[ (int)eDef ];
		}

		public CMaterial GetRopeMaterial()
		{
			ECustomizeElement eEle = m_GameData.GetCustomizeElement( ECustomizeSlot.Rope );

			switch( eEle )
			{
				case ECustomizeElement.RopePink:
					m_xRopeMaterial = GetEntityMaterial( EEntityTexture.RopePink );
					break;

				case ECustomizeElement.RopeSnake:
					m_xRopeMaterial = GetEntityMaterial( EEntityTexture.RopeSnake );
					break;

				case ECustomizeElement.RopeBling:
					m_xRopeMaterial = GetEntityMaterial( EEntityTexture.RopeBling );
					break;

				case ECustomizeElement.RopeRainbow:
					m_xRopeMaterial = GetEntityMaterial( EEntityTexture.RopeRainbow );
					break;

				case ECustomizeElement.RopeRetro:
					m_xRopeMaterial = GetEntityMaterial( EEntityTexture.RopeRetro );
					break;

				case ECustomizeElement.RopeMech:
					m_xRopeMaterial = GetEntityMaterial( EEntityTexture.RopeMech );
					break;

				case ECustomizeElement.RopePirate:
					m_xRopeMaterial = GetEntityMaterial( EEntityTexture.RopePirate );
					break;

				default:
					m_xRopeMaterial = GetEntityMaterial( EEntityTexture.Rope );
					break;
			}

			return m_xRopeMaterial;
		}

		public float CalcBossRaceProgress( SVector2D vPos )
		{
			if( m_LevelData.GetPlayer() == null || m_LevelData.GetExit() == null ){
				return 0;
			}

			SVector2D vStart = m_LevelData.GetPlayerSpawnPos();
			SVector2D vEnd = m_LevelData.GetExit().GetPosition();

			SVector2D vLine = vEnd - vStart;
			float fLen = vLine.Normalize();
			float fNX = vLine.fX, fNY = vLine.fY;
			float fDist = -( vStart.fX * fNX + vStart.fY * fNY );

			float fVDist = vPos.fX * fNX + vPos.fY * fNY + fDist;
			float fProgress = fVDist / fLen;

			return CMath.Clamp( fProgress, 0.0f, 1.0f );
		}

		public int GetTileAt( SVector2D vPos )
		{
			CTileMap map = m_Map;
			int tileX = 0, tileY = 0;

			map.GetTileCoords( ref tileX, ref tileY, vPos );

			return map.GetTile( tileX, tileY );
		}

		public bool IsTileSolidAt( SVector2D vPos )
		{
			int tileX = 0, tileY = 0;
			m_Map.GetTileCoords( ref tileX, ref tileY, vPos );

			int iTile = m_Map.GetTile( tileX, tileY );

			return m_Map.GetTileDef( iTile ).m_bCollidable;
		}

		public CPlayerEntity GetNearestPlayer( SVector2D pos ){
			CPlayerEntity p1 = m_LevelData.GetPlayer();
			CPlayerEntity p2 = m_LevelData.GetSecondPlayer();
			if( p2 != null ){
				float d1 = SVector2D.Distance( pos, p1.GetPosition() );
				float d2 = SVector2D.Distance( pos, p2.GetPosition() );
				if( d1 <= d2 ){
					return p1;
				}
				else{
					return p2;
				}
			}
			return p1;
		}

		public int GetNumPlayers(){
			return 1 + ( m_LevelData.GetSecondPlayer() == null ? 0 : 1 );
		}

		public CPlayerEntity GetPlayer( int index ){
			if(      index == 0 ){ return GetPlayer();       }
			else if( index == 1 ){ return GetSecondPlayer(); }
			return GetPlayer();
		}

		public float GetAbsoluteTime()
		{
			return m_fAbsoluteTime;
		}

		public CRenderBuffer GetSceneRenderBuffer( int iLayer )
		{
			return m_aSceneRenderBuffers[iLayer];
		}

		public CMaterial GetEntityMaterial( EEntityTexture eMtl )
		{
			return m_aEntityMaterials[(int)eMtl];
		}

		public CTileMap GetMap(){ return m_Map; }
		public CPlayerEntity GetPlayer() { return m_LevelData.GetPlayer(); }
		public CPlayerEntity GetSecondPlayer() { return m_LevelData.GetSecondPlayer(); }
		public CEntity GetBoss() { return m_LevelData.GetBoss(); }
		public CExitEntity GetExit() { return m_LevelData.GetExit(); }
		public CHUD GetHUD(){ return m_Game.GetHUD(); }

		public CGame GetGame()			{ return m_Game; }
		public CGameData GetGameData()	{ return m_GameData; }
		public CLevelData GetLevelData(){ return m_LevelData; }

		public CSpriteSheet GetParticleSprites(){ return m_EntityParticleSprites; }
	};
}
