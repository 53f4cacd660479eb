/*
 * Frog enemy: a single-sprite entity whose life and death state is handled by a CEnemy helper.
 * Init must run before Update and Render, because it creates the sprite set and reads the facing
 * direction from the placed instance's transform. Update lets the player kill the frog by jumping
 * on it or while invulnerable. Render draws it mirrored by facing and rotated by the enemy's death
 * spin.
 */
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public class CFrogEntity : CEntity
    {
        public CFrogEntity(CEntityManager mgr, CEntityInstanceData inst) : base(mgr, inst)
        {
            SetCollisionBounds(28.0f, 28.0f, 28.0f, 28.0f);
            m_Enemy = new CEnemy();
        }

        static SSpriteFrame[] g_aFrogFrames = new SSpriteFrame[]
        {
            new SSpriteFrame(  0,   0,  74,  76,  37,  38),
        };

        public override void Init()
        {
            m_Enemy.Init(this);

            m_xSprites = new CSpriteSet();
            m_xSprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.EnemyBee), g_aFrogFrames, (int)EFrogSprite.Count);

            // A negative X scale on the placed instance gives -1, which Render uses to mirror the
            // sprite.
            m_fDirection = m_InstanceData.GetXForm().m_fXScale < 0.0f ? -1.0f : 1.0f;
        }

        public override bool Update(float fTimeStep)
        {
            // Stops and returns false whenever the helper reports false for this step.
            if (!m_Enemy.InternalUpdate(fTimeStep))
                return false;

            // Only an active enemy with m_bVisCheck set tests for player contact. Any other
            // collision result leaves it alive.
            if (m_Enemy.GetState() == EnemyState.Active)
            if (m_bVisCheck)
            {
                EPlayerEnemyCollision col = m_Manager.GetPlayer().EnemyCollisionTest(this, true, true);

                if (col == EPlayerEnemyCollision.KillJumpOn || col == EPlayerEnemyCollision.KillInvuln)
                {
                    m_Enemy.SetDead(false);
                }
            }

            return true;
        }

        public override void Render()
        {
            CRenderBuffer RB = m_Manager.GetSceneRenderBuffer(0);
            float fScale = 1.0f;

            CXForm2D xfBase = CXForm2D.GetTempInstance();
            CXForm2D xfBase2 = CXForm2D.GetTempInstance();

            // Death spin becomes the rotation and m_fDirection the X scale, so a left-facing frog
            // keeps its mirroring while spinning.
            xfBase.Set(m_Enemy.m_fDeathSpin, m_fDirection, 1.0f, m_vPos.fX, m_vPos.fY, 0.0f);
            xfBase2.Set(0.0f, fScale, fScale, 0.0f, 0.0f, 0.0f, xfBase);

            RB.DrawSprite(xfBase2, m_xSprites.Get((int)EFrogSprite.Body), uint.MaxValue, 10.01f);
        }

        protected float m_fDirection;
        protected CSpriteSet m_xSprites;
    }
}
