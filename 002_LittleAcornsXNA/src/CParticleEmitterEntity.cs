/*
 * Runs one particle emitter as its own entity: the constructor places and triggers it at once,
 * each Update moves it to the entity's position and steps it, and Update returns true only while
 * the emitter is active.
 */
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public class CParticleEmitterEntity : CEntity
    {

        protected CParticleEmitter m_Emitter;

        // Constructor
        public CParticleEmitterEntity(CEntityManager mgr, SParticleEmitterDef def, SVector2D vPos) : base(mgr, null)
        {
            m_vPos = vPos;
            m_Emitter = new CParticleEmitter(mgr, def, vPos);
            m_Emitter.Trigger();
            Init();
        }

        // Init the entity to its pretrigger state and reset animations
        public override void Init()
        {
        }

        // Update the entity
        public override bool Update(float fTimeStep)
        {
            // Copied every frame so that moving the entity moves where particles spawn.
            m_Emitter.SetPosition(m_vPos);
            m_Emitter.Update(fTimeStep, 1.0f);
            return m_Emitter.IsActive();
        }

        // Render in full detail
        public override void Render()
        {
            // Scene buffer 1 is used when the emitter's particles draw over the tilemap, otherwise
            // buffer 0.
            int iSceneBuffer = m_Emitter.ParticlesOverTilemap() ? 1 : 0;
            m_Emitter.Render(m_Manager.GetSceneRenderBuffer(iSceneBuffer));
        }

        public override int GetUpdatePriority()
        {
            return EEntityUpdatePriority.VisualEffect;
        }
    }
}
