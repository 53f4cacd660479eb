/*
 * Holds a grid of tiles, one byte each, from the level's scene data and draws it through shared
 * GPU vertex and index buffers split into chunks of 8 by 8 tiles. BuildChunks must run before
 * Render or Dispose. It builds the chunks, sizes them and lays them out back to back in the
 * buffers, drops empty ones, then uploads each chunk's geometry from shared scratch arrays.
 * SetTile edits the grid and flags the owning chunk; Render re-uploads flagged chunks in view and
 * then draws border, opaque and alpha passes with three materials. Tiles measure 64 by 48 world
 * units throughout.
 */
using System;

using TwoDeeXNA;

using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace LittleAcornsXNA
{
    public class CTileMap
    {
        /// <summary>
        /// Size of the tile definition table; tile values passed to GetTileDef must stay below it.
        /// </summary>
        protected const int NumTiles = 24;

        protected const int ChunkWidth = 8;
        protected const int ChunkHeight = 8;

        protected CLevel m_Level;
        protected SceneData m_SceneData;

        protected int m_iWidth;
        protected int m_iHeight;
        /// <summary>
        /// Row-major grid of tile indices, read at y·width + x.
        /// </summary>
        protected byte[] m_MapData;

        protected int m_iWidthInChunks;
        protected int m_iHeightInChunks;
        /// <summary>
        /// Row-major by chunk; entries stay null for chunks found empty in BuildChunks, and every
        /// loop checks for null.
        /// </summary>
        protected CTileMapChunk[] m_aChunks;

        protected CTileDef[] m_TileDefs;

        protected SVector2D m_vExtentsMin;
        protected SVector2D m_vExtentsMax;

        protected DynamicVertexBuffer m_VertexBuffer;
        protected DynamicIndexBuffer m_IndexBuffer;

        /// <summary>
        /// Largest vertex and index counts of any single chunk, used to size the scratch arrays
        /// each chunk's geometry passes through before upload.
        /// </summary>
        protected int m_iTempVertexDataSize;
        protected int m_iTempIndexDataSize;
        protected UInt16[] m_TempIndices;
        protected SVertex[] m_TempVertices;

        protected CMaterial m_MtlBorder;
        protected CMaterial m_MtlOpaqueTiles;
        protected CMaterial m_MtlAlphaTiles;

        public CTileMap(CLevel parent)
        {
            m_Level = parent;
            SceneData sceneData = m_Level.GetSceneData();

            m_iWidth = sceneData.tileMapWidth;
            m_iHeight = sceneData.tileMapHeight;
            m_MapData = sceneData.tileMap;

            InitTileDefs();

            // The extents span the whole map: a 40 by 30 map covers 0..2560 by 0..1440.
            m_vExtentsMin.fX = m_vExtentsMin.fY = 0.0f;
            m_vExtentsMax.fX = m_iWidth * 64;
            m_vExtentsMax.fY = m_iHeight * 48;

            // Load textures
            CGameData gameData = CGame.GetInstance().GetGameData();
            string styleName = gameData.GetStyleName(gameData.GetLevelStyle(gameData.GetCurrentLevel()));

            m_MtlBorder = new CMaterial();
            // The border material repeats its pattern with wrapped UVs and no blending. The opaque
            // tile set does not wrap UVs, and the alpha material is a clone of it that only
            // switches to standard blending.
            m_MtlBorder.m_Texture = CTexture.LoadTexture(EAssetGroup.Permanent, "levels/" + styleName + "/bgpattern.png", true);
            m_MtlBorder.m_eBlendMode = EBlendMode.Off;
            m_MtlBorder.m_bUWrap = m_MtlBorder.m_bVWrap = true;

            m_MtlOpaqueTiles = new CMaterial();
            m_MtlOpaqueTiles.m_Texture = CTexture.LoadTexture(EAssetGroup.Permanent, "levels/" + styleName + "/tileset.png", true);
            m_MtlOpaqueTiles.m_eBlendMode = EBlendMode.Off;
            m_MtlOpaqueTiles.m_bUWrap = m_MtlOpaqueTiles.m_bVWrap = false;

            m_MtlAlphaTiles = m_MtlOpaqueTiles.Clone();
            m_MtlAlphaTiles.m_eBlendMode = EBlendMode.Standard;
        }

        public void BuildChunks()
        {
            // Rounds up so partial chunks at the edges are kept: a width of 20 tiles gives
            // (20+7)/8 = 3 chunks.
            m_iWidthInChunks = (m_iWidth + ChunkWidth - 1) / ChunkWidth;
            m_iHeightInChunks = (m_iHeight + ChunkHeight - 1) / ChunkHeight;

            int iNumChunks = m_iWidthInChunks * m_iHeightInChunks;
            m_aChunks = new CTileMapChunk[iNumChunks];

            int iVertexCount = 0;
            int iIndexCount = 0;

            m_iTempVertexDataSize = 0;
            m_iTempIndexDataSize = 0;

            // Three passes over all chunks, each needing the previous one complete: build every
            // chunk, then size them and create the buffers, then fill the buffers.
            for (int iStage = 0; iStage < 3; ++iStage)
            {
                for (int iY = 0; iY < m_iHeightInChunks; ++iY)
                {
                    for (int iX = 0; iX < m_iWidthInChunks; ++iX)
                    {
                        switch (iStage)
                        {
                            case 0:
                                // Construct chunk
                                m_aChunks[iX + iY * m_iWidthInChunks] = new CTileMapChunk(this, iX * ChunkWidth, iY * ChunkHeight, ChunkWidth, ChunkHeight);
                                break;

                            case 1:
                                // Get buffer sizes and swap chunk out if none required
                                {
                                    int iMaxVerts = 0;
                                    int iMaxIndices = 0;

                                    // The running totals passed in are this chunk's start offsets,
                                    // so chunks occupy consecutive ranges in row-major order. A
                                    // chunk's counts are added to the totals even when its vertex
                                    // count is zero.
                                    m_aChunks[iX + iY * m_iWidthInChunks].GetMaxBufferSize(iVertexCount, iIndexCount, ref iMaxVerts, ref iMaxIndices);

                                    // Track through the whole set
                                    iVertexCount = iVertexCount + iMaxVerts;
                                    iIndexCount = iIndexCount + iMaxIndices;

                                    // Create the temp buffers to the largest used size
                                    m_iTempVertexDataSize = CMath.Max(iMaxVerts, m_iTempVertexDataSize);
                                    m_iTempIndexDataSize = CMath.Max(iMaxIndices, m_iTempIndexDataSize);

                                    // Remove chunk if it's empty
                                    if (iMaxVerts == 0)
                                    {
                                        // Uploads, drawing and dirty marking all skip a dropped
                                        // chunk from here on.
                                        m_aChunks[iX + iY * m_iWidthInChunks] = null;
                                    }
                                }

                                break;

                            case 2:
                                // Build geometry
                                {
                                    CTileMapChunk pChunk = m_aChunks[iX + iY * m_iWidthInChunks];
                                    if (pChunk != null)
                                    {
                                        // The uploads copy from index 0 of the shared scratch
                                        // arrays straight after UpdateGeometry, so this chunk's
                                        // geometry has to be in them at that moment. GPU offsets
                                        // are converted to bytes using the vertex stride.
                                        pChunk.UpdateGeometry();

                                        if (pChunk.NumVertices() > 0)
                                        {
                                            int iVertInBytes = SVertex.VertexDeclaration.VertexStride;
                                         m_VertexBuffer.SetData<SVertex>(pChunk.FirstVertex() * iVertInBytes, m_TempVertices, 0, pChunk.NumVertices(), iVertInBytes, SetDataOptions.None);
                                        }

                                        if (pChunk.NumIndices() > 0)
                                        {
                                            // Index offsets are in bytes as well, two per 16-bit
                                            // index.
                                            m_IndexBuffer.SetData<UInt16>(pChunk.FirstIndex() * sizeof(UInt16), m_TempIndices, 0, pChunk.NumIndices(), SetDataOptions.None);
                                        }

                                        // Clearing the flag keeps Render from rebuilding the chunk
                                        // on its first frame.
                                        pChunk.MarkAsDirty(false);
                                    }
                                }

                                break;
                        }
                    }
                }


                // The buffers are created between the sizing and upload passes because stage 2
                // writes into them. Render passes FirstVertex as the base vertex, so 16-bit
                // indices only need to reach within one chunk.
                if (iStage == 1)
                {
                    GraphicsDevice pDevice = CRender.GetDevice();

                    // Build the vertex and index buffers
                    m_VertexBuffer = new DynamicVertexBuffer(pDevice, typeof(SVertex), iVertexCount, BufferUsage.WriteOnly);
                    m_IndexBuffer = new DynamicIndexBuffer(pDevice, IndexElementSize.SixteenBits, iIndexCount, BufferUsage.WriteOnly);
                    
                    m_TempVertices = new SVertex[m_iTempVertexDataSize];
                    m_TempIndices = new UInt16[m_iTempIndexDataSize];
                }
            }
        }

        /// <summary>
        /// Needs BuildChunks to have run first, since both buffers are created there.
        /// </summary>
        public void Dispose()
        {
            m_IndexBuffer.Dispose();
            m_VertexBuffer.Dispose();

            m_SceneData = null;
            m_Level = null;
        }

        public void Render()
        {
            // Determine what set of chunks need to be rendered based on current camera 
            // position in TD world space
            SVector2D pTwoDeeMin, pTwoDeeMax;
            pTwoDeeMin = CRender.GetTwoDeeMin();
            pTwoDeeMax = CRender.GetTwoDeeMax();

            // A chunk spans 512 by 384 world units (8 tiles of 64 by 48), so a view from x 700 to
            // 1400 covers chunk columns 1 and 2.
            int iLeftMostChunk = (int)(pTwoDeeMin.fX / (ChunkWidth * 64.0f));
            int iRightMostChunk = (int)(pTwoDeeMax.fX / (ChunkWidth * 64.0f));

            int iBottomMostChunk = (int)(pTwoDeeMin.fY / (ChunkHeight * 48.0f));
            int iTopMostChunk = (int)(pTwoDeeMax.fY / (ChunkHeight * 48.0f));

            // Clamp to chunk range
            iLeftMostChunk = CMath.Clamp(iLeftMostChunk, 0, m_iWidthInChunks - 1);
            iRightMostChunk = CMath.Clamp(iRightMostChunk, 0, m_iWidthInChunks - 1);

            iBottomMostChunk = CMath.Clamp(iBottomMostChunk, 0, m_iHeightInChunks - 1);
            iTopMostChunk = CMath.Clamp(iTopMostChunk, 0, m_iHeightInChunks - 1);

            for (int iY = iBottomMostChunk; iY <= iTopMostChunk; ++iY)
            {
                for (int iX = iLeftMostChunk; iX <= iRightMostChunk; ++iX)
                {
                    CTileMapChunk pChunk = m_aChunks[iX + iY * m_iWidthInChunks];
                    // Only dirty chunks in view are rebuilt, so an edit off screen waits until its
                    // chunk is next visible.
                    if (pChunk != null && pChunk.IsDirty())
                    {
                        pChunk.UpdateGeometry();

                        if (pChunk.NumVertices() > 0)
                        {
                            int iVertInBytes = SVertex.VertexDeclaration.VertexStride;
                            m_VertexBuffer.SetData<SVertex>(pChunk.FirstVertex() * iVertInBytes, m_TempVertices, 0, pChunk.NumVertices(), iVertInBytes, SetDataOptions.None);
                        }

                        if (pChunk.NumIndices() > 0)
                        {
                            m_IndexBuffer.SetData<UInt16>(pChunk.FirstIndex() * sizeof(UInt16), m_TempIndices, 0, pChunk.NumIndices(), SetDataOptions.None);
                        }

                        pChunk.MarkAsDirty(false);
                    }
                }
            }

            // Set up the vertex buffer + clear other streams; everything we render here is non-animated
            GraphicsDevice pDevice = CRender.GetDevice();
            pDevice.SetVertexBuffer(m_VertexBuffer);
            pDevice.Indices = m_IndexBuffer;

            // Each material is set before the effect pass is applied, so the pass picks up its
            // texture and blend state; each of the three draw loops covers the same visible range.
            m_MtlBorder.Set(0);

            CRender.s_Effect.CurrentTechnique.Passes[0].Apply();

            // Render border vertices
            for (int iY = iBottomMostChunk; iY <= iTopMostChunk; ++iY)
            {
                for (int iX = iLeftMostChunk; iX <= iRightMostChunk; ++iX)
                {
                    CTileMapChunk pChunk = m_aChunks[iX + iY * m_iWidthInChunks];
                    if (pChunk != null)
                    {
                        // Border vertices come first in the chunk's range. Half the vertex count
                        // is the triangle count, so 8 vertices (two quads) give 4 triangles.
                        int iNumBorderVertices = pChunk.NumBorderVertices();
                        if (iNumBorderVertices > 0)
                        {
                            int iNumBorderTris = iNumBorderVertices / 2;
                            pDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, pChunk.FirstVertex(), 0, iNumBorderVertices, pChunk.FirstIndex(), iNumBorderTris);
                        }
                    }
                }
            }

            // Draw opaque geometry (indexed)
            m_MtlOpaqueTiles.Set(0);

            CRender.s_Effect.CurrentTechnique.Passes[0].Apply();

            for (int iY = iBottomMostChunk; iY <= iTopMostChunk; ++iY)
            {
                for (int iX = iLeftMostChunk; iX <= iRightMostChunk; ++iX)
                {
                    CTileMapChunk pChunk = m_aChunks[iX + iY * m_iWidthInChunks];
                    if (pChunk != null)
                    {
                        int iNumBorderVertices = pChunk.NumBorderVertices();
                        int iNumOpaqueVertices = pChunk.NumOpaqueVertices();
                        
                        if (iNumOpaqueVertices > 0)
                        {
                            int iNumOpaqueTris = iNumOpaqueVertices / 2;
                            // Opaque vertices follow the border ones, so their lowest vertex index
                            // is the border count relative to the chunk base, and their indices
                            // start at FirstOpaqueIndex.
                            pDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, pChunk.FirstVertex(), iNumBorderVertices, iNumOpaqueVertices, pChunk.FirstOpaqueIndex(), iNumOpaqueTris);
                        }
                    }
                }
            }

            // Render alpha geometry (non-indexed)
            m_MtlAlphaTiles.Set(0);

            CRender.s_Effect.CurrentTechnique.Passes[0].Apply();

            for (int iY = iBottomMostChunk; iY <= iTopMostChunk; ++iY)
            {
                for (int iX = iLeftMostChunk; iX <= iRightMostChunk; ++iX)
                {
                    CTileMapChunk pChunk = m_aChunks[iX + iY * m_iWidthInChunks];
                    if (pChunk != null)
                    {
                        // Alpha vertices are drawn as one non-indexed strip starting at the
                        // chunk's first vertex plus its alpha offset.
                        int iFirstVertex = pChunk.FirstAlphaVertex();
                        int iNumAlphaVertices = pChunk.NumAlphaVertices();
                        
                        if (iNumAlphaVertices > 0)
                        {
                            // A triangle strip of n vertices yields n - 2 triangles. This call
                            // asks for n - 2.
                            int iNumAlphaTris = iNumAlphaVertices - 2;
                            pDevice.DrawPrimitives(PrimitiveType.TriangleStrip, iFirstVertex + pChunk.FirstVertex(), iNumAlphaTris);
                        }
                    }
                }
            }

            // Clean up
            pDevice.SetVertexBuffer(null);
            pDevice.Indices = null;
        }

        public void InitTileDefs()
        {
            // The tests run top to bottom. Tile 19 misses every special case and falls to the last
            // branch, while 20 to 23 hit the unused branch before any later test.
            m_TileDefs = new CTileDef[NumTiles];

            for (int iTile = 0; iTile < NumTiles; ++iTile)
            {
                if (iTile == 0)
                {
                    // Empty
                    m_TileDefs[iTile] = new CTileDef(iTile, false, false, false, 24, 48.0f, false);
                }
                else if (iTile == 1)
                {
                    // Border
                    m_TileDefs[iTile] = new CTileDef(iTile, true, true, false, 24, 48.0f, false);
                }
                else if (iTile > 19)
                {
                    // Unused
                    m_TileDefs[iTile] = new CTileDef(iTile, false, false, false, 24, 48.0f, false);
                }
                else if (iTile == 18)
                {
                    // Invisible block
                    m_TileDefs[iTile] = new CTileDef(iTile, true, false, false, 24, 48.0f, true);
                }
                else if (iTile == 4)
                {
                    // Balloons - rise
                    m_TileDefs[iTile] = new CTileDef(iTile, false, true, true, 24, 48.0f, false);
                }
                else if (iTile >= 12 && iTile < 18)
                {
                    // Ducks
                    m_TileDefs[iTile] = new CTileDef(iTile, true, true, true, 10.5f, 21.0f, true);
                }
                else
                {
                    // Normal tiles
                    m_TileDefs[iTile] = new CTileDef(iTile, true, true, false, 24, 48.0f, false);
                }
            }
        }

        public int GetTile(int iTX, int iTY)
        {
            // Coordinates off the map read as tile 0, the same value as an empty tile, so callers
            // can probe past the edges.
            if (iTX < 0 || iTY < 0)
            {
                return 0;
            }
            if (iTX >= m_iWidth || iTY >= m_iHeight)
            {
                return 0;
            }

            return m_MapData[iTY * m_iWidth + iTX];
        }

        public void SetTile(int iTX, int iTY, int iTile, bool bMarkMeshAsDirty = true)
        {
            if (iTX < 0 || iTY < 0)
            {
                return;
            }
            if (iTX >= m_iWidth || iTY >= m_iHeight)
            {
                return;
            }

            // The byte cast keeps only the low 8 bits, so 300 is stored as 44.
            m_MapData[iTY * m_iWidth + iTX] = (byte)iTile;
            if (bMarkMeshAsDirty)
            {
                // Only the chunk holding the tile is flagged: tile (17, 5) flags chunk (2, 0).
                int iChunkX = iTX / ChunkWidth;
                int iChunkY = iTY / ChunkHeight;

                MarkChunkAsDirty(iChunkX, iChunkY);
            }
        }

        void MarkChunkAsDirty(int iChunkX, int iChunkY)
        {
            // Clamp to chunk range
            if (iChunkX < 0 || iChunkY < 0)
            {
                return;
            }
            if (iChunkX >= m_iWidthInChunks || iChunkY > m_iHeightInChunks)
            {
                return;
            }

            // Mark chunk as needing an update
            int iChunkIdx = iChunkX + iChunkY * m_iWidthInChunks;
            if (m_aChunks[iChunkIdx] != null)
            {
                m_aChunks[iChunkIdx].MarkAsDirty(true);
            }
        }

        public void GetTileCoords(ref int iTX, ref int iTY, SVector2D vPos)
        {
            // The position is truncated to int before dividing, so any x between -64 and 64 gives
            // column 0; x 130 gives column 2.
            iTX = (int)vPos.fX / 64;
            iTY = (int)vPos.fY / 48;
        }

        public SVector2D GetTileTopLeftPos(int iTX, int iTY)
        {
            SVector2D vPos;
            // The reverse of GetTileCoords for tile corners: tile (2, 3) starts at (128, 144).
            vPos.fX = 64.0f * iTX;
            vPos.fY = 48.0f * iTY;
            return vPos;
        }

        public CTileDef GetTileDef(int iTileIdx)
        {
            // There is no range check, so the index must be 0 to 23.
            return m_TileDefs[iTileIdx];
        }

        public SVector2D GetMinExtents() { return m_vExtentsMin; }
        public SVector2D GetMaxExtents() { return m_vExtentsMax; }

        public int GetTileWidth() { return 64; }
        public int GetTileHeight() { return 48; }
        public int GetMapWidth() { return m_iWidth; }
        public int GetMapHeight() { return m_iHeight; }

        /// <summary>
        /// Scratch arrays shared by every chunk; they only hold the geometry of the chunk most
        /// recently rebuilt.
        /// </summary>
        public UInt16[] GetIndexData() { return m_TempIndices; }
        public SVertex[] GetVertexData() { return m_TempVertices; }

        public CMaterial GetAlphaMtl() { return m_MtlAlphaTiles; }
    };
}
