/*
 * Plain value struct holding one swarm bee's data: a scale, major and minor angles, each with its
 * own speed and radius, spawn and attack timers, a lerp position and a CBeeEntity reference.
 */
using System;
using Vector2D = TwoDeeXNA.SVector2D;

namespace LittleAcornsXNA
{
    public struct SSwarmBee
    {
        public Single m_fScale;
        public Single m_fMajorAngleSpeed;
        public Single m_fMinorAngleSpeed;
        public Single m_fMajorAngle;
        public Single m_fMinorAngle;
        public Single m_fMajorRadius;
        public Single m_fMinorRadius;
        public Single m_fSpawnTimer;
        public Single m_fAttackTimer;
        public Vector2D m_vLerpPos;
        public CBeeEntity m_rBee;
    }
}
