/*
 * Moves entities against map tiles and moving platforms one axis at a time, and drives a wandering
 * ground enemy on top of that. Each frame, PreUpdate looks for an active platform under a grounded
 * entity and queues that platform's motion through AddMovingPlatformDelta. A subclass then sets
 * m_vTargetPos and calls DoTileCollisions. That method adds the queued delta, gathers up to
 * MaxCollisionRects rects from the swept tiles and the platforms, resolves X and then Y, and sets
 * the four side flags. CGroundEnemyEntity adds gravity and walking, reads those flags to land,
 * stop and turn, reacts to command tiles ahead of it, and updates procedural stretch and
 * walk-cycle values.
 */
namespace LittleAcornsXNA
{
    using System;
    using System.Linq;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Input;
    using TwoDeeXNA;

    ///
    /// Base for a physics-enabled entity.
    ///
    public class CPhysicalEntity : CEntity
    {
        /// <summary>
        /// Capacity of m_aWorldRects. Once the pool is full, DoTileCollisions drops any further
        /// tiles and platforms for that call.
        /// </summary>
        public const int MaxCollisionRects = 20;
        /// <summary>
        /// Bit set in uFlags on rects built from moving platforms; the vertical pass tests it to
        /// record which platform the entity landed on.
        /// </summary>
        public const int CollisionFlagMovingPlatform = 1;

        // DATA
        protected SVector2D m_vPrevPos;
        /// <summary>
        /// Desired position for this step, set by the subclass before DoTileCollisions; the
        /// resolver moves m_vPos toward it one axis at a time.
        /// </summary>
        protected SVector2D m_vTargetPos;
        protected SVector2D m_vVel;
        /// <summary>
        /// Motion to add to the target on the next DoTileCollisions call: platform carry from
        /// PreUpdate or the upward nudge set by the vertical pass. That call zeroes it after use.
        /// </summary>
        protected SVector2D m_vMovingPlatformDelta;
        protected SVector2D m_vPrevMovingPlatformDelta;

        /// <summary>
        /// Cleared at the start of each DoTileCollisions call and set only for the push-out that
        /// was applied, so they describe the latest step only.
        /// </summary>
        protected bool m_bTopCollision;
        protected bool m_bBottomCollision;
        protected bool m_bLeftCollision;
        protected bool m_bRightCollision;
        /// <summary>
        /// Seconds left in the window opened by a head hit; while it is above zero, a floor hit
        /// nudges the entity up instead of pushing it out. It counts down at the start of each
        /// DoTileCollisions call.
        /// </summary>
        protected float m_fRecentTopCollision;

        /// <summary>
        /// PreUpdate reads this to decide whether to search for a platform underneath; the ground
        /// enemy sets it from the bottom flag.
        /// </summary>
        protected bool m_bOnGround;
        protected float m_fAirborneTimer;
        protected float m_fOnGroundTimer;

        /// <summary>
        /// Both are cleared in PreUpdate, but only the vertical pass sets the platform reference,
        /// so it is null between PreUpdate and DoTileCollisions.
        /// </summary>
        protected bool m_bOnMovingPlatform;
        protected CMovingPlatformEntity m_CurrentMovingPlatform;

        /// <summary>
        /// When set, destructible-block tiles may be marked breakable; breakable rects are ignored
        /// by resolution and destroyed on overlap.
        /// </summary>
        protected bool m_bCanBreakDestructableBlocks;

        // rebuilt every frame based on velocity and world tiles
        protected int m_iNumWorldRects;
        /// <summary>
        /// Preallocated pool reused every call; only the first m_iNumWorldRects entries are valid,
        /// and entries beyond that keep stale values.
        /// </summary>
        protected CWorldCollisionRect[] m_aWorldRects;

        /// <summary>
        /// Scratch box for the entity's world-space bounds, reused by every pass so no call
        /// allocates.
        /// </summary>
        private CCollisionRect m_xRect = new CCollisionRect();

        ///
        /// Constructor.
        ///
        public CPhysicalEntity(CEntityManager mgr, CEntityInstanceData inst) : base(mgr, inst)
        {
            m_aWorldRects = new CWorldCollisionRect[MaxCollisionRects];

            for (int i = 0; i < MaxCollisionRects; i++)
            {
                m_aWorldRects[i] = new CWorldCollisionRect();
            }

            m_fAirborneTimer = 0.0f;
            m_fOnGroundTimer = 0.0f;
            m_bOnGround = false;

            m_vMovingPlatformDelta = new SVector2D(0.0f, 0.0f);

            m_fRecentTopCollision = 0.0f;

            m_bOnMovingPlatform = false;
            m_CurrentMovingPlatform = null;

            m_bCanBreakDestructableBlocks = false;
        }


        ///
        /// Run before anything is updated.
        ///
        public override void PreUpdate(float fTimeStep)
        {
            // Reset every frame so platform state never carries over; only a fresh match below
            // sets the flag again.
            m_bOnMovingPlatform = false;
            m_CurrentMovingPlatform = null;

            // intersection test
            if (m_bOnGround)
            {
                // Y starts at float.MaxValue so that the first matching platform always wins the
                // comparison below.
                SVector2D vMovingPlatformDelta = new SVector2D(0.0f, float.MaxValue);

                float fSortX = float.MaxValue;
                bool bFoundPlatform = false;

                SVector2D vPos = GetPosition();
                CCollisionRect bounds = GetCollisionBounds();
                // Moves the probe point down to the entity's bottom edge (origin plus bounds.fY1).
                vPos.fY += bounds.fY1;
                float fX0 = bounds.fX0;
                float fX1 = bounds.fX1;

                int iMax = CMovingPlatformEntity.GetCount();
                for (int i = 0; i < iMax; i++)
                {
                    CMovingPlatformEntity ent = CMovingPlatformEntity.Get(i);
                    if (!ent.IsActive())
                    {
                        continue;
                    }

                    // Compares against the platform's previous position; the difference to its
                    // current position is the motion to carry.
                    SVector2D vPlatformPos = ent.GetPrevPosition();
                    CCollisionRect platformBounds = ent.GetCollisionBounds();

                    // Matches when the entity's x, offset by its own bounds, lies inside the
                    // platform's extent, its bottom is within 3 units of the platform origin's
                    // previous y, and it is not moving up (negative Y).
                    if (vPos.fX - fX0 > vPlatformPos.fX + platformBounds.fX0 &&
                        vPos.fX - fX1 < vPlatformPos.fX + platformBounds.fX1 &&
                        vPos.fY < vPlatformPos.fY + 3.0f &&
                        vPos.fY > vPlatformPos.fY - 3.0f &&
                        m_vVel.fY >= 0.0f)
                    {
                        SVector2D vPlatformDelta = (ent.GetPosition() - vPlatformPos);
                        // Prefers the most negative Y delta: with deltas -2 and +1, the -2
                        // platform is chosen. Equal deltas go to the platform whose origin is
                        // horizontally nearest.
                        if (vPlatformDelta.fY < vMovingPlatformDelta.fY)
                        {
                            vMovingPlatformDelta = vPlatformDelta;

                            fSortX = CMath.FAbs(vPos.fX - vPlatformPos.fX);
                        }
                        else if (vPlatformDelta.fY == vMovingPlatformDelta.fY)
                        {
                            float fSortXPotential = CMath.FAbs(vPos.fX - vPlatformPos.fX);
                            if (fSortXPotential < fSortX)
                            {
                                vMovingPlatformDelta = vPlatformDelta;

                                fSortX = fSortXPotential;
                            }
                        }

                        bFoundPlatform = true;
                    }
                }

                // Only the chosen platform's delta is queued; DoTileCollisions applies it by
                // adding it to the target.
                if (bFoundPlatform)
                {
                    m_bOnMovingPlatform = true;
                    AddMovingPlatformDelta(vMovingPlatformDelta);
                }
            }
        }


        ///
        /// Base for performing collisions against the map tiles.
        ///
        protected void DoTileCollisions(float fTimeStep)
        {
            m_bTopCollision = false;
            m_bBottomCollision = false;
            m_bLeftCollision = false;
            m_bRightCollision = false;

            // take care of stuff that was discovered between DoTileCollisions
            m_fRecentTopCollision = CMath.Max(0.0f, m_fRecentTopCollision - fTimeStep);

            // add moving platform delta
            m_vTargetPos += m_vMovingPlatformDelta;
            // The pending delta is saved as previous and then cleared, so each queued offset moves
            // the entity once. Anything added later in the frame applies on the next call.
            m_vPrevMovingPlatformDelta = m_vMovingPlatformDelta;
            m_vMovingPlatformDelta = new SVector2D(0.0f, 0.0f);

            // step in each axis separately to properly determine collision direction

            CTileMap map = m_Manager.GetMap();

            int iMinTX = 0;
            int iMinTY = 0;
            int iMaxTX = 0;
            int iMaxTY = 0;

            // The min and max of the current and target positions, widened by the bounds, give the
            // tile span this step sweeps in both axes.
            SVector2D vMin = SVector2D.Min(ref m_vPos, ref m_vTargetPos);
            SVector2D vMax = SVector2D.Max(ref m_vPos, ref m_vTargetPos);

            map.GetTileCoords(ref iMinTX, ref iMinTY, vMin + new SVector2D(m_Bounds.fX0, m_Bounds.fY0));
            map.GetTileCoords(ref iMaxTX, ref iMaxTY, vMax + new SVector2D(m_Bounds.fX1, m_Bounds.fY1));

            int iTileWidth = map.GetTileWidth();
            int iTileHeight = map.GetTileHeight();

            float fTileWidth = iTileWidth;
            float fTileHeight = iTileHeight;

            m_iNumWorldRects = 0;

            for (int tY = iMinTY; tY <= iMaxTY; tY++)
            {
                for (int tX = iMinTX; tX <= iMaxTX; tX++)
                {
                    int iTile = map.GetTile(tX, tY);
                    if (iTile <= 0)
                    {
                        // skip empty tiles
                        continue;
                    }

                    var tileDef = map.GetTileDef(iTile);
                    if (!tileDef.m_bCollidable || m_iNumWorldRects >= MaxCollisionRects)
                    {
                        // skip non-collidable tiles or if we have too many collisions
                        continue;
                    }

                    var colRect = m_aWorldRects[m_iNumWorldRects];

                    // Tile rect in world units. For example, with 16x16 tiles, tile (3,2) spans x
                    // 48..64 and y 32..48.
                    colRect.fX0 = tX * iTileWidth;
                    colRect.fY0 = tY * iTileHeight;
                    colRect.fX1 = colRect.fX0 + fTileWidth;
                    colRect.fY1 = colRect.fY0 + fTileHeight;
                    colRect.bJumpThrough = tileDef.m_bJumpThrough;

                    colRect.movingPlatform = null;

                    if (colRect.bJumpThrough)
                    {
                        // Jump-through tiles collapse to a zero-height line at their top (y 32..32
                        // in that example); only the vertical crossing test uses it.
                        colRect.fY1 = colRect.fY0;
                    }

                    colRect.iTile = iTile;
                    colRect.iTX = tX;
                    colRect.iTY = tY;
                    // Breakable only for a destructible-block tile when this entity may break
                    // blocks; both resolution passes skip breakable rects.
                    colRect.bCanBreak = m_bCanBreakDestructableBlocks && (iTile == (int)ESpecialTile.DestructableBlock);

                    if (colRect.bCanBreak)
                    {
                        // When grounded or falling slower than 300, a block whose top is not more
                        // than 8 units above the origin stays solid. With m_vPos.fY at 100, a top
                        // of 96 (> 92) stays solid, while a top of 80 can still break.
                        if ((m_bOnGround == true) || ((m_vVel.fY > 0.0f) && (m_vVel.fY < 300.0f)))
                        {
                            if (colRect.fY0 > m_vPos.fY - 8.0f)
                            {
                                colRect.bCanBreak = false;
                            }
                        }
                    }

                    colRect.uFlags = 0;

                    ++m_iNumWorldRects;
                }
            }
            
            // Each active platform is added after the tiles, into whatever pool slots remain.
            int iNumPlatforms = CMovingPlatformEntity.GetCount();
            for (int i = 0; i < iNumPlatforms; i++)
            {
                CMovingPlatformEntity ent = CMovingPlatformEntity.Get(i);
                SVector2D vPos = ent.GetPosition();
                SVector2D vPrevPos = ent.GetPrevPosition();
                CCollisionRect platformBounds = ent.GetCollisionBounds();

                if (!ent.IsActive() || m_iNumWorldRects >= MaxCollisionRects)
                {
                    continue;
                }

                CWorldCollisionRect colRect = m_aWorldRects[m_iNumWorldRects];

                // The horizontal extent and the top edge come from the platform's current
                // position.
                colRect.fX0 = vPos.fX + platformBounds.fX0;
                colRect.fY0 = vPos.fY + platformBounds.fY0;
                colRect.fX1 = vPos.fX + platformBounds.fX1;
                // The bottom starts at the platform's previous top, so the rect covers the
                // platform's vertical sweep.
                colRect.fY1 = vPrevPos.fY + platformBounds.fY0;

                // m_vPrevPos still holds the value from the prior call here. The rect extends by
                // the platform's full height if the entity moved down on that step, otherwise by 4
                // units.
                if (m_vPos.fY > m_vPrevPos.fY)
                {
                    colRect.fY1 += platformBounds.fY1;
                }
                else
                {
                    colRect.fY1 += 4.0f;
                }

                colRect.bCanBreak = false;
                colRect.iTile = 0;
                // Platforms count as jump-through, so they stop only downward crossings and never
                // push the entity sideways or from below.
                colRect.bJumpThrough = true;
                colRect.uFlags = CollisionFlagMovingPlatform;
                colRect.movingPlatform = ent;

                ++m_iNumWorldRects;
            }

            // Y keeps its old value during the X step, so an entity whose bottom rests exactly on
            // a floor top fails the strict vertical-overlap test below and is not pushed sideways
            // by it.
            m_vPrevPos = m_vPos;
            m_vPos.fX = m_vTargetPos.fX;

            m_xRect.fX0 = m_Bounds.fX0 + m_vPos.fX;
            m_xRect.fX1 = m_Bounds.fX1 + m_vPos.fX;
            m_xRect.fY0 = m_Bounds.fY0 + m_vPos.fY;
            m_xRect.fY1 = m_Bounds.fY1 + m_vPos.fY;

            float fLeftPenetration = 0.0f;
            float fRightPenetration = 0.0f;

            // Extra push past the contact so the resolved edge ends strictly outside the rect.
            float fBias = 0.01f;

            for (int i = 0; i < m_iNumWorldRects; ++i)
            {
                CWorldCollisionRect colRect = m_aWorldRects[i];

                // Breakable and jump-through rects never block horizontal motion.
                if (colRect.bCanBreak || colRect.bJumpThrough)
                {
                    continue;
                }

                if ((m_xRect.fY1 <= colRect.fY0) || (m_xRect.fY0 >= colRect.fY1))
                {
                    continue;
                }

                // Counts only when the left edge lies strictly inside a rect, and keeps the
                // deepest value: a left edge at 62 in a rect spanning 48..64 gives 2.
                if ((m_xRect.fX0 < colRect.fX1) && (m_xRect.fX0 > colRect.fX0)) 
                {
                    fLeftPenetration = CMath.Max(colRect.fX1 - m_xRect.fX0, fLeftPenetration);
                }

                if ((m_xRect.fX1 > colRect.fX0) && (m_xRect.fX1 < colRect.fX1))
                {
                    fRightPenetration = CMath.Max(m_xRect.fX1 - colRect.fX0, fRightPenetration);
                }
            }

            // Only one side is resolved, and left wins only when strictly deeper; equal depths
            // resolve as a right collision. A left depth of 2 moves x by +2.01.
            if ((fLeftPenetration > 0) && (fLeftPenetration > fRightPenetration))
            {
                m_vPos.fX += fLeftPenetration + fBias;
                m_bLeftCollision = true;
            }
            else if (fRightPenetration > 0)
            {
                m_vPos.fX -= fRightPenetration + fBias;
                m_bRightCollision = true;
            }
            
            // Position after the horizontal step; its Y is the pre-move height used by the
            // jump-through crossing test.
            SVector2D vSavedPos;
            vSavedPos = m_vPos;
            m_vPos.fY = m_vTargetPos.fY;

            m_xRect.fX0 = m_Bounds.fX0 + m_vPos.fX;
            m_xRect.fX1 = m_Bounds.fX1 + m_vPos.fX;
            m_xRect.fY0 = m_Bounds.fY0 + m_vPos.fY;
            m_xRect.fY1 = m_Bounds.fY1 + m_vPos.fY;

            float fTopPenetration = 0.0f;
            float fBottomPenetration = 0.0f;

            for (int i = 0; i < m_iNumWorldRects; ++i)
            {
                CWorldCollisionRect colRect = m_aWorldRects[i];

                // Breakable rects let the entity pass vertically; jump-through rects still count
                // here.
                if (colRect.bCanBreak)
                {
                    continue;
                }

                if ((m_xRect.fX1 <= colRect.fX0) || (m_xRect.fX0 >= colRect.fX1))
                {
                    continue;
                }

                if (colRect.bJumpThrough == false) 
                {
                    // A head inside a solid rect gives top penetration: a head at 46 in a rect
                    // ending at 48 gives 2.
                    if ((m_xRect.fY0 < colRect.fY1) && (m_xRect.fY0 > colRect.fY0))
                    {
                        fTopPenetration = CMath.Max(colRect.fY1 - m_xRect.fY0, fTopPenetration);
                    }

                    if ((m_xRect.fY1 > colRect.fY0) && (m_xRect.fY1 < colRect.fY1))
                    {
                        fBottomPenetration = CMath.Max(m_xRect.fY1 - colRect.fY0, fBottomPenetration);
                    }
                }
                else
                {
                    // fColTop holds the rect's fY1 and fColBottom its fY0; for jump-through tiles
                    // the two are equal.
                    float fColTop = colRect.fY1;
                    float fColBottom = colRect.fY0;

                    // The entity's bottom before (fTop) and after (fBottom) the vertical move.
                    float fTop = vSavedPos.fY + m_Bounds.fY1;
                    float fBottom = m_xRect.fY1;

                    // Lands only on a downward crossing. With a tile line at 32, a bottom at 30
                    // before and 35 after gives penetration 3. An entity already below the line is
                    // ignored, so it can pass up through.
                    if ((fTop < fColTop) && (fBottom >= fColBottom))
                    {
                        fBottomPenetration = CMath.Max(m_xRect.fY1 - colRect.fY0, fBottomPenetration);

                        if ((colRect.uFlags & CPhysicalEntity.CollisionFlagMovingPlatform) > 0)
                        {
                            m_bOnMovingPlatform = true;
                            m_CurrentMovingPlatform = colRect.movingPlatform;
                        }
                    }
                }
            }

            // Head hits take priority; bottom penetration is ignored on the same step.
            if (fTopPenetration > 0.0f)
            {
                m_vPos.fY += fTopPenetration + fBias;
                m_bTopCollision = true;
                // Opens a window of about 0.083 s in which a floor hit triggers the nudge below.
                m_fRecentTopCollision = 1.0f / 12.0f;
            }
            else if (fBottomPenetration > 0.0f)
            {
                if (m_fRecentTopCollision > 0.0f)
                {
                    // we were supposed to be pushed into the center of a solid tile
                    // but just clipped the edge of one instead. Bounce up and correct
                    // on the next frame.

                    m_vMovingPlatformDelta.fY = -2.0f;
                    // The -2 is stored in m_vMovingPlatformDelta, so the next DoTileCollisions
                    // call moves the target 2 units up.
                    m_bTopCollision = true;
                }
                else
                {
                    // Normal landing lifts the bottom out of the floor; penetration 3 moves y up
                    // by 3.01.
                    m_vPos.fY -= fBottomPenetration + fBias;
                }

                m_bBottomCollision = true;
            }

            // Breaking tests the resolved position and selects rects by tile id, not by bCanBreak.
            if (m_bCanBreakDestructableBlocks == true)
            {
                m_xRect.fX0 = m_Bounds.fX0 + m_vPos.fX;
                m_xRect.fX1 = m_Bounds.fX1 + m_vPos.fX;
                m_xRect.fY0 = m_Bounds.fY0 + m_vPos.fY;
                m_xRect.fY1 = m_Bounds.fY1 + m_vPos.fY;

                for (int i = 0; i < m_iNumWorldRects; ++i)
                {
                    CWorldCollisionRect colRect = m_aWorldRects[i];

                    if (colRect.iTile != (int)ESpecialTile.DestructableBlock)
                    {
                        continue;
                    }

                    if ((m_xRect.fY1 <= colRect.fY0) || (m_xRect.fY0 >= colRect.fY1))
                    {
                        continue;
                    }

                    if ((m_xRect.fX1 <= colRect.fX0) || (m_xRect.fX0 >= colRect.fX1))
                    {
                        continue;
                    }

                    CDestructableBlockEntity.Destroy(colRect.iTX, colRect.iTY);
                }
            }


        }   // DoTileCollisions


        ///
        /// Update.
        ///
        public override bool Update(float fTimeStep)
        {
            // Does no work; subclasses run their own motion and call DoTileCollisions.
            return true;
        }


        ///
        /// Render debug quads.
        ///
        public override void DebugRender()
        {
            uint uColour = 0xFFFF00FF;

            CRenderBuffer rend = m_Manager.GetSceneRenderBuffer(1);

            // Draws the rects from the latest DoTileCollisions call at depth -20, then the entity
            // bounds at depth 0; jump-through tiles show as zero-height boxes.
            for (int i = 0; i < m_iNumWorldRects; i++)
            {
                SVector2D v0 = new SVector2D(m_aWorldRects[i].fX0, m_aWorldRects[i].fY0);
                SVector2D v1 = new SVector2D(m_aWorldRects[i].fX1, m_aWorldRects[i].fY1);
                rend.DrawAABB(v0, v1, 0xFFFFFFFF, -20.0f);
            }

            rend.DrawAABB(m_vPos + new SVector2D(m_Bounds.fX0, m_Bounds.fY0), m_vPos + new SVector2D(m_Bounds.fX1, m_Bounds.fY1), uColour, 0.0f);
        }

        
        ///
        /// Get the current velocity.
        ///
        public SVector2D GetVelocity()
        {
            return m_vVel;
        }

        ///
        /// Add a moving platform delta.
        ///
        public void AddMovingPlatformDelta(SVector2D vOfs)
        {
            // Offsets add up, so several calls in one frame combine; the next DoTileCollisions
            // call applies the sum and clears it.
            m_vMovingPlatformDelta += vOfs;
        }

        ///
        /// Get current moving platform.
        ///
        public CMovingPlatformEntity GetCurrentMovingPlatform()
        {
            // Null unless the latest vertical pass landed on a platform rect; PreUpdate clears it.
            return m_CurrentMovingPlatform;
        }

    };

    ///
    /// A super-basic enemy wandering around and checking direction command tiles on the map.
    ///
    public class CGroundEnemyEntity : CPhysicalEntity
    {
        // DATA
        protected float m_fDirection;
        /// <summary>
        /// m_fSpeed multiplies m_fSpeedScale; with the defaults the walk speed is 1 × 150 = 150
        /// units per second in m_fDirection (±1).
        /// </summary>
        protected float m_fSpeedScale;
        protected float m_fSpeed;
        /// <summary>
        /// Clipping applies only when this is positive, so the default -1 leaves speed unclipped.
        /// </summary>
        protected float m_fMaxSpeed;
        protected float m_fGravity;

        /// <summary>
        /// Set to 1 by a command-tile jump; while it is positive, wall hits do not reverse
        /// direction.
        /// </summary>
        protected float m_fJumpTimer;
        protected float m_fJumpDelay;
        protected float m_fJumpVelocity;
        /// <summary>
        /// Keeps its total on the landing frame and resets to zero on the frame after.
        /// </summary>
        protected float m_fTimeAirborne;

        protected float m_fWalkCycle;
        protected float m_fWalkCycleBlend;
        protected float m_fBodyStretch;
        protected float m_fBodyStretchVel;

        /// <summary>
        /// Last tile sampled by the sensor; command tiles act only when this changes.
        /// </summary>
        protected int m_iTileX;
        protected int m_iTileY;

        /// <summary>
        /// The command tile entered on this frame, else -1; it is recorded even when
        /// m_bUseCommandTiles is false.
        /// </summary>
        protected int m_iCommandTile;

        protected bool m_bUseCommandTiles;

        /// <summary>
        /// Sensor point relative to the origin, with x mirrored by direction: (24,-20) probes 24
        /// units ahead and 20 up (negative Y).
        /// </summary>
        protected SVector2D m_vSensorOfs;
        /// <summary>
        /// Cooldown after a turn-around tile that blocks another turn until it reaches zero.
        /// </summary>
        protected float m_fDontTurnAround;

        ///
        /// Constructor.
        ///
        public CGroundEnemyEntity(CEntityManager mgr, CEntityInstanceData inst) : base(mgr, inst)
        {
            m_fDirection = 1.0f;
            m_fSpeedScale = 150.0f;
            m_fSpeed = 1.0f;
            m_fGravity = 1500.0f;

            m_fJumpTimer = 0.0f;
            m_fJumpDelay = 0.0f;
            m_fJumpVelocity = -600.0f;

            m_fWalkCycle = 0.0f;
            m_fWalkCycleBlend = 1.0f;
            m_fBodyStretch = 0.0f;
            m_fBodyStretchVel = 0.0f;

            m_fTimeAirborne = 0.0f;
            m_fDontTurnAround = 0.0f;

            m_iTileX = 0;
            m_iTileY = 0;

            m_vSensorOfs = new SVector2D(24.0f, -20.0f);

            m_bUseCommandTiles = true;

            m_iCommandTile = -1;

            m_fMaxSpeed = -1.0f;

            m_Enemy = new CEnemy();
        }

        ///
        /// Init.
        ///
        public override void Init()
        {
            // Starts the enemy 4 units higher (negative Y) than its placed position.
            m_vPos.fY -= 4.0f;
        }

        ///
        /// Update.
        ///
        public override bool Update(float fTimeStep)
        {
            base.Update(fTimeStep);

            // set within CEnemy, poll them to see if we've been stomped (and they react/squash)
            if (m_Enemy.GetState() == EnemyState.Active)
            {
                // X speed is rebuilt every active frame, while gravity accumulates in Y: 1500 ×
                // 1/60 adds 25 per frame.
                m_vVel.fX = m_fDirection * m_fSpeed * m_fSpeedScale;
                m_vVel.fY += m_fGravity * fTimeStep;

                // Clipping works on a copy, so the target uses the clipped speed while m_vVel
                // keeps its full value. (150, 900) has a magnitude of about 912 and with a max of
                // 600 is scaled to 600 in the same direction.
                SVector2D vVel = m_vVel;

                // clip at max speed
                float fSpeed = m_vVel.Magnitude();
                if ((fSpeed > 0.0f) && (m_fMaxSpeed > 0.0f))
                {
                    if (fSpeed > m_fMaxSpeed)
                    {
                        fSpeed = m_fMaxSpeed;
                    }

                    vVel.Normalize();
                    vVel *= fSpeed;
                }

                // The target is the current position plus this step's motion; DoTileCollisions
                // then moves m_vPos as far toward it as the world allows.
                m_vTargetPos = m_vPos;
                m_vTargetPos = m_vPos + vVel * fTimeStep;

                DoTileCollisions(fTimeStep);

                // bounce around
                if (m_bRightCollision || m_bLeftCollision)
                {
                    // only if not just jumped
                    if (m_fJumpTimer <= 0.0f)
                    {
                        m_fDirection = -m_fDirection;
                    }
                }

                // Uses last frame's ground state, so airborne time survives the landing frame and
                // resets on the next one.
                if (m_bOnGround)
                {
                    m_fTimeAirborne = 0.0f;
                }

                // Grounded means the vertical pass found a floor or set the upward nudge.
                m_bOnGround = m_bBottomCollision;

                // Zeroing only downward speed on the ground stops gravity from building up while
                // standing.
                if (m_bOnGround && m_vVel.fY > 0.0f)
                {
                    m_vVel.fY = 0.0f;
                }

                if (m_bTopCollision && m_vVel.fY < 0.0f)
                {
                    m_vVel.fY = 0.0f;
                }

                if (!m_bOnGround)
                {
                    m_fTimeAirborne += fTimeStep;
                }

                if (m_fJumpTimer > 0.0f)
                {
                    // Decays at 1.3× time, so the 1.0 set by a jump lasts about 0.77 s.
                    m_fJumpTimer = CMath.Max(0.0f, m_fJumpTimer - fTimeStep * 1.3f);
                }

                // direction switching sensors
                UpdateCommandTiles();

                // animation bounces
                UpdateAnimation(fTimeStep);
            }

            return true;
        }

        ///
        /// Check command tiles.
        ///
        protected void UpdateCommandTiles()
        {
            // Sensors act only while grounded, so airborne enemies ignore command tiles.
            if (m_bOnGround == true)
            {
                SVector2D vPos = m_vPos;

                // At (100, 200) facing left, the sensor sits at (76, 180).
                vPos.fX += m_fDirection * m_vSensorOfs.fX;
                vPos.fY += m_vSensorOfs.fY;

                CTileMap pMap = m_Manager.GetMap();

                int iTileX = 0;
                int iTileY = 0;

                pMap.GetTileCoords(ref iTileX, ref iTileY, vPos);

                if (m_fDontTurnAround > 0.0f)
                {
                    // The cooldown uses the global step from CBase rather than a parameter.
                    m_fDontTurnAround = CMath.Max(m_fDontTurnAround - CBase.GetTimeStep(), 0);
                }

                // Cleared on every grounded call, so a command tile is reported on a single frame.
                m_iCommandTile = -1;

                // Acting only on a change of tile makes each command tile fire once per entry
                // rather than every frame the sensor stays on it.
                if ((iTileX != m_iTileX) || (iTileY != m_iTileY))
                {
                    m_iTileX = iTileX;
                    m_iTileY = iTileY;

                    int iTile = pMap.GetTile(iTileX, iTileY);

                    if (iTile == (int)ESpecialTile.EntityControl_TurnAround || iTile == (int)ESpecialTile.EntityControl_JumpAlways || iTile == (int)ESpecialTile.EntityControl_JumpIfLeft || iTile == (int)ESpecialTile.EntityControl_JumpIfRight)
                    {
                        m_iCommandTile = iTile;
                    }

                    if (m_bUseCommandTiles == true)
                    {
                        switch (iTile)
                        {
                            case (int)ESpecialTile.EntityControl_TurnAround:
                                {
                                    // Turns only once the cooldown has run out, then restarts it
                                    // at 0.75 s.
                                    if (m_fDontTurnAround <= 0.0f)
                                    {
                                        m_fDirection = -m_fDirection;
                                        m_fDontTurnAround = 0.75f;
                                    }
                                }
                                break;
                            case (int)ESpecialTile.EntityControl_JumpIfRight: // fall through
                            case (int)ESpecialTile.EntityControl_JumpIfLeft: // fall through
                            case (int)ESpecialTile.EntityControl_JumpAlways:
                                {
                                    bool bIsValid = true;

                                    // JumpIfRight needs a direction of 0 or more and JumpIfLeft 0
                                    // or less; a jump velocity of zero disables every jump.
                                    if ((iTile == (int)ESpecialTile.EntityControl_JumpIfRight) && (m_fDirection < 0))
                                    {
                                        bIsValid = false;
                                    }

                                    if ((iTile == (int)ESpecialTile.EntityControl_JumpIfLeft) && (m_fDirection > 0))
                                    {
                                        bIsValid = false;
                                    }

                                    if (m_fJumpVelocity == 0)
                                    {
                                        bIsValid = false;
                                    }

                                    if (bIsValid == true)
                                    {
                                        // Sets the Y speed directly and starts the jump timer,
                                        // which stops walls turning the enemy mid-jump.
                                        m_vVel.fY = m_fJumpVelocity;
                                        m_fJumpTimer = 1.0f;
                                    }
                                }
                                break;
                        }
                    }
                }
            }
        }


        ///
        /// Procedurally handle physics-driven animation.
        ///
        protected void UpdateAnimation(float fTimeStep)
        {
            if (m_bOnGround == true)
            {
                // On the ground the stretch decays by (1 - 8dt) and integrates its velocity, which
                // decays by (1 - 12dt); at dt 1/60 that is ×0.867 and ×0.8 per frame.
                m_fBodyStretch *= (1.0f - 8.0f * fTimeStep);
                m_fBodyStretch += m_fBodyStretchVel * fTimeStep;

                m_fBodyStretchVel *= (1.0f - 12.0f * fTimeStep);
            }
            else
            {
                // The airborne target grows with falling speed: with a jump velocity of -600, vY
                // 300 gives 0.5, vY 600 or more gives 1, and rising gives 0 after clamping.
                float fAmount = CMath.Clamp(-(m_vVel.fY / m_fJumpVelocity), 0, 1);

                // A jump velocity of zero forces the target to 0, overriding the division result.
                if (m_fJumpVelocity == 0)
                {
                    fAmount = 0;
                }

                float fApproachSpeed = fTimeStep * 20.0f;
                
                m_fBodyStretch = CMath.Lerp(m_fBodyStretch, fAmount, fApproachSpeed);
                // Stores a velocity tied to fall speed, from 0 down to -45 (vY 600 gives -30);
                // once grounded it is integrated into the stretch, pulling it negative.
                m_fBodyStretchVel = CMath.Clamp(-m_vVel.fY * 0.05f, -45.0f, 0.0f);
            }

            // Blends toward the full walk cycle at rate 5 when grounded and moving faster than 1
            // unit per second, otherwise fades at rate 3.
            if ((m_bOnGround == true) && (CMath.FAbs(m_vVel.fX) > 1.0f))
            {
                m_fWalkCycleBlend = CMath.Lerp(m_fWalkCycleBlend, 1.0f, fTimeStep * 5.0f);
            }
            else
            {
                m_fWalkCycleBlend = CMath.Lerp(m_fWalkCycleBlend, 0.0f, fTimeStep * 3.0f);
            }

            // The phase follows actual horizontal displacement, so blocked movement does not
            // animate; 150 units per second gives 0.7125 cycles per second.
            m_fWalkCycle += (m_vPos.fX - m_vPrevPos.fX) * 0.004750f;

            // Keeps the phase within 0..1 by removing or adding one whole cycle.
            if (m_fWalkCycle > 1.0f)
            {
                m_fWalkCycle -= 1.0f;
            }

            if (m_fWalkCycle < 0.0f)
            {
                m_fWalkCycle += 1.0f;
            }
        }
    };
}
