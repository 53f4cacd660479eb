/*
 * Platforms that move along a CPathedEntity path and register themselves in a static table of at
 * most 32, read by other code through GetCount and Get. Reset only zeroes the count, so it has to
 * run before a new set of platforms is initialised. Init sets movement to run in PreUpdate,
 * registers the platform and builds a path groove mesh unless it is a spring or a registered
 * platform already has the same path. Render draws the one sprite frame, then the groove.
 */
using TwoDeeXNA;
namespace LittleAcornsXNA
{
	public class CMovingPlatformEntity : CPathedEntity
	{
// member variables
		protected const int MaxMovingPlatforms = 32;
		protected static int s_iNumMovingPlatforms = 0;
		/// <summary>
		/// After Reset the slots keep old references; only indices below GetCount hold current
		/// platforms.
		/// </summary>
		protected static CMovingPlatformEntity[] s_aMovingPlatforms = new CMovingPlatformEntity[MaxMovingPlatforms];
		protected static SSpriteFrame[] s_aMovingPlatformFrames =
		{
			new SSpriteFrame ( 0, 0, 134, 32, 67, 6 )
		};
		protected CSpriteSet m_MainSprites;
		protected bool m_bActive;
		
// I/O
		public static void	Reset() {
			s_iNumMovingPlatforms = 0;
		}
		public static int GetCount() {
			return s_iNumMovingPlatforms;
		}
		public static CMovingPlatformEntity	Get ( int iIdx ) {
			return s_aMovingPlatforms[iIdx];
		}

// construction
		public CMovingPlatformEntity ( CEntityManager mgr, CEntityInstanceData inst ) :
			base ( mgr, inst ) {
			m_MainSprites = new CSpriteSet();
			m_MainSprites.Init ( m_Manager.GetEntityMaterial ( EEntityTexture.MovingPlatform ), s_aMovingPlatformFrames, 1 );
			m_bActive = true;
		}

		public override void Init() {
			// Passing true moves the platform in PreUpdate; the base Update then leaves it alone.
			Init ( true );
			SVector2D PathOfs = new SVector2D ( 0, 9 );
			if ( !IsSpring() ) {
				bool bFoundEquivalentPath = false;
				for ( int i = 0; i < s_iNumMovingPlatforms; ++i ) {
					CPathedEntity Other = s_aMovingPlatforms[i];
					// A match means an earlier platform already owns a groove for this path, so
					// this one keeps an empty mesh and RenderPathMesh draws nothing for it.
					if ( Other.PathsEqual ( this ) ) {
						bFoundEquivalentPath = true;
					}
				}
				if ( !bFoundEquivalentPath ) {
					InitPathMesh ( PathOfs, 40 );
				}
			}
			SetCollisionBounds ( 61, 61, 2, 24 );
			// Platforms beyond the 32nd still initialise and move but are not added to the table.
			if ( s_iNumMovingPlatforms < MaxMovingPlatforms ) {
				s_aMovingPlatforms[s_iNumMovingPlatforms++] = this;
			}
		}

		public override void PreUpdate ( float fTimeStep ) {
			base.PreUpdate ( fTimeStep );
		}

		public override bool Update ( float fTimeStep ) {
			base.Update ( fTimeStep );
			return true;
		}

		public override void Render() {
			CRenderBuffer sceneBuffer = m_Manager.GetSceneRenderBuffer ( 0 ); 
			CXForm2D xf = CXForm2D.GetTempInstance();
			xf.Set ( 0, 1, 1, m_vPos.fX, m_vPos.fY );
			sceneBuffer.DrawSprite ( xf, m_MainSprites.Get ( 0 ), uint.MaxValue, EntityDepth.MovingPlatform );
			RenderPathMesh();
		}

		public override int GetUpdatePriority() {
			return 1000;
		}

		public virtual bool IsSpring() {
			return false;
		}

		// interface

		public SVector2D GetPrevPosition() {
			return m_vPrevPos;
		}

		public bool IsActive() {
			return m_bActive;
		}
	}
}
