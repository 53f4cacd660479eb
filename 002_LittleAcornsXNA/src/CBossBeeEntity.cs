/*
 * Drives a single boss bee enemy. It follows its path, bobs up and down, tests collision against
 * one or both players, and fades a looping buzz in and out by its distance to the nearest player.
 * Init builds the sprite set from the frame table below and registers the entity as the level's
 * boss. Render builds body, tail, wings, eyes and pupils as child transforms of one root
 * transform, so the whole bee wobbles and spins as one piece.
 */
using System;

namespace LittleAcornsXNA
{
    public class CBossBeeEntity : CPathedEntity
    {
        protected float m_fBuzzVolume = 0;
        protected float m_fDirection = 0;
        protected TwoDeeXNA.CSpriteSet m_xSprites;

        public CBossBeeEntity(CEntityManager mgr, CEntityInstanceData inst) :
            base(mgr, inst)
        {
            SetCollisionBounds(70, 70, 60, 60);
            m_fVisCheckRadius = 128.0f;
            m_bHoldUntilPlayerSpawns = true;
            m_Enemy = new CEnemy();
            m_Enemy.m_bIsABoss = true;
        }

        public override void Init()
        {
            m_Enemy.Init(this);
            Init(false);

            m_xSprites = new TwoDeeXNA.CSpriteSet();
            m_xSprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.EnemyBossBee), g_aBossBeeFrames, (int)EBossBeeSprite.Count);

            // A negative X scale on the placed instance gives facing -1; any other value, zero
            // included, gives 1.
            m_fDirection = m_InstanceData.GetXForm().m_fXScale < 0 ? -1.0f : 1.0f;
            m_fBuzzVolume = 0;

            m_Manager.GetLevelData().SetBoss(this);
        }

        public override bool Update(float fTimeStep)
        {
            float fTargetBuzz = 0;
            // When the enemy's own update returns false, false is passed straight out and the buzz
            // fade below is skipped for this frame.
            if (!m_Enemy.InternalUpdate(fTimeStep))
                return false;

            if (m_Enemy.GetState() == EnemyState.Active)
            {
                base.Update(fTimeStep);

                if (m_bVisCheck)
                {
                    // The bob is added after the path step as 32 * sin(2t). At t = π/4 that is 32
                    // units along Y, and one cycle takes about 3.14 s.
                    float fOffsetY = 32.0f * TwoDeeXNA.CMath.Sin(GetAbsoluteTime() * 2.0f);
                    m_vPos.fY += fOffsetY;

                    m_Manager.GetPlayer().EnemyCollisionTest(this);
                    CPlayerEntity pP2 = m_Manager.GetSecondPlayer();
                    if (pP2 != null)
                        pP2.EnemyCollisionTest(this);

                    // Only a move of more than one unit in X since the previous frame changes the
                    // facing: moving toward +X sets -1, toward -X sets 1, and smaller drifts keep
                    // the old value.
                    if (m_vPos.fX > m_vPrevPos.fX + 1)
                        m_fDirection = -1;
                    if (m_vPos.fX < m_vPrevPos.fX - 1)
                        m_fDirection = 1;
                }

                TwoDeeXNA.SVector2D vPlayerPos = m_Manager.GetNearestPlayer(m_vPos).GetPosition();
                TwoDeeXNA.SVector2D vDiff = m_vPos - vPlayerPos;

                float dist = vDiff.Magnitude();
                // The target falls off linearly with distance: 1 out to 128 units, 0.5 at 384, and
                // 0 from 640 on.
                fTargetBuzz = TwoDeeXNA.CMath.Clamp(1.0f - ((dist - 128.0f) / 512.0f), 0.0f, 1.0f);
            }

            // Volume chases the target, falling at 8 per second and rising at 4, so going from 1
            // to silence takes 0.125 s and from 0 to full takes 0.25 s. When the enemy is not
            // Active the target stays 0, so the buzz fades out.
            if (m_fBuzzVolume > fTargetBuzz)
                m_fBuzzVolume = TwoDeeXNA.CMath.Max(fTargetBuzz, m_fBuzzVolume - fTimeStep * 8.0f);
            else
                m_fBuzzVolume = TwoDeeXNA.CMath.Min(fTargetBuzz, m_fBuzzVolume + fTimeStep * 4.0f);

            if (m_fBuzzVolume > 0)
            {
                // The hash code is passed as the loop's id, giving this entity its own buzz loop.
                CGameSounds.Loop(EGameSound.Bee, (uint)GetHashCode(), m_fBuzzVolume, 1.0f);
            }

            return true;
        }

        public override void Render()
        {
            TwoDeeXNA.CRenderBuffer pOut = m_Manager.GetSceneRenderBuffer(0);

            m_fDirection = 1;

            float fWobble = 5 * TwoDeeXNA.CMath.Sin(GetAbsoluteTime() * 2.0f);
            float fTailSwing = 15 * TwoDeeXNA.CMath.Sin(GetAbsoluteTime() * 3.0f);

            // The pupils follow the nearest player in X only. A player straight to the right gives
            // a unit X of 1, so the pupils sit at 12 - 8 = 4 from the eyes' origin.
            TwoDeeXNA.SVector2D vDiff = m_Manager.GetNearestPlayer(m_vPos).GetPosition() - m_vPos;
            vDiff.Normalize();
            float fEyeOffX = vDiff.fX * 12;
            float fEyeOffY = 0;
            if (m_fDirection < 0)
                fEyeOffX = -fEyeOffX;

            float fStripeAnim = 0.05f * TwoDeeXNA.CMath.Sin(GetAbsoluteTime() * 6.0f);

            TwoDeeXNA.CXForm2D pX = TwoDeeXNA.CXForm2D.GetTempInstance();
            TwoDeeXNA.CXForm2D pXbody = TwoDeeXNA.CXForm2D.GetTempInstance();
            TwoDeeXNA.CXForm2D pXeyes = TwoDeeXNA.CXForm2D.GetTempInstance();
            TwoDeeXNA.CXForm2D pXtail = TwoDeeXNA.CXForm2D.GetTempInstance();
            TwoDeeXNA.CXForm2D pXpupils = TwoDeeXNA.CXForm2D.GetTempInstance();
            TwoDeeXNA.CXForm2D pXwings = TwoDeeXNA.CXForm2D.GetTempInstance();

            // The root's rotation is the wobble plus the enemy's death spin, and its X scale is
            // the facing; every other part is parented to it.
            pX.Set(fWobble + m_Enemy.m_fDeathSpin, m_fDirection, 1.0f, m_vPos.fX, m_vPos.fY, 0, null);
            // The body squashes and stretches on opposite axes by at most 0.05.
            pXbody.Set(0, 1 + fStripeAnim, 1 - fStripeAnim, 0, 0, 0, pX);
            pXeyes.Set(-fWobble * 0.3f, 1.0f, 1.0f, 50, 4, 0, pX);
            pXpupils.Set(0, 1.0f, 1.0f, fEyeOffX - 8, fEyeOffY, 0, pXeyes);

            pXtail.Set(fTailSwing, 1.0f, 1.0f, -60, 18, 0, pX);
            float fWingFlap = TwoDeeXNA.CMath.Sin(GetAbsoluteTime() * 60) * 20;

            pOut.DrawSprite(pXtail, m_xSprites.Get((int)EBossBeeSprite.Tail), m_Enemy.m_uCol, EntityDepth.Enemy);
            // Both wings share one transform, re-set between the two draws with mirrored angles of
            // ±(30 + flap), where the flap reaches 20. They use a fixed colour instead of the
            // enemy colour.
            pXwings.Set(-30 - fWingFlap, 1.0f, 1.0f, 8, -65, 0, pX);
            pOut.DrawSprite(pXwings, m_xSprites.Get((int)EBossBeeSprite.Wing), 0x66666666, EntityDepth.Enemy);
            pXwings.Set(30 + fWingFlap, 1.0f, 1.0f, 8, -65, 0, pX);
            pOut.DrawSprite(pXwings, m_xSprites.Get((int)EBossBeeSprite.Wing), 0x66666666, EntityDepth.Enemy);
            pOut.DrawSprite(pXbody, m_xSprites.Get((int)EBossBeeSprite.Body), m_Enemy.m_uCol, EntityDepth.Enemy);

            // While blinking, the pupils are dropped and the closed-eyes frame is drawn.
            if (m_Enemy.m_xBlinker.Blink())
            {
                pOut.DrawSprite(pXeyes, m_xSprites.Get((int)EBossBeeSprite.EyesClosed), m_Enemy.m_uCol, EntityDepth.Enemy);
            }
            else
            {
                pOut.DrawSprite(pXeyes, m_xSprites.Get((int)EBossBeeSprite.EyesOpen), m_Enemy.m_uCol, EntityDepth.Enemy);
                pOut.DrawSprite(pXpupils, m_xSprites.Get((int)EBossBeeSprite.EyesPupils), m_Enemy.m_uCol, EntityDepth.Enemy);
            }
        }

        /// <summary>
        /// Rows are looked up by casting EBossBeeSprite values, so their order must match that
        /// enum. Init passes EBossBeeSprite.Count as the frame count.
        /// </summary>
        private static TwoDeeXNA.SSpriteFrame[] g_aBossBeeFrames = new TwoDeeXNA.SSpriteFrame[]
        {
            new TwoDeeXNA.SSpriteFrame(0, 0, 162, 148, 80, 72),
            new TwoDeeXNA.SSpriteFrame(0, 164, 78, 40, 52, 21),
            new TwoDeeXNA.SSpriteFrame(196, 0, 64, 96, 32, 75),
            new TwoDeeXNA.SSpriteFrame(92, 192, 102, 32, 51, 16),
            new TwoDeeXNA.SSpriteFrame(92, 160, 102, 32, 51, 16),
            new TwoDeeXNA.SSpriteFrame(114, 224, 71, 17, 28, 8)
        };
    }
}
