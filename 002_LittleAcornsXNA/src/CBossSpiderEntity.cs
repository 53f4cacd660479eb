/*
 * Drives a boss spider enemy: it follows its base path, sways sideways on a sine wave while
 * visible, tests collisions against one or two players, and draws itself as a hierarchy of
 * transforms for body, legs, antennae, eyes, pupils and a web strand. Init builds the sprite set
 * that Render relies on, reads the facing from the sign of the placed X scale and registers the
 * spider as the level's boss. Update passes the web angle to Render through a field. Update's sway
 * and web swing and Render's pose all read the same absolute time, so they stay in phase.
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
    public class CBossSpiderEntity : CPathedEntity
    {
        /// <summary>
        /// Facing sign, -1 or 1. Init sets it from the placed scale and Update sets it from
        /// horizontal movement.
        /// </summary>
        protected float m_fDirection;
        /// <summary>
        /// Rotation of the web strand, written by Update and read by Render; it stays 0 until the
        /// spider is active and visible.
        /// </summary>
        protected float m_fWebAngle;
        protected CSpriteSet m_xSprites;

        public CBossSpiderEntity(CEntityManager mgr, CEntityInstanceData inst)
            : base(mgr, inst)
        {
            SetCollisionBounds(70, 70, 74, 76);

            m_bHoldUntilPlayerSpawns = true;
            // The enemy component carries state, colour, blink and death spin for this entity;
            // flagging it as a boss is the only setup done to it here.
            m_Enemy = new CEnemy();
            m_Enemy.m_bIsABoss = true;
            m_fWebAngle = 0;
        }

        public override void Init()
        {
            m_Enemy.Init(this);
            Init(false);

            m_xSprites = new CSpriteSet();
            // Sprites are fetched later by casting EBossSpiderSprite values to int, so the row
            // order of g_aBossSpiderFrames is tied to that enum.
            m_xSprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.EnemyBossSpider), g_aBossSpiderFrames, (int)EBossSpiderSprite.Count);

            // A negative instance X scale faces the spider -1; a zero or positive scale gives 1.
            m_fDirection = m_InstanceData.GetXForm().m_fXScale < 0 ? -1.0f : 1.0f;

            m_Manager.GetLevelData().SetBoss(this);
        }

        public override bool Update(float fTimeStep)
        {
            // When the enemy component's update reports false, this returns false at once and
            // skips path movement, sway and collisions.
            if (m_Enemy.InternalUpdate(fTimeStep) == false)
            {
                return false;
            }

            // Only an Active enemy moves and collides; in other states only InternalUpdate runs.
            if (m_Enemy.GetState() == EnemyState.Active)
            {
                base.Update(fTimeStep);

                if (m_bVisCheck)
                {
                    // Sway is added after base.Update has moved the spider along its path. Both
                    // terms use sin(4t): when it is 1, X gains 35 and the web tilts -3, so the
                    // strand leans against the swing.
                    m_fWebAngle = -CMath.Sin(GetAbsoluteTime() * 4) * 3;
                    float xa = 35 * CMath.Sin(GetAbsoluteTime() * 4);
                    m_vPos.fX += xa;

                    // Each present player tests itself against this spider; the second player is
                    // optional and may be null.
                    m_Manager.GetPlayer().EnemyCollisionTest(this);
                    CPlayerEntity pe = m_Manager.GetSecondPlayer();
                    if (pe != null)
                    {
                        pe.EnemyCollisionTest(this);
                    }

                    // The 1-unit dead band stops tiny moves from flipping the facing. Moving
                    // toward +X by more than 1 sets -1, and moving toward -X sets 1.
                    if (m_vPos.fX > m_vPrevPos.fX + 1.0f)
                    {
                        m_fDirection = -1.0f;
                    }
                    if (m_vPos.fX < m_vPrevPos.fX - 1.0f)
                    {
                        m_fDirection = 1.0f;
                    }
                }
            }


            return true;
        }

        public override void Render()
        {
            CRenderBuffer buffer = m_Manager.GetSceneRenderBuffer(0);
            float timestep = CBase.GetTimeStep();

            m_fDirection = 1;
            // zangle rocks the whole spider by up to 5 either way at sin(2t).
            float zangle = 5 * CMath.Sin(GetAbsoluteTime() * 2);
            float t = CMath.Sin(GetAbsoluteTime() * 3);

            // The pupils look toward the nearest player. After normalising, X is scaled to at most
            // 16, and Y is doubled, clamped to -1..1 and scaled by 9. A direction of (0.6, 0.8)
            // gives gx 9.6 and gy 9, since 1.6 clamps to 1.
            SVector2D tdelta = m_Manager.GetNearestPlayer(m_vPos).GetPosition() - m_vPos;
            tdelta.Normalize();
            float gx = tdelta.fX * 16.0f;
            float gy = CMath.Clamp(tdelta.fY * 2.0f, -1.0f, 1.0f) * 9.0f;

            // The root transform's X scale is m_fDirection, which mirrors the pupils' offset.
            // Negating gx cancels that mirroring, so the gaze still points at the player.
            if (m_fDirection < 0)
            {
                gx = -gx;
            }

            // Body squash and stretch of up to 5%. The eyes offset shrinks with it, so they stay
            // attached.
            float widthScale = 0.05f * CMath.Sin(GetAbsoluteTime() * 6);

            CXForm2D xfRoot = CXForm2D.GetTempInstance();
            CXForm2D xfBody = CXForm2D.GetTempInstance();
            CXForm2D xfEyes = CXForm2D.GetTempInstance();
            CXForm2D xfLegs = CXForm2D.GetTempInstance();
            CXForm2D xfPupils = CXForm2D.GetTempInstance();
            CXForm2D xfWeb = CXForm2D.GetTempInstance();

            // The root carries position, rock, death spin and facing. Body, eyes and pupils chain
            // from it, so changing the root moves the whole spider.
            xfRoot.Set(zangle + m_Enemy.m_fDeathSpin, m_fDirection, 1.0f, m_vPos.fX, m_vPos.fY);
            xfBody.Set(0.0f, 1.0f + widthScale, 1.0f - widthScale, 0, 0, 0, xfRoot);
            xfEyes.Set(-zangle * 0.3f, 1.0f, 1.0f, 0, 0 + 66 * (1 - widthScale), 0, xfRoot);
            xfPupils.Set(0.0f, 1.0f, 1.0f, gx, gy, 0.0f, xfEyes);
            float ewiggle = CMath.Sin(GetAbsoluteTime() * 4) * 10;
            // One transform is reused for both legs and both antennae, with each Set followed by
            // its DrawSprite before the next Set. Left-side parts use X scale -1 to mirror the
            // sprite and rotate by the opposite wiggle, up to 10.
            xfLegs.Set(ewiggle, -1.0f, 1.0f, -56, 0, 0, xfBody);
            buffer.DrawSprite(xfLegs, m_xSprites.Get((int)EBossSpiderSprite.Legs), m_Enemy.m_uCol, -0.5f);
            xfLegs.Set(-ewiggle, 1.0f, 1.0f, 56, 0, 0, xfBody);
            buffer.DrawSprite(xfLegs, m_xSprites.Get((int)EBossSpiderSprite.Legs), m_Enemy.m_uCol, -0.5f);

            // Negating the wiggle puts the antennae in opposite phase to the legs.
            ewiggle = -ewiggle;
            xfLegs.Set(ewiggle, -1.0f, 1.0f, -4, 80, 0, xfBody);
            buffer.DrawSprite(xfLegs, m_xSprites.Get((int)EBossSpiderSprite.Antenna), m_Enemy.m_uCol, -0.5f);
            xfLegs.Set(-ewiggle, 1.0f, 1.0f, 4, 80, 0, xfBody);
            buffer.DrawSprite(xfLegs, m_xSprites.Get((int)EBossSpiderSprite.Antenna), m_Enemy.m_uCol, -0.5f);


            // The web has no parent, so it ignores rock, squash and facing. It sits at the world
            // position offset by -80 in Y and is stretched 20 times in Y.
            xfWeb.Set(m_fWebAngle, 1.0f, 20.0f, m_vPos.fX, m_vPos.fY - 80);
            buffer.DrawSprite(xfWeb, m_xSprites.Get((int)EBossSpiderSprite.Web), m_Enemy.m_uCol, -0.5f);

            buffer.DrawSprite(xfBody, m_xSprites.Get((int)EBossSpiderSprite.Body), m_Enemy.m_uCol, -0.5f);
            // While blinking, the eyes are drawn black and the pupils are hidden.
            if (m_Enemy.m_xBlinker.Blink() == true)
            {
                buffer.DrawSprite(xfEyes, m_xSprites.Get((int)EBossSpiderSprite.Eyes), 0xff000000, -0.5f);
            }
            else
            {
                buffer.DrawSprite(xfEyes, m_xSprites.Get((int)EBossSpiderSprite.Eyes), m_Enemy.m_uCol, -0.5f);
                buffer.DrawSprite(xfPupils, m_xSprites.Get((int)EBossSpiderSprite.Pupils), m_Enemy.m_uCol, -0.5f);
            }
        }

        private static SSpriteFrame[] g_aBossSpiderFrames = {
			// big spider
            new SSpriteFrame( 0, 0, 164, 178, 82, 89),
            new SSpriteFrame( 164, 0, 90, 195, 16, 75),		// legs
            new SSpriteFrame( 124, 192, 58, 58, 11, 1+13),		// back legs
            new SSpriteFrame( 0, 179, 112, 48, 57, 48-24),		// eyes
            new SSpriteFrame( 26, 226, 78, 26, 39, 13),			// pupils
            new SSpriteFrame( 221, 223, 21, 33, 10, 33),			// web
        };
    }
}
