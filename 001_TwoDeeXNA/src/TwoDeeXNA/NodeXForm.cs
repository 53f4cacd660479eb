/*
 * Groups a position, a two-axis scale and a rotation as public fields with no logic.
 */
using Microsoft.Xna.Framework;

namespace TwoDeeXNA
{
    public class NodeXForm
    {
        public Vector3 Position;
        public Vector2 Scale;
        public float Rotation;
    }
}
