/*
 * Drifts a fixed pool of falling, spinning sprite particles inside a box that wraps around a
 * centre point, giving one of several seasonal weather looks. Init picks a particle count and
 * per-particle motion ranges by style. Update advances the particles and wraps them back into the
 * box around the current origin. Render either batches rotated quads into the world render buffer
 * or, after SetFor2D, maps positions into screen space and draws each sprite on its own. Init
 * overwrites depth and half extents, so SetFor2D's values survive only if it runs after Init,
 * while particle scale picks up the inverse 2D scale only if SetFor2D ran before Init.
 */
using System;

using TwoDeeXNA;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace LittleAcornsXNA
{
    /// <summary>
    /// Positions and velocities are in world units per second. fCircle is a phase in radians that
    /// drives an elliptical sway with radii fCircleXO and fCircleYO. uCol holds red in the low byte
    /// up to alpha in the high byte, as Render unpacks it.
    /// </summary>
    public class CSeasonalFXParticle
    {
        public SVector2D vPos;
        public SVector2D vVel;
        public float fScale;
        public float fRot;
        public float fRotVel;
        public float fCircle;
        public float fCircleVel;
        public float fCircleXO;
        public float fCircleYO;
        public int iSprite;
        public UInt32 uCol;
    };

    public class CSeasonalFX
    {
        private CRenderBuffer m_RB;
        private CMaterial m_Material;
        private CSpriteSheet m_Sprites;

        /// <summary>
        /// Sized once by Init; the same entries are moved and drawn every frame with no
        /// reallocation.
        /// </summary>
        private CSeasonalFXParticle[] m_aParticles;
        private int m_iNumParticles;
        private float m_fHalfWidth;
        private float m_fHalfHeight;
        private float m_fDepth;

        /// <summary>
        /// Centre of the wrap box: it follows the camera on each Update in world mode and is fixed
        /// by SetFor2D otherwise.
        /// </summary>
        private SVector2D m_vOrigin;

        // Stuff for 2D mode
        private SVector2D m_v2DOrigin;
        /// <summary>
        /// m_b2D selects the screen-space path in Update and Render; m_fInv2DScale turns world
        /// offsets into screen offsets.
        /// </summary>
        private bool m_b2D;
        private float m_f2DScale;
        private float m_fInv2DScale;

        public CSeasonalFX()
        {
            m_RB = null;
            m_Material = null;
            m_aParticles = null;

            m_b2D = false;
            // Starts at 1 so the scale multiply in Init changes nothing unless SetFor2D ran first.
            m_fInv2DScale = 1.0f;
            m_vOrigin = new SVector2D();
            m_v2DOrigin = new SVector2D();
        }

        /// <summary>
        /// Style 4 allocates an empty pool, so Update and Render loop zero times. A style outside
        /// 0..4 keeps the previous count (0 on a fresh object) and sets no motion, leaving zero
        /// velocity and scale.
        /// </summary>
        public void Init(CRenderBuffer RB, int iStyle, SVector2D vCtrPos)
        {
            // Set each weather effect style
            if (iStyle == 0)
            {
                m_iNumParticles = 20;
            }
            if (iStyle == 1)
            {
                m_iNumParticles = 35;
            }
            if (iStyle == 2)
            {
                m_iNumParticles = 40;
            }
            if (iStyle == 3)
            {
                m_iNumParticles = 200;
            }
            if (iStyle == 4)
            {
                m_iNumParticles = 0;
            }

            // Construct particle list
            m_aParticles = new CSeasonalFXParticle[m_iNumParticles];
            m_RB = RB;
            m_fDepth = 175;
            m_fHalfWidth = 1000;
            m_fHalfHeight = 800;

            // Construct a box of particles that fits around an arbitrary area and wraps - this might not be
            // flexible enough if we want particles that come in from different directions so might need to revisit this
            SVector2D vOrigin = vCtrPos;
            // The starting box is centred on vCtrPos and measures 2000 by 1600 with the half sizes
            // just set; lerping with a random 0..1 factor spreads positions evenly across it.
            SVector2D vMin = new SVector2D(vOrigin.fX - m_fHalfWidth, vOrigin.fY - m_fHalfHeight);
            SVector2D vMax = new SVector2D(vOrigin.fX + m_fHalfWidth, vOrigin.fY + m_fHalfHeight);

            for (int i = 0; i < m_iNumParticles; ++i)
            {
                m_aParticles[i] = new CSeasonalFXParticle();
                m_aParticles[i].vPos.fX = CMath.Lerp(vMin.fX, vMax.fX, CMath.RandomFloat());
                m_aParticles[i].vPos.fY = CMath.Lerp(vMin.fY, vMax.fY, CMath.RandomFloat());
                m_aParticles[i].fRot = CMath.RandomFloat() * 360.0f;

                // A random phase in 0..2π keeps particles with equal sway speed out of step. The
                // zero sway set here stays for snow, and Render skips the offset when fCircleVel
                // is 0.
                m_aParticles[i].fCircle = CMath.RandomFloat() * 2.0f * CMath.Pi();
                m_aParticles[i].fCircleVel = 0.0f;
                m_aParticles[i].fCircleXO = 0.0f;
                m_aParticles[i].fCircleYO = 0.0f;

                if (iStyle == 0)
                {
                    // Sparky blobby things
                    m_aParticles[i].vVel.fX = 0;
                    m_aParticles[i].vVel.fY = 10.0f + CMath.RandomFloat() * 35;
                    
                    m_aParticles[i].fScale = 1.5f + CMath.RandomFloat() * 1.0f;
                    m_aParticles[i].fRotVel = (CMath.RandomFloat() - 0.5f) * 75.0f;
                    // Masking with 3 gives 0..3; each style adds its own base (0, 4, 8, 12) to
                    // pick its own group of four sheet cells.
                    m_aParticles[i].iSprite = CMath.RandomInt() & 3;
                    m_aParticles[i].uCol = 0xD0D0D0D0;

                    m_aParticles[i].fCircleVel = 0.2f + CMath.RandomFloat() * 1.0f;
                    m_aParticles[i].fCircleXO = 32.0f;
                    m_aParticles[i].fCircleYO = 32.0f;
                }
                if (iStyle == 1)
                {
                    // Flowers
                    m_aParticles[i].vVel.fX = 0;
                    m_aParticles[i].vVel.fY = 20.0f + CMath.RandomFloat() * 40;
                    
                    m_aParticles[i].fScale = 0.65f + CMath.RandomFloat() * 1.0f;
                    m_aParticles[i].fRotVel = (CMath.RandomFloat() - 0.5f) * 90.0f;
                    m_aParticles[i].iSprite = 4 + (CMath.RandomInt() & 3);
                    m_aParticles[i].uCol = 0xB0B0B0B0;

                    m_aParticles[i].fCircleVel = 1.0f + 2.0f * CMath.RandomFloat();
                    m_aParticles[i].fCircleXO = 8.0f + 16.0f * CMath.RandomFloat();
                    m_aParticles[i].fCircleYO = 8.0f;
                }
                if (iStyle == 2)
                {
                    // Leaves
                    m_aParticles[i].vVel.fX = 0;
                    m_aParticles[i].vVel.fY = 45.0f + CMath.RandomFloat() * 50;
                    
                    m_aParticles[i].fScale = 1.2f + CMath.RandomFloat() * 0.5f;
                    m_aParticles[i].fRotVel = (CMath.RandomFloat() - 0.5f) * 270.0f;
                    m_aParticles[i].iSprite = 8 + (CMath.RandomInt() & 3);
                    m_aParticles[i].uCol = 0x60606060;

                    m_aParticles[i].fCircleVel = 2.0f + CMath.RandomFloat() * 1.0f;
                    m_aParticles[i].fCircleXO = 16.0f + 32.0f * CMath.RandomFloat();
                    // The vertical sway is a quarter of the horizontal one, e.g. XO 40 gives YO
                    // 10, a flat ellipse.
                    m_aParticles[i].fCircleYO = m_aParticles[i].fCircleXO * 0.25f;
                }
                if (iStyle == 3)
                {
                    // Snow
                    m_aParticles[i].vVel.fX = 0;
                    m_aParticles[i].vVel.fY = 75.0f + CMath.RandomFloat() * 125;
                    
                    m_aParticles[i].fScale = 0.75f + CMath.RandomFloat() * 0.5f;
                    m_aParticles[i].fRotVel = (CMath.RandomFloat() - 0.5f) * 180.0f;
                    m_aParticles[i].iSprite = 12 + (CMath.RandomInt() & 3);
                    m_aParticles[i].uCol = 0x80808080;
                }

                // Account for TD->2D scaling
                m_aParticles[i].fScale = m_aParticles[i].fScale * m_fInv2DScale;
            }

            // Get material
            m_Material = CGame.GetInstance().GetEntityManager().GetEntityMaterial(EEntityTexture.SeasonalParticles);
            
            // Render reads the sheet's cell count per row, cell UV size and corner offsets to
            // build each quad.
            m_Sprites = new CSpriteSheet();
            m_Sprites.Init(m_Material, 16, 32, 32, -1, -1);
        }

        public bool Update(float fTimeStep)
        {
            if (!m_b2D)
            {
                // Re-centring on the camera every step makes particles that fall behind wrap round
                // to the far side, so the field never runs out.
                m_vOrigin = CRender.GetTwoDeeCamCtr();
            }

            // Get bounds in world space
            SVector2D vOrigin = m_vOrigin;
            SVector2D vMin = new SVector2D(vOrigin.fX - m_fHalfWidth, vOrigin.fY - m_fHalfHeight);
            SVector2D vMax = new SVector2D(vOrigin.fX + m_fHalfWidth, vOrigin.fY + m_fHalfHeight);

            // Keep particles in bounds
            for (int i = 0; i < m_iNumParticles; ++i)
            {
                CSeasonalFXParticle pPart = m_aParticles[i];
                pPart.vPos.fX += pPart.vVel.fX * fTimeStep;
                pPart.vPos.fY += pPart.vVel.fY * fTimeStep;
                pPart.fRot += pPart.fRotVel * fTimeStep;
                pPart.fCircle += pPart.fCircleVel * fTimeStep;

                // Wrapping shifts by the full box size instead of clamping, which keeps the
                // spacing between particles. With origin x 0 and half width 1000, x 1050 becomes
                // -950. The while loops also cover jumps of more than one box, such as when the
                // camera moves suddenly.
                while (pPart.vPos.fX > vMax.fX)
                {
                    pPart.vPos.fX -= m_fHalfWidth * 2.0f;
                }
                while (pPart.vPos.fX < vMin.fX)
                {
                    pPart.vPos.fX += m_fHalfWidth * 2.0f;
                }

                while (pPart.vPos.fY > vMax.fY)
                {
                    pPart.vPos.fY -= m_fHalfHeight * 2.0f;
                }
                while (pPart.vPos.fY < vMin.fY)
                {
                    pPart.vPos.fY += m_fHalfHeight * 2.0f;
                }
            }
            
            // Always true in this code.
            return true;
        }

        public void Render(float fAlpha = 0.0f)
        {
            // Account for camera
            CXForm2D pTrans = CXForm2D.GetTempInstance();

            if (!m_b2D)
            {
                // Reserves four vertices per particle for a quad list; -1 means no batch was
                // opened, and nothing is drawn this frame.
                int iStartIdx = m_RB.BeginBatch(m_Sprites.pMtl, EPrimitiveType.QuadList, m_fDepth, m_iNumParticles * 4);

                if (iStartIdx != -1)
                {
                    for (int i = 0; i < m_iNumParticles; ++i)
                    {
                        float fCXO = 0;
                        float fCYO = 0;

                        CSeasonalFXParticle pPart = m_aParticles[i];
                        if (pPart.fCircleVel > 0)
                        {
                            fCXO = pPart.fCircleXO * CMath.Sin(pPart.fCircle);
                            fCYO = pPart.fCircleYO * CMath.Cos(pPart.fCircle);
                        }

                        // pTrans combines rotation, uniform scale and the swayed position; its fZ
                        // is reused for all four corners.
                        pTrans.Set(pPart.fRot, pPart.fScale, pPart.fScale, pPart.vPos.fX + fCXO, pPart.vPos.fY + fCYO, m_fDepth, null);
                        float fZ = pTrans.m_fWorldZ;

                        // Sprite indices run row by row across the sheet. With four cells per row,
                        // sprite 9 is column 1, row 2, so its top-left UV is (fUW, 2·fVH).
                        float fSU = (float)(pPart.iSprite % m_Sprites.iXCount) * m_Sprites.fUW;
                        float fSV = (float)(pPart.iSprite / m_Sprites.iXCount) * m_Sprites.fVH;

                        {
                            float fX = m_Sprites.afX[0];
                            float fY = m_Sprites.afY[0];
                            // Each corner is the sheet's local offset pushed through the 2D affine
                            // world matrix: x' = x·m00 + y·m10 + m20 and y' = x·m01 + y·m11 + m21.
                            // Corners go top-left, top-right, bottom-left, bottom-right, with UVs
                            // to match.
                            m_RB.SetVertex(fX * pTrans.m_mtxWorld.m00 + fY * pTrans.m_mtxWorld.m10 + pTrans.m_mtxWorld.m20, fX * pTrans.m_mtxWorld.m01 + fY * pTrans.m_mtxWorld.m11 + pTrans.m_mtxWorld.m21, fZ, fSU, fSV, pPart.uCol);
                        }

                        {
                            float fX = m_Sprites.afX[1];
                            float fY = m_Sprites.afY[0];
                            m_RB.SetVertex(fX * pTrans.m_mtxWorld.m00 + fY * pTrans.m_mtxWorld.m10 + pTrans.m_mtxWorld.m20, fX * pTrans.m_mtxWorld.m01 + fY * pTrans.m_mtxWorld.m11 + pTrans.m_mtxWorld.m21, fZ, fSU + m_Sprites.fUW, fSV, pPart.uCol);
                        }

                        {
                            float fX = m_Sprites.afX[0];
                            float fY = m_Sprites.afY[1];
                            m_RB.SetVertex(fX * pTrans.m_mtxWorld.m00 + fY * pTrans.m_mtxWorld.m10 + pTrans.m_mtxWorld.m20, fX * pTrans.m_mtxWorld.m01 + fY * pTrans.m_mtxWorld.m11 + pTrans.m_mtxWorld.m21, fZ, fSU, fSV + m_Sprites.fVH, pPart.uCol);
                        }

                        {
                            float fX = m_Sprites.afX[1];
                            float fY = m_Sprites.afY[1];
                            m_RB.SetVertex(fX * pTrans.m_mtxWorld.m00 + fY * pTrans.m_mtxWorld.m10 + pTrans.m_mtxWorld.m20, fX * pTrans.m_mtxWorld.m01 + fY * pTrans.m_mtxWorld.m11 + pTrans.m_mtxWorld.m21, fZ, fSU + m_Sprites.fUW, fSV + m_Sprites.fVH, pPart.uCol);
                        }
                    }

                    m_RB.EndBatch();
                }
            }
            else
            {
                // A different render type for the title screen
                for (int i = 0; i < m_iNumParticles; ++i)
                {
                    float fCXO = 0;
                    float fCYO = 0;

                    CSeasonalFXParticle pPart = m_aParticles[i];
                    if (pPart.fCircleVel > 0)
                    {
                        fCXO = pPart.fCircleXO * CMath.Sin(pPart.fCircle);
                        fCYO = pPart.fCircleYO * CMath.Cos(pPart.fCircle);
                    }

                    UInt32 uCol = pPart.uCol;
                    // Fades by scaling every channel, alpha included, by fAlpha: a channel at 0.8
                    // with fAlpha 0.5 becomes 0.4. With the default argument of 0, every channel
                    // drops to 0.
                    if (fAlpha < 1.0f)
                    {
                        float fCurR = ((float)(pPart.uCol & 0xff)) / 255.0f;
                        float fCurG = ((float)((pPart.uCol >> 8) & 0xff)) / 255.0f;
                        float fCurB = ((float)((pPart.uCol >> 16) & 0xff)) / 255.0f;
                        float fCurA = ((float)(pPart.uCol >> 24)) / 255.0f;

                        uCol = CRender.RGBA(fCurR * fAlpha, fCurG * fAlpha, fCurB * fAlpha, fCurA * fAlpha);
                    }

                    // Adjust origin to 2D space
                    float fRelX = (pPart.vPos.fX + fCXO - m_vOrigin.fX) * m_fInv2DScale + m_v2DOrigin.fX;
                    // Converts the offset from the box centre into screen space: with scale 2, a
                    // particle 100 units right of m_vOrigin lands 50 units right of the 2D centre.
                    float fRelY = (pPart.vPos.fY + fCYO - m_vOrigin.fY) * m_fInv2DScale + m_v2DOrigin.fY;

                    pTrans.Set(pPart.fRot, pPart.fScale, pPart.fScale, fRelX, fRelY, 0.0f, null);
                    m_RB.DrawSprite(pTrans, m_Sprites, pPart.iSprite, uCol, m_fDepth);
                }
            }
        }

        public void SetFor2D(SVector2D vOrigin, float fScale)
        {
            // The origin is multiplied by fScale, like the half extents below, so box and
            // particles share the same scaled units.
            m_vOrigin = new SVector2D(vOrigin.fX * fScale, vOrigin.fY * fScale);
            m_f2DScale = fScale;
            m_b2D = true;
            m_fDepth = 28;
            // Once divided back by fScale, the box is 1.1 times the 2D view on each axis. A view
            // 800 wide at scale 2 gives half width 880, a box 1760 wide that maps to 880 screen
            // units.
            m_fHalfWidth = fScale * 0.55f * (CRender.Get2DRightX() - CRender.Get2DLeftX());
            m_fHalfHeight = fScale * 0.55f * (CRender.Get2DBottomY() - CRender.Get2DTopY());

            m_fInv2DScale = 1.0f / fScale;
            m_v2DOrigin = new SVector2D(CRender.Get2DCentreX(), CRender.Get2DMiddleY());
        }
    };
}
