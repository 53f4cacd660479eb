/*
 * Describes one map tile: flags for visibility, collision and jump-through, plus eight precomputed
 * vertices whose positions are relative to the tile's left edge and whose texture coordinates
 * point into the tile atlas. The constructor builds this geometry once from the atlas index,
 * centre height and height. Render copies the outer four vertices into the render buffer at an
 * offset, optionally passing them through a world transform.
 */
namespace LittleAcornsXNA
{
    using System.Runtime.CompilerServices;
    using TwoDeeXNA;

    /// <summary>
    /// The tile definition.
    /// </summary>
    public class CTileDef
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CTileDef"/> class.
        /// </summary>
        /// <param name="iIdx">Index.</param>
        /// <param name="bVis">Bool visibility.</param>
        /// <param name="bCol">Bool collision flag.</param>
        /// <param name="bJumpThru">Bool jump through.</param>
        /// <param name="fCY">F center y.</param>
        /// <param name="fH">Tile height.</param>
        /// <param name="bFullAlpha">Bool full alpha.</param>
        public CTileDef(int iIdx, bool bVis, bool bCol, bool bJumpThru, float fCY = 24f, float fH = 48f, bool bFullAlpha = false)
        {
            this.m_iIdx = iIdx;
            this.m_bVisible = bVis;
            this.m_bCollidable = bCol;
            this.m_bJumpThrough = bJumpThru;
            this.m_aVerts = new SVertex[8];
            this.m_bFullAlpha = bFullAlpha;
            float fCentreX = 32f;
            float fTileW = 64f;
            float fInset = 3f;
            float fOutset = 3f;
            // The atlas is 6 cells across, with an 80 unit horizontal stride, a 64 unit vertical
            // stride and an 8 unit margin; iIdx 7 is column 1, row 1, giving 88 and 72.
            float fAtlasX = iIdx % 6 * 80 + 8;
            float fAtlasY = iIdx / 6 * 64 + 8;
            // The outer quad extends 3 units past the 64 by fH tile on every side; with the
            // defaults it spans -3 to 67 across and -3 to 51 down.
            float fLeft = fCentreX - (fTileW * 0.5f) - fOutset;
            float fRight = fCentreX + (fTileW * 0.5f) + fOutset;
            float fTop = fCY - (fH * 0.5f) - fOutset;
            float fBottom = fCY + (fH * 0.5f) + fOutset;
            this.m_aVerts[0] = new SVertex(fLeft, fTop, 0f, 0f, 0f);
            this.m_aVerts[1] = new SVertex(fRight, fTop, 0f, 0f, 0f);
            this.m_aVerts[2] = new SVertex(fRight, fBottom, 0f, 0f, 0f);
            this.m_aVerts[3] = new SVertex(fLeft, fBottom, 0f, 0f, 0f);
            // The inner quad is the same rectangle pulled 3 units in, spanning 3 to 61 across and
            // 3 to 45 down with the defaults.
            fLeft = fCentreX - (fTileW * 0.5f) + fInset;
            fRight = fCentreX + (fTileW * 0.5f) - fInset;
            fTop = fCY - (fH * 0.5f) + fInset;
            fBottom = fCY + (fH * 0.5f) - fInset;
            this.m_aVerts[4] = new SVertex(fLeft, fTop, 0f, 0f, 0f);
            this.m_aVerts[5] = new SVertex(fRight, fTop, 0f, 0f, 0f);
            this.m_aVerts[6] = new SVertex(fRight, fBottom, 0f, 0f, 0f);
            this.m_aVerts[7] = new SVertex(fLeft, fBottom, 0f, 0f, 0f);
            // Each texture coordinate takes the vertex's local position, shifts it to the tile's
            // atlas cell and divides by the 512 by 256 atlas size; vertex 0 of tile 0 with the
            // defaults maps to 5/512, 5/256.
            for (int i = 0; i < 8; i++)
            {
                this.m_aVerts[i].tex.X = (this.m_aVerts[i].position.X + fAtlasX) / 512f;
                this.m_aVerts[i].tex.Y = (this.m_aVerts[i].position.Y + fAtlasY) / 256f;
            }
        }

        /// <summary>
        /// Render the specified map, RB, fX, fY and xf.
        /// </summary>
        /// <param name="map">Map.</param>
        /// <param name="RB">R b.</param>
        /// <param name="fX">F x.</param>
        /// <param name="fY">F y.</param>
        /// <param name="xf">The xform.</param>
        public void Render(CTileMap map, CRenderBuffer RB, float fX, float fY, CXForm2D xf = null)
        {
            // Asks for room for four vertices; -1 means the batch was not opened, so no vertices
            // are written and EndBatch is skipped.
            int iFirstVtx = RB.BeginBatch(map.GetAlphaMtl(), EPrimitiveType.QuadList, 2.5f, 4);
            if (iFirstVtx != -1)
            {
                if (xf == null)
                {
                    // Only the outer quad is drawn, in the order 0, 1, 3, 2 (top-left, top-right,
                    // bottom-left, bottom-right), in opaque white.
                    RB.SetVertex(this.m_aVerts[0].position.X + fX, this.m_aVerts[0].position.Y + fY, 0f, this.m_aVerts[0].tex.X, this.m_aVerts[0].tex.Y, 0xffffffff);
                    RB.SetVertex(this.m_aVerts[1].position.X + fX, this.m_aVerts[1].position.Y + fY, 0f, this.m_aVerts[1].tex.X, this.m_aVerts[1].tex.Y, 0xffffffff);
                    RB.SetVertex(this.m_aVerts[3].position.X + fX, this.m_aVerts[3].position.Y + fY, 0f, this.m_aVerts[3].tex.X, this.m_aVerts[3].tex.Y, 0xffffffff);
                    RB.SetVertex(this.m_aVerts[2].position.X + fX, this.m_aVerts[2].position.Y + fY, 0f, this.m_aVerts[2].tex.X, this.m_aVerts[2].tex.Y, 0xffffffff);
                }
                else
                {
                    // The offset is added before the world matrix is applied, so fX and fY are in
                    // the transform's local space.
                    RB.SetVertexTransformed(ref xf.m_mtxWorld, this.m_aVerts[0].position.X + fX, this.m_aVerts[0].position.Y + fY, 0f, this.m_aVerts[0].tex.X, this.m_aVerts[0].tex.Y, 0xffffffff);
                    RB.SetVertexTransformed(ref xf.m_mtxWorld, this.m_aVerts[1].position.X + fX, this.m_aVerts[1].position.Y + fY, 0f, this.m_aVerts[1].tex.X, this.m_aVerts[1].tex.Y, 0xffffffff);
                    RB.SetVertexTransformed(ref xf.m_mtxWorld, this.m_aVerts[3].position.X + fX, this.m_aVerts[3].position.Y + fY, 0f, this.m_aVerts[3].tex.X, this.m_aVerts[3].tex.Y, 0xffffffff);
                    RB.SetVertexTransformed(ref xf.m_mtxWorld, this.m_aVerts[2].position.X + fX, this.m_aVerts[2].position.Y + fY, 0f, this.m_aVerts[2].tex.X, this.m_aVerts[2].tex.Y, 0xffffffff);
                }

                RB.EndBatch();
            }
        }

        /// <summary>
        /// The visible.
        /// </summary>
        public bool m_bVisible;

        /// <summary>
        /// The collidable.
        /// </summary>
        public bool m_bCollidable;

        /// <summary>
        /// The jump through.
        /// </summary>
        public bool m_bJumpThrough;

        /// <summary>
        /// The index.
        /// </summary>
        public int m_iIdx;

        /// <summary>
        /// The verts.
        /// </summary>
        public SVertex[] m_aVerts;

        /// <summary>
        /// The full alpha.
        /// </summary>
        public bool m_bFullAlpha;
    }
}
