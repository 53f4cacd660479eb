/*
 * A ghostly old man stands at a signpost, bobbing and pulsing, and hands its text and icon file to
 * the game the first time it is triggered. Init decides whether it starts already triggered and
 * sizes its collision box. While the visibility flag is set, Update turns the ghost to face the
 * nearest player and waits for a touch or an automatic trigger. After triggering, Update raises
 * m_fAnim to 1, and Render uses that value to lift, sway and fade the figure until it is no longer
 * drawn.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


namespace LittleAcornsXNA
{
    /// <summary>
    /// CSignpostEntity
    /// Spooky old man who gives you advice.
    /// </summary>
    public class CSignpostEntity : CEntity
    {
        protected TwoDeeXNA.CSpriteDef m_xGhostSprite;
        protected TwoDeeXNA.CSpriteDef m_xThoughtBubbleSprite;

        protected Single m_fAnimTimer;      // Animation timer
        protected Single m_fLv1SpecialTimer; // Timer for special levels
        protected Single m_fDirection;      // Direction of ghost.
        protected Boolean m_bTriggered;     // Been spoken to.
        protected Single m_fAnim;           // Timer after speaking.

        protected String m_szText;          // Text to speak.

        protected String m_szIconFile;      // Icon.

        /// <summary>
        /// Constructor
        /// </summary>
        public CSignpostEntity(CEntityManager mgr, CEntityInstanceData inst)
            : base(mgr, inst)
        {
            // Set up sprite defs
            m_xThoughtBubbleSprite = new TwoDeeXNA.CSpriteDef();
            m_xGhostSprite = new TwoDeeXNA.CSpriteDef();
            // Both sprites are cut from the same material: the one held in m_xThoughtBubbleSprite
            // is drawn 95 units above the base position and the one in m_xGhostSprite 30 units
            // above it.
            m_xThoughtBubbleSprite.Init(m_Manager.GetEntityMaterial(EEntityTexture.SignpostGhost),
                 0.0f, 0.0f, 58.0f, 58.0f, 28.0f, 21.0f);
            m_xGhostSprite.Init(m_Manager.GetEntityMaterial(EEntityTexture.SignpostGhost),
                 38, 46, 88, 82, 98, 94);

            // A negative X scale on the placed instance starts the ghost at direction -1, but
            // Update overwrites this every frame until triggered.
            m_fDirection = m_InstanceData.GetXForm().m_fXScale < 0 ? -1.0f : 1.0f;

            m_fVisCheckRadius = 130.0f;

            m_szText = inst.Text;
            m_szIconFile = inst.ExtraData;
        }

        /// <summary>
        /// Initialise
        /// </summary>
        public override void Init()
        {
            m_fAnimTimer = 0;
            m_fAnim = 0;
            m_bTriggered = false;

            m_fLv1SpecialTimer = 0.0f;

            CGameData pData = m_Manager.GetGameData();
            int iLevel = pData.GetCurrentLevel();
            // On a cleared level or a repeat attempt the speech is skipped and m_fAnim starts at
            // 1, so Render draws nothing; with debug output on, it always starts untriggered.
            if (pData.LevelCleared(iLevel) || pData.GetAttemptCount() > 1)
            {
                if (!TwoDeeXNA.CBase.ShowDebugOutput())
                {
                    m_bTriggered = true;
                    m_fAnim = 1;
                }
            }

            if (m_LinkTarget != null)
            {
                TwoDeeXNA.SVector2D vTargetPos = m_LinkTarget.GetPosition();
                // With a link target, the third bound becomes this entity's Y minus the target's Y
                // (500 − 380 gives 120) instead of the fixed 20.
                SetCollisionBounds(34.0f, 34.0f, m_vPos.fY - vTargetPos.fY, 20.0f);
            }
            else
            {
                SetCollisionBounds(34.0f, 34.0f, 20.0f, 20.0f);
            }
        }

        /// <summary>
        /// Update
        /// </summary>
        public override Boolean Update(Single fTimeStep)
        {
            m_fAnimTimer += fTimeStep;

            if (m_bVisCheck)
            {
                if (!m_bTriggered)
                {
                    // A player to the right gives -1, and Render uses -m_fDirection as the ghost's
                    // X scale so it faces that player.
                    CPlayerEntity pPlayer = m_Manager.GetNearestPlayer(m_vPos);

                    // compute facing direction based on player pos
                    if (pPlayer.GetPosition().fX > m_vPos.fX)
                        m_fDirection = -1.0f;
                    else
                        m_fDirection = 1.0f;

                    Boolean bHit = !pPlayer.IsSpawning() && (m_Manager.GetGameData().GetCurrentLevel() == 0 || m_Manager.GetGameData().GetCurrentLevel() == 4);  // In level 1 and 5 talk automatically after delay
                    if (bHit)
                    {
                        // The timer grows only on frames where the automatic condition holds, so
                        // it takes 0.45 s of them (about 27 steps at 1/60 s) before bHit stays
                        // true.
                        m_fLv1SpecialTimer += fTimeStep;
                        if (m_fLv1SpecialTimer < 0.45f)
                            bHit = false;
                    }
                    // Either path also needs CanTriggerSignpost, and setting m_bTriggered stops
                    // this branch from firing again.
                    if ((CollisionTest(pPlayer) || bHit) && pPlayer.CanTriggerSignpost())
                    {
                        m_Manager.GetGame().TriggerSignpost(m_szText, m_szIconFile);
                        m_bTriggered = true;
                    }
                }
                else
                {
                    // go up when triggered
                    m_fAnim += fTimeStep * 0.5f;
                    // At 0.5 per second, m_fAnim takes 2 s to climb from 0 to this cap.
                    if (m_fAnim > 1.0f)
                        m_fAnim = 1.0f;
                }
            }

            return true;
        }

        /// <summary>
        /// Render
        /// </summary>
        public override void Render()
        {
            // Colour
            UInt32 ulCol = 0xFFFFFFFF;

            // Temp instances of CXForm.
            TwoDeeXNA.CXForm2D pXForm2 = TwoDeeXNA.CXForm2D.GetTempInstance();

            // Make up a position to oscillate round old man
            TwoDeeXNA.CRenderBuffer pBuffer = m_Manager.GetSceneRenderBuffer(0);
            TwoDeeXNA.SVector2D vPos = this.m_vPos;

            Single fWobbleAttack = (TwoDeeXNA.CMath.Sin(m_fAnimTimer * 2) + TwoDeeXNA.CMath.Sin(m_fAnimTimer * 3.3f)) * 2.5f;
            float fOscX = TwoDeeXNA.CMath.Sin(m_fAnimTimer * 2.1f) * 5.0f;
            float fOscY = TwoDeeXNA.CMath.Cos(m_fAnimTimer * 3.2f) * 5.0f;

            if (m_fAnim > 0.0f)
            {
                // As m_fAnim goes from 0 to 1, the figure rises up to 150 units and sways up to 40
                // units sideways.
                fOscY -= TwoDeeXNA.CMath.RampUp(m_fAnim) * 150.0f;
                fOscX += TwoDeeXNA.CMath.Sin(m_fAnim * 5.0f) * 40.0f;
            }

            vPos.fX += fOscX;
            vPos.fY += fOscY;

            vPos.fY -= 12.0f;

            float fBrightness = 0.7f;
            // Alpha fades linearly with m_fAnim: 0.7 at 0, 0.35 at 0.5, and 0 at 1, which skips
            // all drawing.
            fBrightness *= 1 - m_fAnim;
            if (fBrightness > 0.0f)
            {
                ulCol = TwoDeeXNA.CRender.RGBA(1.0f, 1.0f, 1.0f, fBrightness);
                // Draw the old man.
                pXForm2.Set(-fWobbleAttack * 0.7f, 1.0f, 1.0f,
                    vPos.fX, vPos.fY - 95,
                     0.0f);
                pBuffer.DrawSprite(pXForm2, m_xThoughtBubbleSprite, ulCol, EntityDepth.SignGhost);

                // draw ghost
                pBuffer.SetMask(m_Manager.GetEntityMaterial(EEntityTexture.GhostlyEffect),
                    0.0f, m_fAnimTimer * (-30), 128.0f, 128.0f);
                // The ghost pulses between 0.6 and 1.0 alpha before the same fade is applied.
                fBrightness = 0.6f + 0.4f * (TwoDeeXNA.CMath.Sin(m_fAnimTimer * 3.5f) * 0.5f + 0.5f);
                fBrightness *= 1 - m_fAnim;
                ulCol = TwoDeeXNA.CRender.RGBA(1.0f, 1.0f, 1.0f, fBrightness);
                pXForm2.Set(fWobbleAttack, -m_fDirection, 1, vPos.fX, vPos.fY - 30, 0.0f);
                pBuffer.DrawSprite(pXForm2, m_xGhostSprite, ulCol, EntityDepth.SignGhost);
                // The ghostly mask is set only around the ghost draw and is reset with null
                // straight afterwards.
                pBuffer.SetMask(null, 0, 0, 0, 0);
            }
        }
    }
}
