/*
 * Adds nothing but a constructor, so its behaviour comes entirely from CEntity.
 */
using TwoDeeXNA;
using Microsoft.Xna.Framework;

namespace LittleAcornsXNA
{
    public class CMarkerEntity : CEntity
    {

        public CMarkerEntity(CEntityManager mgr, CEntityInstanceData inst) : base(mgr, inst) { }

    }
}
