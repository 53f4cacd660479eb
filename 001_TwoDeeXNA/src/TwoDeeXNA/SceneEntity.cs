/*
 * Holds one scene entity as plain public fields: type name and number, identifiers, motion values,
 * text fields, and a position, scale and rotation.
 */
using System;
using Microsoft.Xna.Framework;

namespace TwoDeeXNA
{
    public class SceneEntity
    {
        public string Type;
        public int TypeID;
        public int UID;
        public int LinkUID;
        public float Speed;
        public float Phase;
        public int Motion;
        public string Text;
        public string ExtraData;
        public Vector3 Position;
        public Vector2 Scale;
        public float Rotation;
    }
}
