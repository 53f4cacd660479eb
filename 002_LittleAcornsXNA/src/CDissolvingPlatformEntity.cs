/*
 * A map tile platform that reacts to the nearest player standing on it: it shakes, clears its map
 * cell, falls, waits, then grows back and writes a tile into the map again. Update runs a
 * five-state machine with one shared countdown timer, and Render reads the same state and timer to
 * choose rotation, drop and scale. Init turns the constructor's tile coordinates into a world
 * position and must run before Update.
 */
using TwoDeeXNA;
namespace LittleAcornsXNA
{
	class CDissolvingPlatformEntity : CEntity
	{
		private SVector2D			m_vRenderPos;
		private int					m_iTileX;
		private int					m_iTileY;
		private EDissolvingPlatformState	m_eState;
		private float				m_fStateTimer;
		private float				m_fRotMax;

		public CDissolvingPlatformEntity ( CEntityManager mgr, CEntityInstanceData inst, int iTX, int iTY ) :
			base ( mgr, inst ) {
			m_iTileX = iTX;
			m_iTileY = iTY;
		}

		public override void Init() {
			// Cells are 64 wide and 48 high, so tile (3,2) sits at world (192,96).
			m_vPos.fX = m_iTileX * 64;
			m_vPos.fY = m_iTileY * 48;
			m_fVisCheckRadius = 64;
			SetCollisionBounds ( 0, 64, 3, 5 );
			m_eState = EDissolvingPlatformState.Active;
			m_fStateTimer = 0;
		}

		public override bool Update ( float fTimeStep ) {
			switch ( m_eState ) {
				case EDissolvingPlatformState.Active: {
						CPlayerEntity Player = m_Manager.GetNearestPlayer ( m_vPos );
						// An airborne player with negative Y velocity is ignored; a grounded
						// player or one with Y velocity of zero or more is tested.
						if ( Player.IsOnGround() || Player.GetVelocity().fY >= 0 ) {
							SVector2D vPlayerPos = m_Manager.GetNearestPlayer ( m_vPos ).GetPosition();
							CCollisionRect PlayerBounds = m_Manager.GetNearestPlayer ( m_vPos ).GetCollisionBounds();
							// The X test overlaps the player's bounds with the platform's bounds,
							// but the Y test uses only the player's position point, which must lie
							// strictly between the platform's fY0 and fY1.
							if ( vPlayerPos.fX + PlayerBounds.fX1 > m_vPos.fX + m_Bounds.fX0 &&
								 vPlayerPos.fX + PlayerBounds.fX0 < m_vPos.fX + m_Bounds.fX1 &&
								 vPlayerPos.fY > m_vPos.fY + m_Bounds.fY0 &&
								 vPlayerPos.fY < m_vPos.fY + m_Bounds.fY1 ) {
								CGameSounds.Play ( EGameSound.Wobble );
								m_eState = EDissolvingPlatformState.Shaking;
								// The timer falls from 1 at twice the frame time, so shaking lasts
								// half a second.
								m_fStateTimer = 1;
								m_fRotMax = 75;
							}
						}
					}
					break;
				case EDissolvingPlatformState.Shaking: {
						m_fStateTimer -= fTimeStep * 2;
						if ( m_fStateTimer <= 0 ) {
							// The cell becomes 0 and m_vRenderPos is seeded here, so the Falling
							// water test has a position before Render next runs.
							m_Manager.GetMap().SetTile ( m_iTileX, m_iTileY, 0 );
							m_eState = EDissolvingPlatformState.Falling;
							m_fStateTimer = 1;
							m_vRenderPos = m_vPos;
						}
					}
					break;
				case EDissolvingPlatformState.Falling: {
						m_fStateTimer -= fTimeStep;
						bool bInWater = false;
						// Render rewrites m_vRenderPos each frame with the fall offset, so this
						// tests the falling sprite's position shifted by (32,32).
						SVector2D vPlinkPoint = m_vRenderPos + new SVector2D ( 32, 32 );
						if ( CWaterEntity.PointInWater ( vPlinkPoint ) ) {
							bInWater = true;
						}
						if ( bInWater ) {
							CGameSounds.Play ( EGameSound.SmallSplash, 1, 1, vPlinkPoint );
							new CParticleEmitterEntity ( m_Manager, m_Manager.GetParticleDef ( EParticleDef.SmallSplash ), vPlinkPoint );
						}
						// Falling ends after one second or on the first frame the point is in
						// water, so the splash plays once.
						if ( m_fStateTimer <= 0 || bInWater ) {
							m_eState = EDissolvingPlatformState.Waiting;
							m_fStateTimer = 1;
						}
					}
					break;
				case EDissolvingPlatformState.Waiting: {
						// Waiting lasts 5 seconds (1 / 0.2), and Render draws nothing in this
						// state.
						m_fStateTimer -= fTimeStep * 0.2f;
						if ( m_fStateTimer <= 0 ) {
							m_eState = EDissolvingPlatformState.Spawning;
							m_fStateTimer = 1;
						}
					}
					break;
				case EDissolvingPlatformState.Spawning: {
						// Spawning lasts a third of a second.
						m_fStateTimer -= fTimeStep * 3;
						if ( m_fStateTimer <= 0 ) {
							// The timer is not reset here; Active does not read it.
							m_Manager.GetMap().SetTile ( m_iTileX, m_iTileY, 4 );
							m_eState = EDissolvingPlatformState.Active;
						}
					}
					break;
			}
			return true;
		}

		public override void Render() {
			CTileMap Map = m_Manager.GetMap();
			CTileDef TileDef = Map.GetTileDef ( 5 );
			CRenderBuffer SceneBuffer = m_Manager.GetSceneRenderBuffer ( 0 );
			if ( m_eState != EDissolvingPlatformState.Waiting ) {
				float fRot = 0;
				float fScale = 1;
				// The render position restarts from m_vPos every frame before state offsets are
				// added.
				m_vRenderPos = m_vPos;
				if ( m_eState == EDissolvingPlatformState.Shaking ) {
					// The rotation swings between -3.5 and 3.5 as the timer runs down.
					fRot += CMath.Cos ( m_fStateTimer * CMath.Pi() * 5 ) * 3.5f;
				}
				if ( m_eState == EDissolvingPlatformState.Falling ) {
					// fT rises from 0 to 1 as the timer drops, so the tile sinks up to 1000 units
					// and turns up to m_fRotMax (75).
					float fT = 1.0f - CMath.EaseIn ( m_fStateTimer );
					m_vRenderPos.fY += fT * 1000;
					fRot = fT * m_fRotMax;
				}
				if ( m_eState == EDissolvingPlatformState.Spawning ) {
					// Scale grows from 0 at the start of Spawning to 1 at its end.
					fScale = CMath.SmoothStep ( 1 - m_fStateTimer );
				}
				if ( m_eState == EDissolvingPlatformState.Active ) {
					TileDef.Render ( Map, SceneBuffer, m_vRenderPos.fX, m_vRenderPos.fY );
				} else {
					CXForm2D Xf = CXForm2D.GetTempInstance();
					// The pivot is the tile centre (+32,+24) and the tile is drawn at (-32,-24)
					// from it, so rotation and scale act around the centre.
					Xf.Set ( fRot, fScale, fScale, m_vRenderPos.fX + 32, m_vRenderPos.fY + 24 );
					for ( int i = 0; i < 2; ++i ) {
						TileDef.Render ( Map, SceneBuffer, -32, -24, Xf );
					}
				}
			}
		}
	}
}
