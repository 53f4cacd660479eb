/*
 * Builds the tile geometry for one rectangular chunk of the parent map into the vertex and index
 * arrays that the map hands out. GetMaxBufferSize first adds the chunk's worst-case vertex and
 * index counts to the caller's running totals and records the chunk's first vertex. UpdateGeometry
 * then resets the running counters and writes three sections in order: merged border rectangles,
 * indexed opaque tile quads, and unindexed alpha strips. It records where each section starts and
 * how large it is, and the accessors expose those values. The dirty flag changes only through
 * MarkAsDirty or the constructor.
 */
using System;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public class CTileMapChunk
    {
        // Instance variables
        protected CTileMap m_Map;
        /// <summary>
        /// Chunk origin and size in tiles; loops work in chunk-relative x and y and add m_iX and
        /// m_iY before asking the map for a tile.
        /// </summary>
        protected int m_iX;
        protected int m_iY;
        protected int m_iW;
        protected int m_iH;
        protected bool m_bDirty;
        /// <summary>
        /// Set only by GetMaxBufferSize, so it reflects the last sizing pass.
        /// </summary>
        protected int m_iFirstVertex;
        /// <summary>
        /// Running counts that the Add methods use as write offsets and then advance;
        /// UpdateGeometry zeroes them first.
        /// </summary>
        protected int m_iNumVertices;
        protected int m_iFirstIndex;
        protected int m_iNumIndices;
        /// <summary>
        /// Section boundaries recorded by UpdateGeometry: border vertices start at 0, opaque
        /// vertices follow, and alpha vertices come last; opaque indices start at
        /// m_iFirstOpaqueIndex, and the alpha section adds no indices.
        /// </summary>
        protected int m_iNumBorderVertices;
        protected int m_iNumOpaqueVertices;
        protected int m_iFirstOpaqueIndex;
        protected int m_iFirstAlphaVertex;
        protected int m_iNumAlphaVertices;

        public CTileMapChunk(CTileMap parent, int iX, int iY, int iW, int iH)
        {
            m_Map = parent;
            m_iX = iX;
            m_iY = iY;
            m_iW = iW;
            m_iH = iH;
            m_bDirty = false;
        }

        /// <summary>
        /// Adds to iMaxVerts and iMaxIndices rather than resetting them, so a caller can sum
        /// several chunks. The border pass counts one quad for each horizontal run of tile 1 and
        /// detects the run at its last tile, just as UpdateGeometry merges runs. Example: a row
        /// 1,1,0,1 ends runs at x=1 and x=3, adding 8 vertices and 12 indices.
        /// </summary>
        public void GetMaxBufferSize(int iFirstVertex, int iFirstIndex, ref int iMaxVerts, ref int iMaxIndices)
        {
            int x, y;

            m_iFirstVertex = iFirstVertex;

            for (y = 0 ; y < m_iH ; y++)
            {
                for (x = 0 ; x < m_iW ; x++)
                {
                    int iTile = m_Map.GetTile(m_iX + x, m_iY + y);
                    // Collision border tile?
                    if (1 == iTile)
                    {
                        // Last tile in the map's horizontal row, or the end of a border rectangle?
                        if ((m_iW - 1 == x) || (m_Map.GetTile(m_iX + x + 1, m_iY + y) != 1))
                        {
                            // One rectangle
                            iMaxVerts += 4;
                            iMaxIndices += 6;
                        } // if
                    } // if iTile == 1
                } // for x
            } // for y

            // Now add up the rest of the tiles
            for (y = 0 ; y < m_iH ; y++)
            {
                for (x = 0 ; x < m_iW ; x++)
                {
                    int iTile = m_Map.GetTile(m_iX + x, m_iY + y);
                    // Every tile above 1 is counted whether or not it turns out to be visible or
                    // full-alpha, so this is an upper bound.
                    if (iTile > 1)
                    {
                        // Single quad
                        iMaxVerts += 4;
                        iMaxIndices += 6;

                        // Alpha
                        iMaxVerts += 4*3;
                    } // if
                } // for x
            } // for y
        } // GetMaxBufferSize

        public void UpdateGeometry()
        {
            m_iNumVertices = 0;
            m_iNumIndices = 0;

            // Add basic collision borders
            for (int y = 0 ; y < m_iH ; y++)
            {
                // Run state is reset for each row, so a border rectangle never spans more than one
                // tile row.
                int iRunStart = 0;
                bool bRunning = false;
                for (int x = 0 ; x < m_iW ; x++)
                {
                    int iTile = m_Map.GetTile(m_iX + x, m_iY + y);
                    // Collision border tile?
                    if (1 == iTile)
                    {
                        // First tile in the map's horizontal row, or the start of a border rectngle?
                        if ((0 == x) || (false == bRunning))
                        {
                            // Start the new rect
                            iRunStart = x;
                            bRunning = true;
                        } // if

                        // Last tile in the map's horizontal row, or the end of a border rectangle?
                        if ((m_iW - 1 == x) || (m_Map.GetTile(m_iX + x + 1, m_iY + y) != 1))
                        {
                            // End the rect
                            AddBorderRect(iRunStart + m_iX, y + m_iY, (x - iRunStart) + 1);
                            bRunning = false;
                        } // if
                    } // if iTile == 1
                } // for x
            } // for y

            // Mark the end of this section
            m_iNumBorderVertices = m_iNumVertices;
            // Opaque indices begin right after the border indices in the same index array.
            m_iFirstOpaqueIndex = m_iNumIndices;

            // Now the rest of the tiles
            for (int y = 0 ; y < m_iH ; y++)
            {
                for (int x = 0 ; x < m_iW ; x++)
                {
                    // Get tile
                    int iTile = m_Map.GetTile(m_iX + x, m_iY + y);
                    // Opaque render pass?
                    if (1 < iTile)
                    {
                        CTileDef def = m_Map.GetTileDef(iTile);
                        // Invisible tiles are skipped in both passes. Full-alpha tiles get no
                        // opaque quad here.
                        if (def.m_bVisible && !def.m_bFullAlpha)
                        {
                            // Add rect
                            AddTileOpaqueRect(def, x + m_iX, y + m_iY);
                        } // if
                    } // if
                } // for x
            } // for y

            // Mark the end of this section
            m_iNumOpaqueVertices = m_iNumVertices - m_iNumBorderVertices;
            m_iFirstAlphaVertex = m_iNumVertices;

            // Now the rest of the tiles
            for (int y = 0 ; y < m_iH ; y++)
            {
                for (int x = 0 ; x < m_iW ; x++)
                {
                    // Get tile
                    int iTile = m_Map.GetTile(m_iX + x, m_iY + y);
                    // Alpha render pass?
                    if (1 < iTile)
                    {
                        CTileDef def = m_Map.GetTileDef(iTile);
                        if (def.m_bVisible)
                        {
                            // Full-alpha tiles get only a 6-vertex quad. Other visible tiles get a
                            // 12-vertex strip in addition to their opaque quad.
                            if (def.m_bFullAlpha)
                            {
                                AddTileAlphaQuad(def, x + m_iX, y + m_iY);
                            } else
                            {
                                AddTileAlphaStrip(def, x + m_iX, y + m_iY);
                            } // if...else
                        } // if
                    } // if
                } // for x
            } // for y
            m_iNumAlphaVertices = m_iNumVertices - m_iFirstAlphaVertex;
        } // UpdateGeometry

        /// <summary>
        /// Emits one quad covering iW tiles of 64 by 48 pixels, grown by 2 pixels on every side.
        /// Example: iX=3, iY=2, iW=2 gives x from 190 to 322 and y from 94 to 146. UVs are the
        /// pixel position divided by 256, so the texture repeats in world space rather than per
        /// tile.
        /// </summary>
        protected void AddBorderRect(int iX, int iY, int iW)
        {
            SVertex[] aVerts = m_Map.GetVertexData();
            ushort[] aIndices = m_Map.GetIndexData();

            // Nice local copies
            int iFirstVtx = m_iNumVertices;
            int iFirstIdx = m_iNumIndices;

            // Deal with tile boundary conditions
            float fEpsilon = 2.0f;

            // Just add one quad every time
            float fX1 = ((float)iX * 64.0f) - fEpsilon;
            float fX2 = (float)(iX + iW) * 64.0f + fEpsilon;
            float fY1 = ((float)iY * 48.0f) - fEpsilon;
            float fY2 = (float)(iY + 1) * 48.0f + fEpsilon;

            float fTC = 1.0f / 256.0f; // 1/map size

            // Vertices
            aVerts[iFirstVtx] = new SVertex(fX1, fY1, 0.0f, fX1 * fTC, fY1 * fTC, 0xffffffff);
            aVerts[iFirstVtx+1] = new SVertex(fX2, fY1, 0.0f, fX2 * fTC, fY1 * fTC, 0xffffffff);
            aVerts[iFirstVtx+2] = new SVertex(fX2, fY2, 0.0f, fX2 * fTC, fY2 * fTC, 0xffffffff);
            aVerts[iFirstVtx+3] = new SVertex(fX1, fY2, 0.0f, fX1 * fTC, fY2 * fTC, 0xffffffff);

            // Indices
            aIndices[iFirstIdx] = (ushort)iFirstVtx;
            aIndices[iFirstIdx+1] = (ushort)(iFirstVtx+1);
            aIndices[iFirstIdx+2] = (ushort)(iFirstVtx+2);
            aIndices[iFirstIdx+3] = (ushort)(iFirstVtx+2);
            aIndices[iFirstIdx+4] = (ushort)(iFirstVtx+3);
            aIndices[iFirstIdx+5] = (ushort)iFirstVtx;

            // Increment counters
            m_iNumVertices += 4;
            m_iNumIndices += 6;

            // Done
        } // AddBorderRect

        /// <summary>
        /// Takes entries 4 to 7 of the tile definition's vertices, which are tile-local, adds the
        /// tile's pixel origin (x*64, y*48) to their positions, and indexes them with the same
        /// two-triangle pattern as border quads.
        /// </summary>
        protected void AddTileOpaqueRect(CTileDef def, int iX, int iY)
        {
            SVertex[] aVerts = m_Map.GetVertexData();
            ushort[] aIndices = m_Map.GetIndexData();

            // Nice local copies
            int iFirstVtx = m_iNumVertices;
            int iFirstIdx = m_iNumIndices;
            float fX = iX * 64.0f;
            float fY = iY * 48.0f;

            // Just add one quad every time
            aVerts[iFirstVtx] = def.m_aVerts[4];
            aVerts[iFirstVtx+1] = def.m_aVerts[5];
            aVerts[iFirstVtx+2] = def.m_aVerts[6];
            aVerts[iFirstVtx+3] = def.m_aVerts[7];
            for (int i=0 ; i<4 ; i++)
            {
                aVerts[iFirstVtx+i].position.X += fX;
                aVerts[iFirstVtx+i].position.Y += fY;
            } // for

            // Indices
            aIndices[iFirstIdx] = (ushort)iFirstVtx;
            aIndices[iFirstIdx+1] = (ushort)(iFirstVtx+1);
            aIndices[iFirstIdx+2] = (ushort)(iFirstVtx+2);
            aIndices[iFirstIdx+3] = (ushort)(iFirstVtx+2);
            aIndices[iFirstIdx+4] = (ushort)(iFirstVtx+3);
            aIndices[iFirstIdx+5] = (ushort)iFirstVtx;

            // Increment counters
            m_iNumVertices += 4;
            m_iNumIndices += 6;

            // Done
        } // AddTileOpaqueRect

        /// <summary>
        /// Writes 12 vertices in strip order, alternating entries 0 to 3 with entries 4 to 7 and
        /// closing on the pair 0 and 4. The leading 0 and trailing 4 are repeated; repeated
        /// vertices make zero-area triangles, so strips written back to back can be drawn as one
        /// continuous strip. No indices are written.
        /// </summary>
        protected void AddTileAlphaStrip(CTileDef def, int iX, int iY)
        {
            SVertex[] aVerts = m_Map.GetVertexData();
            ushort[] aIndices = m_Map.GetIndexData();

            // Nice local copies
            int iFirstVtx = m_iNumVertices;
            float fX = iX * 64.0f;
            float fY = iY * 48.0f;

            // Just add one strip every time
            aVerts[iFirstVtx] = def.m_aVerts[0];
            aVerts[iFirstVtx+1] = def.m_aVerts[0];
            aVerts[iFirstVtx+2] = def.m_aVerts[4];
            aVerts[iFirstVtx+3] = def.m_aVerts[1];
            aVerts[iFirstVtx+4] = def.m_aVerts[5];
            aVerts[iFirstVtx+5] = def.m_aVerts[2];
            aVerts[iFirstVtx+6] = def.m_aVerts[6];
            aVerts[iFirstVtx+7] = def.m_aVerts[3];
            aVerts[iFirstVtx+8] = def.m_aVerts[7];
            aVerts[iFirstVtx+9] = def.m_aVerts[0];
            aVerts[iFirstVtx+10] = def.m_aVerts[4];
            aVerts[iFirstVtx+11] = def.m_aVerts[4];

            // Move into position
            for (int i=0 ; i<12 ; i++)
            {
                aVerts[iFirstVtx+i].position.X += fX;
                aVerts[iFirstVtx+i].position.Y += fY;
            } // for

            // Increment counters
            m_iNumVertices += 12;

            // Done
        } // AddTileAlphaStrip

        /// <summary>
        /// Writes entries 0 to 3 as a strip-ordered quad (0,3,1,2) with the first and last vertex
        /// repeated, using the same back-to-back joining as AddTileAlphaStrip. It adds 6 vertices
        /// and no indices.
        /// </summary>
        protected void AddTileAlphaQuad(CTileDef def, int iX, int iY)
        {
            SVertex[] aVerts = m_Map.GetVertexData();
            ushort[] aIndices = m_Map.GetIndexData();

            // Nice local copies
            int iFirstVtx = m_iNumVertices;
            float fX = iX * 64.0f;
            float fY = iY * 48.0f;

            // Just add one strip every time
            aVerts[iFirstVtx] = def.m_aVerts[0];
            aVerts[iFirstVtx+1] = def.m_aVerts[0];
            aVerts[iFirstVtx+2] = def.m_aVerts[3];
            aVerts[iFirstVtx+3] = def.m_aVerts[1];
            aVerts[iFirstVtx+4] = def.m_aVerts[2];
            aVerts[iFirstVtx+5] = def.m_aVerts[2];

            // Move into position
            for (int i=0 ; i<6 ; i++)
            {
                aVerts[iFirstVtx+i].position.X += fX;
                aVerts[iFirstVtx+i].position.Y += fY;
            } // for

            // Increment counters
            m_iNumVertices += 6;

            // Done
        } // AddTileAlphaQuad

        public int FirstVertex()
        {
            return m_iFirstVertex;
        }

        public int NumVertices()
        {
            return m_iNumVertices;
        }

        public int FirstIndex()
        {
            return m_iFirstIndex;
        }

        public int NumIndices()
        {
            return m_iNumIndices;
        }

        /// <summary>
        /// These section values are meaningful only after UpdateGeometry has run for the chunk's
        /// current tiles.
        /// </summary>
        public int NumBorderVertices()
        {
            return m_iNumBorderVertices;
        }

        public int NumOpaqueVertices()
        {
            return m_iNumOpaqueVertices;
        }

        public int FirstOpaqueIndex()
        {
            return m_iFirstOpaqueIndex;
        }

        public int FirstAlphaVertex()
        {
            return m_iFirstAlphaVertex;
        }

        public int NumAlphaVertices()
        {
            return m_iNumAlphaVertices;
        }

        /// <summary>
        /// UpdateGeometry does not clear this flag; only MarkAsDirty changes it after construction.
        /// </summary>
        public bool IsDirty()
        {
            return m_bDirty;
        }

        public void MarkAsDirty(bool bDirty)
        {
            m_bDirty = bDirty;
        }
    } // class CTileMapChunk
} // namespace
