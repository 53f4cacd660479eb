/*
 * Runs a ground-bound enemy bird. Init sets its facing, speed, spawn point and ground height.
 * Update runs a four-state machine (Patrol, Chase, Lob, Retreat) that picks a horizontal move
 * target, eases the velocity toward it, and then handles wall, ledge, player-kill and stuck
 * checks. Render builds a tree of temporary transforms to draw the body, wing, egg, eyes and beak.
 * A shared CEnemy object holds the state timer, death spin, tint and blinker that both Update and
 * Render read. Init must run before Update or Render, because it creates the sprite set.
 */
using System;
using System.Linq;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public class CBirdEntity : CEntity
    {
        public CBirdEntity(CEntityManager mgr, CEntityInstanceData inst)
            : base(mgr, inst)
        {            
            // 48 x 96
            // 68 x 48
            SetCollisionBounds(25.0f, 25.0f, 48.0f, 0.0f);

            // The CEnemy helper is created here but only bound to this entity in Init, so Init has
            // to be called before the first Update.
            m_Enemy = new CEnemy();
            
        }

        public override void Init()
        {
            m_Enemy.Init(this);
            m_xSprites = new CSpriteSet();
            m_xSprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.EnemyBird), g_aBirdFrames, (int)EBirdSprite.Count);

            // A negative X scale on the placed instance makes the bird start facing +X (1.0); any
            // other scale starts it facing -X.
            m_fDirection = m_InstanceData.GetXForm().m_fXScale < 0.0f ? 1.0f : -1.0f;

            m_vVel.fX = m_vVel.fY = 0.0f;
            // The spawn position is kept so that an unsticking bird can walk back toward it.
            m_vSpawnPos = m_vPos;

            m_fSpeed = m_InstanceData.GetSpeed();
            m_eBirdState = EBirdState.Patrol;

            m_fWalkCycle = 0.0f;
            // The starting Y becomes the ground line: Update always places the bird at this height
            // minus m_fAltitude.
            m_fGroundHeight = m_vPos.fY;
            m_fAltitude = 0.0f;
            m_fWingLobAngle = 0.0f;
            // The egg starts fully grown; Retreat sets it to 0 on exit and Update regrows it.
            m_fEggScale = 1.0f;
            m_fBodyRock = 0.0f;

            m_bUnSticking = false;
            m_fLastDirChange = 0.0f;

        }

        public override bool Update(float fTimeStep)
        {            

            // Update Enemy
            if (m_Enemy.InternalUpdate(fTimeStep) == false)
            {
                // When the shared enemy update reports false, all bird logic is skipped for this
                // frame and the result is passed up.
                return false;
            }

            if (m_Enemy.GetState() == EnemyState.Active)
            {

                // This copy of the facing before the state machine runs lets the edge check later
                // detect whether any branch turned the bird this frame.
                float fDirection = m_fDirection;
                float fMoveTarget = 0.0f;

                // Find out if player is close
                SVector2D vPlayerPos = m_Manager.GetNearestPlayer(m_vPos).GetPosition();
                
                // Is player closer in front of in back? because we need to be close behind to chase them
                bool bPlayerInFront = (m_fDirection * (vPlayerPos.fX - m_vPos.fX) > 0.0f);
                // The aggro radius depends on which side the player is on: 640 units when the
                // player is ahead of the facing, and only 224 when behind. A player 300 units away
                // is therefore chased only if the bird faces them.
                float fChaseDistance = bPlayerInFront ? 640.0f : 224.0f;
                bool bAggro = ((vPlayerPos - m_vPos).MagnitudeSquared() < fChaseDistance * fChaseDistance);

                switch(m_eBirdState)
                {
                    case EBirdState.Patrol:
                        // Patrol walks at a fixed 70 units per second scaled by the instance
                        // speed, in the current facing.
                        fMoveTarget = 70.0f * m_fSpeed * m_fDirection;
                        if (bAggro)
                        {
                            m_eBirdState = EBirdState.Chase;
                            // The state timer is shared between states, so every transition clears
                            // it.
                            m_Enemy.m_fStateTimer = 0.0f;
                        }
                        break;

                    case EBirdState.Chase:
                        // The target is the signed gap to the player, capped at 200 times the
                        // speed. For example, a player 500 units to the left with speed 1 gives a
                        // target of -200.
                        fMoveTarget = vPlayerPos.fX - m_vPos.fX;
                        fMoveTarget = CMath.Clamp(fMoveTarget, -200.0f*m_fSpeed, 200.0f*m_fSpeed);
                        if (CMath.FAbs(vPlayerPos.fX - m_vPos.fX) < 16) //so the bird centers under the player
                            fMoveTarget = 0;

                        // Flip immediately in direction of travel
                        if (m_vVel.fX > 8.0f)
                            m_fDirection = 1.0f;

                        // The 8-unit dead band stops the bird from flickering between facings
                        // while its velocity is near zero under the player.
                        if (m_vVel.fX < -8.0f)
                            m_fDirection = -1.0f;

                        // The timer only counts time spent out of aggro range, so 1.5 seconds
                        // without the player nearby in one continuous stretch ends the chase.
                        if (bAggro == true)
                            m_Enemy.m_fStateTimer = 0.0f;
                        else
                            m_Enemy.m_fStateTimer += fTimeStep;

                        if (m_Enemy.m_fStateTimer > 1.5f)
                        {
                            // Stop chasing the player
                            m_eBirdState = EBirdState.Patrol;
                            m_Enemy.m_fStateTimer = 0.0f;
                        }
                        // Are player and bird suitably lined up for a lob death from above
                        // Note: this only works for the closest player...
                        else if (bPlayerInFront == true)
                        {
                            // The lob zone is centred 192 units ahead of the bird and 48 units
                            // lower in +Y; it triggers when the player is within 192 units of that
                            // point.
                            SVector2D vLobTargetPos = m_vPos + new SVector2D(m_fDirection * 192.0f, 48.0f);
                            SVector2D vToLobTarget = vPlayerPos - vLobTargetPos;
                            float fSize = 192.0f;
                            if (vToLobTarget.MagnitudeSquared() < (fSize * fSize))
                            {
                                m_eBirdState = EBirdState.Lob;
                                m_iShotCount = 0;
                                m_Enemy.m_fStateTimer = 0.0f;
                            }
                        }

                        break;

                    case EBirdState.Lob:
                        {

                            fMoveTarget = 0.0f;
                            float fStateTimerOld = m_Enemy.m_fStateTimer;
                            // The timer runs 2.5 times faster here, so each 0-to-1 lob cycle lasts
                            // 0.4 seconds and the wings swing through one full sine period of ±90
                            // degrees.
                            m_Enemy.m_fStateTimer += fTimeStep * 2.5f;

                            m_fWingLobAngle = 90.0f * CMath.Sin(m_Enemy.m_fStateTimer * CMath.Pi() * 2.0f);

                            // Drop seeds
                            if (m_Enemy.m_fStateTimer > 0.6f && fStateTimerOld <= 0.6f)
                            {
                                // The egg spawns 15 units ahead of the bird and 26 units up in -Y,
                                // and it is owned by this bird as the projectile's source.
                                SVector2D vEggPosition = m_vPos + new SVector2D(m_fDirection*15.0f, -26.0f);
                                SVector2D vEggVelocity = new SVector2D();
                                // The three shots share the same total speed budget of 500 but get
                                // steeper each time: (350,-150), (250,-250), then (150,-350), each
                                // mirrored by the facing.
                                if (m_iShotCount == 0)
                                    vEggVelocity = new SVector2D(350.0f*m_fDirection, -150.0f);
                                if (m_iShotCount == 1)
                                    vEggVelocity = new SVector2D(250.0f*m_fDirection, -250.0f);
                                if (m_iShotCount == 2)
                                    vEggVelocity = new SVector2D(150.0f*m_fDirection, -350.0f);
                                // The comparison with the old timer value fires exactly once, on
                                // the frame the timer crosses 0.6, so each 0.4-second cycle throws
                                // one egg.
                                new CProjectileEntity(m_Manager, EProjectileType.BirdEgg, vEggPosition, vEggVelocity, this);
                                CGameSounds.Play(EGameSound.EggThrow, 1.0f, 1.0f, m_vPos);
                                m_iShotCount++;
                            }

                            // Each cycle ends when the timer passes 1.0 and is reset, so the lob
                            // repeats until three eggs are out, about 1.2 seconds in total.
                            if (m_Enemy.m_fStateTimer > 1.0f)
                            {
                                // Retreat
                                if (m_iShotCount == 3)
                                {
                                    // Reset wings
                                    m_fWingLobAngle = 0.0f;

                                    // Waggle dance
                                    m_fDirection = -m_fDirection;
                                    // The bird turns away and flees in its new facing. The timer
                                    // is left for the reset just below, so Retreat starts from 0.
                                    m_eBirdState = EBirdState.Retreat;                                                                                                            
                                    CGameSounds.Play(EGameSound.Bird, 1.0f, 1.0f, m_vPos);
                                }

                                // Pause a little
                                m_Enemy.m_fStateTimer = 0.0f;
                            }
                        }
                        break;

                    case EBirdState.Retreat:
                        {

                            // backup
                            fMoveTarget = 200.0f * m_fSpeed * m_fDirection;
                            // At 0.35 per second the retreat lasts about 2.86 seconds (1 / 0.35),
                            // backing off at 200 times the speed.
                            m_Enemy.m_fStateTimer += fTimeStep*0.35f;

                           // Climb up
                            float fMaxAltitude = 85.0f;
                            float T = 0.25f;
                            // The altitude fraction ramps up with SmoothStep over the first
                            // quarter of the timer, holds at 1, then ramps down over the last
                            // quarter. There f runs from 1 at t=0.75 to 0 at t=1.
                            if (m_Enemy.m_fStateTimer <= T)
                            {
                                m_fAltitude = CMath.SmoothStep(m_Enemy.m_fStateTimer / T);
                            }
                            else if (m_Enemy.m_fStateTimer > (1.0f - T))
                            {
                                float f = (T - ((m_Enemy.m_fStateTimer - (1.0f - T)))) / T;
                                m_fAltitude = CMath.SmoothStep(f);
                            }
                            else
                            {
                                m_fAltitude = 1.0f;
                            }

                            // reuse fAmount for nice terrain following
                            float fAmount = m_fAltitude;
                            // Scaling by 85 gives the peak lift. The added sine term bobs up to ±6
                            // units as X changes, and it is weighted by the same fraction so the
                            // bob fades out with the lift.
                            m_fAltitude *= fMaxAltitude;
                            m_fAltitude += fAmount * CMath.Sin(m_vPos.fX * 0.07f) * 6.0f;

                            // body rock
                            m_fBodyRock = m_fDirection * fAmount * CMath.Sin(m_vPos.fX * 0.07f) * 6.0f;

                            // Retreat is the only path back to Patrol after a lob, and it always
                            // goes through this full climb and descent.
                            if (m_Enemy.m_fStateTimer > 1.0f)
                            {
                                // A moment of peace
                                m_eBirdState = EBirdState.Patrol;
                                m_Enemy.m_fStateTimer = 0.0f;

                                // Asign these straight away to avoid a wierdness the next frame
                                m_fAltitude = 0.0f;
                                // Zeroing the egg makes it visibly regrow at 2 per second,
                                // reaching full size half a second after the retreat ends.
                                m_fEggScale = 0.0f;
                                m_fBodyRock = 0.0f;
                            }

                        }
                        break;
                }

                // Move towards move target
                float fOldX = m_vPos.fX;
                // bAttacking decides below whether hitting a wall turns the bird around; it does
                // not while chasing or lobbing.
                bool bHitWall = false;
                bool bAttacking = m_eBirdState == EBirdState.Chase || m_eBirdState == EBirdState.Lob;

                // Velocity eases toward the target by a fraction of 2*dt each frame. At 60 Hz it
                // closes about 1/30 of the gap per frame, so speed changes are smooth rather than
                // instant.
                m_vVel.fX = CMath.Lerp(m_vVel.fX, fMoveTarget, fTimeStep * 2.0f);
                m_vPos.fX += m_vVel.fX * fTimeStep;

                // Remain the same height as the ground that was last stood on
                m_vPos.fY = m_fGroundHeight - m_fAltitude;
                // The walk cycle advances with distance travelled, not time, so the body flap and
                // wobble in Render stop when the bird stands still.
                m_fWalkCycle += CMath.FAbs(m_vVel.fX * fTimeStep * 0.0175f);

                CTileMap map = m_Manager.GetMap();
                SVector2D vCheckPos = m_vPos;
                // All tile probes are taken from the ground line, so lifting the bird during
                // Retreat does not change what the probes hit.
                vCheckPos.fY = m_fGroundHeight;

                // Wall collision
                if(m_bUnSticking == true)
                {
                    // While unsticking, wall and ledge checks are off until the bird is within 16
                    // units of its spawn X.
                    if(CMath.FAbs(m_vPos.fX - m_vSpawnPos.fX) < 16.0f)
                    {
                        m_bUnSticking = false;
                    }
                }
                else
                {
                    float fEdgeOffset = 36.0f;
                    // The wall probe sits 36 units ahead of centre and 32 units above the ground
                    // line, in the current facing.
                    SVector2D vCheckPosWall = vCheckPos + new SVector2D(fEdgeOffset*m_fDirection, -32.0f);

                    int tx = 0;
                    int ty = 0;
                    map.GetTileCoords(ref tx,ref ty, vCheckPosWall);
                    bHitWall = map.GetTileDef(map.GetTile(tx,ty)).m_bCollidable;

                    // Level edge collision
                    bHitWall |= !map.GetTileDef(map.GetTile(tx,ty+1)).m_bCollidable;

                    if(bHitWall == true)
                    {
                        // On a hit, the horizontal step is undone and velocity is cleared. The
                        // bird turns around only in Patrol or Retreat.
                        m_vPos.fX = fOldX;
                        m_vVel.fX = 0.0f;
                        if (!bAttacking)
                            m_fDirection = -m_fDirection;
                    }
                }

                // Test against player(s) for a kill
                if (m_bVisCheck)
                {
                    // Both calls to EnemyCollisionTest pass true, true. Only a jump-on or
                    // invulnerable hit kills the bird.
                    EPlayerEnemyCollision eCollisionType = m_Manager.GetPlayer().EnemyCollisionTest(this, true, true);
                    if (eCollisionType == EPlayerEnemyCollision.KillJumpOn || eCollisionType == EPlayerEnemyCollision.KillInvuln)
                    {
                        m_Enemy.SetDead(false);
                    }

                    // If player hasn't yet setup to jump on it, try the second player
                    if (m_Enemy.GetState() != EnemyState.Dying)
                    {
                        // The second player is tested only when the first did not already start
                        // the death, and only if a second player exists.
                        CPlayerEntity player = m_Manager.GetSecondPlayer();
                        if (player != null)
                        {
                            eCollisionType = player.EnemyCollisionTest(this, true, true);
                            if (eCollisionType == EPlayerEnemyCollision.KillJumpOn || eCollisionType == EPlayerEnemyCollision.KillInvuln)
                            {
                                m_Enemy.SetDead(false);
                            }
                        }
                    }
                }
                // Edge collision
                int ctx = 0;                
                int cty = 0;
                // The edge probe looks 32 units below the ground line at the current X. An empty
                // tile there marks the bird as standing at an edge.
                SVector2D vCheckPosEdge = vCheckPos + new SVector2D(0.0f, 32.0f );
                map.GetTileCoords(ref ctx,ref cty, vCheckPosEdge );
                bool bAtEdge = !(map.GetTileDef(map.GetTile(ctx, cty)).m_bCollidable);

                // Either standing at an edge or having changed facing this frame counts as a turn
                // event. Turns are not tracked while unsticking or retreating.
                if (bAtEdge || fDirection != m_fDirection)
                {
                    // Flip ... if we are not escaping
                    if(m_bUnSticking == false && m_eBirdState != EBirdState.Retreat)
                    {

                        // If flipped twice in quick succession then the bird is super stuck and needs to unstick itself
                        float fTime = m_Manager.GetAbsoluteTime();
                        // Two turn events within 0.05 seconds mean the bird is stuck. For example,
                        // at 60 Hz an edge that stays under the probe on consecutive frames (about
                        // 0.017 seconds apart) triggers this.
                        bool bFlippedAgain = (fTime < (m_fLastDirChange + 0.05f));
                        if (bFlippedAgain)
                        {
                            m_fWingLobAngle = 0.0f;
                            m_bUnSticking = true;
                            // To unstick, the bird faces its spawn X and switches to Retreat. Wall
                            // checks stay off until it gets back within 16 units of spawn.
                            if (m_vSpawnPos.fX < m_vPos.fX)
                                m_fDirection = -1.0f;
                            else
                                m_fDirection = 1.0f;
                            m_eBirdState = EBirdState.Retreat;
                            // Clearing the stamp stops the next turn event from also being read as
                            // a rapid second flip.
                            m_fLastDirChange = 0.0f;
                            m_Enemy.m_fStateTimer = 0.0f;
                        }
                        else
                        {
                            // Store the time stamp of the last direction change
                            m_fLastDirChange = m_Manager.GetAbsoluteTime();
                        }
                    }
                }

                // Grow the eggs again after being retreated
                m_fEggScale = CMath.Min(1.0f, m_fEggScale + fTimeStep * 2.0f);
            }

            return true;

        
        }

        public override void Render()
        {

            // In Retreat the bird draws the fast-flapping blur wing instead of the normal wing and
            // the egg.
            bool bFreakedOut = m_eBirdState == EBirdState.Retreat;

            // Change birds offset from the player so we can draw it behind bushes
            float fOffset = 30.0f;

            CRenderBuffer renderBuffer = m_Manager.GetSceneRenderBuffer(0);

            CXForm2D objectXForm = CXForm2D.GetTempInstance();
            CXForm2D adjustedXForm = CXForm2D.GetTempInstance();
            CXForm2D bodyXForm = CXForm2D.GetTempInstance();
            CXForm2D wobbleXForm = CXForm2D.GetTempInstance();
            CXForm2D headXForm = CXForm2D.GetTempInstance();
            CXForm2D tailXForm = CXForm2D.GetTempInstance();
            CXForm2D wingXForm = CXForm2D.GetTempInstance();
            CXForm2D eyeXForm = CXForm2D.GetTempInstance();
            CXForm2D eggXForm = CXForm2D.GetTempInstance();

            // The root transform sits 30 units above the bird's feet and carries the death spin,
            // the body rock and the facing as X scale. The child below moves back down by 30, so
            // the sprites keep their position but rotate about that raised point.
            objectXForm.Set(m_Enemy.m_fDeathSpin + m_fBodyRock, m_fDirection, 1.0f, m_vPos.fX, m_vPos.fY - fOffset, 0.0f, null);
            adjustedXForm.Set(0.0f, 1.0f, 1.0f, 0.0f, fOffset, 0.0f, objectXForm);

            // In chase the beak opens and shuts once every half second.
            bool bBeakOpen = m_eBirdState == EBirdState.Chase && (CMath.FMod(GetAbsoluteTime() * 2.0f, 1.0f) > 0.5f);

            // Body Flap
            // +8 to bias angle towards up-vector
            float fFlapAngle = m_fWingLobAngle + 8.0f * CMath.Sin(m_fWalkCycle * 5.0f);

            float fStretchAmount = CMath.Sin(m_fWalkCycle * 5.0f);
            float fWobbleAmount = CMath.Sin(m_fWalkCycle * 2.5f);

            SVector2D vToPlayer = m_Manager.GetNearestPlayer(m_vPos).GetPosition() - m_vPos;
            // After normalising, the vector is doubled and then clamped, so any component of 0.5
            // or more saturates. The eyes shift at most 5 units in X and 3 units in Y toward the
            // nearest player.
            vToPlayer.Normalize();
            vToPlayer *= 2.0f;
            float fEyeOffsetX = 5.0f * CMath.Clamp(vToPlayer.fX, -1.0f, 1.0f);
            float fEyeOffsetY = 3.0f * CMath.Clamp(vToPlayer.fY, -1.0f, 1.0f);
                
            if (m_fDirection < 0.0f)
            {
                // The parent X scale mirrors the bird when it faces left, so the X offset is
                // negated here to keep the pupils pointing toward the player in world space.
                fEyeOffsetX = -fEyeOffsetX;
            }

            //Horizontal stretchyness
            float fXScale = 1.0f + fStretchAmount * 0.065f;
            // Stretch and squash are opposite: X grows by up to 6.5% while Y shrinks by the same
            // amount. The head, tail and wing heights are also scaled by fYScale so they stay
            // attached to the body.
            float fYScale = 1.0f - fStretchAmount * 0.065f;

            // Body
            bodyXForm.Set(0.0f, fXScale,fYScale, 0.0f, 0.0f, 0.0f, adjustedXForm);

            // Wobble
            wobbleXForm.Set(fWobbleAmount*5.0f, 1.0f,1.0f, 0.0f, -53.0f, 0.0f, bodyXForm);
                
            // Head
            headXForm.Set(0.0f, 1.0f,1.0f, 11.0f, -36.0f*fYScale, 0.0f, adjustedXForm);

            //Eyes
            eyeXForm.Set(0.0f, 1.0f,1.0f, fEyeOffsetX-1.0f,fEyeOffsetY+2.0f, 0.0f, headXForm);

            // Tail
            tailXForm.Set(0.0f, 1.0f,1.0f, 13.0f, -26.0f*fYScale, 0.0f, adjustedXForm);

            // Draw Body
            renderBuffer.DrawSprite(bodyXForm, m_xSprites.Get((int)EBirdSprite.Body), m_Enemy.m_uCol, 10.01f);
                

            // Wobble
            renderBuffer.DrawSprite(wobbleXForm, m_xSprites.Get((int)EBirdSprite.Beret), m_Enemy.m_uCol, 10.01f);

            // Draw wing
            if (bFreakedOut == true)
            {
                // flapping the wings really fast
                float fFlapAmount = 8.0f * CMath.Sin(GetAbsoluteTime() * 35.0f);
                // Both rotation and vertical position come from one sine at 35 radians per second,
                // giving a ±8 jitter.
                wingXForm.Set(-fFlapAmount, 1.0f, 1.0f, -10.0f, fFlapAmount-22.0f*fYScale, 0.0f, adjustedXForm);
                renderBuffer.DrawSprite(wingXForm, m_xSprites.Get((int)EBirdSprite.WingBlur), m_Enemy.m_uCol, 10.01f);
            }
            else
            {
                // Wing
                wingXForm.Set(fFlapAngle, 1.0f, 1.0f, -10.0f, -22.0f*fYScale, 0.0f, adjustedXForm);

                // Draw seed
                eggXForm.Set(0.0f, m_fEggScale, m_fEggScale, 0.0f, 12.0f, 0.0f, wingXForm);
                // The egg is parented to the wing transform, so it moves with the lob swing and is
                // scaled by m_fEggScale.
                renderBuffer.DrawSprite(eggXForm, m_xSprites.Get((int)EBirdSprite.Egg), m_Enemy.m_uCol, 10.01f);

                // Draw wing
                renderBuffer.DrawSprite(wingXForm, m_xSprites.Get((int)EBirdSprite.Wing), m_Enemy.m_uCol, 10.01f);
            }            
            //blink
            if (m_Enemy.m_xBlinker.Blink())
                renderBuffer.DrawSprite(headXForm, m_xSprites.Get((int)EBirdSprite.Eyes), m_Enemy.m_uCol, 10.01f);
            else
            {
                // When the blinker returns false, the EyesBlink frame is drawn with pupils on top.
                // When it returns true, only the Eyes frame is drawn.
                renderBuffer.DrawSprite(headXForm, m_xSprites.Get((int)EBirdSprite.EyesBlink), m_Enemy.m_uCol, 10.01f);
                renderBuffer.DrawSprite(eyeXForm, m_xSprites.Get((int)EBirdSprite.Pupils), m_Enemy.m_uCol, 10.01f);
            }

            // Tail
            renderBuffer.DrawSprite(tailXForm, m_xSprites.Get(bBeakOpen ? (int)EBirdSprite.BeakOpen : (int)EBirdSprite.BeakClosed), m_Enemy.m_uCol, 10.01f);

        }







        //
        // DATA
        //
        protected float m_fDirection;
        /// <summary>
        /// The sprite frames are indexed by EBirdSprite and built in Init.
        /// </summary>
        protected CSpriteSet m_xSprites;
        /// <summary>
        /// Only fX is ever driven; fY is cleared in Init, and the height comes from m_fGroundHeight
        /// and m_fAltitude.
        /// </summary>
        protected SVector2D m_vVel;
        protected SVector2D m_vSpawnPos;

        protected float m_fSpeed;
        protected EBirdState m_eBirdState;
        protected float m_fWalkCycle;
        protected float m_fGroundHeight; //the Y value that the most recent ground was at
        protected float m_fAltitude; //How high the bird is raised due to climbung hills
        protected float m_fWingLobAngle; //Used to flap, and thows eggs when performing an Egg lob
        protected float m_fEggScale; //The egg is small and then grows (its a sorta quick lerp)
        protected float m_fBodyRock; //When climbing it tilts the body back
        /// <summary>
        /// Counts the eggs thrown in the current lob, from 0 to 3.
        /// </summary>
        protected int m_iShotCount;

        protected bool m_bUnSticking; //if true the bird has been flipped constantly and is facing a wall
        protected float m_fLastDirChange; //The last time the bird changed direction

        /// <summary>
        /// Order must match EBirdSprite, which indexes this table.
        /// </summary>
        static SSpriteFrame[] g_aBirdFrames = {
              //Sprite Coords x,y       X,Y size    Origin
			  new SSpriteFrame(0,30,       64,  60,    32, 57),    //Body (4)
			  new SSpriteFrame(0,4,        64,  26,    32, 18),    //Wobble
			  new SSpriteFrame(64,11,      38,  21,    18, 10),    //Head (Shut)
			  new SSpriteFrame(64,34,      38,  21,    18, 10),    //Head (Open)
			  new SSpriteFrame(64,2,      38,  8,      18,  4),    //Eye
			  new SSpriteFrame(76,58,      26,  18,    15,  2),    //Wing (Side)
			  new SSpriteFrame(102,56,     26,  22,    15, 11),    //Wing (up)
			  new SSpriteFrame(64,58,      12,  12,     2,  6),    //Tail (1)
              new SSpriteFrame(64,72,      14,  16,     3,  8),    //Tail (2)
              new SSpriteFrame(0,96,       32,  32,    16, 16)     //Egg/Seed
        };


    }
}
