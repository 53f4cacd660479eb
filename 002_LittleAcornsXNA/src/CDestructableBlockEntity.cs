/*
 * Manages breakable map tiles. Each block entity sits on one tile and registers itself in a static
 * table of up to 256 entries. Destroy(x, y) finds the blocks on that tile and calls SetDestroyed,
 * which clears the tile, throws fragment and dust particles, slows the nearest player and plays a
 * sound. The block's next Update then removes it from the table and returns false. Reset must run
 * before any block is built, because it creates the table and the shared particle settings.
 */
namespace LittleAcornsXNA
{
    class CDestructableBlockEntity : CEntity
    {
        protected const int MaxDestructableBlocks = 256;
        
        /// <summary>
        /// Counts the slots handed out since the last Reset. It only grows, so freed slots are not
        /// reused until the next Reset.
        /// </summary>
        protected static int s_iNumDestructableBlocks = 0;
        protected static CDestructableBlockEntity[] s_aDestructableBlocks;

        protected static SParticleEmitterDef s_xParticleEmitterDef;
        protected static TwoDeeXNA.CSpriteSheet s_xParticleSpriteSheet;

        private TwoDeeXNA.SVector2D m_vRenderPos;

        private int m_iTileX = 0;
        private int m_iTileY = 0;
        private int m_iIndex = 0;
        private bool m_bAlive = false;

        //------------------------------------------------------------------------------

        public static void Reset()
        {
            // Replacing the table drops every earlier registration, so blocks built before a Reset
            // can no longer be found by Destroy.
            s_aDestructableBlocks = new CDestructableBlockEntity[MaxDestructableBlocks];
            s_iNumDestructableBlocks = 0;

            s_xParticleSpriteSheet = new TwoDeeXNA.CSpriteSheet();
            s_xParticleSpriteSheet.Init(CGame.GetInstance().GetEntityManager().GetEntityMaterial(EEntityTexture.Fragments), 8, 32, 32);

            // Defines one burst of 12 physical fragments thrown out in a circle. They bounce, fall
            // under gravity, shrink from 1.15 to 0.5 and live about 2.25 s.
            s_xParticleEmitterDef.iMaxParticles = 12;
            s_xParticleEmitterDef.iSpawnRate = 12;
            s_xParticleEmitterDef.bBurst = true;
            s_xParticleEmitterDef.eEmitterShape = EEmitterShape.Circle;
            s_xParticleEmitterDef.bEmitterEvenSpread = true;
            s_xParticleEmitterDef.fEmitterHeight = 30;
            s_xParticleEmitterDef.fEmitterWidth = 24;
            s_xParticleEmitterDef.fVelocity = 200;
            s_xParticleEmitterDef.fVelocityVariation = 0.3f;
            s_xParticleEmitterDef.fGravity = 1000;
            s_xParticleEmitterDef.pSprites = s_xParticleSpriteSheet;
            s_xParticleEmitterDef.iSpriteFirstFrame = 0;
            s_xParticleEmitterDef.iSpriteNumFrames = 8;
            s_xParticleEmitterDef.bPhysical = true;
            s_xParticleEmitterDef.fBounce = 0.35f;
            s_xParticleEmitterDef.fZDepth = 0;
            s_xParticleEmitterDef.fZBias = 4;
            s_xParticleEmitterDef.fLife = 2.25f;
            s_xParticleEmitterDef.fLifeVariation = 0.6f;
            s_xParticleEmitterDef.fFadeStart = 0.25f;
            s_xParticleEmitterDef.fStartSize = 1.15f;
            s_xParticleEmitterDef.fEndSize = 0.5f;
            s_xParticleEmitterDef.fSizeVariation = 0.3f;
            s_xParticleEmitterDef.fRotVel = 360;
            s_xParticleEmitterDef.fRotVelVariation = 0.5f;
        }

        public static void Destroy(int iX, int iY)
        {
            // Scans every slot handed out, where null slots belong to removed blocks. Every block
            // on the tile is destroyed, not just the first one found.
            for (int i = 0; i < s_iNumDestructableBlocks; ++i)
            {
                if (s_aDestructableBlocks[i] != null && s_aDestructableBlocks[i].GetTX() == iX && s_aDestructableBlocks[i].GetTY() == iY)
                {
                    s_aDestructableBlocks[i].SetDestroyed();
                }
            }
        }

        //------------------------------------------------------------------------------

        public CDestructableBlockEntity(CEntityManager mgr, CEntityInstanceData inst, int iTX, int iTY) :
            base(mgr, inst)
        {
            // Past 256 blocks the index stays -1. The block still works as an entity, but Destroy
            // cannot reach it.
            m_iIndex = -1;
            if (s_iNumDestructableBlocks < MaxDestructableBlocks)
            {
                m_iIndex = s_iNumDestructableBlocks;
                s_aDestructableBlocks[s_iNumDestructableBlocks++] = this;
            }

            m_iTileX = iTX;
            m_iTileY = iTY;
        }

        //------------------------------------------------------------------------------

        public override void Init()
        {
            m_vPos = m_Manager.GetMap().GetTileTopLeftPos(m_iTileX, m_iTileY);
            // Effects and sound are placed at an offset of (32, 24) from the tile's top-left
            // position.
            m_vRenderPos = m_vPos + new TwoDeeXNA.SVector2D(32, 24);
            m_fVisCheckRadius = 128.0f;
            m_bAlive = true;
        }   //  Init()

        //------------------------------------------------------------------------------

        public void SetDestroyed()
        {
            // Sets the tile to 0 in the map right away; the entity itself stays until its next
            // Update.
            m_Manager.GetMap().SetTile(m_iTileX, m_iTileY, 0, true);
            // Spawns two emitters at the render position: the shared fragment burst from Reset and
            // the manager's dust effect.
            new CParticleEmitterEntity(m_Manager, s_xParticleEmitterDef, m_vRenderPos);
            new CParticleEmitterEntity(m_Manager, m_Manager.GetParticleDef(EParticleDef.Dust), m_vRenderPos);
            m_Manager.GetNearestPlayer(m_vPos).ApplyDestructablockSlowDown();
            CGameSounds.Play(EGameSound.DestructableBlock, 1, 1, m_vRenderPos);
            m_bAlive = false;
        }   //  SetDestroyed()

        //------------------------------------------------------------------------------

        public override bool Update(float fTimeStep)
        {
            if (m_bAlive)
                return true;

            //  m_bAlive == false:
            //  remove from the global list to ignore future Destroy() calls
            if (m_iIndex >= 0)
            {
                s_aDestructableBlocks[m_iIndex] = null;
            }

            return false;
        }   //  Update()

        //------------------------------------------------------------------------------

        public int GetTX()
        {
            return m_iTileX;
        }

        //------------------------------------------------------------------------------

        public int GetTY()
        {
            return m_iTileY;
        }

    }   //  CDestructableBlockEntity
}
