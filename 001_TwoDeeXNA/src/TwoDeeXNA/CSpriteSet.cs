/*
 * Builds sprite quads from rectangles on a material's texture. CSpriteDef turns a frame's pixel
 * rectangle and anchor into four corner positions and UVs. CSpriteSet holds one def per frame,
 * looked up by index. CSpriteSheet describes a uniform grid of cells that share one quad.
 */
namespace TwoDeeXNA
{
	//! A struct containing sprite frame info. A certain frame will be of a certain dimensions, and have a certain offset from its
	//! position the sprite is supposed to be using.
	public struct SSpriteFrame
	{
		public SSpriteFrame(int x, int y, int w, int h, int ox, int oy)
		{
			iX = x;
			iY = y;
			iW = w;
			iH = h;
			iOX = ox;
			iOY = oy;
		}

		public int iX;
		public int iY;
		public int iW;
		public int iH;
		public int iOX;
		public int iOY;
	}

	public class CSpriteDef
	{
		public CMaterial pMaterial;
		public float[]   afX = new float[4];
		public float[]   afY = new float[4];
		public float[]   afU = new float[4];
		public float[]   afV = new float[4];
		public float     m_fW;
		public float     m_fH;

		public CSpriteDef(CMaterial pMaterial, float fU0, float fV0, float fW, float fH, float fOX, float fOY)
		{
			Init(pMaterial, fU0, fV0, fW, fH, fOX, fOY);
		}

		public CSpriteDef() {
		}

		public void Init(CMaterial pMaterial, float fU0, float fV0, float fW, float fH, float fOX, float fOY)
		{
			this.pMaterial = pMaterial;

			m_fW = fW;
			m_fH = fH;

			// Uses a 32x32 texture size when the material has no texture.
			float   fTexW = 32;
			float   fTexH = 32;

			if (pMaterial.m_Texture != null)
			{
				fTexW = pMaterial.m_Texture.GetWidth();
				fTexH = pMaterial.m_Texture.GetHeight();
			}

			// Indices 0 and 1 share the top row and 0 and 2 the left column. V is flipped, so for
			// example on a 64-pixel-high texture, fV0 = 16 and fH = 16 give afV values of 0.75 and
			// 0.5.
			afU[0] = afU[2] = fU0 / fTexW;
			afU[1] = afU[3] = (fU0 + fW) / fTexW;
			afV[0] = afV[1] = 1.0f - fV0 / fTexH;
			afV[2] = afV[3] = 1.0f - (fV0 + fH) / fTexH;

			afX[0] = afX[2] = fU0 - fOX;
			afX[1] = afX[3] = fU0 + fW - fOX;
			afY[0] = afY[1] = fV0 - fOY;
			afY[2] = afY[3] = fV0 + fH - fOY;
		}

		public void Init(CMaterial pMaterial, SSpriteFrame pDef)
		{
			// Passing iX + iOX as the offset makes positions relative to the anchor, so afX runs
			// from -iOX to iW - iOX. For example, iOX = 8 and iW = 16 give -8 to 8.
			Init(pMaterial, (float)pDef.iX, (float)pDef.iY, (float)pDef.iW, (float)pDef.iH, (float)(pDef.iX + pDef.iOX), (float)(pDef.iY + pDef.iOY));
		}
	}

	public class CSpriteSet
	{
		protected CSpriteDef[] m_paSprites;
		public CMaterial m_Material;

		public CSpriteSet()
		{
			m_paSprites = null;
		}

		public void Init(CMaterial pMaterial, SSpriteFrame[] paFrames, int iCount)
		{
			m_Material = pMaterial;

			m_paSprites = new CSpriteDef[iCount];

			for (int i = 0; i < iCount; ++i)
			{
				m_paSprites[i] = new CSpriteDef();

				m_paSprites[i].Init(pMaterial, paFrames[i]);
			}
		}

		public CSpriteDef Get(int iSprite)
		{
			return m_paSprites[iSprite];
		}
	}

	public class CSpriteSheet
	{
		public CMaterial   pMtl;
		public float[]     afX = new float[2];
		public float[]     afY = new float[2];
		public int         iXCount;
		public float       fUW;
		public float       fVH;

		public void Init(CMaterial pMaterial, int iCount, int iW, int iH, int iOX = -1, int iOY = -1)
		{
			float fW;
			float fH;

			pMtl = pMaterial;

			fW = (float)pMaterial.m_Texture.GetWidth();
			fH = (float)pMaterial.m_Texture.GetHeight();

			fUW = 1.0f / fW * iW;
			fVH = 1.0f / fH * iH;

			// A negative offset defaults to the cell centre, so a 32-pixel cell gets x from -16 to
			// 16.
			if (iOX < 0) {
				iOX = iW / 2;
			}
			if (iOY < 0) {
				iOY = iH / 2;
			}

			afX[0] = -iOX;
			afY[0] = -iOY;
			afX[1] = iW - iOX;
			afY[1] = iH - iOY;

			// Integer division gives the cells per row and drops any partial cell at the right
			// edge.
			iXCount = pMaterial.m_Texture.GetWidth() / iW;
		}
	}
}
