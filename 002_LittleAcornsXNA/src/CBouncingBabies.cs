using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace LittleAcornsXNA
{
    /// <summary>
    /// Little bouncing acorn critters in the menu background.
    /// </summary>
    public class CBouncingBabies
    {
        public const Int32 MAX_BOUNCING_BABIES      = 64;    // How many can be bouncing at once?

        private const Single g_YOfsOffscreen        = 64.0f; // How much above the screen they are when they're not bouncing in.

        protected Int32     m_iCount;       // How many of them are there?
        protected CBouncingBaby[]   m_aBabies;        // The babies themselves
        
        protected TwoDeeXNA.CSpriteSet m_xSprites;       // Sprite defs.

        /// <summary>
        /// Constructor
        /// </summary>
        public CBouncingBabies()
        {
            // Create array of baby states.
            m_aBabies = new CBouncingBaby[MAX_BOUNCING_BABIES];
            for (Int32 i = 0; i < m_aBabies.Length; i++)
                m_aBabies[i] = new CBouncingBaby();

            // Create arrays of sprite defs and materials (all the same really).
            m_xSprites = new TwoDeeXNA.CSpriteSet();
        }

        /// <summary>
        /// Init.  Load texture.
        /// </summary>
        /// <param name="pMtl"></param>
        public void Init(TwoDeeXNA.CMaterial pMtl)
        {
            m_xSprites.Init(pMtl, g_aBouncingBabyFrames, (Int32)EBouncingBabySprite.Count);
            Reset();
        }

        /// <summary>
        /// Reset any critters back to their starting positions ready for some 
        /// more bouncing.
        /// </summary>
        public void Reset()
        {
            // fWidth is the off-screen height reused as a speed unit, so every critter starts with
            // a horizontal speed between 32 and 96 in either direction once the push below is
            // added.
            Single fWidth = g_YOfsOffscreen;

            for (Int32 i = 0; i < MAX_BOUNCING_BABIES; i++)
            {
                CBouncingBaby pBaby     = m_aBabies[i];
                pBaby.bActive           = false;
                pBaby.bActiveNext       = false;
                pBaby.bActiveAfterJump  = false;
                pBaby.fX                = TwoDeeXNA.CMath.RandomFloat() * TwoDeeXNA.CRender.GetVirtualWidth();
                // Random in -32..32 here; the sign test below then pushes it a further 64 away
                // from zero so no critter stands still.
                pBaby.fXV               = (TwoDeeXNA.CMath.RandomFloat() - 0.5f) * fWidth;
                pBaby.fWalkCycle        = 0.0f;
                pBaby.fWalkCycleBlend   = 1.0f;
                pBaby.fSquishTimer      = 0.0f;
                pBaby.fJumpTimer        = 0.0f;
                // Staggers first jumps over 0 to 5 seconds so the critters don't all leap
                // together.
                pBaby.fJumpDelay        = TwoDeeXNA.CMath.RandomFloat() * 5.0f;
                pBaby.fJumpHeight       = 75.0f + TwoDeeXNA.CMath.RandomFloat() * 250.0f;
                // Everyone starts hidden below the bottom edge; a critter only becomes visible by
                // jumping in.
                pBaby.fYOfs             = g_YOfsOffscreen;
                if (pBaby.fXV > 0)
                    pBaby.fXV += fWidth;
                else
                    pBaby.fXV -= fWidth;
            }
        }

        /// <summary>
        /// Set how many are going to be bouncing.
        /// </summary>
        public void SetCount(Int32 iCount)
        {
            // Requests above the array size are capped; negative or zero counts leave every
            // critter marked to leave.
            iCount = TwoDeeXNA.CMath.Min(iCount, MAX_BOUNCING_BABIES);

            // Only bActiveNext changes here, so critters join or leave on their next jump rather
            // than popping in or out.
            for (Int32 i = 0; i < iCount; i++)
                m_aBabies[i].bActiveNext = true;
            for (Int32 i = iCount; i < MAX_BOUNCING_BABIES; i++)
                m_aBabies[i].bActiveNext = false;
        }

        /// <summary>
        /// Update and render buning babies.
        /// </summary>
        /// <param name="fTimeStep"></param>
        /// <param name="fYScroll"></param>
        public void UpdateAndRender(Single fTimeStep, Single fYScroll)
        {
            Single fHeight = 12.0f;

            // Get a temporary render buffer.
            TwoDeeXNA.CRenderBuffer pBuffer = TwoDeeXNA.CRender.Get2DRenderBuffer();

            Single fLeftX = TwoDeeXNA.CRender.Get2DLeftX() - 50.0f;
            Single fRightX = TwoDeeXNA.CRender.Get2DRightX() + 50.0f;
            Single fGmY = TwoDeeXNA.CRender.Get2DBottomY();

            for (Int32 i = 0; i < MAX_BOUNCING_BABIES; i++)
            {
                // Alternate babies will wear a hat (boy/girl).
                Boolean bHat = (i & 1) == 1;
                Boolean bGlasses = (i & 0x3) == 2;

                CBouncingBaby pBaby = m_aBabies[i];
                // Skip critters that are off-screen, not wanted and not mid-jump; a critter still
                // jumping out must finish its arc.
                if (!pBaby.bActive && !pBaby.bActiveNext && (pBaby.fJumpTimer <= 0.0f))
                    continue;

                // Blink.
                pBaby.m_xBlinker.Update(fTimeStep);

                // Advance walk cycle
                pBaby.fWalkCycle += fTimeStep * TwoDeeXNA.CMath.FAbs(pBaby.fXV) * 0.0125f;
                // Keeps the walk phase in 0..1 so the sine-based wobble and eye angles stay
                // continuous.
                pBaby.fWalkCycle = TwoDeeXNA.CMath.FMod(pBaby.fWalkCycle, 1.0f);

                Single fJumpOfs = 0.0f;
                if (pBaby.fJumpTimer > 0.0f)
                {
                    // fJumpTimer runs 1 down to 0, so sin(t*pi) gives a single arc peaking at
                    // fJumpHeight when t = 0.5.
                    fJumpOfs = TwoDeeXNA.CMath.Sin(pBaby.fJumpTimer * TwoDeeXNA.CMath.Pi()) * pBaby.fJumpHeight;
                    // Higher jumps drain the timer more slowly, so for example a 325 jump lasts
                    // 400/200 = 2 seconds and a 50 jump 125/200 = 0.625 seconds.
                    pBaby.fJumpTimer -= fTimeStep * 200.0f / (pBaby.fJumpHeight + 75.0f);
                    pBaby.fWalkCycleBlend = TwoDeeXNA.CMath.Max(0.0f, pBaby.fWalkCycleBlend - fTimeStep * 6.0f);
                    // Slides the critter between the ground line and 64 below it during the jump,
                    // so it rises in from, or sinks out to, below the screen.
                    if (pBaby.bActiveAfterJump && !pBaby.bActive)
                        pBaby.fYOfs = pBaby.fJumpTimer * g_YOfsOffscreen;
                    else if (!pBaby.bActiveAfterJump && pBaby.bActive)
                        pBaby.fYOfs = (1.0f - pBaby.fJumpTimer) * g_YOfsOffscreen;

                    // Landing: clamp the timer, start the squash, and only now commit the pending
                    // on or off state.
                    if (pBaby.fJumpTimer <= 0)
                    {
                        pBaby.fJumpTimer = 0.0f;
                        pBaby.fSquishTimer = 1.0f;
                        if (pBaby.bActive != pBaby.bActiveAfterJump)
                            pBaby.bActive = pBaby.bActiveAfterJump;
                    }
                }
                else if (pBaby.fJumpDelay >= 0.0f)
                {
                    // In the corner again.  Jump again if we're meant to be going in.
                    pBaby.fYOfs = pBaby.bActive ? 0.0f : g_YOfsOffscreen;
                    // Latch the wanted state before the next jump starts so a SetCount call
                    // mid-jump can't change which way that jump goes.
                    pBaby.bActiveAfterJump = pBaby.bActiveNext;

                    // Delay then set up another jump
                    pBaby.fJumpDelay -= fTimeStep;
                    if (pBaby.fJumpDelay <= 0.0f)
                    {
                        // Later waits are shorter (0 to 2 seconds) than the first one set in
                        // Reset.
                        pBaby.fJumpDelay = TwoDeeXNA.CMath.RandomFloat() * 2.0f;
                        pBaby.fJumpHeight = 50.0f + TwoDeeXNA.CMath.RandomFloat() * 250.0f;
                        pBaby.fJumpTimer = 1.0f;
                    }

                    // Work out blend wrt walk cycle.
                    pBaby.fWalkCycleBlend = TwoDeeXNA.CMath.Min(1.0f, pBaby.fWalkCycleBlend + fTimeStep * 6.0f);
                }

                // Squishing effect
                if (pBaby.fSquishTimer > 0.0f)
                    pBaby.fSquishTimer = TwoDeeXNA.CMath.Max(0.0f, pBaby.fSquishTimer - fTimeStep * 1.5f);

                // Temp instances of CXForm objects to use for the xforms.
                TwoDeeXNA.CXForm2D pEyes       = TwoDeeXNA.CXForm2D.GetTempInstance();
                TwoDeeXNA.CXForm2D pPupils     = TwoDeeXNA.CXForm2D.GetTempInstance();
                TwoDeeXNA.CXForm2D pPreBody    = TwoDeeXNA.CXForm2D.GetTempInstance();
                TwoDeeXNA.CXForm2D pBody       = TwoDeeXNA.CXForm2D.GetTempInstance();
                TwoDeeXNA.CXForm2D pTail       = TwoDeeXNA.CXForm2D.GetTempInstance();

                // COlour.
                UInt32 ulCol = 0xFFFFFFFF;

                // Calc ground level pos
                TwoDeeXNA.SVector2D vPos = new TwoDeeXNA.SVector2D(pBaby.fX, fGmY - fJumpOfs + fYScroll + pBaby.fYOfs);

                // Position moves after vPos is taken, so the drawn position lags one step behind
                // the stored one.
                pBaby.fX += fTimeStep * pBaby.fXV;
                
                // bounce X
                if (pBaby.fX < fLeftX)
                    pBaby.fXV = -pBaby.fXV;
                // Edges sit 50 beyond the visible area; the speed flips each frame while outside,
                // so a critter that overshoots can jitter at the edge until it moves back in.
                if (pBaby.fX > fRightX)
                    pBaby.fXV = -pBaby.fXV;

                // Work out animations
                Single al = pBaby.fWalkCycle;
                // The flip only runs while fJumpTimer is above 1/3, reaching 0 at that point, so
                // the critter finishes one full 360-degree turn before the last third of the jump.
                Single fJumpPhase = TwoDeeXNA.CMath.Clamp(1.5f * pBaby.fJumpTimer - 0.5f, 0.0f, 1.0f);
                Single fWalkBlend = pBaby.fWalkCycleBlend;
                // A decaying sine: 1.5 bounces over the 0.67 seconds the squish timer takes to
                // drain.
                Single fSquish = -(TwoDeeXNA.CMath.Sin(pBaby.fSquishTimer * TwoDeeXNA.CMath.Pi() * 3.0f) * pBaby.fSquishTimer);

                // Work out anim multipliers.
                Single fDir = pBaby.fXV > 0.0f ? 1.0f : -1.0f;
                Single fJumpAngle = -fDir * TwoDeeXNA.CMath.SmoothStep(fJumpPhase) * 360.0f;
                Single fWobble = 0.05f * fWalkBlend * TwoDeeXNA.CMath.Sin(al * TwoDeeXNA.CMath.Pi() * 4.0f);
                Single bwWobble = TwoDeeXNA.CMath.Sin(al * TwoDeeXNA.CMath.Pi() * 4.0f);
                Single fTailAngle = 6.0f * fWalkBlend * TwoDeeXNA.CMath.Sin(al * TwoDeeXNA.CMath.Pi() * 2.0f);
                // Squash and stretch work against each other on the two axes, so for example
                // fSquish = 1 gives a width of 0.85 and a height of 1.30.
                Single fSX = 1.0f - fSquish * 0.15f - fWobble * 0.5f;
                Single fSY = 1.0f + fSquish * 0.30f + fWobble;

                // work out pos of eyes
                Single fEyeAngle = al * 2.0f * TwoDeeXNA.CMath.Pi();
                // Sin and cos of one angle already give a unit vector, so normalising changes
                // little; the eyes trace a 2.5-radius circle once per walk cycle.
                TwoDeeXNA.SVector2D vEyeDir = new TwoDeeXNA.SVector2D(TwoDeeXNA.CMath.Sin(fEyeAngle), TwoDeeXNA.CMath.Cos(fEyeAngle));
                vEyeDir.Normalize();
                Single fXFaceOfs = vEyeDir.fX * 2.5f;
                Single fYFaceOfs = vEyeDir.fY * 2.5f;
                // The body is mirrored through -fDir, so the eye offset is flipped to stay matched
                // to it.
                if (fDir > 0.0f)
                    fXFaceOfs = -fXFaceOfs;
                if (bHat)
                    fYFaceOfs = 2.5f;

                // Body transform pivots 19 units up so the flip turns round the middle, and the
                // body moves back down by the same 19.
                Single fHeight2 = 19.0f;
                // Work out 2D transform for the baby, one for the body and one for the eyes
                pPreBody.Set(fJumpAngle, -fDir, 1, 
                    vPos.fX, vPos.fY - fHeight2, 0,
                    (TwoDeeXNA.CXForm2D)null);
                pBody.Set(0.0f, fSX, fSY,
                    0, fHeight2, 0,
                    pPreBody);  // Pre-transform in the body's space
                pTail.Set(fTailAngle, 1, 1,
                    12, -9, 0,
                    pBody);
                pEyes.Set(0.0f, 1, 1,
                    -6, -32, 0,
                    pBody);
                pPupils.Set(0, 1, 1, 
                    fXFaceOfs, fYFaceOfs + 1.0f, 0,
                    pEyes);

                // Draw each baby bit
                pBuffer.DrawSprite(pTail, m_xSprites.Get((int)EBouncingBabySprite.Tail),   ulCol, fHeight);
                // Drawing order sets the layering: tail, then body, then eyes on top.
                pBuffer.DrawSprite(pBody, m_xSprites.Get(bHat ? (int)EBouncingBabySprite.BodyF : (int)EBouncingBabySprite.Body), ulCol, fHeight);
                if (bGlasses)
                {
                    pBuffer.DrawSprite(pEyes, m_xSprites.Get((int)EBouncingBabySprite.Shades), ulCol, fHeight);
                }
                else
                {
                    if (pBaby.m_xBlinker.Blink())
                        pBuffer.DrawSprite(pEyes, m_xSprites.Get((int)EBouncingBabySprite.Eyes), ulCol, fHeight);
                    else 
                        pBuffer.DrawSprite(pPupils, m_xSprites.Get((int)EBouncingBabySprite.Pupils), ulCol, fHeight);
                }
            }
        }

        /// <summary>
        /// Order must match the EBouncingBabySprite values used as indices above.
        /// </summary>
        static TwoDeeXNA.SSpriteFrame[] g_aBouncingBabyFrames = new TwoDeeXNA.SSpriteFrame[]
        {
            new TwoDeeXNA.SSpriteFrame(2,  2,  34, 50,  18, 47),   // Body
            new TwoDeeXNA.SSpriteFrame(92, 2,  34, 50,  18, 47),   // Body-hat
            new TwoDeeXNA.SSpriteFrame(36, 26, 36, 30,  15, 19),
            new TwoDeeXNA.SSpriteFrame(36, 10, 24, 16,  12, 6), // Eyes closed
            new TwoDeeXNA.SSpriteFrame(59, 10, 31, 16,  11, 6), // Eyes glasses
            new TwoDeeXNA.SSpriteFrame(38, 2,  20, 8,  10, 3),
        };
    }
}
