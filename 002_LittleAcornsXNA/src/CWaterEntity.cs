/*
 * Draws a rectangular body of water in the level and answers whether a point lies inside any
 * water. At construction each instance registers itself in a static table and sizes a column grid
 * from its scale. Init bakes three horizontal bands of vertex pairs, and Render redraws the
 * on-screen columns each frame as triangle strips with sine ripples and scrolling texture. Two
 * blended surface bands and one opaque body band share one vertex array and one ripple array.
 * Update keeps the bounds used for culling and for PointInWater in step with the moving entity,
 * and Reset must run before a new set is built, since the table only grows.
 */
using Microsoft.Xna.Framework;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public class CWaterEntity : CPathedEntity
    {
        public const int MAX_WATER_ENTITIES = 32;
        /// <summary>
        /// Shared table of water entities that PointInWater scans. At most MAX_WATER_ENTITIES can
        /// be constructed between calls to Reset.
        /// </summary>
        protected static CWaterEntity[] s_apWaterEntities = new CWaterEntity[MAX_WATER_ENTITIES];

        protected float m_fWidth;
        protected float m_fHeight;
        protected float m_fStepSize;

        protected int m_iColumns;
        protected int m_iNumVerts;
        protected SVertex[] m_pSrcVerts;
        protected float[] m_pfRipples;
        protected int[] m_piRippleRemap;
        protected float m_fTimer;

        protected CMaterial m_OpaqueMtl;
        protected CMaterial m_AlphaMtl;

        protected SVector2D m_vMin;
        protected SVector2D m_vMax;

        static protected int s_iNumWaterEntities;
        protected SVector2D m_vInitialPos;

        public SVector2D GetMin() { return m_vMin; }
        public SVector2D GetMax() { return m_vMax; }

        public CWaterEntity(CEntityManager mgr, CEntityInstanceData inst)
            : base(mgr, inst)
        {
            s_apWaterEntities[s_iNumWaterEntities++] = this;

            // Size comes from the instance scale applied to a 128-pixel unit.
            m_fWidth = inst.GetXForm().m_fXScale * 128.0f;
            m_fHeight = inst.GetXForm().m_fYScale * 128.0f;
            m_vMin = m_vPos;
            m_vMax = m_vMin + new SVector2D(m_fWidth, m_fHeight);
            m_fStepSize = 24.0f;
            // Columns are whole 24-pixel steps rounded down, and the step is then stretched so the
            // columns fill the width exactly. For example, a 300-wide body gives 12 columns of 25.
            m_iColumns = (int)((m_fWidth / m_fStepSize));//no +1
            m_fStepSize = m_fWidth / (float)m_iColumns;

            // Each of three bands holds a top and a bottom vertex for each of the columns+1 edges.
            // Ripples are stored per edge.
            m_iNumVerts = (m_iColumns + 1) * 2 * 3;
            m_pSrcVerts = new SVertex[m_iNumVerts];
            m_pfRipples = new float[m_iColumns + 1];
            m_piRippleRemap = new int[m_iNumVerts];

            m_AlphaMtl = new CMaterial();
            m_AlphaMtl.m_bUWrap = true;
            m_AlphaMtl.m_bVWrap = false;
            m_AlphaMtl.m_eBlendMode = EBlendMode.Standard;
            // Both materials share the water texture with U wrapping. The copy is made opaque with
            // the default shader for the body band.
            m_AlphaMtl.m_Texture = m_Manager.GetEntityMaterial(EEntityTexture.Water).m_Texture;
            m_OpaqueMtl = m_AlphaMtl.Clone();
            m_OpaqueMtl.m_eBlendMode = EBlendMode.Off;
            m_OpaqueMtl.m_eShader = EShader.EShader_Default;

            m_vInitialPos = m_vPos;

            m_fTimer = 0.0f;
        }

        public override void Init()
        {
            // The surface line sits 5 below the entity position.
            float fHeight = m_vPos.fY + 5.0f;
            int iIndex = 0;
            float xTexCoord = 0.0f;
            float fVStep = m_fStepSize / 128.0f;

            float xTexCoordV;
            float xTexCoordV2 = 0.0f;
            float xTopHeight;
            float xBottomHeight = 0.0f;

            // Band 0 is a tinted blended strip from 8 above the surface down 64, using V 0 to 0.5.
            // Band 1 is a blended strip from the surface down 48, using V 0 to 0.375. Band 2 is
            // the opaque body: it starts at band 1's bottom and V and runs to the full height,
            // which is why it reads the previous band's values.
            for (int i = 0; i < 3; i++)
            {
                float fThisX = m_vPos.fX;
                uint uSpriteColour = uint.MaxValue;
                if (i == 0)
                {
                    xTexCoordV = 0.0f;
                    xTexCoordV2 = 0.5f;
                    xTopHeight = fHeight - 8.0f;
                    xBottomHeight = fHeight - 8.0f + 64.0f;
                    uSpriteColour = 0xFFDDDDDD;
                }
                else if (i == 1)
                {
                    xTexCoordV = 0.0f;
                    xTexCoordV2 = 0.375f;
                    xTopHeight = fHeight;
                    xBottomHeight = fHeight + 48.0f;
                }
                else
                {
                    xTexCoordV = xTexCoordV2;
                    xTexCoordV2 = m_fHeight / 128.0f;
                    xTopHeight = xBottomHeight;
                    xBottomHeight = fHeight + m_fHeight;
                }
                // For each edge a top vertex then a bottom vertex is written, the order a triangle
                // strip needs. m_piRippleRemap records the edge so Render can look up that edge's
                // ripple.
                for (int j = 0; j <= m_iColumns; j++)
                {
                    // X dimension
                    m_pSrcVerts[iIndex].position.X = fThisX;
                    m_pSrcVerts[iIndex].position.Y = xTopHeight;
                    m_pSrcVerts[iIndex].position.Z = 0.0f;
                    m_pSrcVerts[iIndex].tex.X = xTexCoord;
                    m_pSrcVerts[iIndex].tex.Y = xTexCoordV;
                    m_pSrcVerts[iIndex].color = uSpriteColour;
                    m_piRippleRemap[iIndex] = j;
                    iIndex++;

                    m_pSrcVerts[iIndex].position.X = fThisX;
                    m_pSrcVerts[iIndex].position.Y = xBottomHeight;
                    m_pSrcVerts[iIndex].position.Z = 0.0f;
                    m_pSrcVerts[iIndex].tex.X = xTexCoord;
                    m_pSrcVerts[iIndex].tex.Y = xTexCoordV2;
                    m_pSrcVerts[iIndex].color = uSpriteColour;
                    m_piRippleRemap[iIndex] = j;
                    iIndex++;

                    // step down a column
                    xTexCoord += fVStep;
                    // U advances by step/128 per edge, one texture repeat per 128 pixels, and is
                    // not reset between bands.
                    fThisX += m_fStepSize;
                }
            }
            // The bottom bound becomes the bottom of the body band. Update does not change it
            // afterwards.
            m_vMax.fY = xBottomHeight;

            base.Init(false);
        }

        public override bool Update(float fTimeStep)
        {
            base.Update(fTimeStep);

            // The bounds follow the entity in X, start 24 below it in Y, and span the fitted
            // columns.
            m_vMin.fX = m_vPos.fX;
            m_vMin.fY = m_vPos.fY + 24.0f;
            m_vMax.fX = m_vPos.fX + (m_fStepSize * m_iColumns);
            m_fTimer += fTimeStep;

            return true;
        }

        /// <summary>
        /// Draws only the columns the screen covers, each band as one strip with two extra
        /// vertices. The ripple values filled here are read by all three bands.
        /// </summary>
        public override void Render()
        {
            CRenderBuffer pSceneBuffer = m_Manager.GetSceneRenderBuffer(0);

            // v[0] is top-left, v[1] is bottom-left...
            int iVertsPerRow = (m_iColumns + 1) * 2;

            // find number of segments to render
            float fDepth = 3.0f;

            // The segment range starts as all columns and is narrowed below to those on screen.
            int iMinSeg = 0;
            int iMaxSeg = iMinSeg + m_iColumns;

            SVector2D vScreenMin = CRender.GetTwoDeeMin();
            SVector2D vScreenMax = CRender.GetTwoDeeMax();
            // Culling allows an extra 48 above the top bound, because the surface bands are drawn
            // above m_vMin.
            bool bVisible = (m_vMin.fX < vScreenMax.fX) &&
                        (m_vMax.fX > vScreenMin.fX) &&
                        (m_vMin.fY - 48.0f < vScreenMax.fY) &&
                        (m_vMax.fY > vScreenMin.fY);

            // For example, with 25-pixel steps, a left bound at 100 and the screen starting at
            // 360, the first drawn segment is 10.
            float fLocalMinX = vScreenMin.fX - m_vMin.fX;
            if(fLocalMinX > 0.0f)
            {
                iMinSeg = (int)(fLocalMinX / m_fStepSize);
                iMinSeg = CMath.Clamp(iMinSeg, 0, m_iColumns );
            }
            float fLocalMaxX = vScreenMax.fX - m_vMin.fX;
            if(fLocalMaxX < (m_fStepSize * m_iColumns))
            {
                iMaxSeg = (int)(fLocalMaxX / m_fStepSize);
                // One segment is added past the last covered one, so the partly visible column at
                // the right edge is still drawn.
                iMaxSeg = CMath.Clamp(iMaxSeg + 1, iMinSeg, m_iColumns);
            }

            int iNumSegs = (iMaxSeg - iMinSeg);
            int iStride = (iNumSegs + 1) * 2;
            // Vertices were baked at the Init position, so the vertical displacement since
            // construction is added at draw time.
            float fDiffY = m_vPos.fY - m_vInitialPos.fY;

            if (bVisible && iNumSegs > 0)
            {
                // ripples
                float fShift = -m_fTimer * (1.5f) * 195.0f;
                float fShiftScale = 0.015f;
                // Ripple height is a 6-pixel sine with a wavelength of about 419 pixels (2π/0.015)
                // that moves at 292.5 pixels per time unit. Each pass also fills the mirrored
                // edge, columns minus i, because band 0 reads its ripples mirrored.
                for (int i = iMinSeg; i <= (iMinSeg + iNumSegs); i++)
                {
                    float fValue = m_fStepSize * i;
                    m_pfRipples[i] = CMath.Sin((fValue + fShift) * fShiftScale) * 6.0f;
                    int iOpp = m_iColumns - i;
                    fValue = m_fStepSize * iOpp;
                    m_pfRipples[iOpp] = CMath.Sin((fValue + fShift) * fShiftScale) * 6.0f;
                }

                // blended layer 1
                float fTrans1 = CMath.FMod(m_fTimer * 80.0f / 128.0f, 1.0f);
                // Texture offsets wrap to 0..1. Band 0 scrolls 80 pixels per time unit one way,
                // and band 1 scrolls 60 the other way.
                float fTrans2 = CMath.FMod(m_fTimer * 60.0f / 128.0f, 1.0f);
                int iBaseIndex = iMinSeg * 2;
                int iIndex = iBaseIndex;
                // Each strip reserves two extra slots, a repeated first and last vertex, which
                // make degenerate triangles so consecutive strips can share the buffer. A return
                // of -1 skips the band. Band 0 is drawn at depth 13, the other two at depth 3.
                int iVert = pSceneBuffer.BeginBatch(m_AlphaMtl, EPrimitiveType.TriStrip, fDepth + 10, iStride + 2);
                if (iVert != -1)
                {
                    //extra somehow
                    pSceneBuffer.SetVertex(ref m_pSrcVerts[iIndex]);

                    for (int i = 0; i < iStride; i++)
                    {
                        SVertex v = m_pSrcVerts[iIndex++];
                        // Band 0 takes its ripple from the mirrored edge, so its waves run
                        // opposite to band 1's.
                        v.position.Y += m_pfRipples[m_iColumns - m_piRippleRemap[i + iBaseIndex]] + fDiffY;
                        v.tex.X += fTrans1;
                        pSceneBuffer.SetVertex(ref v);
                    }
                    //extra somehow
                    pSceneBuffer.SetVertex(ref m_pSrcVerts[iIndex - 1]);

                    pSceneBuffer.EndBatch();
                }
                //blended layer 2
                iBaseIndex = iVertsPerRow + iMinSeg * 2;
                iIndex = iBaseIndex;
                iVert = pSceneBuffer.BeginBatch(m_AlphaMtl, EPrimitiveType.TriStrip, fDepth, iStride + 2);
                if (iVert != -1)
                {
                    pSceneBuffer.SetVertex(ref m_pSrcVerts[iIndex]);
                    for (int i = 0; i < iStride; i++)
                    {
                        SVertex v = m_pSrcVerts[iIndex++];
                        v.position.Y += m_pfRipples[m_piRippleRemap[i + iBaseIndex]] + fDiffY;
                        v.tex.X -= fTrans2;
                        pSceneBuffer.SetVertex(ref v);
                    }
                    //extra somehow
                    pSceneBuffer.SetVertex(ref m_pSrcVerts[iIndex - 1]);

                    pSceneBuffer.EndBatch();
                }
                // base layer
                iBaseIndex = iVertsPerRow * 2 + iMinSeg * 2;
                iIndex = iBaseIndex;
                iVert = pSceneBuffer.BeginBatch(m_OpaqueMtl, EPrimitiveType.TriStrip, fDepth, iStride + 2);

                if (iVert != -1)
                {
                    // this vert is used twice: once at start to degen, once at end
                    pSceneBuffer.SetVertex(0, 0, 0, 0, 0, 0);
                    for (int i = 0; i < iStride; i++)
                    {
                        SVertex v = m_pSrcVerts[iIndex++];
                        v.position.Y += m_pfRipples[m_piRippleRemap[i + iBaseIndex]];
                        // Only top vertices follow the vertical displacement. Bottom vertices keep
                        // their baked height plus ripple.
                        if ((i & 1) == 0)
                            v.position.Y += fDiffY;
                        pSceneBuffer.SetVertex(ref v);
                    }
                    SVertex vert0 = pSceneBuffer.GetVertexAtIndex(iVert + 1);
                    pSceneBuffer.SetVertexAtIndex(iVert, vert0.position.X, vert0.position.Y, vert0.position.Z, vert0.tex.X, vert0.tex.Y, vert0.color);
                    //extra somehow
                    pSceneBuffer.SetVertex(ref m_pSrcVerts[iIndex - 1]);

                    pSceneBuffer.EndBatch();
                }
            }
        }

        /// <summary>
        /// Forgets all registered entities by zeroing the count. Old references stay in the array
        /// but are no longer checked.
        /// </summary>
        static public void Reset()
        {
            s_iNumWaterEntities = 0;
        }
        /// <summary>
        /// Returns true when the point is strictly inside any registered body: X between the
        /// bounds, and Y more than 20 below the top bound and above the bottom. After Update the
        /// top bound is 24 below the entity, so a point must be more than 44 below the entity
        /// position.
        /// </summary>
        static public bool PointInWater(SVector2D vPos)
        {
            for (int i = 0; i < s_iNumWaterEntities; i++)
            {
                SVector2D vMin = s_apWaterEntities[i].GetMin();
                SVector2D vMax = s_apWaterEntities[i].GetMax();

                bool bOutsideVertically = vPos.fY <= (vMin.fY + 20.0f) || vPos.fY >= vMax.fY;
                if (!bOutsideVertically)
                {
                    bool bInsideHorizontally = ((vPos.fX > vMin.fX) && (vPos.fX < vMax.fX));
                    if (bInsideHorizontally)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
