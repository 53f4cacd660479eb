/*
 * Drives a conker enemy that rises out of the ground in a short arc, then, once Shove is called,
 * rolls under the ground-enemy physics until something breaks it. While physics is off, Update
 * only plays the spawn arc. Once Shove turns physics on, Update lets the base class move the
 * conker, tests it against other active enemies and both players, and counts direction reversals;
 * any of these can set bDead, which is passed to the shared m_Enemy object. Render checks
 * m_Enemy's death state to choose between drawing the rolling shell and drawing two halves flying
 * apart and fading.
 */
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public class CConkerEntity : CGroundEnemyEntity
    {
        // Vars
        protected SVector2D         m_vBasePos;
        protected CSpriteSet        m_xSprites;
        protected bool              m_bPhysicsEnabled;
        protected float             m_fSpawnAnim;
        protected int               m_iTurnCount;
        /// <summary>
        /// Random tilt in degrees, RandomFloat() * 140 - 70, so an input in [0,1) gives -70 to 70;
        /// only Render uses it, to aim and turn the pieces when the conker breaks.
        /// </summary>
        protected float             m_fSepAngle;
        /// <summary>
        /// Seconds after physics starts during which enemy-to-enemy tests are skipped, so a conker
        /// overlapping whatever shoved it is not broken at once; it only counts down while physics
        /// is on.
        /// </summary>
        protected float             m_fSpawnerSafetyTimer;
        protected CParticleEmitter  m_pDustParticles;

        // Static vars
        private static SSpriteFrame[] g_aConkerFrames = new SSpriteFrame[]{
            new SSpriteFrame(    0,      0,     60,     64,         30, 32),   // 0 Head
            new SSpriteFrame(  103,      0,     25,     25,         12, 12),   // 1 Tail
            new SSpriteFrame(    0,     64,     38,     64,         28, 32),   // 2 Bit left
            new SSpriteFrame(   38,     64,     36,     64,         12, 32),   // 3 Bit right
            new SSpriteFrame(   75,     71,     42,     42,         21, 21),   // 4 Tail
        };

        //***************************************************************************************
        public CConkerEntity(CEntityManager mgr, SVector2D vPos) : base(mgr, null)
        {
            m_fVisCheckRadius    = 64.0f;
            m_fJumpVelocity    = 0.0f;
            m_fSpeed = 1.0f;
            m_fSpeedScale = 200.0f;
            m_vSensorOfs = new SVector2D(14.0f, -10.0f);
            m_vPos = vPos;
            m_iTurnCount = 0;
            m_fSepAngle = CMath.RandomFloat() * 140.0f - 70.0f;
            m_fSpawnerSafetyTimer = 0.25f;
            m_fMaxSpeed = 1100.0f;

            // Init reads m_vPos as the base position, so the position must be set before this
            // call.
            Init();
        }

        //***************************************************************************************
        public override void Init()
        {
            m_Enemy.Init(this);

            base.Init();

            m_xSprites = new CSpriteSet();
            // Render looks frames up by EConkerSprite values cast to int, so those values index
            // into g_aConkerFrames, and Count is passed as the number of frames.
            m_xSprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.Conker), g_aConkerFrames, (int)EConkerSprite.Count);
            m_fDirection = -1.0f;
            m_bPhysicsEnabled = false;
            m_fSpawnAnim = 1.0f;
            m_vBasePos = m_vPos;
            // Starts 42 along +Y from the base, which is exactly where the spawn formula in Update
            // puts it when m_fSpawnAnim is 1, so the first frame does not jump.
            m_vPos.fY += 42.0f ;
            m_bUseCommandTiles = false;
            m_pDustParticles = new CParticleEmitter(m_Manager, m_Manager.GetParticleDef(EParticleDef.LandingDust), m_vPos);
            SetCollisionBounds(16.0f, 16.0f, 34.0f, 0.0f);
        }

        //***************************************************************************************
        public void Shove(float fDir)
        {
            m_fDirection = fDir;
            // Until this is called Update never runs the base physics, so the conker stays on its
            // scripted spawn arc; the -300 sets its starting vertical velocity.
            m_bPhysicsEnabled = true;
            m_vVel.fY = -300.0f;
        }

        //***************************************************************************************
        public override bool Update(float fTimeStep)
        {
            // Captured before base.Update changes the velocity, so the turn test below can see the
            // X velocity change sign within this frame.
            float fOldVel = m_vVel.fX;
            
            // A zero or negative step does nothing and keeps the entity.
            if (fTimeStep <= 0.0f) return true;
            // A false result from the shared enemy update is passed straight up, and no conker
            // logic or dust update runs that frame.
            if (!m_Enemy.InternalUpdate(fTimeStep)) return false;

            if (m_Enemy.GetState() == EnemyState.Active)
            {
                bool bDead = false;

                if (m_bPhysicsEnabled)
                {
                    base.Update(fTimeStep);

                    // During the safety window no enemy collisions are checked at all.
                    if (m_fSpawnerSafetyTimer > 0.0f)
                    {
                        m_fSpawnerSafetyTimer -= fTimeStep;
                    }
                    else
                    {
                        int iNumEnemies = CEnemy.GetNumActiveEnemies();

                        // The loop stops at the first hit, and the conker skips itself in the
                        // list.
                        for (int i = 0; i < iNumEnemies && !bDead; i++)
                        {
                            CEnemy enemy = CEnemy.GetActiveEnemy(i);
                            CEntity other = enemy.GetEntity();

                            if (other != this && CollisionTest(other))
                            {
                                // Baby squirrels are passed over; any other overlapping enemy
                                // breaks the conker and is killed along with it.
                                if (enemy.GetEntity().GetTypeID() != EEntityTypeID.BabySquirrel)
                                {
                                    bDead = true;
                                    enemy.SetDead(false);   // Kill spawner directly to avoid coin
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Falls by 2 per second, so the rise lasts 0.5 s and then stays clamped at 0.
                    m_fSpawnAnim = CMath.Max(0.0f, m_fSpawnAnim - fTimeStep * 2.0f);
                    // Example: at 1 the Y is base + 42, at 0.5 it is base + 21 - 56 = base - 35,
                    // at 0 it is base, so the conker swings past its base position and settles
                    // back on it.
                    m_vPos.fY = m_vBasePos.fY + (m_fSpawnAnim * 42.0f) - (CMath.Sin(m_fSpawnAnim * CMath.Pi()) * 56.0f);
                }

                // Players are tested on every active frame, whether or not physics is on; only
                // being jumped on or hit by an invulnerable player breaks the conker, and other
                // results leave it alone.
                EPlayerEnemyCollision eColl = m_Manager.GetPlayer().EnemyCollisionTest(this, false, true);

                if (eColl == EPlayerEnemyCollision.KillJumpOn || eColl == EPlayerEnemyCollision.KillInvuln)
                {
                    bDead = true;
                }

                if (!bDead)
                {
                    // The second player is optional, and the test is skipped once the first has
                    // already broken the conker.
                    CPlayerEntity pEnt2 = m_Manager.GetSecondPlayer();
                    if (pEnt2 != null)
                    {
                        eColl = pEnt2.EnemyCollisionTest(this, false, true);

                        if (eColl == EPlayerEnemyCollision.KillJumpOn || eColl == EPlayerEnemyCollision.KillInvuln)
                        {
                            bDead = true;
                        }
                    }
                }

                if(m_bOnGround)
                {
                    // A negative product means the X velocity changed sign this frame; the first
                    // reversal is allowed and the second breaks the conker, and leaving the ground
                    // resets the count.
                    if(m_vVel.fX * fOldVel < 0)
                    {
                        m_iTurnCount++;

                        if (m_iTurnCount > 1)
                        {
                            bDead = true;
                        }
                    }
                }
                else
                {
                    m_iTurnCount = 0;
                }

                // Count u-turns
                if(m_iCommandTile == 21)
                {
                    // This increment comes after the reversal test, so it only counts toward the
                    // next frame's check.
                    m_iTurnCount++;
                }

                if (bDead)
                {
                    m_Enemy.SetDead(false);
                }

	            // Landing after more than 0.1 s in the air puffs dust at the current position.
	            if (m_bOnGround && m_fTimeAirborne > 0.1f)
	            {
                    m_pDustParticles.SetPosition(m_vPos);
                    m_pDustParticles.Trigger();
	            }
            }

            // Runs outside the Active branch so dust already emitted keeps animating while the
            // conker is dying.
            m_pDustParticles.Update(fTimeStep);

            return true;
        }

        //***************************************************************************************
        public override void Render()
        {
            CRenderBuffer prb = m_Manager.GetSceneRenderBuffer(0);
            
            if (!m_Enemy.IsDead())
            {
                CXForm2D xfBody = CXForm2D.GetTempInstance();
                CXForm2D xfTail = CXForm2D.GetTempInstance();
                CXForm2D xfMove = CXForm2D.GetTempInstance();

                // Rotation follows X position, not time, so the shell only spins while it moves
                // sideways, at 1.7 per unit.
                float fAngle = m_vPos.fX * 1.7f;
                                
                // Parent transform sits 20 above the entity position in Y; both sprites are placed
                // relative to it.
                xfMove.Set(0.0f, 1.0f, 1.0f, m_vPos.fX, m_vPos.fY - 20.0f);
                xfBody.Set(fAngle, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, xfMove);
                xfTail.Set(0.0f, 1.0f, 1.0f, -8.0f, -8.0f, 0.0f, xfMove);
                                
                prb.DrawSprite(xfBody, m_xSprites.Get((int)EConkerSprite.Shell), m_Enemy.m_uCol, EntityDepth.Enemy);
                prb.DrawSprite(xfTail, m_xSprites.Get((int)EConkerSprite.ShellHighlight), m_Enemy.m_uCol, EntityDepth.Enemy);
            }
            else
            {
                // Separate
                SVector2D vSep = new SVector2D(-CMath.Cos(CMath.DegToRad(m_fSepAngle)), -CMath.Sin(CMath.DegToRad(m_fSepAngle)));
                // Example: a state timer of 1 gives alpha 1 (2.2 - 1 clamped), 0.6 gives 0.4, and
                // 0.4 or lower gives 0.
                float fAlpha = CMath.Clamp((m_Enemy.m_fStateTimer + 0.1f) * 2.0f - 1.0f, 0.0f, 1.0f);
                uint uCol = CRender.RGBA(fAlpha, fAlpha, fAlpha, fAlpha);

                CXForm2D xfBody = CXForm2D.GetTempInstance();
                CXForm2D xfBit0 = CXForm2D.GetTempInstance();
                CXForm2D xfBit1 = CXForm2D.GetTempInstance();
                CXForm2D xfMove = CXForm2D.GetTempInstance();
                CXForm2D xfTail = CXForm2D.GetTempInstance();
                
                xfMove.Set(0.0f, 1.0f, 1.0f, m_vPos.fX, m_vPos.fY - 20.0f);
                xfTail.Set(m_Enemy.m_fDeathSpin * 0.3f + m_fSepAngle, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, xfMove);
                prb.DrawSprite(xfTail, m_xSprites.Get((int)EConkerSprite.Conker), uCol, EntityDepth.Enemy);

                // The spread grows as the state timer drops: 0 at a timer of 1, 87.5 at 0.5, and
                // 175 at 0.
                vSep *= (1.0f-m_Enemy.m_fStateTimer) * 175.0f;

                // The two halves move in opposite directions along vSep and spin at different
                // rates from m_fDeathSpin, all offset by m_fSepAngle.
                xfBit0.Set(-m_Enemy.m_fDeathSpin * 0.3f + m_fSepAngle, 1.0f, 1.0f, vSep.fX, vSep.fY, 0.0f, xfMove);
                xfBit1.Set(m_Enemy.m_fDeathSpin * 0.2f + m_fSepAngle, 1.0f, 1.0f, -vSep.fX, -vSep.fY, 0.0f, xfMove);

                prb.DrawSprite(xfBit0, m_xSprites.Get((int)EConkerSprite.ShellHalfL), uCol, EntityDepth.Enemy);
                prb.DrawSprite(xfBit1, m_xSprites.Get((int)EConkerSprite.ShellHalfR), uCol, EntityDepth.Enemy);
            }

            m_pDustParticles.Render(prb);
        }
    }
}
