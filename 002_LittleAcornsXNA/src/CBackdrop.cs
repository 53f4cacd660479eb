using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public class CBackdrop
    {
        // Instance variables
        protected CLevel m_Level;
        private CMaterial m_Material;
        private CSpriteDef xDef = new CSpriteDef();
        private CXForm2D xf = new CXForm2D();

        public CBackdrop(CLevel parent)
        {
            m_Level = parent;   // Not refcounted

            // Create shared material
            m_Material = new CMaterial();
            m_Material.m_bUWrap = true;
            m_Material.m_bVWrap = false;
            m_Material.m_eBlendMode = EBlendMode.Standard;
            m_Material.m_eShader = EShader.EShader_Default;
            m_Material.m_eStencilMode = EStencilMode.Test;

            // Done
        } // CBackdrop

        public void Dispose()
        {
            // We don't own the level
            m_Level = null;
        } // Dispose

        public void Render()
        {
            // Get scene-buffer drawing context
            CRenderBuffer xBuf = m_Level.GetGame().GetEntityManager().GetSceneRenderBuffer(0);

            // Cache map dimensions in pixels
            float fMapW = m_Level.GetTileMap().GetMapWidth() * 64;
            float fMapH = m_Level.GetTileMap().GetMapHeight() * 48;

            // Cache camera coordinates
            float fCamYNorm = 400.0f;
            float fCamYMin = fCamYNorm;
            float fCamYMax = fMapH - fCamYNorm;
            SVector2D v2dCam = CRender.GetTwoDeeCamCtr();
            // Grant one screen of up and down movement
            float fInc = CMath.Max(1600.0f, fCamYMax - fCamYMin);
            fCamYMin = fCamYMax - fInc;

            // Derive UV control values from camera position
            float fHI = 0.5f / fInc;
            // V0 is 0 at the lowest camera point and 0.5 at the top of the range; U0 scrolls at
            // that same rate with camera X.
            float V0 = (fCamYMax - v2dCam.fY) * fHI;
            float U0 = fHI * v2dCam.fX;

            // Mirror V about the bias
            V0 = 0.8f - V0;

            // From here on these hold the screen size in pixels, no longer the map size.
            fMapW = 1280.0f;
            fMapH = 720.0f;
            float fUVScale = (1.0f / 1600.0f);
            float fDepth = 4.5f;
            float fZZ = 600.0f;

            // Begin a tri-strip
            m_Material.m_Texture = m_Level.GetGame().GetUI().GetCurrentBGTexture();
            int iSlot = xBuf.BeginBatch(m_Material, EPrimitiveType.TriStrip, fZZ, 4);
            if (-1 != iSlot)
            {
                // Full opacity
                uint uColor = 0xffffffff;

                // Quad verts (position)
                float fX1 = v2dCam.fX - fMapW * fDepth * 0.5f;
                float fY1 = v2dCam.fY - fMapH * fDepth * 0.5f;
                float fX2 = v2dCam.fX + fMapW * fDepth * 0.5f;
                float fY2 = v2dCam.fY + fMapH* fDepth * 0.5f;

                // Quad verts (uv)
                float tU0 = U0 - fMapW * fUVScale;
                float tV0 = V0 - fMapH * fUVScale;
                float tU1 = U0 + fMapW * fUVScale;
                float tV1 = V0 + fMapH * fUVScale;

                // Fill the buffer - upper-left is win common vertex
                xBuf.SetVertex(fX1, fY1, fZZ, tU0, tV0, uColor);
                xBuf.SetVertex(fX2, fY1, fZZ, tU1, tV0, uColor);
                xBuf.SetVertex(fX1, fY2, fZZ, tU0, tV1, uColor);
                xBuf.SetVertex(fX2, fY2, fZZ, tU1, tV1, uColor);

                // End the batch
                xBuf.EndBatch();

                // Done
            } // if
        } // Render
    } // class CBackdrop
} // namespace
