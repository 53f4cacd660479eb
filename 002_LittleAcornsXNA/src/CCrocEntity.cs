/*
 * Runs a crocodile that serves as a moving platform. It bobs on a sine wave, and on a timed
 * schedule it opens, sinks with a chomp and rises back, and it is inactive while chomping. The
 * state flows Idle, Opening, Chomp, Rising and back to Idle, driven by m_fStateTimer counting down
 * from 1 at a rate set per state. PreUpdate places the croc vertically for its current state and
 * detects a player landing on it, which stuns it. Update advances the chomp schedule and the state
 * machine and decays the stun. Render poses the jaws, pupils and blink overlay from the same state
 * and timers.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

using TwoDeeXNA;

namespace LittleAcornsXNA
{
    // Moving platform
    public class CCrocEntity : CMovingPlatformEntity
    {
        /// <summary>
        /// Drives the blink overlay; it is advanced at the end of Update.
        /// </summary>
        protected CBlinker m_xBlinker;

        /// <summary>
        /// Current phase of the chomp sequence. In each state other than Idle, m_fStateTimer runs
        /// from 1 down to 0.
        /// </summary>
        protected ECrocState m_eCrocState;
        protected float m_fDirection;
        protected float m_fStateTimer;
        protected CSpriteSet m_xSprites;

        /// <summary>
        /// Schedule time, recomputed each Update from phase, speed and absolute time.
        /// </summary>
        protected float m_fCycleTime;
        /// <summary>
        /// Chomps per path cycle. It is 1 unless the instance's extra data gives a value between 0
        /// and 100.
        /// </summary>
        protected float m_fChompsPerCycle;
        /// <summary>
        /// Schedule time of the next chomp; 0 means nothing has been scheduled yet.
        /// </summary>
        protected float m_fNextTrigger;
        /// <summary>
        /// How far the croc sinks in Y during a chomp, measured from m_vBasePos.
        /// </summary>
        protected float m_fDescendAmount;
        protected SVector2D m_vBasePos;

        /// <summary>
        /// Seconds of stun left. While it is above 0, the Idle state ignores chomp triggers.
        /// </summary>
        protected float m_fStunTimer;

        /// <summary>
        /// Whether any player stood on the croc last frame, used to spot the frame a player lands.
        /// </summary>
        protected bool m_bPlayerOn;

        public CCrocEntity(CEntityManager mgr, CEntityInstanceData inst)
            : base(mgr, inst)
        {
            m_xSprites = new CSpriteSet();
            m_xSprites.Init(mgr.GetEntityMaterial(EEntityTexture.EnemyCroc), s_aCrocFrames, (int)ECrocSprite.Count);

            m_xBlinker = new CBlinker();
        }

        public override void Init()
        {
            base.Init();

            SetCollisionBounds(55, 55, 0, 24);

            m_fStateTimer = 0.0f;
            m_eCrocState = ECrocState.Idle;

            m_fDescendAmount = 128.0f;
            // Captured after base.Init, so PreUpdate's bobbing and sinking offsets are measured
            // from the initialised position.
            m_vBasePos = m_vPos;

            m_fStateTimer = 0.0f;

            m_fDirection = m_InstanceData.GetXForm().m_fXScale < 0.0f ? -1.0f : 1.0f;

            m_fCycleTime = 0.0f;
            m_fNextTrigger = 0.0f;

            m_fChompsPerCycle = 1;

            m_fStunTimer = 0.0f;

            m_bPlayerOn = false;

            // Extra data must be text that Convert.ToSingle can read. Values outside (0, 100),
            // such as 0 or 250, keep the default of 1.
            string extra = m_InstanceData.GetExtraData();
            if (extra.Length > 0)
            {
                float value = Convert.ToSingle(extra);
                if (value > 0.0f && value < 100.0f)
                {
                    m_fChompsPerCycle = value;
                }
            }
        }

        public override void PreUpdate(float fTimeStep)
        {
            base.PreUpdate(fTimeStep);

            // The bob offset is 8 + 8·sin, so Y stays between base and base + 16. m_fDeSync shifts
            // each croc's phase.
            m_vPos.fY = m_vBasePos.fY + 8.0f + CMath.Sin((m_Manager.GetAbsoluteTime() + m_fDeSync) * 2.5f) * 8.0f;
            // Rising eases the offset back from 128 to 0 as the timer falls from 1. Chomp runs the
            // reverse, from 0 to 128.
            if (m_eCrocState == ECrocState.Rising)
            {
                m_vPos.fY += CMath.SmoothStep(m_fStateTimer) * m_fDescendAmount;
            }

            // m_bActive is false only during Chomp.
            m_bActive = true;
            if (m_eCrocState == ECrocState.Chomp)
            {
                m_vPos.fY += CMath.SmoothStep(1.0f - m_fStateTimer) * m_fDescendAmount;

                m_bActive = false;
            }

            // playerOn is true if either player's current moving platform is this croc.
            CMovingPlatformEntity mplatform = m_Manager.GetPlayer().GetCurrentMovingPlatform();
            bool playerOn = mplatform == this;
            CPlayerEntity secondPlayer = m_Manager.GetSecondPlayer();
            if (secondPlayer != null)
            {
                mplatform = secondPlayer.GetCurrentMovingPlatform();
                playerOn |= mplatform == this;
            }

            // A stun can start in Idle or in the last quarter of Rising, where a timer at or below
            // 0.25 is the final 0.5 s. It starts only on the frame a player lands, and only once
            // any earlier stun is down to 0.5 s or less. It lasts 4 s and pops particles at the
            // nearest player.
            if (m_eCrocState == ECrocState.Idle || (m_eCrocState == ECrocState.Rising && m_fStateTimer <= 0.25f))
            {
                if (m_fStunTimer <= 0.5f && m_bPlayerOn == false)
                {
                    if (playerOn)
                    {
                        m_fStunTimer = 4.0f;

                        SParticleEmitterDef popDef = m_Manager.GetParticleDef(EParticleDef.EnemyKill);

                        SVector2D target = m_Manager.GetNearestPlayer(m_vPos).GetPosition();
                        new CParticleEmitterEntity(m_Manager, popDef, target);

                        CGameSounds.Play(EGameSound.EnemyPop);
                    }
                }
            }

            // Stored after the check, so the next frame can tell a landing apart from a player who
            // was already standing on the croc.
            m_bPlayerOn = playerOn;
        }

        public override bool Update(float fTimeStep)
        {
            float absTime = m_Manager.GetAbsoluteTime();
            float baseSpeed = 4.0f;
            // One path cycle lasts 4 / m_fSpeed seconds. At speed 2 that is 2 s, and 2 chomps per
            // cycle then trigger every 1 s.
            float cycle = baseSpeed / m_fSpeed;

            // Phase times cycle offsets each croc's schedule, while the 2/3 constant shifts every
            // croc equally.
            m_fCycleTime = (m_fPhase * cycle) + absTime + (2.0f / 3.0f);
            bool trigger = false;
            // The first crossing only schedules, because m_fNextTrigger starts at 0.
            // m_fNextTrigger advances by at most one interval per frame, and a trigger outside
            // Idle is not acted on.
            if (m_fCycleTime > m_fNextTrigger)
            {
                if (m_fNextTrigger > 0.0f)
                {
                    trigger = true;
                }
                if (cycle > 0.0f)
                {
                    m_fNextTrigger += cycle / m_fChompsPerCycle;
                }
            }

            base.Update(fTimeStep);

            switch (m_eCrocState)
            {
                case ECrocState.Opening:
                    // At 1.5 per second, Opening lasts about 0.67 s. A splash then plays 35 ahead
                    // in the facing direction and 50 along Y.
                    m_fStateTimer -= fTimeStep * 1.5f;
                    if (m_fStateTimer <= 0.0f)
                    {
                        m_fStateTimer = 1.0f;
                        m_eCrocState = ECrocState.Chomp;

                        CGameSounds.Play(EGameSound.SmallSplash, 1.0f, 1.0f, m_vPos);

                        SVector2D spos = m_vPos + new SVector2D(m_fDirection * 35.0f, 50.0f);
                        SParticleEmitterDef pdef = m_Manager.GetParticleDef(EParticleDef.SmallSplash);
                        new CParticleEmitterEntity(m_Manager, pdef, spos);
                    }
                    break;

                case ECrocState.Chomp:
                    // Chomp lasts about 0.83 s. At its end the facing is taken from horizontal
                    // movement with a 0.1 dead band, and movement toward +X gives -1.
                    m_fStateTimer -= fTimeStep * 1.2f;
                    if (m_fStateTimer <= 0.0f)
                    {
                        m_fStateTimer = 1.0f;
                        m_eCrocState = ECrocState.Rising;

                        if (m_vPos.fX > m_vPrevPos.fX + 0.1f)
                        {
                            m_fDirection = -1;
                        }
                        if (m_vPos.fX < m_vPrevPos.fX - 0.1f)
                        {
                            m_fDirection = 1;
                        }
                    }
                    break;

                case ECrocState.Rising:
                    // Rising takes 2 s at 0.5 per second.
                    m_fStateTimer -= fTimeStep * 0.5f;
                    if (m_fStateTimer <= 0.0f)
                    {
                        m_fStateTimer = 1.0f;
                        m_eCrocState = ECrocState.Idle;
                    }
                    break;

                case ECrocState.Idle:
                default:
                    // A stunned croc skips the trigger. The trigger is not queued, because it is
                    // recomputed every frame.
                    if (trigger && m_fStunTimer <= 0.0f)
                    {
                        m_fStateTimer = 1.0f;
                        m_eCrocState = ECrocState.Opening;
                    }
                    break;
            }

            // The stun decays here and is clamped at 0.
            m_fStunTimer = CMath.Max(0, m_fStunTimer - fTimeStep);

            m_xBlinker.Update(fTimeStep);

            return true;
        }

        public override void Render()
        {
            CRenderBuffer buffer = m_Manager.GetSceneRenderBuffer(0);

            CXForm2D xfLower = CXForm2D.GetTempInstance();
            CXForm2D xfUpper = CXForm2D.GetTempInstance();
            CXForm2D xfPupils = CXForm2D.GetTempInstance();
            CXForm2D xfTeeth = CXForm2D.GetTempInstance();
            CXForm2D xfBlink = CXForm2D.GetTempInstance();

            uint colour = 0xffffffff;

            // Default state
            float flare = 0.0f;
            float height = 0.0f;

            if (m_eCrocState == ECrocState.Opening)
            {
                // Opening lifts the upper jaw factor from 0 to 0.3.
                height = CMath.SmoothStep(1.0f - m_fStateTimer) * 0.3f;
            }
            if (m_eCrocState == ECrocState.Chomp)
            {
                // nTimer goes from 0.25 at the start of Chomp to its 1.5 cap, so jawSwing rises
                // from 0.71 to 1 and then falls to -1. height therefore opens to 1.0, is back at
                // 0.3 when nTimer is 1 (timer about 0.57) and ends at -0.4. flare eases the lower
                // jaw out to 50 once the timer falls to 2/3.
                float nTimer = CMath.Clamp(2.0f - m_fStateTimer * 1.75f, 0.0f, 1.5f);

                float fJawSwing = CMath.Sin(nTimer * CMath.Pi());
                flare = CMath.SmoothStep(CMath.Clamp((1.0f - m_fStateTimer) * 3, 0, 1)) * 50;

                height = 0.3f + fJawSwing * 0.7f;
            }

            float fEyeWobble = CMath.Sin((m_Manager.GetAbsoluteTime() + m_fDeSync) * 3.0f);
            // While stunned, the lower jaw shakes with a period of 2/3 s of stun and an amplitude
            // of 1.5 times the time left. At 3.5 s left it is sin(10.5π)·5.25 = 5.25, and it fades
            // to 0 as the stun ends.
            float fJaw = CMath.Sin(m_fStunTimer * CMath.Pi() * 3.0f) * m_fStunTimer * 1.5f;

            float baseHeight = 16.0f;
            // The lower jaw transform carries the facing flip, so the child upper jaw, pupil,
            // teeth and blink transforms mirror with it.
            xfLower.Set(m_fDirection * flare + fJaw, m_fDirection, 1.0f, m_vPos.fX, m_vPos.fY + -baseHeight);
            // height times 40 is the upper jaw's rotation, 40 at full open.
            xfUpper.Set(height * 40.0f, 1.0f, 1.0f, 46.0f, 14.0f, 0.0f, xfLower);
            // The pupils slide between X -31.5 and -18.5 as fEyeWobble swings.
            xfPupils.Set(0.0f, 1.0f, 1.0f, -25 + 6.5f * fEyeWobble, -10.0f, 0.0f, xfUpper);
            xfTeeth.Set(0.0f, 1.0f, 1.0f, -15.0f, 4.0f, 0.0f, xfUpper);
            xfBlink.Set(0, 1, 1, 0.0f, -4, 0, xfUpper);

            buffer.DrawSprite(xfTeeth, m_xSprites.Get((int)ECrocSprite.UpperTeeth), colour, 7.85f);

            buffer.DrawSprite(xfLower, m_xSprites.Get((int)ECrocSprite.Lower), colour, 7.85f);
            buffer.DrawSprite(xfUpper, m_xSprites.Get((int)ECrocSprite.Upper), colour, 7.85f);
            buffer.DrawSprite(xfPupils, m_xSprites.Get((int)ECrocSprite.Pupils), colour, 7.85f);

            // The blink overlay also stays on for the whole stun, keeping the eyes closed.
            if (m_xBlinker.Blink() || m_fStunTimer > 0.0f)
            {
                buffer.DrawSprite(xfBlink, m_xSprites.Get((int)ECrocSprite.BlinkOverlay), colour, 7.85f);
            }
        }

        private static SSpriteFrame[] s_aCrocFrames = {
			// Croc
            new SSpriteFrame( 0, 60, 128, 68, 64, -8),
            new SSpriteFrame( 0, 28, 128, 24, 110, 21),
            new SSpriteFrame( 0, 0, 37, 9, 18, 4),
            new SSpriteFrame( 0, 20, 100, 10, 100, 5),
            new SSpriteFrame( 56, 2, 58, 16, 54, 16),
        };
    }
}
