/*
 * Implements flat ice platforms that register themselves in a fixed static list, so any code can
 * ask whether a point lies inside any ice through PointInIce. Each one turns its instance X scale
 * into a width, then splits that width into a left cap, a run of 64-unit middle tiles and a right
 * cap. Render draws these parts as textured quads when the bounds overlap the 2D view.
 */
using TwoDeeXNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace LittleAcornsXNA
{
	class CIceEntity : CEntity 
	{
		/// <summary>
		/// Capacity of the static registry; Reset must run before any ice entity is constructed,
		/// because it allocates the array the constructor writes into.
		/// </summary>
		private const int MaxIceEntities = 64;

		static int s_iNumIceEntities;
		static CIceEntity[] s_aIceEntities;

		#region Member Variables
		private float			m_fWidth;
		private float			m_fHeight;
		private float			m_fX0;
		private float			m_fX1;
		private float			m_fCapWidth;

		private SVector2D		m_vMin;
		private SVector2D		m_vMax;

		private int				m_iMiddleTiles;

		private CMaterial		m_Mtl;

		#endregion

		public static void Reset()
		{
			s_aIceEntities = new CIceEntity[MaxIceEntities];
			s_iNumIceEntities = 0;
		}

		public static bool PointInIce( SVector2D vPos )
		{
			for ( int i = 0; i < s_iNumIceEntities; ++i )
			{
				SVector2D vMin = s_aIceEntities[i].GetMin();
				SVector2D vMax = s_aIceEntities[i].GetMax();

				// Comparisons are strict, so a point lying exactly on an edge counts as outside.
				bool bInside = vPos.fY > vMin.fY &&
							vPos.fY < vMax.fY &&
							vPos.fX > vMin.fX &&
							vPos.fX < vMax.fX;

				if ( bInside )
					return true;
			}

			return false;
		}


		public CIceEntity( CEntityManager mgr, CEntityInstanceData inst ) : base( mgr, inst )
		{
			s_aIceEntities[s_iNumIceEntities++] = this;

			// Width relating to the zoom scale...
			m_fWidth	= inst.GetXForm().m_fXScale * 128.0f;
			m_fHeight	= 42;

			m_vMin		= m_vPos;
			m_vMax		= m_vPos + new SVector2D( m_fWidth, m_fHeight );

			// Nudge the surface down a bit to ensure things stop on it properly (although it's supposed to be flat...)
			m_vMin.fY -= 5.0f;

			// Width 256 gives 4 tiles, so 2 middle tiles, caps of 128 split into 64 each, and the
			// middle spans midpoint ±64. Width 100 gives 1 tile, so no middle tiles and two
			// 50-unit caps meeting at the centre.
			int nTiles	= (int)(m_fWidth / 64);

			if ( nTiles < 2 )
			{
				m_iMiddleTiles = 0;
				m_fX1 = m_fX0 = (m_vMin.fX + m_vMax.fX) * 0.5f;
				m_fCapWidth = m_fWidth * 0.5f;
			}
			else
			{
				m_iMiddleTiles = nTiles - 2;
				float fMid = (float)m_iMiddleTiles;
				float fCaps = m_fWidth - fMid * 64;
				float fMidpoint = (m_vMin.fX + m_vMax.fX) * 0.5f;
				m_fX0 = fMidpoint - fMid * 32;
				m_fX1 = fMidpoint + fMid * 32;
				m_fCapWidth = fCaps * 0.5f;
			}

			m_Mtl = m_Manager.GetEntityMaterial( EEntityTexture.Ice );
		}

		public override bool Update( float fTimeStep )
		{
			return true;
		}

		protected void DrawRect( float fX, float fY, float fU0, float fV0, float fW, float fH )
		{
			CRenderBuffer rb = m_Manager.GetSceneRenderBuffer( 1 );

			float[] u = new float[2];
			float[] v = new float[2];
			float[] x = new float[2];
			float[] y = new float[2];

			float fTexWidth		= m_Mtl.m_Texture.GetWidth();
			float fTexHeight	= m_Mtl.m_Texture.GetHeight();

			x[0] = fX;
			x[1] = fX + fW;
			y[0] = fY;
			y[1] = fY + fH;

			u[0] = fU0 / fTexWidth;
			u[1] = (fU0 + fW) / fTexWidth;
			v[0] = fV0 / fTexHeight;
			v[1] = (fV0 + fH) / fTexHeight;

			// BeginBatch returning -1 means no vertices were reserved, so nothing is drawn.
			int nFirstVert = rb.BeginBatch( m_Mtl, EPrimitiveType.TriStrip, 0.0f, 4 );

			if ( nFirstVert != -1 )
			{
				for ( int i = 0; i < 4; ++i )
				{
					// The vertex order is (x0,y0), (x1,y0), (x0,y1), (x1,y1), which makes the
					// zigzag a triangle strip needs for one quad.
					int nX = i & 1;
					int nY = (i>1)?1:0;

					rb.SetVertex( x[nX], y[nY], 0.0f, u[nX], v[nY], 0xffffffff );
				}

				rb.EndBatch();
			}
		}

		public override void Render()
		{
			SVector2D	vMin = CRender.GetTwoDeeMin();
			SVector2D	vMax = CRender.GetTwoDeeMax();

			bool bOnScreen	= (m_vMin.fX < vMax.fX && m_vMax.fX > vMin.fX
							&& m_vMin.fY < vMax.fY && m_vMax.fY > vMin.fY );

			if ( bOnScreen )
			{
				CRenderBuffer rb = m_Manager.GetSceneRenderBuffer( 1 );

				float fX		= m_fX0;
				float fY		= m_vMin.fY;
				float fOverlap	= 6;
				// Each cap is widened by 6 units so it overlaps the neighbouring tile.
				float fCapWidth	= m_fCapWidth + fOverlap;

				// The left cap samples the texture columns that end at 70, the middle tiles take
				// 70 to 134, and the right cap starts at 134.
				DrawRect( fX - fCapWidth, fY, 70 - fCapWidth, 2, fCapWidth, 32 );

				for ( int i = 0; i < m_iMiddleTiles; ++i )
				{
					DrawRect( fX, fY, 70, 2, 64, 32 );
					fX += 64;
				}

				DrawRect( fX, fY, 134, 2, fCapWidth, 32 );
			}
		}

		public SVector2D GetMin()
		{
			return m_vMin;
		}

		public SVector2D GetMax()
		{
			return m_vMax;
		}

	};
}
