/*
 * Shared enemy logic kept by entity classes as their m_Enemy. A static factory maps instance type
 * ids to concrete entities and marks them as enemies. Each instance tracks an Active or Dying
 * state, a death arc and spin, a tint and a blinker. A static fixed-size array holds the entities
 * currently Active. Init registers the owner; SetDead, or sinking into water, switches to Dying
 * and unregisters it. The owner calls InternalUpdate every frame and stops when it returns false.
 */
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public class CEnemy
    {
        /// <summary>
        /// Capacity of the static list. Registrations beyond 128 are dropped without notice.
        /// </summary>
        public const int  MAX_ACTIVE_ENEMIES = 128;

        private CEntity m_Entity;
        private EnemyState m_eState;
        /// <summary>
        /// Runs from 1 down to 0 across the dying animation.
        /// </summary>
        public float m_fStateTimer;

        public CBlinker m_xBlinker;

        public SVector2D m_vDeathPos;
        public float m_fDeathSpin;
        public uint m_uCol;
        public bool m_bDeadInWater;
        public bool m_bIsABoss;

        /// <summary>
        /// Shared by every enemy and kept in registration order by shifting on removal.
        /// </summary>
        static private CEntity[] s_aActiveEnemies = new CEntity[MAX_ACTIVE_ENEMIES];
        static private int s_iNumActiveEnemies;

        public bool IsABoss() { return m_bIsABoss; }
        public EnemyState GetState() { return m_eState; }
        public CEntity GetEntity() { return m_Entity; }
        /// <summary>
        /// True as soon as dying starts, not only when it ends.
        /// </summary>
        public bool IsDead() { return m_eState == EnemyState.Dying; }

        public CEnemy()
        {
            m_Entity = null;
            m_eState = EnemyState.Active;
            m_fStateTimer = 1.0f;
            m_bIsABoss = false;

            m_xBlinker = new CBlinker();
        }

        static public CEntity Create(CEntityManager pMgr, CEntityInstanceData pEntityInst)
        {
            CEntity pEnt = null;
            switch ((EEntityTypeID)pEntityInst.GetTypeID())
            {
                case EEntityTypeID.EnemyBee: pEnt = new CBeeEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.EnemySpider: pEnt = new CSpiderEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.EnemyHedgehog: pEnt = new CHedgehogEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.EnemyBird: pEnt = new CBirdEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.EnemyBat: pEnt = new CBatEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.EnemyRaccoon: pEnt = new CRaccoonEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.EnemyGhost: pEnt = new CGhostEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.EnemyCaterpillar: pEnt = new CCaterpillarEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.EnemyFish: pEnt = new CFishEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.EnemyConkerRaccoon: pEnt = new CConkerRaccoonEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.EnemyFrog: pEnt = new CFrogEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.EnemyCroc: pEnt = new CCrocEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.EnemyWreckingBall: pEnt = new CWreckingBallEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.EnemyMole: pEnt = new CMoleEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.Boss1: pEnt = new CBossBeeEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.Boss2: pEnt = new CBossSpiderEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.Boss3: pEnt = new CBossBatEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.Boss4: pEnt = new CBossSwarmEntity(pMgr, pEntityInst); break;
                // A baby squirrel also raises the level's total count and is flagged as an enemy
                // like the rest.
                case EEntityTypeID.BabySquirrel: pEnt = new CBabySquirrelEntity(pMgr, pEntityInst); pMgr.GetLevelData().IncTotalBabySquirrels(); break;
            };
            // Unlisted type ids return null.
            if (pEnt != null)
            {
                pEnt.SetEnemy(true);
            }
            return pEnt;
        }

        public void Init(CEntity pEnt)
        {
            m_Entity = pEnt;
            m_fDeathSpin = 0.0f;
            m_uCol = TwoDeeXNA.CRender.RGBA8(255, 255, 255, 255);
            m_bDeadInWater = false;
            // Each call appends again, with no check for duplicates.
            AddToActiveList();
        }

        public bool InternalUpdate(float fTimeStep)
        {
            if (m_eState == EnemyState.Dying)
            {
                m_xBlinker.SetBlink(true);
                SVector2D vPos = m_Entity.GetPosition();

                float t = 1.0f - m_fStateTimer;
                float fHeight = 500.0f;
                float Offset = -0.4f;
                // Death arc: as t goes from 0 to 1, Y first moves about 39 units toward negative Y
                // (the turn is near t ≈ 0.13). It returns to the start near t ≈ 0.25 and ends
                // about 921 units toward positive Y.
                vPos.fY = m_vDeathPos.fY - (CMath.Cos(t * CMath.Pi() + Offset) - CMath.Cos(Offset)) * fHeight;
                m_Entity.SetPosition(vPos);

                m_fDeathSpin = (1.0f - m_fStateTimer) * 720.0f;
                // At 0.55 per second, the arc lasts about 1.8 seconds.
                m_fStateTimer -= fTimeStep * 0.55f;
                // A water death skips the arc: the update after the splash returns false.
                if (m_fStateTimer < 0.0f || m_bDeadInWater)
                {
                    m_fStateTimer = 0.0f;
                    return false;
                }
            }

            if (m_eState != EnemyState.Dying)
            {
                m_xBlinker.Update(fTimeStep);

                // The water test point is 40 units toward negative Y from the entity position.
                SVector2D vRelativeTestPos = m_Entity.GetPosition() + new SVector2D(0.0f, -40.0f);
                if (CWaterEntity.PointInWater(vRelativeTestPos))
                {
                    CGameSounds.Play(EGameSound.SmallSplash, 1.0f, 1.0f, vRelativeTestPos);
                    new CParticleEmitterEntity(m_Entity.GetManager(), m_Entity.GetManager().GetParticleDef(EParticleDef.SmallSplash), vRelativeTestPos);
                    m_eState = EnemyState.Dying;
                    m_bDeadInWater = true;
                    // The state is already Dying, so SetDead cannot remove this entity a second
                    // time.
                    RemoveFromActiveList();
                }
            }
            return true;
        }

        public void SetDead(bool bPoison = false)
        {
            // Only an Active, non-boss enemy can die here. Repeat calls and calls on bosses do
            // nothing.
            if (m_eState == EnemyState.Active && !m_bIsABoss)
            {
                m_eState = EnemyState.Dying;
                m_fStateTimer = 1.0f;
                m_vDeathPos = m_Entity.GetPosition();

                if (bPoison)
                {
                    m_uCol = TwoDeeXNA.CRender.RGBA8(0, 255, 0, 255);

                    SVector2D vPos = m_Entity.GetPosition();
                    CCollisionRect bounds = m_Entity.GetCollisionBounds();
                    // Poison particles spawn at the centre of the collision box.
                    vPos.fX += 0.5f * (bounds.fX0 + bounds.fX1);
                    vPos.fY += 0.5f * (bounds.fY0 + bounds.fY1);
                    CEntityManager mgr = m_Entity.GetManager();
                    new CParticleEmitterEntity(mgr, mgr.GetParticleDef(EParticleDef.Poison), vPos);
                }

                CGameSounds.Play(EGameSound.EnemyPop, 1.0f, 1.0f, m_vDeathPos);
                RemoveFromActiveList();
            }
        }

        public void AddToActiveList()
        {
            if (s_iNumActiveEnemies < MAX_ACTIVE_ENEMIES)
            {
                s_aActiveEnemies[s_iNumActiveEnemies++] = m_Entity;
            }
        }

        /// <summary>
        /// Entries after the match each shift down one slot, then the count drops. If the entity is
        /// last, nothing shifts and the decrement alone removes it.
        /// </summary>
        public void RemoveFromActiveList()
        {
            int iCount = s_iNumActiveEnemies - 1;
            bool bFound = false;
            for (int i = 0; i < iCount; i++)
            {
                if (s_aActiveEnemies[i] == m_Entity)
                {
                    bFound = true;
                }
                if (bFound)
                {
                    s_aActiveEnemies[i] = s_aActiveEnemies[i + 1];
                }
            }
            s_iNumActiveEnemies--;
        }

        static public void Reset()
        {
            // Only the count is reset; old references stay in the array past the count.
            s_iNumActiveEnemies = 0;
        }

        static public int GetNumActiveEnemies()
        {
            return s_iNumActiveEnemies;
        }

        static public CEnemy GetActiveEnemy(int iActiveIdx)
        {
            // The index must be below GetNumActiveEnemies. Nothing here checks it.
            return s_aActiveEnemies[iActiveIdx].m_Enemy;
        }

    }
}
