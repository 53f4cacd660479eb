using System;
using Microsoft.Xna.Framework.Graphics;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    /// <summary>
    ///  This is the baby squirrel entity created in a level file
    /// </summary>
    public class CBabySquirrelEntity : CGroundEnemyEntity
    {
        /******** MEMBERS ********/
        protected CSpriteSet m_xSprites;
        protected static SSpriteFrame[] g_aBabySquirrelFrames = new SSpriteFrame[]
        {
            new SSpriteFrame(2,2,34,50,18,47),
            new SSpriteFrame(92,2,34,50,18,47),
            new SSpriteFrame(36,26,36,30,15,19),
            new SSpriteFrame(36,10,24,16,12,6),
            new SSpriteFrame(59,10,31,16,11,6),
            new SSpriteFrame(38,2,20,8,10,3),
        };

        protected CParticleEmitter m_pDustParticles;
        protected bool m_bNoJump;
        protected bool m_bFemale;
        protected bool m_bShades;

        private static float s_fLastPickupTime = -10000.0f;
        private static float s_fPickupSoundPitch = 1.0f;
       
        /******** METHODS ********/
        public CBabySquirrelEntity(CEntityManager mgr, CEntityInstanceData inst)
            : base(mgr, inst)
        {
            m_fVisCheckRadius = 64.0f;
            m_fJumpVelocity = -750.0f;

            m_pDustParticles = new CParticleEmitter(m_Manager,
                m_Manager.GetParticleDef(EParticleDef.LandingDust), m_vPos);

            m_fSpeed = inst.GetSpeed();
            m_fJumpDelay = 2.0f + CMath.RandomFloat() * 6.0f;
            m_bNoJump = false;

            m_vSensorOfs = new SVector2D(14, -10);

            int totalBabies = m_Manager.GetLevelData().GetTotalBabySquirrels();
            m_bFemale = ((totalBabies & 1) == 1);
            m_bShades = ((totalBabies & 3) == 2);

            m_xSprites = new CSpriteSet();
        }

        public override void Init()
        {
            m_Enemy.Init(this);
            base.Init();

            m_xSprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.BabySquirrel), g_aBabySquirrelFrames, (int)EBabySquirrelSprite.Count);
            m_fDirection = (m_InstanceData.GetXForm().m_fXScale < 0.0f) ? 1.0f : -1.0f;

            SetCollisionBounds(8 * 2.25f, 8 * 2.25f, 8 * 5, 0.0f);

            if (m_InstanceData.ExtraData.Contains("nojump"))
            {
                m_bNoJump = true;
            }

            // Clear the last pickup time
            s_fLastPickupTime = -10000.0f;
            s_fPickupSoundPitch = 1.0f;
        }

        public override bool Update(float fTimeStep)
        {
            if (!m_Enemy.InternalUpdate(fTimeStep))
                return false;

            if (m_bOnGround)
            {
                m_fJumpDelay -= fTimeStep;

                if (m_fJumpDelay <= 0.0f)
                {
                    if (!m_bNoJump)
                    {
                        m_vVel.fY = m_fJumpVelocity;
                        m_fJumpTimer = 1.0f;
                    }
                    m_fJumpDelay = 1.0f + CMath.RandomFloat() * 2.0f;
                }
            }

            base.Update(fTimeStep);

            if (m_Enemy.GetState() == EnemyState.Active)
            {
                m_Manager.GetNearestPlayer(m_vPos).LookAtTarget(m_vPos, EPlayerLookAt.Baby);

                if (m_bVisCheck)
                {
                    if (CollisionTest(m_Manager.GetPlayer()) || 
                        (m_Manager.GetSecondPlayer() != null && CollisionTest(m_Manager.GetSecondPlayer())))
                    {
                        // Collect!

                        m_Manager.GetLevelData().IncCollectedBabySquirrels();

                        float fTimeNow = m_Manager.GetAbsoluteTime();
                        float fArpeggioTime = 1.0f;
                        if (fTimeNow < s_fLastPickupTime + fArpeggioTime)
                        {
                            s_fPickupSoundPitch *= 1.05f;
                        }
                        else
                        {
                            s_fPickupSoundPitch = 1.0f;
                        }
                        s_fLastPickupTime = fTimeNow;

                        CGameSounds.Play(EGameSound.BabyGet, 1.0f, s_fPickupSoundPitch);

                        //New-style particles
                        new CParticleEmitterEntity(m_Manager,
                            m_Manager.GetParticleDef(EParticleDef.Baby), m_vPos);

                        //Achievements
                        CLevelData lvDat = m_Manager.GetLevelData();

                        if (lvDat.GetCollectedBabySquirrels() >=
                              lvDat.GetTotalBabySquirrels())
                        {
                            m_Manager.GetHUD().TriggerPopup(EHUDMessage.BabiesCleared);
                        }
                        if (!m_bOnGround && !m_Manager.GetNearestPlayer(m_vPos).IsOnGround())
                        {
                            CAchievements.ReportProgress(EAchievement.EAchi_NiceCatch, 1);
                        }
                        m_Enemy.RemoveFromActiveList();
                        return false; // REMOVED
                    }
                }

                if (m_bOnGround && m_fTimeAirborne > 0.1f)
                {
                    m_pDustParticles.SetPosition(m_vPos);
                    m_pDustParticles.Trigger();
                }
            }

            m_pDustParticles.Update(fTimeStep, 1.0f);

            return true;
        }

        public override void Render()
        {
            CRenderBuffer pRenderBuf = m_Manager.GetSceneRenderBuffer(0);

            CXForm2D xFormB0 = CXForm2D.GetTempInstance();
            CXForm2D xFormB1 = CXForm2D.GetTempInstance();
            CXForm2D xFormTail = CXForm2D.GetTempInstance();
            CXForm2D xFormHead = CXForm2D.GetTempInstance();
            CXForm2D xFormEyes = CXForm2D.GetTempInstance();

            float fBodyBaseY = 19.0f;
            float jump = -m_fDirection * CMath.SmoothStep(m_fJumpTimer) * 360.0f;
            float tailView = 0.05f * m_fWalkCycleBlend * CMath.Sin(m_fWalkCycle * CMath.Pi() * 4.0f);

            float tailAng = 6.0f * m_fWalkCycleBlend * CMath.Sin(m_fWalkCycle * CMath.Pi() * 2.0f);


            float ratioY;
            float ratioX;
            float fScaleY = 1.0f - m_fBodyStretch * 0.15f - tailView * 0.5f;
            float fScaleX = 1.0f + m_fBodyStretch * 0.3f + tailView;

            SVector2D vPlayerPos = m_Manager.GetNearestPlayer(m_vPos).GetPosition();
            SVector2D vPPos = vPlayerPos - m_vPos;
            vPPos.Normalize();
            ratioX = vPPos.fX * 2.5f;
            ratioY = vPPos.fY * 2.5f;
          
            if (m_fDirection > 0.0f) ratioX = -ratioX;

            xFormB0.Set(jump, -m_fDirection, 1.0f, m_vPos.fX, m_vPos.fY - fBodyBaseY);
            xFormB1.Set(0.0f, fScaleY, fScaleX, 0.0f, fBodyBaseY, 0.0f, xFormB0);

            xFormTail.Set(tailAng, 1.0f, 1.0f, 12.0f, -10.0f, 0.0f, xFormB1);
            xFormHead.Set(0.0f, 1.0f, 1.0f, -6.0f, -32.0f, 0.0f, xFormB1);
            xFormEyes.Set(0.0f, 1.0f, 1.0f, ratioX, ratioY + 1.0f, 0.0f, xFormHead);

            pRenderBuf.DrawSprite(xFormTail, m_xSprites.Get((int)EBabySquirrelSprite.Tail), m_Enemy.m_uCol);
            pRenderBuf.DrawSprite(xFormB1, m_xSprites.Get(m_bFemale ? (int)EBabySquirrelSprite.BodyF : (int)EBabySquirrelSprite.Body), m_Enemy.m_uCol);
            
            if (m_bShades)
            {
                pRenderBuf.DrawSprite(xFormHead, m_xSprites.Get((int)EBabySquirrelSprite.Shades), m_Enemy.m_uCol);
            }
            else if (m_Enemy.m_xBlinker.Blink())
            {
                pRenderBuf.DrawSprite(xFormHead, m_xSprites.Get((int)EBabySquirrelSprite.Eyes), m_Enemy.m_uCol);
            }
            else
            {
                pRenderBuf.DrawSprite(xFormEyes, m_xSprites.Get((int)EBabySquirrelSprite.Pupils), m_Enemy.m_uCol);
            }

            m_pDustParticles.Render(pRenderBuf);
        }

    }
}//namespace
