/*
 * A wrecking-ball enemy hanging from a pivot, which is its link target's position or its own.
 * While active, it runs the base pathed update. Any player within 72 units of the ball is either
 * pushed back out to that radius and damaged, or kills the ball if invincible. Render draws the
 * pivot, the ball rotated to point away from the pivot, and a sagging rope of 8 points that fades
 * out while the enemy dies.
 */
using System;
using System.Linq;
using TwoDeeXNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LittleAcornsXNA
{
    public class CWreckingBallEntity : CPathedEntity
    {

        /// <summary>
        /// Frame 0 is drawn at the pivot and frame 1 as the ball.
        /// </summary>
        private static SSpriteFrame[] g_aWreckingBallFrames = new SSpriteFrame[] {
             new SSpriteFrame(  0, 103, 25, 25, 12, 12),
             new SSpriteFrame(  5, 2, 115, 100, 58, 45)
            };

        private const int k_iNumPoints = 8;

        /// <summary>
        /// Fixed when Init runs and not moved afterward.
        /// </summary>
        protected SVector2D m_vPivot;

        protected CMaterial m_xRopeMtl = new CMaterial();
        /// <summary>
        /// Rope and pivot alpha, which falls from 1 to 0 while dying.
        /// </summary>
        protected float m_fRopeFade = 1;

        protected CSpriteSet m_xSprites = new CSpriteSet();
        protected CXForm2D m_xfPivot = new CXForm2D();
        protected CXForm2D m_xfBall = new CXForm2D();

        /// <summary>
        /// Scratch buffer for the rope points, refilled on every Render.
        /// </summary>
        SVector2D[] m_avPoints = new SVector2D[k_iNumPoints];

        public CWreckingBallEntity(CEntityManager rMgr, CEntityInstanceData rInstance) : base(rMgr, rInstance)
        {

            SetCollisionBounds(28, 28, 28, 28);
            m_fVisCheckRadius = 64;

            m_Enemy = new CEnemy();
        }

        public override void Init()
        {

            m_Enemy.Init(this);
            Init(false);

            m_xSprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.EnemyWreckingBall), g_aWreckingBallFrames, (int)EWreckingBallSprite.Count);

            var pRootEntity = (m_LinkTarget != null) ? m_LinkTarget : this;

            m_vPivot = pRootEntity.GetPosition();
            m_vPos = m_InstanceData.GetPos();

            m_xfPivot.Set(0, 1, 1, m_vPivot.fX, m_vPivot.fY, 0, null);
            m_xfBall.Set(0, 1, 1, m_vPos.fX, m_vPos.fY, 0, null);

            // Cloned so that swapping in the rope texture does not alter the manager's shared rope
            // material.
            m_xRopeMtl = m_Manager.GetRopeMaterial().Clone();
            m_xRopeMtl.m_Texture = m_Manager.GetEntityMaterial(EEntityTexture.Rope).m_Texture;

            m_fRopeFade = 1;

            // Widened to cover the whole rope: a 200-unit rope gives a radius of 264.
            m_fVisCheckRadius = 64 + (m_vPos - m_vPivot).Magnitude();
        }

        public override bool Update(float fTimeStep)
        {

            if (!m_Enemy.InternalUpdate(fTimeStep)) { return false; }

            if (m_Enemy.GetState() == EnemyState.Active)
            {

                base.Update(fTimeStep);

                if (m_bVisCheck)
                {

                    float fR = 72;
                    // Players are tested at a point 40 units above their position.
                    var vPlayerOff = new SVector2D(0, -40);

                    for (int i = 0; i < m_Manager.GetNumPlayers(); ++i)
                    {
                        var vPlayerPos = m_Manager.GetPlayer(i).GetPosition() + vPlayerOff;

                        // A plain distance (not squared), compared directly against the 72-unit
                        // radius.
                        var fDist = (m_vPos - vPlayerPos).Magnitude();
                        if (fDist < fR)
                        {
                            bool bPlayerInvuln = m_Manager.GetPlayer(i).IsInvincible();

                            if (bPlayerInvuln == true)
                            {
                                // An invincible player kills the ball, and the loop still goes on
                                // to test the remaining players.
                                m_Enemy.SetDead(false);
                            }
                            else
                            {
                                // Pushes the player back onto the 72-unit circle around the ball.
                                // A player 50 units away gets a 22-unit push directly away from
                                // the ball before taking damage.
                                var vDelta = vPlayerPos - m_vPos;
                                vDelta.Normalize();

                                var vTarget = m_vPos + vDelta * fR;

                                vDelta = vTarget - vPlayerPos;
                                m_Manager.GetPlayer(i).AddMovingPlatformDelta(vDelta);
                                m_Manager.GetPlayer(i).TakeDamage(this);
                            }
                        }
                    }
                }
            }

            if (m_Enemy.GetState() == EnemyState.Dying)
            {
                // At 4 per second, the rope fades out in 0.25 s.
                m_fRopeFade = CMath.Max(0, m_fRopeFade - 4 * fTimeStep);
            }

            return true;
        }

        public override void Render()
        {

            CRenderBuffer pRB = m_Manager.GetSceneRenderBuffer(1);

            float fRopeAlpha = m_fRopeFade;
            uint uCol = CRender.RGBA(fRopeAlpha, fRopeAlpha, fRopeAlpha, fRopeAlpha);
            pRB.DrawSprite(m_xfPivot, m_xSprites.Get(0), uCol, EntityDepth.GrapplePoint);

            // Angle of the ball from the pivot in degrees, with atan2 taking dx before dy. A ball
            // hanging straight below gives 0.
            float fRot = 180 * (CMath.ATan2(m_vPos.fX - m_vPivot.fX, m_vPos.fY - m_vPivot.fY) / CMath.Pi());
            m_xfBall.Set(-fRot + m_Enemy.m_fDeathSpin, 1, 1, m_vPos.fX, m_vPos.fY, 0, null);

            uCol = 0xFFFFFFFF;
            pRB.DrawSprite(m_xfBall, m_xSprites.Get(1), uCol, EntityDepth.GrapplePoint);

            if (m_fRopeFade > 0)
            {

                // Compute control points
                SVector2D v0 = m_vPos;
                SVector2D c0 = m_vPivot;

                SVector2D c = c0 - v0;
                float len = c.Magnitude();
                // The sag is 5% of the horizontal span, added along a sine, so the ends stay
                // fixed. A 200-unit span sags 10 units at the middle.
                float fSag = 0.05f * CMath.FAbs(c.fX);

                for (int i = 0; i < k_iNumPoints; i++)
                {
                    // t runs from 0 at the ball to 1 at the pivot in steps of 1/7.
                    float t = i / (float)(k_iNumPoints - 1);
                    m_avPoints[i] = v0.Lerp(c0, t);
                    m_avPoints[i].fY += fSag * CMath.Sin(t * CMath.Pi());
                }

                uCol = CRender.RGBA(fRopeAlpha, fRopeAlpha * 0.6f, fRopeAlpha * 0.5f, fRopeAlpha);
                // The final argument scales with the rope's length.
                pRB.DrawThickLine(m_xRopeMtl, m_avPoints, k_iNumPoints, 15,
                        -0.9f, uCol, 0.075f, 0.425f, 0, len * 0.0325f);

            }

        }

    }

}
