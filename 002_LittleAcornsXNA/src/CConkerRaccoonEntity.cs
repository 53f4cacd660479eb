/*
 * Drives an enemy that stays at its placed spot, spawns a conker on a timer and then pushes it
 * with a short lunge toward its facing side. The constructor picks the shot delay from the
 * instance speed and offsets the first shot by its phase. Init must run before Update or Render,
 * since it builds the sprite set and records the base position that Update returns to each frame.
 * Update lets the shared enemy logic and the player collision tests settle liveness before any
 * shooting. Render then layers five sprites whose lean and arm swing grow with the shove value
 * Update leaves behind.
 */
using Microsoft.Xna.Framework; // Vector2/3
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public class CConkerRaccoonEntity : CEntity
    {
        /// <summary>
        /// Indexed by EConkerRaccoonSprite, whose Count is passed with this table to the sprite
        /// set, so entries must keep that enum's order and number.
        /// </summary>
        private static SSpriteFrame[] g_aConkerRaccoonFrames = new SSpriteFrame[]
        {
            // xy wh cx cy
            new SSpriteFrame(64, 0, 64, 84, 33, 82), // Body
            new SSpriteFrame(0, 0, 64, 58, 25, 32), // Tail
            new SSpriteFrame(30, 96, 18, 24, 9, 1), // Front Arm
            new SSpriteFrame(4, 96, 22, 24, 14, 12), // Arm
            new SSpriteFrame(86, 100, 20, 8, 10, 4), // Eyes
            new SSpriteFrame(81, 112, 30, 7, 14, 4), // Blink Eyes
        };

        /// <summary>
        /// The body pivot sits this far above m_vPos, the upper transform drops back by the same
        /// amount, and both arm heights are measured from it.
        /// </summary>
        const float g_fConkerRaccoonHalfHeight = 32.0f;

        protected SVector2D m_vBasePos;
        protected float m_fDirection;
        protected CSpriteSet m_xSprites;
        protected float m_fXOfs;
        protected float m_fShotTimer;
        protected float m_fShotDelay;//4.5
        /// <summary>
        /// Set to 1.0 at each shot and counts down at 1.05 per second. Only its last half drives
        /// m_fShove, and firing waits for it to reach 0.
        /// </summary>
        protected float m_fShootAnim;
        protected float m_fShove;   // => max 1.0
        /// <summary>
        /// Latest conker spawned. It is cleared once that conker's enemy is dead, so the shove step
        /// skips it.
        /// </summary>
        protected CConkerEntity m_pCurrentConker;

        public CConkerRaccoonEntity(CEntityManager mgr, CEntityInstanceData inst)
            : base(mgr, inst)
        {
            SetCollisionBounds(24, 24, 68, 0);

            m_fVisCheckRadius = 32 * 2;

            // Shot frequency
            float fSpeed = m_InstanceData.GetSpeed();
            // Each later test overrides the one before. Speed 3.0 passes the 1.75 and 2.75 tests,
            // giving a 3.0 second delay.
            m_fShotDelay = 4.5f;
            if (fSpeed > 1.75f) { m_fShotDelay = 3.75f; }
            if (fSpeed > 2.75f) { m_fShotDelay = 3.0f; }
            if (fSpeed > 3.75f) { m_fShotDelay = 2.25f; }
            if (fSpeed > 4.75f) { m_fShotDelay = 1.5f; }
            // Phase staggers the first shot: delay 3.0 with phase 0.25 gives 2.25 seconds. A phase
            // above 1 leaves a negative timer, which Update clamps to 0 and fires at once.
            m_fShotTimer = m_fShotDelay;
            m_fShotTimer -= (m_fShotDelay * m_InstanceData.GetPhase());

            m_fShootAnim = 0.0f;
            m_pCurrentConker = null;

            m_Enemy = new CEnemy();
        }

        public override void Init()
        {
            m_Enemy.Init(this);

            m_xSprites = new CSpriteSet();
            m_xSprites.Init(
                m_Manager.GetEntityMaterial(EEntityTexture.EnemyRaccoon),
                g_aConkerRaccoonFrames,
                (int)EConkerRaccoonSprite.Count);

            // A negative placed X scale gives direction +1. Render draws with X scale
            // -m_fDirection, so the drawn flip keeps the sign of the placed one.
            m_fDirection = (m_InstanceData.GetXForm().m_fXScale < 0.0f) ? 1.0f : -1.0f;

            // Update copies this back into m_vPos every frame before adding the shove offset, so
            // the lunge never accumulates.
            m_vBasePos = m_vPos;
            m_fXOfs = 0;
            m_fShove = 0;
        }

        public override bool Update(float fTimeStep)
        {
            // Returns true if anything has changed: position, tint alpha, state
            if (!m_Enemy.InternalUpdate(fTimeStep))
            {
                return false;
            }

            // A dying enemy reports a change but skips collision and shooting.
            if (m_Enemy.GetState() != EnemyState.Active)
            {
                return true;
            }

            m_vPos = m_vBasePos;

            // Player collision test
            EPlayerEnemyCollision eP1Col = m_Manager.GetPlayer().EnemyCollisionTest(this, true, true);
            CPlayerEntity pP2 = m_Manager.GetSecondPlayer();
            // The second player is tested only when the first did not kill and the enemy is not
            // dying, so SetDead runs at most once per frame.
            if ((eP1Col == EPlayerEnemyCollision.KillJumpOn) || (eP1Col == EPlayerEnemyCollision.KillInvuln))
            {
                m_Enemy.SetDead(false);
            }
            else if (pP2 != null && m_Enemy.GetState() != EnemyState.Dying)
            {
                EPlayerEnemyCollision eP2Col = pP2.EnemyCollisionTest(this, true, true);
                if ((eP2Col == EPlayerEnemyCollision.KillJumpOn) || (eP2Col == EPlayerEnemyCollision.KillInvuln))
                {
                    m_Enemy.SetDead(false);
                }
            }

            // A kill this frame stops here, so a dying raccoon neither fires nor lunges.
            if (m_Enemy.GetState() == EnemyState.Dying)
            {
                return true;
            }

            // Shooting conkers
            m_fShotTimer = CMath.Max(0.0f, m_fShotTimer - fTimeStep);
            // The timer restarts whether or not a shot fired. If the previous animation is still
            // running, that cycle's shot is dropped rather than queued.
            if (m_fShotTimer <= 0.0f)
            {
                if (m_fShootAnim <= 0)
                {
                    m_fShootAnim = 1.0f;
                    // Spawn point is offset (30 × direction, 4) from the base position, on the
                    // facing side.
                    SVector2D vFirePos = m_vBasePos + new SVector2D(m_fDirection * 30, 4);
                    m_pCurrentConker = new CConkerEntity(m_Manager, vFirePos);
                }
                m_fShotTimer = m_fShotDelay;
            }

            // Kept to catch the single frame on which the animation crosses 0.425.
            float prevAnim = m_fShootAnim;

            if (m_fShootAnim >= 0.0f)
            {
                // Starting from 1.0, the animation runs out after about 0.95 seconds.
                m_fShootAnim -= fTimeStep * 1.05f;
                m_fShootAnim = CMath.Max(0.0f, m_fShootAnim);
            }
            if (m_pCurrentConker != null && m_pCurrentConker.m_Enemy.IsDead())
            {
                m_pCurrentConker = null;
            }
            // A cosine bump over the last half of the animation: 0 at 0.5, a peak of 1 at 0.25 and
            // back to 0 at 0.
            if (m_fShootAnim < 0.5f)
            {
                m_fShove = 1.0f - (CMath.Cos(m_fShootAnim / 0.5f * 2.0f * CMath.Pi()) + 1.0f) * 0.5f;
            }
            else
            {
                m_fShove = 0.0f;
            }
            // Fires once per shot while the lunge is rising, when the shove is about 0.21. It is
            // skipped if the conker has already died.
            if (m_fShootAnim < 0.425f && prevAnim >= 0.425f && m_pCurrentConker != null)
            {
                m_pCurrentConker.Shove(m_fDirection);
            }
            // At full shove the body sits 30 units from the base toward the facing side.
            m_vPos.fX = m_vBasePos.fX + m_fDirection * m_fShove * 30;

            return true;
        }

        public override void Render()
        {
            CRenderBuffer rb = m_Manager.GetSceneRenderBuffer(0);

            CXForm2D xfBase = CXForm2D.GetTempInstance();
            CXForm2D xfUpper = CXForm2D.GetTempInstance();
            CXForm2D xfTail = CXForm2D.GetTempInstance();
            CXForm2D xfFArm = CXForm2D.GetTempInstance();
            CXForm2D xfArm = CXForm2D.GetTempInstance();
            CXForm2D xfEyes = CXForm2D.GetTempInstance();

            bool bBlink = m_Enemy.m_xBlinker.Blink();
            float fTailOfs = CMath.Sin(GetAbsoluteTime() * 8) * 4.0f;
            // Eyes hold still while blinking and otherwise drift up to 4 units either way.
            float fEyesX = (bBlink == true) ? 0 : (CMath.Sin(GetAbsoluteTime() * 2.5f) * 4.0f);
            float fFullArm = CMath.Sin(GetAbsoluteTime() * 3.0f) * 10.0f;
            // Joggin' with the conker
            float fBounce = CMath.Sin(GetAbsoluteTime() * 4.0f) * 0.045f;
            // Shove adds up to 0.07, so at peak the two Y scales reach 1.115 and 0.885.
            fBounce += (m_fShove * 0.07f);
            float fYScaleA = 1.0f + fBounce;
            float fYScaleB = 1.0f - fBounce;

            // The base carries the death spin, flip and position. Tail and arms take xfBase as
            // their last argument, and the eyes take xfUpper.
            xfBase.Set(m_Enemy.m_fDeathSpin, -m_fDirection, 1, m_vPos.fX, m_vPos.fY - g_fConkerRaccoonHalfHeight, 0, null);
            xfUpper.Set(0, fYScaleA, fYScaleB, 0, g_fConkerRaccoonHalfHeight, 0, xfBase);
            xfTail.Set(fTailOfs, 1, 1, 26, 10, 0, xfBase);
            xfEyes.Set(0, 1, 1, fEyesX-12, -59, 0, xfUpper);
            // Arm heights use fYScaleB, so they ride the squash. With no bounce, the front arm
            // sits at 32 - 35 = -3.
            xfFArm.Set(m_fShove * 120, 1, 1, -22-(m_fShove*2), g_fConkerRaccoonHalfHeight - fYScaleB*35, 0, xfBase);
            xfArm.Set(-15 + fFullArm * 0.65f + m_fShove*75, 1, 1, 12-(m_fShove*4), g_fConkerRaccoonHalfHeight - fYScaleB*37, 0, xfBase);

            // Draw order gives depth: the front arm goes behind the tail and body, and the second
            // arm goes in front. The second arm uses the Arm frame.
            rb.DrawSprite(xfFArm, m_xSprites.Get((int)EConkerRaccoonSprite.FrontArm), m_Enemy.m_uCol, EntityDepth.Enemy);
            rb.DrawSprite(xfTail, m_xSprites.Get((int)EConkerRaccoonSprite.Tail), m_Enemy.m_uCol, EntityDepth.Enemy);
            rb.DrawSprite(xfUpper, m_xSprites.Get((int)EConkerRaccoonSprite.Body), m_Enemy.m_uCol, EntityDepth.Enemy);
            rb.DrawSprite(xfArm, m_xSprites.Get((int)EConkerRaccoonSprite.Arm), m_Enemy.m_uCol, EntityDepth.Enemy);

            EConkerRaccoonSprite eEyes = (bBlink == true) ? EConkerRaccoonSprite.BlinkEyes : EConkerRaccoonSprite.Eyes;
            rb.DrawSprite(xfEyes, m_xSprites.Get((int)eEyes), m_Enemy.m_uCol, EntityDepth.Enemy);
        }
    }
}
