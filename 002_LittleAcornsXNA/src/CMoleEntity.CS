using Microsoft.Xna.Framework.Graphics;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    /// <summary>
    ///  This is the mole entity created in a level file
    /// </summary>
    public class CMoleEntity : CEntity
    {
        /******** MEMBERS ********/
        protected bool m_bBurrowed;
        protected float m_fBurrow;
        protected float m_fDirection;
        protected float m_fBurrowedTimer;
        protected static float g_fMoleStunTime = 2.5f;
        protected static float g_fMoleChaseTime = 5.0f;

        protected CSpriteSet m_xSprites;
        protected static SSpriteFrame[] g_aMoleFrames = new SSpriteFrame[]
        {
            new SSpriteFrame(0,44,74,84,37,50),
            new SSpriteFrame(82,70,42,8,21,5),
            new SSpriteFrame(4,32,50,12,23,6),
            new SSpriteFrame(0,0,128,32,64,26),
        };

        protected float m_fWalkCycle;
        protected float m_fSpeed;  //Speed scaling

        protected float m_fVel;

        protected float m_fChaseTimeout;
        protected float m_fChaseTimer;

        protected float m_fLeftMost;
        protected float m_fRightMost;

        protected CParticleEmitter m_Emitter;

        /******** METHODS ********/
        public CMoleEntity(CEntityManager mgr, CEntityInstanceData inst)
            : base(mgr, inst)
        {
            m_fVisCheckRadius = 64.0f;
            m_fBurrow = 1.0f;
            m_bBurrowed = false;

            m_fSpeed = CMath.Clamp(inst.GetSpeed(),0.25f,3.0f);

            m_Emitter = new CParticleEmitter(m_Manager,
                m_Manager.GetParticleDef(EParticleDef.DirtFragments), m_vPos);

            m_Enemy = new CEnemy();

            m_xSprites = new CSpriteSet();
        }

        public override void Init()
        {
            m_Enemy.Init(this);

            m_xSprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.EnemyMole), g_aMoleFrames, (int)EMoleSprite.Count);
            m_fDirection = 1.0f;
            m_fVel = 0.0f;

            //Work out left and right limits
            int iU = 0, iV = 0;
            CTileMap pMap = m_Manager.GetMap();
            pMap.GetTileCoords(ref iU, ref iV, m_vPos - new SVector2D(0.0f, 3.0f * 8.0f));
            SVector2D vTilePos = pMap.GetTileTopLeftPos(iU, iV);
            float fEdge = 8.0f * 8.0f;
            int iMaxLen = 4 * 8;
            m_fLeftMost = vTilePos.fX + fEdge;
            m_fRightMost = vTilePos.fX + (64.0f - fEdge);
            m_vPos.fY = vTilePos.fY + 6.0f * 8.0f;

            for (int i = 0; i < iMaxLen; i++)
            {
                CTileDef pDef1 = pMap.GetTileDef(pMap.GetTile(iU - i, iV));
                CTileDef pDef2 = pMap.GetTileDef(pMap.GetTile(iU - i, iV + 1));
                if (pDef1.m_bCollidable && !pDef1.m_bJumpThrough || !pDef2.m_bCollidable)
                    break;
                m_fLeftMost = vTilePos.fX - i * 64 + fEdge;
            }

            for (int i = 0; i < iMaxLen; i++)
            {
                CTileDef pDef1 = pMap.GetTileDef(pMap.GetTile(iU + i, iV));
                CTileDef pDef2 = pMap.GetTileDef(pMap.GetTile(iU + i, iV + 1));
                if (pDef1.m_bCollidable && !pDef1.m_bJumpThrough || !pDef2.m_bCollidable)
                    break;
                m_fRightMost = vTilePos.fX + (i + 1) * 64 - fEdge;
            }

            m_fVisCheckRadius = 64.0f + (m_fRightMost - m_fLeftMost);

            m_bBurrowed = true;
            m_fBurrowedTimer = 1.0f;

            m_fChaseTimeout = 1.0f;
            m_fChaseTimer = 0.0f;

            m_fWalkCycle = 0.0f;
        }

        public override bool Update(float fTimeStep)
        {
            if (!m_Enemy.InternalUpdate(fTimeStep))
                return false;

            if (m_Enemy.GetState() == EnemyState.Active && m_bVisCheck)
            {
                bool bWithinRange = false;

                for (int i = 0; i < m_Manager.GetNumPlayers(); i++)
                {
                    SVector2D vPlayerPos = m_Manager.GetPlayer(i).GetPosition();
                    if (vPlayerPos.fX > m_fLeftMost - 72.0f &&
                        vPlayerPos.fX < m_fRightMost + 72 &&
                        vPlayerPos.fY <= m_vPos.fY + 32.0 &&
                        vPlayerPos.fY >= m_vPos.fY - 64.0 * 3.0)
                    {
                        m_fDirection = (vPlayerPos.fX < m_vPos.fX) ? 1.0f : -1.0f;
                        bWithinRange = true;
                    }
                }

                if (!m_bBurrowed)
                {
                    for (int i = 0; i < m_Manager.GetNumPlayers(); i++)
                    {
                        EPlayerEnemyCollision eCol = m_Manager.GetPlayer(i).EnemyCollisionTest(this, true, true);
                        if (!m_bBurrowed)
                        {
                            if (eCol == EPlayerEnemyCollision.KillJumpOn ||
                                eCol == EPlayerEnemyCollision.KillInvuln)
                            {
                                m_bBurrowed = true;
                                m_fVel = 0.0f;
                                m_fBurrowedTimer = g_fMoleStunTime;
                                CGameSounds.Play(EGameSound.EnemyPop, 1.0f, 1.0f, m_vPos);
                            }
                        }
                    }

                    m_fChaseTimer += fTimeStep;
                    if (bWithinRange && m_fChaseTimer < g_fMoleChaseTime)
                    {
                        m_fChaseTimeout = CMath.Min(1.0f, m_fChaseTimeout + 2.0f * fTimeStep);
                    }
                    else
                    {
                        m_fChaseTimeout = CMath.Max(0.0f, m_fChaseTimeout - 1.0f * fTimeStep);
                    }

                    if (m_fBurrow <= 0.0f)
                    {
                        float fTargetX = m_Manager.GetNearestPlayer(m_vPos).GetPosition().fX;
                        float fMaxAccel = 500.0f;

                        if (m_Manager.GetNearestPlayer(m_vPos).IsInvincible())
                        {
                            fMaxAccel = CMath.Clamp(25.0f * (m_vPos.fX - fTargetX), -fMaxAccel, fMaxAccel);
                        }
                        else
                        {
                            //Slow down as it nears the chasing point
                            fMaxAccel = CMath.Clamp(25.0f * (fTargetX - m_vPos.fX), -fMaxAccel, fMaxAccel);
                        }

                        m_fVel += fMaxAccel * fTimeStep;

                        float fMaxSpeed = 350.0f * m_fSpeed * m_fChaseTimeout;

                        //Also give a slow down as he approaches the left and right limits
                        float fLeftSpace = CMath.Clamp( (m_vPos.fX - m_fLeftMost) / (64.0f - 12.0f), 0.0f, 1.0f);
                        float fRightSpace = CMath.Clamp( (m_fRightMost - m_vPos.fX) / (64.0f - 12.0f), 0.0f, 1.0f);
                        m_fVel = CMath.Clamp(m_fVel, -fMaxSpeed * fLeftSpace, fMaxSpeed * fRightSpace);

                        m_vPos.fX += m_fVel * fTimeStep;

                        if(m_vPos.fX > m_fRightMost)
                            m_vPos.fX = m_fRightMost;

                        if(m_vPos.fX < m_fLeftMost)
                            m_vPos.fX = m_fLeftMost;

                        if (m_fChaseTimeout <= 0.0f)
                        {
                            m_bBurrowed = true;
                            m_fBurrowedTimer = 1.25f;
                        }
                    }
                    else
                    {
                        m_fVel = 0.0f;
                    }
                }

                if (m_bBurrowed)
                {
                    m_fBurrow = CMath.Min(1.0f, m_fBurrow + fTimeStep * 2);
                }
                else
                {
                    m_fBurrow = CMath.Max(0.0f, m_fBurrow - fTimeStep * 1.25f);
                }

                if (m_fBurrow >= 1.0f)
                {
                    m_fBurrowedTimer -= fTimeStep;
                    if (m_fBurrowedTimer < 0.0f)
                    {
                        m_fBurrowedTimer = 0.0f;
                        if (bWithinRange)
                        {
                            m_bBurrowed = false;
                            m_fChaseTimer = 0.0f;
                        }
                    }
                }
            }

            bool bPartial = m_fBurrow > 0.0f && m_fBurrow < 1.0f;
            SVector2D vDustPos = m_vPos + new SVector2D(0.0f, -12.0f);
            m_Emitter.SetPosition(vDustPos);
            m_Emitter.SetSpawnRateScale(bPartial ? 1.0f : 0.0f);
            m_Emitter.Update(fTimeStep, 1.0f);

            m_fWalkCycle += m_fVel * 0.001f;

            SetCollisionBounds(28.0f, 28.0f, 64.0f * (1.0f - m_fBurrow), 12.0f);

            return true;
        }

        public override void Render()
        {
            CRenderBuffer pRenderBuf = m_Manager.GetSceneRenderBuffer(0);

            CXForm2D xForm = CXForm2D.GetTempInstance();
            CXForm2D xForm2 = CXForm2D.GetTempInstance();
            uint uCol = 0xffffffff;

            float fMoveScale = CMath.Clamp(CMath.FAbs(0.01f * m_fVel), 0.0f, 1.0f);

            float fRockAngle = CMath.Lerp(0.0f, CMath.Cos(m_fWalkCycle) * 0.05f, fMoveScale);
            float fBounce = fMoveScale * (CMath.Cos(m_fWalkCycle * 0.5f) + 1.0f) * 4.0f;

            xForm.Set(0.0f,
                    m_fDirection * (1.0f + fRockAngle),
                    1.0f - fRockAngle - m_fBurrow * 0.3f,
                    m_vPos.fX, m_vPos.fY - 25.0f + fBounce + CMath.SmoothStep(m_fBurrow) * 50.0f);
            pRenderBuf.DrawSprite(xForm, m_xSprites.Get(0), uCol, EntityDepth.Enemy);

            float fI = CMath.Sin(5.0f * m_Manager.GetAbsoluteTime() + m_fDeSync) * 3.0f;
            xForm2.Set(0.0f, 1.0f, 1.0f, -10.0f + fI, -19.0f, 0.0f, xForm);
            pRenderBuf.DrawSprite(xForm2, m_xSprites.Get(1), uCol, EntityDepth.Enemy);

            if (m_Enemy.m_xBlinker.Blink())
            {
                xForm2.Set(0.0f, 1.0f, 1.0f, -10.0f, -18.0f, 0.0f, xForm);
                pRenderBuf.DrawSprite(xForm2, m_xSprites.Get(2), uCol, EntityDepth.Enemy);
            }

            xForm2.Set(0.0f, 1.0f, 1.0f, m_vPos.fX, m_vPos.fY + CMath.SmoothStep(1.0f-m_fBurrow) * 24.0f);
            pRenderBuf.DrawSprite(xForm2, m_xSprites.Get(3), uCol, EntityDepth.Enemy);

            m_Emitter.Render(pRenderBuf);
        }

    }
}//namespace
