using System.Linq;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public class CEntity
    {
        protected EEntityTypeID m_eEntityType;
        protected CEntityInstanceData m_InstanceData;
        public CEntityManager m_Manager;

        /// <summary>
        /// Set by the manager. The entity registers itself in the constructor.
        /// </summary>
        public CEntity m_Prev, m_Next;      // for linked list in manager
        public CEntity m_LinkTarget;        // single entity which this entity is connected to via a link as specified by one of the 3 link points
        protected SVector2D m_vPos;
        /// <summary>
        /// This stays 0 unless a subclass sets it.
        /// </summary>
        protected float m_fVisCheckRadius;
        protected bool m_bVisCheck;            // set this to false if you dont want this entity to be culled outside the screen
        protected float m_fDeSync;      // random number from 0 to 3 used to offset animations and make them look independent
        protected bool m_bIsEnemy;
        protected CCollisionRect m_Bounds;   // both in object space
        public CEnemy m_Enemy;          // if this entity is an enemy, this is its logic object

        public virtual void Init() { }      // over-ride this to do any setup that needs to happen after the entity instance data has been loaded and placed in the world
        public virtual void PreUpdate(float fTimeStep) { }// called on all entities before any update
        public virtual bool Update(float fTimeStep) { return true; } // over-ride to add any update logic to this entity
        public virtual void Render() { }    // over-ride to add any rendering for this entity
        public virtual void RenderLate() { }    // For things like the outline static or death numbers
        public virtual void AdjustAttachedPickup(ref SVector2D rvPos, ref float rfRot) { } // this is called directly before the attached acorn gets rendered, if this attached acorn is a pet, it can adjust its pos and rotation - careful, its shared!

        public CEntity(CEntityManager mgr, CEntityInstanceData inst)
        {
            m_fVisCheckRadius = 0;
            m_Manager = mgr;
            m_bIsEnemy = false;
            // Each entity gets an offset of up to 3 seconds so that identical entities don't
            // animate in lockstep.
            m_fDeSync = CMath.RandomFloat() * 3;
            m_Bounds = new CCollisionRect();
            // Entities created without instance data keep the default position, and GetUID returns
            // -1.
            if (inst != null)
            {
                m_InstanceData = inst;
                m_vPos = m_InstanceData.GetPos();
            }
            // This must come last, because the manager receives a fully set-up entity.
            m_Manager.AddEntity(this);
        }


        public virtual void DebugRender()
        {
            uint uiColour = 0xffb0b000;
            CRenderBuffer b = m_Manager.GetSceneRenderBuffer(1);
            b.DrawAABB(m_vPos + new SVector2D(m_Bounds.fX0, m_Bounds.fY0), m_vPos + new SVector2D(m_Bounds.fX1, m_Bounds.fY1), uiColour);
        }

        // collision response dependent on type of both entities
        public bool CollisionTest(CEntity ent)
        {
            SVector2D vPos = ent.GetPosition();
            CCollisionRect r = ent.GetCollisionBounds();

            if (m_vPos.fX + m_Bounds.fX1 < vPos.fX + r.fX0)
                return false;
            if (m_vPos.fX + m_Bounds.fX0 > vPos.fX + r.fX1)
                return false;
            if (m_vPos.fY + m_Bounds.fY1 < vPos.fY + r.fY0)
                return false;
            if (m_vPos.fY + m_Bounds.fY0 > vPos.fY + r.fY1)
                return false;
            return true;
        }

        protected float GetAbsoluteTime()
        {
            return m_Manager.GetAbsoluteTime() + m_fDeSync;
        }

        public virtual int GetUpdatePriority()
        {
            return 100;
        }

        /// <summary>
        /// Needs every entity to be registered first, so run it after all entities are loaded. A
        /// UID of zero or less clears the link, and a UID that can't be found leaves the target as
        /// the lookup's result.
        /// </summary>
        public void ResolveLinks()
        {
            if (m_InstanceData != null)
            {
                int iLinkUID = m_InstanceData.GetLinkUID(); // this is the number entered in the xml to identify the entity that this entity is linked to
                if (iLinkUID > 0)
                {
                    m_LinkTarget = m_Manager.FindEntityByUID(iLinkUID);
                }
                else
                {
                    m_LinkTarget = null;
                }
            }
        }

        /// <summary>
        /// All arguments are positive distances from the position. The left and up values are
        /// stored negated, so fX0 and fY0 hold the minimum offsets.
        /// </summary>
        protected void SetCollisionBounds(float fLeft, float fRight, float fUp, float fDown)
        {
            m_Bounds.fX0 = -fLeft;
            m_Bounds.fX1 = fRight;
            m_Bounds.fY0 = -fUp;
            m_Bounds.fY1 = fDown;
        }

        // Getters & Setters
        public SVector2D GetPosition() { return m_vPos; }
        public void SetPosition(SVector2D vPos) { m_vPos = vPos; }
        public virtual bool IsEnemy() { return m_bIsEnemy; }
        public CEntityManager GetManager() { return m_Manager; }
        public void SetTypeID(EEntityTypeID eType) { m_eEntityType = eType; }
        public EEntityTypeID GetTypeID() { return m_eEntityType; }
        public void SetVisCheck(bool bVal) { m_bVisCheck = bVal; }
        public bool GetVisCheck() { return m_bVisCheck; }
        public float GetVisCheckRadius() { return m_fVisCheckRadius; }
        public CCollisionRect GetCollisionBounds() { return m_Bounds; }
        public CEntityInstanceData GetInstanceData() { return m_InstanceData; }
        public CEntity GetLinkTarget() { return m_LinkTarget; }
        public void SetEnemy(bool bEnemy) { m_bIsEnemy = bEnemy; }
        public int GetUID() { if (m_InstanceData != null) return m_InstanceData.GetUID(); return -1; }
    }
}
