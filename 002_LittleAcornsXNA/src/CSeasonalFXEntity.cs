/*
 * Wraps a seasonal effect as a level entity. Init picks the style of the current level from the
 * game data and starts the effect at the player's position in scene render buffer 0; Update and
 * Render forward to the effect each frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public class CSeasonalFXEntity : CEntity
    {
        private CSeasonalFX         m_FX;

        //--------------------------------
        public CSeasonalFXEntity(CEntityManager mgr, CEntityInstanceData inst) : base(mgr, inst)
        {
            m_FX                        = new CSeasonalFX();
            
            Init();
        }

        //--------------------------------
        public override void Init()
        {
            // Get seasonal style
            CGameData GD        = m_Manager.GetGameData();
            int iLevel          = GD.GetCurrentLevel();
            int iStyle          = GD.GetLevelStyle(iLevel);
            // A player must already exist when Init runs, since its position seeds the effect.
            SVector2D VPos      = m_Manager.GetPlayer().GetPosition();

            m_FX.Init(m_Manager.GetSceneRenderBuffer(0), iStyle, VPos);
        }

        //--------------------------------
        public override bool Update(float fTimeStep)
        {
            m_FX.Update(fTimeStep);
            return(true);
        }

        //--------------------------------
        public override void Render()
        {
            m_FX.Render(0.0f);
        }
    }
}
