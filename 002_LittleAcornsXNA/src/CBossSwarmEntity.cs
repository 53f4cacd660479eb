/*
 * Runs a boss made of a swarm. The entity draws nothing itself; it owns eighteen bee entities and
 * places each one every frame on a circle-on-circle orbit around its own path position. Every two
 * seconds, after a first wait of five, one randomly picked bee may dive at the nearest player and
 * come back. RemoveBee replaces a lost bee with a fresh one that glides in from far to the left. A
 * looping buzz fades with distance to the nearest player using the same mapping and ramp rates as
 * the single boss bee.
 */
namespace LittleAcornsXNA
{
    public class CBossSwarmEntity : CPathedEntity
    {
        protected const int NUM_SWARM_BEES = 18;

        protected float m_fBuzzVolume = 0;
        protected float m_fDirection = 0;
        protected TwoDeeXNA.CSpriteSet m_xSprites;

        protected float m_fAttackTimer = 5.0f;

        /// <summary>
        /// SSwarmBee is a struct, so writes through m_aBees[i] change the array element itself.
        /// Copying an element to a local and editing that copy would leave the array unchanged.
        /// </summary>
        protected SSwarmBee[] m_aBees = new SSwarmBee[NUM_SWARM_BEES];

        public CBossSwarmEntity(CEntityManager mgr, CEntityInstanceData inst) :
            base(mgr, inst)
        {
            m_fVisCheckRadius = 128.0f;
            m_bHoldUntilPlayerSpawns = true;
            m_Enemy = new CEnemy();
            m_Enemy.m_bIsABoss = true;
        }

        public override void Init()
        {
            m_Enemy.Init(this);
            Init(false);

            m_fBuzzVolume = 0;

            m_Manager.GetLevelData().SetBoss(this);

            for (int i = 0; i < NUM_SWARM_BEES; ++i)
            {
                m_aBees[i].m_rBee = new CBeeEntity(m_Manager, null);
                // Each bee is tied back to this swarm with a random value in [0.7, 1.0].
                m_aBees[i].m_rBee.SetSwarm(this, 0.7f + TwoDeeXNA.CMath.RandomFloat() * 0.3f);
                m_aBees[i].m_rBee.Init();
                // Each orbit is randomised: major radius 64–200, minor radius 24–56, major speed
                // 0.25–0.75 rad/s, and minor speed -3 to 3, so the small loops can turn either
                // way. Both start angles fall within ±3.14.
                m_aBees[i].m_fMajorRadius = TwoDeeXNA.CMath.Lerp(64.0f, 200.0f, TwoDeeXNA.CMath.RandomFloat());
                m_aBees[i].m_fMinorRadius = TwoDeeXNA.CMath.Lerp(24.0f, 56.0f, TwoDeeXNA.CMath.RandomFloat());
                m_aBees[i].m_fMajorAngleSpeed = TwoDeeXNA.CMath.Lerp(0.25f, 0.75f, TwoDeeXNA.CMath.RandomFloat());
                m_aBees[i].m_fMinorAngleSpeed = TwoDeeXNA.CMath.Lerp(-3.0f, 3.0f, TwoDeeXNA.CMath.RandomFloat());
                m_aBees[i].m_fMajorAngle = TwoDeeXNA.CMath.Lerp(-3.14f, 3.14f, TwoDeeXNA.CMath.RandomFloat());
                m_aBees[i].m_fMinorAngle = TwoDeeXNA.CMath.Lerp(-3.14f, 3.14f, TwoDeeXNA.CMath.RandomFloat());

                m_aBees[i].m_fSpawnTimer = 0;
                m_aBees[i].m_fAttackTimer = 0;
            }
        }

        public override bool Update(float fTimeStep)
        {
            float fTargetBuzz = 0;
            if (!m_Enemy.InternalUpdate(fTimeStep))
                return false;

            bool bAttackDo = false;
            m_fAttackTimer -= fTimeStep;

            int iAttacker = 0;
            // The attack clock restarts every 2 s. Only the picked index is considered, so if that
            // bee is busy, no bee attacks this round.
            if (m_fAttackTimer < 0)
            {
                m_fAttackTimer = 2.0f;
                bAttackDo = true;
                iAttacker = TwoDeeXNA.CMath.RandomInt() % NUM_SWARM_BEES;
            }

            if (m_Enemy.GetState() == EnemyState.Active)
            {
                base.Update(fTimeStep);

                TwoDeeXNA.SVector2D vPlayerPos = m_Manager.GetNearestPlayer(m_vPos).GetPosition();
                TwoDeeXNA.SVector2D vDiff = m_vPos - vPlayerPos;

                for (int i = 0; i < NUM_SWARM_BEES; ++i)
                {
                    if (m_aBees[i].m_rBee != null)
                    {
                        float fMajorAngle = (m_Manager.GetAbsoluteTime() * m_aBees[i].m_fMajorAngleSpeed) + m_aBees[i].m_fMajorAngle;
                        float fMinorAngle = (m_Manager.GetAbsoluteTime() * m_aBees[i].m_fMinorAngleSpeed) + m_aBees[i].m_fMinorAngle;

                        float radx = m_aBees[i].m_fMajorRadius;
                        float rady = m_aBees[i].m_fMinorRadius;

                        // A bee's position is the boss position plus a point on the major circle
                        // plus a point on the minor circle, so bees loop in small circles while
                        // sweeping a wide ring.
                        TwoDeeXNA.SVector2D relPosMajor = new TwoDeeXNA.SVector2D(TwoDeeXNA.CMath.Sin(fMajorAngle) * radx, TwoDeeXNA.CMath.Cos(fMajorAngle) * radx);
                        TwoDeeXNA.SVector2D relPosMinor = new TwoDeeXNA.SVector2D(TwoDeeXNA.CMath.Sin(fMinorAngle) * rady, TwoDeeXNA.CMath.Cos(fMinorAngle) * rady);
                        relPosMajor += relPosMinor;

                        TwoDeeXNA.SVector2D pos = m_vPos;
                        pos += relPosMajor;

                        // Attack boost
                        if (bAttackDo && (i == iAttacker) && m_aBees[i].m_fSpawnTimer <= 0 && m_aBees[i].m_fAttackTimer <= 0 && vDiff.Magnitude() < 600.0f)
                        {
                            // The dive target is the player's position at launch and is not
                            // tracked afterwards. A dive only starts while the boss is within 600
                            // units of the nearest player and the bee is neither spawning nor
                            // already diving.
                            m_aBees[i].m_fAttackTimer = 1.0f;
                            m_aBees[i].m_vLerpPos = vPlayerPos;
                        }

                        if (m_aBees[i].m_fAttackTimer > 0)
                        {
                            float fAttackTimer = m_aBees[i].m_fAttackTimer;
                            float fPhase = 0;
                            // Phase is 0 at timer 1, reaches 1 at timer 0.5 and returns to 0 at
                            // timer 0, so the bee goes out to the target and home again, eased by
                            // SmoothStep.
                            if (fAttackTimer < 0.5f)
                                fPhase = TwoDeeXNA.CMath.SmoothStep(fAttackTimer * 2.0f);
                            else
                                fPhase = TwoDeeXNA.CMath.SmoothStep(1.0f - ((fAttackTimer - 0.5f) * 2.0f));

                            // The minor orbit is kept at the target, so the bee still circles
                            // while hovering at the player.
                            TwoDeeXNA.SVector2D vAttackPos = m_aBees[i].m_vLerpPos + relPosMinor;
                            pos = pos.Lerp(vAttackPos, fPhase);

                            // The timer drains at 0.25 per second, so a dive lasts 4 s.
                            m_aBees[i].m_fAttackTimer -= fTimeStep * 0.25f;
                        }

                        // Spawn over-ride
                        if (m_aBees[i].m_fSpawnTimer > 0)
                        {
                            float fPhase = TwoDeeXNA.CMath.SmoothStep(m_aBees[i].m_fSpawnTimer);
                            // This blend comes after the attack blend, so a spawning bee follows
                            // the spawn path whatever the attack did. As the timer runs down over
                            // 4 s, the weight on the spawn point shrinks.
                            pos = pos.Lerp(m_aBees[i].m_vLerpPos, fPhase);

                            m_aBees[i].m_fSpawnTimer -= fTimeStep * 0.25f;
                        }

                        m_aBees[i].m_rBee.SetPosition(pos);
                    }

                    float dist = vDiff.Magnitude();
                    fTargetBuzz = TwoDeeXNA.CMath.Clamp(1.0f - ((dist - 128.0f) / 512.0f), 0.0f, 1.0f);
                }
            }

            if (m_fBuzzVolume > fTargetBuzz)
                m_fBuzzVolume = TwoDeeXNA.CMath.Max(fTargetBuzz, m_fBuzzVolume - fTimeStep * 8.0f);
            else
                m_fBuzzVolume = TwoDeeXNA.CMath.Min(fTargetBuzz, m_fBuzzVolume + fTimeStep * 4.0f);

            if (m_fBuzzVolume > 0)
            {
                CGameSounds.Loop(EGameSound.Bee, (uint)GetHashCode(), m_fBuzzVolume, 1.0f);
            }

            return true;
        }

        public void RemoveBee(CEntity rBee)
        {
            for ( int i = 0; i < NUM_SWARM_BEES; ++i)
            {
                if (m_aBees[i].m_rBee == rBee)
                {
                    // Bees are matched by reference. The slot gets a new bee set up as in Init but
                    // keeps its old orbit values.
                    m_aBees[i].m_rBee = new CBeeEntity(m_Manager, null);
                    m_aBees[i].m_rBee.SetSwarm(this, 0.7f + TwoDeeXNA.CMath.RandomFloat() * 0.3f);
                    m_aBees[i].m_rBee.Init();

                    TwoDeeXNA.SVector2D offset = new TwoDeeXNA.SVector2D(1200.0f, 0.0f);
                    // The replacement starts 1200 units to the left of the boss and blends into
                    // its orbit through the spawn override in Update.
                    m_aBees[i].m_vLerpPos = m_vPos - offset;

                    m_aBees[i].m_fSpawnTimer = 1.0f;
                }
            }
        }

        /// <summary>
        /// Draws nothing for the swarm entity itself.
        /// </summary>
        public override void Render()
        {
        }
    }
}
