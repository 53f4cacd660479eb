/*
 * Draws a sign as two sprites: an upright pole and an arrow that keeps the placed rotation and
 * scale but rocks back and forth over time. The constructor fixes both transforms from the
 * instance data. Init must run before Render so the sprite set holds the pole and arrow frames.
 * Update does nothing and only returns true.
 */
using TwoDeeXNA;
using Microsoft.Xna.Framework;

namespace LittleAcornsXNA
{
    public class CArrowSignEntity : CEntity
    {
        public CArrowSignEntity(CEntityManager mgr, CEntityInstanceData inst)
            : base(mgr, inst)
        {
			m_fVisCheckRadius = 64.0f; // give it something larger due to wobbly bits

			float fRot = inst.GetXForm().m_fRot;
			float fXS = inst.GetXForm().m_fXScale;
			float fYS = inst.GetXForm().m_fYScale;

			// Both transforms sit 10 units above the entity position. The arrow takes the placed
			// rotation and scale, while the pole ignores them and stays upright at unit scale.
			m_xfArrow.Set(fRot, fXS, fYS, m_vPos.fX, m_vPos.fY - 10.0f, 0.0f, null);
			m_xfPole.Set(0.0f, 1.0f, 1.0f, m_vPos.fX, m_vPos.fY - 10.0f, 0.0f, null);
        }

        public override void Init()
        {
			m_xSprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.ArrowSign), s_aArrowSignFrames, (int)EArrowSignSprite.Count);
        }

        public override bool Update(float fTimeStep) 
        { 
			return(true); 
        }

        public override void Render()
        {
			CRenderBuffer pRB = m_Manager.GetSceneRenderBuffer(0);

			uint uColour = 0xffffffff;
			pRB.DrawSprite(m_xfPole, m_xSprites.Get((int)EArrowSignSprite.Pole), uColour, 18.0f);

			float fWobble = CMath.Sin((m_Manager.GetAbsoluteTime() * 7.0f));
			// The wobble transform is parented to m_xfArrow, so its swing of up to ±5 (sine of
			// absolute time × 7, period 2π/7) is added on top of the placed rotation rather than
			// replacing it.
			m_xfWobble.Set(fWobble * 5.0f, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, m_xfArrow);
			pRB.DrawSprite(m_xfWobble, m_xSprites.Get((int)EArrowSignSprite.Arrow), uColour, 18.0f);
        }

		private CXForm2D m_xfPole = new CXForm2D();
		private CXForm2D m_xfArrow = new CXForm2D();
		private CXForm2D m_xfWobble = new CXForm2D();

        private static SSpriteFrame[] s_aArrowSignFrames =
        {
			// pole + arrow
            new SSpriteFrame(  0,  0,  18, 48,   9,  0 ),
            new SSpriteFrame( 20,  2,  54, 44,  26, 22 )
        };

        private enum EArrowSignSprite
        {
            Pole,

            Arrow,

            Count
        };

		private CSpriteSet m_xSprites = new CSpriteSet();
	}
}
