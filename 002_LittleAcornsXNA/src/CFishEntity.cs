/*
 * A fish enemy that waits below the water and leaps up from there on a fixed timer. Init probes
 * downward from the placed position to find the water line. Update runs a countdown that arms each
 * jump and a second timer that drives the arc from the water up to the placed position and back.
 * While it is airborne, the fish flips, splashes on leaving and re-entering the water, and can be
 * killed by either player. Render draws nothing while the fish is submerged.
 */
using System.Linq;
using TwoDeeXNA;
using Microsoft.Xna.Framework;

namespace LittleAcornsXNA
{
    public class CFishEntity : CEntity
    {

        /// <summary>
        /// Either -1 or 1, taken from the sign of the instance's X scale; it mirrors the sprite and
        /// sets which way the flip turns.
        /// </summary>
        protected float m_fDirection;
        protected CSpriteSet m_xSprites;

        /// <summary>
        /// Y of the launch and landing point. Init finds it by probing below the placed position,
        /// and it stays at the placed Y if no water is found.
        /// </summary>
        protected float m_fWaterHeight;

        /// <summary>
        /// Distance from the water point up to the placed position, which is where the arc peaks.
        /// It is zero or less when no water was found.
        /// </summary>
        protected float m_fJumpHeight;
        /// <summary>
        /// Runs from 1 down to 0 over one jump, and 0 means the fish is under water and hidden.
        /// </summary>
        protected float m_fJumpTimer;
        /// <summary>
        /// Multiplies the jump countdown so that taller jumps last longer.
        /// </summary>
        protected float m_fJumpSpeedScale;

        /// <summary>
        /// Counts down to the next jump attempt and is reloaded with m_fTriggerInterval.
        /// </summary>
        protected float m_fTriggerTimer;

        /// <summary>
        /// Rotation in degrees added to the sprite, going from 0 to 180 times m_fDirection over a
        /// jump.
        /// </summary>
        protected float m_fJumpFlip;

        protected float m_fTriggerInterval;

        /// <summary>
        /// Indexed by EFishSprite values; Init passes EFishSprite.Count as the frame count.
        /// </summary>
        private static SSpriteFrame[] g_aFishFrames = new SSpriteFrame[] {
             new SSpriteFrame(0,  0, 45, 48, 21, 28),
             new SSpriteFrame(38, 45, 26, 19, 12, 3)
            };

        public CFishEntity(CEntityManager mgr, CEntityInstanceData inst)
            : base(mgr, inst)
        {
            SetCollisionBounds(24, 24, 24, 24);
            m_Enemy = new CEnemy();
        }

        public override void Init()
        {

            m_Enemy.Init(this);

            m_xSprites = new CSpriteSet();
            m_xSprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.EnemyFish), g_aFishFrames, (int)EFishSprite.Count);

            // A negative X scale on the placed instance makes the fish face and flip the other
            // way.
            m_fDirection = (m_InstanceData.GetXForm().m_fXScale < 0.0f) ? -1 : 1;

            m_fVisCheckRadius = 80;

            m_fWaterHeight = m_vPos.fY;
            SVector2D vPointer = m_vPos;
            // Snaps Y down to a multiple of 24, then tests up to 32 points 24 units apart below
            // it. For example, Y 100 snaps to 96, and if 144 is the first point in water, the
            // water height becomes 184.
            vPointer.fY = 24 * (int)(vPointer.fY / 24);
            for (int i = 0; i < 32; i++)
            {
                vPointer.fY += 24;
                if (CWaterEntity.PointInWater(vPointer))
                {
                    m_fWaterHeight = vPointer.fY + 40;
                    break;
                }
            }

            // Positive because Y grows downward here: the water point is found by adding to Y.
            m_fJumpHeight = m_fWaterHeight - m_vPos.fY;
            m_fJumpTimer = 0;
            m_fTriggerTimer = 0;
            m_fJumpFlip = 0;

            // A speed of 2 gives a jump attempt every 2 seconds; the phase then offsets the first
            // attempt so that fish placed together do not leap in unison.
            m_fTriggerInterval = 4 / (m_InstanceData.GetSpeed());
            m_fTriggerTimer = m_fTriggerInterval * m_InstanceData.GetPhase();

            if (m_fJumpHeight > 0)
            {
                // A height of 256 gives 0.65, so the jump lasts about 1.54 s. A height of 128
                // gives 1.3, about 0.77 s. With no height, the scale of 1 gives 1 s.
                m_fJumpSpeedScale = 0.65f / (m_fJumpHeight / 256.0f);
            }
            else
            {
                m_fJumpSpeedScale = 1;
            }
        }


        public override bool Update(float fTimeStep)
        {
            // A false result from the shared enemy update is passed straight out as this Update's
            // result.
            if (!m_Enemy.InternalUpdate(fTimeStep)) { return false; }

            if (m_Enemy.GetState() == EnemyState.Active)
            {

                m_fTriggerTimer = CMath.Max(0, m_fTriggerTimer - fTimeStep);
                // Keeps the previous value so the single frame where the timer reaches zero can be
                // detected and the landing splash played once.
                var fJumpTimer = m_fJumpTimer;
                m_fJumpTimer = CMath.Max(0, m_fJumpTimer - fTimeStep * m_fJumpSpeedScale);

                if (m_fJumpTimer <= 0 && fJumpTimer > 0)
                {
                    this.Splash();
                }

                if (m_fTriggerTimer <= 0)
                {

                    // The interval reloads even while a jump is still running, and in that case
                    // the attempt is simply skipped.
                    m_fTriggerTimer = m_fTriggerInterval;

                    if (m_fJumpTimer <= 0)
                    {
                        m_fJumpTimer = 1;
                        // Each jump starts from the water point, and the splash plays there.
                        m_vPos.fY = m_fWaterHeight;
                        this.Splash();
                    }
                }

                if (m_fJumpTimer > 0)
                {

                    // As the timer falls from 1 to 0, this runs from 0 to 1, so the smoothstepped
                    // flip turns the fish fully over by the landing.
                    var fFlipInterval = CMath.Clamp(1 - m_fJumpTimer, 0, 1);
                    m_fJumpFlip = m_fDirection * CMath.SmoothStep(fFlipInterval) * 180;

                    // Sine of timer times pi is 0 at both ends and 1 at timer 0.5, so the fish
                    // reaches its placed position at mid-jump.
                    var fHeight = CMath.Sin(m_fJumpTimer * CMath.Pi());
                    m_vPos.fY = m_fWaterHeight - fHeight * m_fJumpHeight;

                    //did we step on somebody?
                    if (m_Enemy.GetState() == EnemyState.Active && m_bVisCheck)
                    {
                        var iType = m_Manager.GetPlayer().EnemyCollisionTest(this, true, true);
                        if ((iType == EPlayerEnemyCollision.KillJumpOn) || (iType == EPlayerEnemyCollision.KillInvuln))
                        {
                            m_Enemy.SetDead(false);
                        }

                        // The second player is skipped once the first player's kill has started
                        // the dying state.
                        if (m_Enemy.GetState() != EnemyState.Dying)
                        {
                            var pSecondPlayer = m_Manager.GetSecondPlayer();
                            if (pSecondPlayer != null)
                            {
                                iType = pSecondPlayer.EnemyCollisionTest(this, true, true);
                                if ((iType == EPlayerEnemyCollision.KillJumpOn) ||
                                    (iType == EPlayerEnemyCollision.KillInvuln))
                                {
                                    m_Enemy.SetDead(false);
                                }
                            }
                        }
                    }

                }
            }
            return true;
        }


        protected void Splash()
        {
            // The sound always plays, but particles are only spawned when the fish passed the
            // visibility check.
            CGameSounds.Play(EGameSound.SmallSplash, 1, 1, m_vPos);
            if (m_bVisCheck == true)
            {
                new CParticleEmitterEntity(
                    m_Manager,
                    m_Manager.GetParticleDef(EParticleDef.SmallSplash),
                    m_vPos);
            }
        }

        public override void Render()
        {
            // Nothing is drawn while submerged.
            if (m_fJumpTimer <= 0)
            {
                return;
            }

            CRenderBuffer pRB = m_Manager.GetSceneRenderBuffer(0);

            var flip = CXForm2D.GetTempInstance();
            var squash = CXForm2D.GetTempInstance();
            CXForm2D.GetTempInstance();
            CXForm2D.GetTempInstance();
            var tail = CXForm2D.GetTempInstance();

            // fNod, at ±0.05, squashes X and Y in opposite directions. fNodAmt and fTailFlap drive
            // the tail's swing and flap at their own rates.
            float fNod = 0.05f * CMath.Sin(GetAbsoluteTime() * 8);
            float fNodAmt = CMath.Sin(GetAbsoluteTime() * 12);
            float fTailFlap = CMath.Sin(GetAbsoluteTime() * 30);

            float fSquashY = 1 - fNod;
            float fSquashX = 1 + fNod;

            // This is the root transform: rotation is the jump flip plus any death spin, and the
            // first scale mirrors by direction.
            flip.Set(
              m_fJumpFlip + m_Enemy.m_fDeathSpin, m_fDirection, 1,
              m_vPos.fX, m_vPos.fY, 0,
              null);

            // Parented to the flip transform, so the body squash follows the fish's position and
            // rotation.
            squash.Set(
              0, fSquashY, fSquashX,
              0, 0, 0,
              flip);

            // The tail sits at (-2, 17 * fSquashX) in the flipped space, swings up to 10 degrees
            // and its second scale flaps between 0.7 and 1.3.
            tail.Set(
              10 * fNodAmt, 1, 1 - 0.3f * fTailFlap,
              -2, 17 * fSquashX, 0,
              flip);

            // The tail is drawn before the body at the same depth, and both take the enemy's tint.
            pRB.DrawSprite(tail, m_xSprites.Get((int)EFishSprite.Tail), m_Enemy.m_uCol, EntityDepth.Enemy + 0.01f);
            pRB.DrawSprite(squash, m_xSprites.Get((int)EFishSprite.Body), m_Enemy.m_uCol, EntityDepth.Enemy + 0.01f);

        }

    }
}
