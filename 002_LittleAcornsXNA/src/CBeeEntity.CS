using System;
using Microsoft.Xna.Framework.Graphics;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    /// <summary>
    ///  This is the Bee entity created in a level file
    /// </summary>
    public class CBeeEntity : CPathedEntity
    {
        /******** MEMBERS ********/
        public float m_fDirection;

        public CSpriteSet m_xSprites;
        private static SSpriteFrame[] g_aBeeFrames = new SSpriteFrame[]
        {
            new SSpriteFrame(0,0,74,76,37,38),
            new SSpriteFrame(0,96,32,32,4,16),
            new SSpriteFrame(100,0,28,36,15,32),
            new SSpriteFrame(84,66,42,18,23,9),
            new SSpriteFrame(83,86,42,18,23,9),
            new SSpriteFrame(92,108,28,12,15,6),
        };


        public float m_fBuzzVolume;

        private CBossSwarmEntity m_rSwarm;
        public float m_fScale = 1.0f;
       
        /******** METHODS ********/
        public CBeeEntity(CEntityManager mgr, CEntityInstanceData inst)
            : base(mgr, inst)
        {
            SetCollisionBounds(28.0f*m_fScale, 28.0f*m_fScale,
                               28.0f*m_fScale, 28.0f*m_fScale);
            m_fVisCheckRadius = 64.0f;

            m_Enemy = new CEnemy();
        }

        public override void Init()
        {
            m_Enemy.Init(this);

            Init(false);

            m_xSprites = new CSpriteSet();
            m_xSprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.EnemyBee), g_aBeeFrames, (int)EBeeSprite.Count);

            if (m_InstanceData != null)
            {
                m_fDirection = (m_InstanceData.GetXForm().m_fXScale < 0.0f) ? -1.0f : 1.0f;
            }
            else
            {
                m_fDirection = -1.0f;
            }

            m_fBuzzVolume = 0.0f;
        }

        public void SetSwarm(CBossSwarmEntity rSwarm, float fScale)
        {
            m_rSwarm = rSwarm;

            m_fDirection = 1.0f;
            m_fScale = fScale;
        }

        public override bool Update(float fTimeStep)
        {
            float fBuzzVolume = 0.0f;

            if (!m_Enemy.InternalUpdate(fTimeStep))
                return false;

            if (m_Enemy.GetState() == EnemyState.Active)
            {
                if (m_rSwarm == null)
                {
                    base.Update(fTimeStep);
                }

                if (m_bVisCheck)
                {
                    float fYOfs = 8.0f * CMath.Sin(m_Manager.GetAbsoluteTime() * 2.0f);
                    m_vPos.fY += fYOfs;

                    EPlayerEnemyCollision eCol = m_Manager.GetPlayer().EnemyCollisionTest(this, true, true);
                    if (eCol == EPlayerEnemyCollision.KillJumpOn ||
                        eCol == EPlayerEnemyCollision.KillInvuln)
                    {
                        m_Enemy.SetDead(false);

                        if (m_rSwarm != null)
                        {
                            m_rSwarm.RemoveBee(this);
                        }
                    }

                    if (!(m_Enemy.GetState() == EnemyState.Dying))
                    {
                        CPlayerEntity rP2 = m_Manager.GetSecondPlayer();
                        if (rP2 != null)
                        {
                            eCol = rP2.EnemyCollisionTest(this, true, true);
                            if (eCol == EPlayerEnemyCollision.KillJumpOn ||
                                eCol == EPlayerEnemyCollision.KillInvuln)
                            {
                                m_Enemy.SetDead(false);

                                if (m_rSwarm != null)
                                {
                                    m_rSwarm.RemoveBee(this);
                                }
                            }
                        }
                    }

                    if (m_eMotion != EEntityMotion.Orbit)
                    {
                        if (m_vPos.fX > m_vPrevPos.fX + 1.0f)
                        {
                            m_fDirection = -1.0f;
                        }

                        if (m_vPos.fX < m_vPrevPos.fX - 1.0f)
                        {
                            m_fDirection = 1.0f;
                        }
                    }

                    SVector2D vPlayerPos = m_Manager.GetNearestPlayer(m_vPos).GetPosition();
                    SVector2D vPPos = m_vPos - vPlayerPos;
                    float fDist = vPPos.Magnitude();
                    fBuzzVolume = CMath.Clamp(1.0f - (fDist - 48.0f) / 256.0f, 0.0f, 1.0f);
                }
            }

            if (m_rSwarm == null)
            {
                if (m_fBuzzVolume > fBuzzVolume)
                {
                    m_fBuzzVolume = CMath.Max(fBuzzVolume, m_fBuzzVolume - fTimeStep * 8.0f);
                }
                else
                {
                    m_fBuzzVolume = CMath.Min(fBuzzVolume, m_fBuzzVolume + fTimeStep * 4.0f);
                }

                if (m_fBuzzVolume > 0.0f)
                {
                    CGameSounds.Loop(EGameSound.Bee, (uint)GetHashCode(), m_fBuzzVolume, 1.0f);
                }
            }

            return true;
        }

        public override void Render()
        {
            CRenderBuffer pRenderBuf = m_Manager.GetSceneRenderBuffer(0);

            float fXOfs = 5.0f * CMath.Sin(GetAbsoluteTime() * 3.0f);
            float fYOfs = 15.0f * CMath.Sin(GetAbsoluteTime() * 5.0f);
            SVector2D vPlayerPos = m_Manager.GetNearestPlayer(m_vPos).GetPosition();
            SVector2D vPPos = vPlayerPos - m_vPos;
            vPPos.fX = vPPos.fX * 2.0f;
            vPPos.Normalize();
            float fXofs2 = vPPos.fX * 5.0f;
            if (m_fDirection < 0.0f) fXofs2 = -fXofs2;

            float fElas = 0.05f * CMath.Sin(GetAbsoluteTime() * 6.0f);

            CXForm2D xForm = CXForm2D.GetTempInstance();
            CXForm2D xForm2 = CXForm2D.GetTempInstance();
            CXForm2D xForm3 = CXForm2D.GetTempInstance();
            CXForm2D xForm4 = CXForm2D.GetTempInstance();
            CXForm2D xForm5 = CXForm2D.GetTempInstance();
            CXForm2D xForm6 = CXForm2D.GetTempInstance();
            xForm.Set(fXOfs + m_Enemy.m_fDeathSpin, m_fDirection * m_fScale, m_fScale, m_vPos.fX, m_vPos.fY);

            xForm2.Set(0.0f, 1.0f + fElas, 1.0f - fElas, 0.0f, 0.0f, 0.0f, xForm);
            xForm3.Set(-fXOfs * 0.6f, 1.0f, 1.0f, -22.0f, 0.0f, 0.0f, xForm);
            xForm6.Set(0.0f, 1.0f, 1.0f, fXofs2, 0.0f, 0.0f, xForm3);
            xForm5.Set(fYOfs, 1.0f, 1.0f, 27.0f, 5.0f, 0.0f, xForm);
            xForm4.Set(0.0f, 1.0f, 1.0f, 0.0f, -30.0f, 0.0f, xForm);

            pRenderBuf.DrawSprite(xForm5, m_xSprites.Get((int)EBeeSprite.Tail), m_Enemy.m_uCol, EntityDepth.Enemy);

            if (m_Enemy.GetState() != EnemyState.Dying)
            {
                float fWingAnim = CMath.Sin(GetAbsoluteTime() * 60.0f) * 20.0f;
                xForm4.Set(-30.0f - fWingAnim, 1.0f, 1.0f, 0.0f, -30.0f, 0.0f, xForm);
                pRenderBuf.DrawSprite(xForm4, m_xSprites.Get((int)EBeeSprite.Wing), 0x66666666, EntityDepth.Enemy);
                xForm4.Set(30.0f + fWingAnim, 1.0f, 1.0f, 0.0f, -30.0f, 0.0f, xForm);
                pRenderBuf.DrawSprite(xForm4, m_xSprites.Get((int)EBeeSprite.Wing), 0x66666666, EntityDepth.Enemy);
            }
            pRenderBuf.DrawSprite(xForm2, m_xSprites.Get((int)EBeeSprite.Body), m_Enemy.m_uCol, EntityDepth.Enemy);

            if (m_Enemy.m_xBlinker.Blink())
            {
                pRenderBuf.DrawSprite(xForm3, m_xSprites.Get((int)EBeeSprite.EyesClosed), m_Enemy.m_uCol, EntityDepth.Enemy);
            }
            else
            {
                pRenderBuf.DrawSprite(xForm3, m_xSprites.Get((int)EBeeSprite.EyesOpen), m_Enemy.m_uCol, EntityDepth.Enemy);
                pRenderBuf.DrawSprite(xForm6, m_xSprites.Get((int)EBeeSprite.EyesPupils), m_Enemy.m_uCol, EntityDepth.Enemy);
            }
        }

    }
}//namespace
