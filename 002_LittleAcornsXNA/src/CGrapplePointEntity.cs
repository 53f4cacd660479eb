/*
 * Grapple points register themselves in a static table of up to 24 entries, so they can be found
 * through GetCount and Get, and Reset empties the table by zeroing the count. Each point either
 * rides a linked entity at a fixed offset or, when unlinked or linked to a Marker, moves through
 * the pathed-entity base class. SetActive turns on a spinning glow that fades in and out over
 * 0.125 s. Init skips building a path mesh when another registered point has an equal path.
 */
using System.Linq;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public class CGrapplePointEntity : CPathedEntity
    {
        // Static members
        protected static int                     s_iNumGrapplePoints = 0;
        protected const int                      MaxGrapplePoints = 24;
        /// <summary>
        /// Fixed-size table; points constructed after it is full are left out and cannot be reached
        /// through Get.
        /// </summary>
        protected static CGrapplePointEntity[]   s_aGrapplePoints = new CGrapplePointEntity[MaxGrapplePoints];

        // Members
        private CSpriteSheet            m_Sprites;
        private bool                    m_bActive;
        private float                   m_fActiveAmount;
        private SVector2D               m_vOrigin;
        private SVector2D               m_vLinkOffset;
        private bool                    m_bPathed;                                // True if this grapple point shares a path with its linked entity

        // Static funcs
        public static int GetCount() { return s_iNumGrapplePoints; }
        public static CGrapplePointEntity Get(int iIdx) { return s_aGrapplePoints[iIdx]; }

        //***************************************************************************************
        public CGrapplePointEntity(CEntityManager mgr, CEntityInstanceData inst) : base(mgr, inst)
        {
            m_Sprites = new CSpriteSheet();
            m_Sprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.Grapplepoint), (int)EEntitySprites.NumGrapplePoints, 64, 64);

            if (s_iNumGrapplePoints < MaxGrapplePoints)
            {
                s_aGrapplePoints[s_iNumGrapplePoints++] = this;
            }

            m_bActive = false;
            m_fActiveAmount = 0.0f;
            m_bPathed = false;
        }

        //***************************************************************************************
        public static void Reset()
        {
            // Only the count is cleared; old references stay in the array until new constructions
            // overwrite them.
            s_iNumGrapplePoints = 0;
        }

        //***************************************************************************************
        public override void Init()
        {
            // The origin and previous position both start at the current spot, so the first update
            // shows no movement.
            m_vOrigin = m_vPrevPos = m_vPos;
            
            if(m_LinkTarget != null)
            {
                m_vLinkOffset = m_vOrigin - m_LinkTarget.GetPosition();                
                // A Marker link makes the point move along the shared path through the base class
                // instead of keeping a fixed offset.
                m_bPathed = (m_LinkTarget.GetTypeID() == EEntityTypeID.Marker);
            }

            Init(false);

            bool bFreeMesh = false;

            // Scans the registered points; a single equal path elsewhere is enough to skip
            // building a mesh here.
            for (int i = 0; i < s_iNumGrapplePoints; i++)
            {
                CPathedEntity pOtherGrapple = s_aGrapplePoints[i];
                
                if (pOtherGrapple != this && pOtherGrapple.PathsEqual(this))
                {
                    bFreeMesh = true;
                }
            }

            if (!bFreeMesh)
            {
                InitPathMesh(new SVector2D(0.0f, 0.0f), 40.0f);
            }
        }

        //***************************************************************************************
        public void SetActive(bool bActive)
        {
            m_bActive = bActive;
        }

        //***************************************************************************************
        public override bool Update(float fTimeStep)
        {
            if (m_LinkTarget != null && !m_bPathed)
            {
                m_vPrevPos = m_vPos;
                // Target position plus the offset recorded in Init; for example, a point 32 to the
                // right of its target stays 32 to the right as the target moves.
                m_vOrigin = m_LinkTarget.GetPosition() + m_vLinkOffset;
                m_vPos.fX = m_vOrigin.fX;
                m_vPos.fY = m_vOrigin.fY;
            }
            else
            {
                base.Update(fTimeStep);
            }

            if (m_bActive)
            {
                // At 8 per second the glow goes fully on or off in 0.125 s, clamped to 0..1.
                m_fActiveAmount = CMath.Min(1.0f, m_fActiveAmount + fTimeStep * 8.0f);
            }
            else
            {
                m_fActiveAmount = CMath.Max(0.0f, m_fActiveAmount - fTimeStep * 8.0f);
            }
                
            return true;
        }

        //***************************************************************************************
        public override void Render()
        {
            CRenderBuffer prb =  m_Manager.GetSceneRenderBuffer(1);

            CXForm2D xfBase = CXForm2D.GetTempInstance();

            float fScale = 1.0f;
            uint uCol = uint.MaxValue;
            bool bLinked = m_LinkTarget != null;
            // Linked points sort at 6.5, behind unlinked points at -1 (lower depths draw in front).
            float fSort = bLinked ? 6.5f : EntityDepth.GrapplePoint;

            xfBase.Set(0.0f, fScale, fScale, m_vPos.fX, m_vPos.fY);
            prb.DrawSprite(xfBase, m_Sprites, (int)EEntitySprites.GrappleHole, uCol, fSort);
                            
            if (m_fActiveAmount > 0.0f)
            {
                const float fMaxActiveAmount = 0.7f;

                // The glow starts large and shrinks into place: an amount of 0.5 gives scale 1.35,
                // and 1 gives 1.0.
                fScale += (1.0f - m_fActiveAmount) * fMaxActiveAmount;

                uCol = CRender.RGBA(m_fActiveAmount, m_fActiveAmount, m_fActiveAmount, m_fActiveAmount);
                // The spin angle comes from the manager's absolute time, so every glow rotates in
                // step.
                float fAngle = m_Manager.GetAbsoluteTime() * 60.0f;

                xfBase.Set(fAngle, fScale, fScale, m_vPos.fX, m_vPos.fY);
                prb.DrawSprite(xfBase, m_Sprites, (int)EEntitySprites.GrappleGlow, uCol, fSort);
            }

            RenderPathMesh();
        }
    }
}
