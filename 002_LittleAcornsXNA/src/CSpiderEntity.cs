/*
 * Drives and draws an enemy that drops on a thread from a ceiling anchor to the floor below and
 * then climbs back. Init probes the tile map once to fix the anchor points (m_vPosTop, m_vPosA)
 * and the bottom point (m_vPosB). Update derives the position from absolute time rather than
 * integrating it, so each frame depends only on time, speed and phase; it then tests both players
 * for a kill. Render draws the web line from m_vPosTop to the body, then the legs, body and eyes,
 * using the m_fBounce value Update left.
 */
using System;
using Microsoft.Xna.Framework;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public class CSpiderEntity : CEntity
    {
        private CSpriteSet m_xSprites;
        private SVector2D m_vPosA;
        private SVector2D m_vPosB;
        private SVector2D m_vPosTop;
        private float m_fSpeed;
        /// <summary>
        /// Added to the normalised time, so spiders with equal speed but different phases sit at
        /// different points of the cycle.
        /// </summary>
        private float m_fPhase;
        /// <summary>
        /// Holds the previous frame's cycle position, used to detect crossings for sounds. Init
        /// sets it to -1, meaning no previous frame yet, so the first Update plays nothing.
        /// </summary>
        private float m_fPrevT;
        /// <summary>
        /// Never positive: it is 0 outside the bounce window and between -2*bt and 0 inside it.
        /// Render reuses it to squash the body and spread the back legs.
        /// </summary>
        private float m_fBounce;
        private SVector2D[] m_aWebPoints = new SVector2D[ 2 ];
        private static SSpriteFrame[] g_aSpiderFrames =  new SSpriteFrame[]
        {
                new SSpriteFrame( 4, 4, 56, 60, 28, 30 ),
                new SSpriteFrame( 64, 12, 38, 69, 10, 27 ),
                new SSpriteFrame( 64, 80, 20, 20, 7, 4 ),
                new SSpriteFrame( 8, 97, 42, 20, 23, 10 ),
                new SSpriteFrame( 8, 65, 42, 20, 23, 10 ),
                new SSpriteFrame( 18, 86, 28, 10, 13, 5 ),
        };

        public CSpiderEntity( CEntityManager mgr, CEntityInstanceData inst ) : base( mgr, inst )
        {
            m_fSpeed = inst.GetSpeed();
            m_fPhase = inst.GetPhase();
            m_Enemy = new CEnemy();
        }

        public override void Init()
        {
            m_Enemy.Init( this );

            m_xSprites = new CSpriteSet();
            m_xSprites.Init( m_Manager.GetEntityMaterial( EEntityTexture.EnemySpider ), g_aSpiderFrames, (int)ESpiderSprite.Count );

            SetCollisionBounds( 20, 20, 16, 22 );

            // Moves the placed point down 36 before any probing. Every anchor defaults to this
            // shifted point if its scan finds no tile.
            m_vPos.fY += 36;
            int idxX = 0;
            int idxY = 0;
            int maxLen = 32;
            CTileMap map = m_Manager.GetMap();
            m_vPosA = m_vPos;
            m_vPosB = m_vPos;
            m_vPosTop = m_vPos;
            SVector2D vBot = m_vPos + new SVector2D( 0, 32 );
            map.GetTileCoords( ref idxX, ref idxY, vBot );
            // Scans up to 32 rows downward from the cell 32 units below the start. The first
            // non-empty tile puts m_vPosB 38 above that tile's top. If the start cell is already
            // solid, i = 0 matches at once.
            for( int i = 0; i < maxLen; i++ )
            {
                int iTile = map.GetTile( idxX, idxY + i );
                if( iTile > 0 )
                {
                    m_vPosB.fY = map.GetTileTopLeftPos( idxX, idxY + i ).fY - 38;
                    break;
                }
            }

            map.GetTileCoords( ref idxX, ref idxY, vBot );
            // Scans upward from the same cell; the first non-empty tile is the ceiling. The anchor
            // is measured from the top of the row below it (idxY - i + 1): the web top is 4 above
            // that edge and the hanging point 28 below it. A jump-through ceiling raises both by a
            // further 30.
            for( int i = 0; i < maxLen; i++ )
            {
                int iTile = map.GetTile( idxX, idxY - i );
                if( iTile > 0 )
                {
                    m_vPosTop.fY = map.GetTileTopLeftPos( idxX, idxY - i + 1 ).fY - 4;
                    m_vPosA.fY = map.GetTileTopLeftPos( idxX, idxY - i + 1 ).fY + 28;

                    if( map.GetTileDef( iTile ).m_bJumpThrough )
                    {
                        m_vPosTop.fY -= 30;
                        m_vPosA.fY -= 30;
                        break;
                    }

                    break;
                }
            }

            // The visibility radius is the drop length plus 64, so a 160-unit drop gives 224 and
            // coinciding anchors give 64. The square root is skipped when the squared length is 0.
            float len = ( m_vPosB - m_vPosA ).MagnitudeSquared();
            if( len > 0.0f )
                len = CMath.Sqrt( len );
            m_fVisCheckRadius = len + 64;

            m_fPrevT = -1;
        }

        public override bool Update( float fTimeStep )
        {
            if( !m_Enemy.InternalUpdate( fTimeStep ) )
                return false;

            if( m_Enemy.GetState() == EnemyState.Active )
            {
                float time = m_Manager.GetAbsoluteTime();
                float period = 4;
                // One full cycle lasts 4 / m_fSpeed seconds, so speed 2 gives 2 s. t is the
                // fraction through the cycle, in 0..1.
                float cycleLen = period / m_fSpeed;
                float t = CMath.FMod( m_fPhase + time / cycleLen, 1.0f );

                // Sounds fire when t crosses a point between consecutive frames. The drop sound
                // plays when t wraps from above 0.95 to below 0.05, and the bounce sound when t
                // passes 0.25.
                if( m_fPrevT >= 0 )
                {
                    if( t < 0.05f && m_fPrevT > 0.95f )
                    {
                        CGameSounds.Play( EGameSound.SpiderDrop, 1.0f, 1.0f, m_vPos );
                    }
                    if( t >= 0.25f && m_fPrevT < 0.25f )
                    {
                        CGameSounds.Play( EGameSound.SpiderBounce, 1.0f, 1.0f, m_vPos );
                    }

                }
                m_fPrevT = t;

                // bt is the bounce envelope. It is 0 until t passes 0.25, then falls linearly from
                // 1 to 0 at t = 0.75; for example, t = 0.5 gives 0.5.
                float bt = 0;
                if( t > 0.25f && t < 0.75f )
                    bt = 1.0f - ( t - 0.25f ) * 2.0f;
                // t is remapped so the first quarter of the cycle covers the first half of the
                // cosine (a fast drop from A to B). The remaining three quarters cover the second
                // half (a slow climb from B back to A). At t = 0.25 both branches give 0.5, so the
                // position is continuous at the bottom.
                if( t < 0.25f )
                    t *= 2.0f;
                else
                {
                    float nt = ( t - 0.25f ) / 0.75f;
                    t = ( 0.5f + nt * 0.5f );
                }

                // st eases from 0 to 1 and back: it is 0 at remapped t of 0 and 1, and 1 at 0.5.
                float st = 0.5f * ( 1.0f - CMath.Cos( t * CMath.Pi() * 2 ) );

                m_vPos = m_vPosA.Lerp( m_vPosB, st );
                float BounceFactor = 16.0f;
                // cos(6*pi*bt)*bt - bt is 0 at bt = 0 and at bt = 1. At bt = 0.5 it is -1,
                // shifting fY by -16; at bt = 5/6 it reaches about -1.67, or about -26.7.
                m_fBounce = CMath.Cos( bt * CMath.Pi() * 6 ) * bt - bt;
                m_vPos.fY += m_fBounce * BounceFactor;


                if( m_bVisCheck == true )
                {
                    if( m_vPosB.fY > m_vPosA.fY )
                    {
                        // dt is the fraction of the drop reached, so the sideways sway grows from
                        // 0 at the anchor to ±12.5 at the bottom, and only while the visibility
                        // check passes. m_vPos is recomputed from the lerp every frame, so the
                        // offset does not accumulate. The B-below-A test keeps the divisor
                        // positive.
                        float dt = ( m_vPos.fY - m_vPosA.fY ) / ( m_vPosB.fY - m_vPosA.fY );
                        m_vPos.fX += dt * 12.5f * CMath.Sin( GetAbsoluteTime() * 3.5f );
                    }

                    EPlayerEnemyCollision eRetVal = m_Manager.GetPlayer().EnemyCollisionTest( this, true, true );
                    if( eRetVal == EPlayerEnemyCollision.KillJumpOn || eRetVal == EPlayerEnemyCollision.KillInvuln )
                        m_Enemy.SetDead( false );

                    // As with the first player, this is skipped once the enemy is Dying, so one
                    // kill is not tested twice.
                    if( m_Enemy.GetState() != EnemyState.Dying )
                    {
                        CPlayerEntity player2 = m_Manager.GetSecondPlayer();
                        if( player2 != null )
                        {
                            eRetVal = player2.EnemyCollisionTest( this, true, true );
                            if( eRetVal == EPlayerEnemyCollision.KillJumpOn || eRetVal == EPlayerEnemyCollision.KillInvuln )
                                m_Enemy.SetDead( false );
                        }
                    }
                }
            }
            return true;
        }

        public override void Render()
        {
            CRenderBuffer RB = m_Manager.GetSceneRenderBuffer( 0 );

            float time = GetAbsoluteTime() * 5;
            float xOffset = CMath.Sin( time ) * 5.0f;
            time = GetAbsoluteTime() * 5;
            float legOff = CMath.Sin( time ) * 10f;
            float legOff2 = CMath.Cos( time ) * 10f;
            SVector2D vPlayer = m_Manager.GetNearestPlayer( m_vPos ).GetPosition();
            SVector2D lookDir = vPlayer - m_vPos;
            lookDir.Normalize();
            float atPlayer = lookDir.fX * 5;
            // cycle is a breathing squash of ±0.03. Since m_fBounce is never positive, the bounce
            // adds 0.09 per unit; for example, m_fBounce -1 widens the body to about 1.09 and
            // flattens it to about 0.91. The same value moves the eyes through (1 - cycle) * 23.
            float cycle = 0.03f * CMath.Sin( GetAbsoluteTime() * 6 );
            cycle -= m_fBounce * 0.09f;
            CXForm2D xForm = CXForm2D.GetTempInstance();	
            CXForm2D xFormHead = CXForm2D.GetTempInstance();
            CXForm2D xFormLegL = CXForm2D.GetTempInstance();
            CXForm2D xFormLegR = CXForm2D.GetTempInstance();
            CXForm2D xFormLegFL = CXForm2D.GetTempInstance();
            CXForm2D xFormLegFR = CXForm2D.GetTempInstance();
            CXForm2D xFormMouth = CXForm2D.GetTempInstance();
            CXForm2D xFormMouthTr = CXForm2D.GetTempInstance();
            xForm.Set( xOffset + m_Enemy.m_fDeathSpin, 1.0f, 1.0f, m_vPos.fX, m_vPos.fY, 0, null );
            xFormHead.Set( 0, 1 + cycle, 1 - cycle, 0, 0, 0, xForm );
            // The back legs are mirrored with X scale -1 and rotate in opposite directions. The
            // bounce term widens their angle while the spider bounces.
            xFormLegR.Set( legOff2 - m_fBounce * 10, 1, 1, 20, 9, 0, xForm );
            xFormLegL.Set( -legOff2 + m_fBounce * 10, -1, 1, -20, 9, 0, xForm );
            xFormLegFR.Set( legOff, 1, 1, 4, 28, 0, xForm );
            xFormLegFL.Set( -legOff, -1, 1, -4, 28, 0, xForm );
            xFormMouth.Set( -xOffset * 0.5f, 1.0f, 1.0f, 0, ( 1 - cycle ) * 23, 0, xForm );
            xFormMouthTr.Set( 0, 1, 1, atPlayer, -3, 0, xFormMouth );

            // The web is a two-point line from the anchor to the body, reusing the same array each
            // frame.
            m_aWebPoints[0] = m_vPosTop;
            m_aWebPoints[1] = m_vPos;
            uint webCol = 0xffffffff;
            // While dying, the web ends at the death position and its alpha is (m_fStateTimer -
            // 0.5) * 2, floored at 0. A timer of 1.0 gives 1, 0.75 gives 0.5, and 0.5 or less
            // hides the web.
            if( m_Enemy.GetState() == EnemyState.Dying )
            {
                m_aWebPoints[ 1 ] = m_Enemy.m_vDeathPos;
                webCol = CRender.ReplaceAlpha( webCol, CMath.Max( 0, ( m_Enemy.m_fStateTimer - 0.5f ) * 2.0f ) );
            }

            RB.DrawThickLine( m_Manager.GetEntityMaterial( EEntityTexture.EnemySpider ), m_aWebPoints, 2, 10.0f, 10.2f, webCol, 0.9f, 1.0f, 0, 1.0f );

            RB.DrawSprite( xFormLegR, m_xSprites.Get( (int)ESpiderSprite.Legs ), m_Enemy.m_uCol, EntityDepth.Enemy );
            RB.DrawSprite( xFormLegL, m_xSprites.Get( (int)ESpiderSprite.Legs ), m_Enemy.m_uCol, EntityDepth.Enemy );
            RB.DrawSprite( xFormLegFR, m_xSprites.Get( (int)ESpiderSprite.Whisker ), m_Enemy.m_uCol, EntityDepth.Enemy );
            RB.DrawSprite( xFormLegFL, m_xSprites.Get( (int)ESpiderSprite.Whisker ), m_Enemy.m_uCol, EntityDepth.Enemy );
            RB.DrawSprite( xFormHead, m_xSprites.Get( (int)ESpiderSprite.Body ), m_Enemy.m_uCol, EntityDepth.Enemy );

            // Blinking swaps only the eye frame; the pupils are drawn either way.
            if( m_Enemy.m_xBlinker.Blink() )
                RB.DrawSprite( xFormMouth, m_xSprites.Get( (int)ESpiderSprite.EyesClosed ), m_Enemy.m_uCol, EntityDepth.Enemy );
            else
                RB.DrawSprite( xFormMouth, m_xSprites.Get( (int)ESpiderSprite.EyesOpen ), m_Enemy.m_uCol, EntityDepth.Enemy );

            RB.DrawSprite( xFormMouthTr, m_xSprites.Get( (int)ESpiderSprite.EyesPupils ), m_Enemy.m_uCol, EntityDepth.Enemy );

        }

    }
}
