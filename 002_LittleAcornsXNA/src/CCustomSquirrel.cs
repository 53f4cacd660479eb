/*
 * Draws a customisable squirrel out of layered sprites: tail, body, eyes, pupils, up to three
 * accessory overlays and power-up hats. Each frame a caller fills a CSquirrelRenderInfo with pose,
 * walk animation and power-up flags and passes it to Render. Render builds a chain of
 * parent-linked transforms (rotation, overall scale, body stretch, eyes, pupils) and draws each
 * part at a small depth offset from a base depth. Which accessories appear comes from the game
 * data's chosen element per slot, looked up in a static definition table indexed by the element
 * enum. The three sprite sets are built once in the constructor from static frame tables.
 */
using System.Text;

using TwoDeeXNA;

namespace LittleAcornsXNA
{
    /// <summary>
    /// Describes one selectable accessory. Render draws it only when bOverlay is true, using
    /// iSprite as a frame in the accessory sprite set and fXO/fYO as its offset from the parent
    /// transform that bRigid and eSlot pick.
    /// </summary>
    public class CCustomizeElement
    {
        public CCustomizeElement(int iUnlockAt, ECustomizeSlot eSlot, string strName, bool bOverlay, int iSprite, float fXO, float fYO, bool bRigid, bool bRemoveWithHat, bool bRemoveWithMask)
        {
            this.iUnlockAt = iUnlockAt;
            this.eSlot = eSlot;
            this.strName = strName;
            this.bOverlay = bOverlay;
            this.iSprite = iSprite;
            this.fXO = fXO;
            this.fYO = fYO;
            this.bRigid = bRigid;
            this.bRemoveWithHat = bRemoveWithHat;
            this.bRemoveWithMask = bRemoveWithMask;
        }

        public int iUnlockAt;
        public ECustomizeSlot eSlot;
        public string strName;
        public bool bOverlay;
        public int iSprite;
        public float fXO;
        public float fYO;
        /// <summary>
        /// False attaches the overlay to the body transform, so it stretches and bounces with the
        /// body. True keeps the overlay unscaled and hangs it on the eyes for Face elements or on
        /// the origin for other slots.
        /// </summary>
        public bool bRigid;
        /// <summary>
        /// When true, the overlay is hidden while either the invincible or the super-jump hat is
        /// drawn. bRemoveWithMask hides it during super speed.
        /// </summary>
        public bool bRemoveWithHat;
        public bool bRemoveWithMask;
    }


    /// <summary>
    /// Per-call input to CCustomSquirrel.Render. The constructor's defaults give no rotation, unit
    /// overall scale, no walk motion, no stretch and no power-ups.
    /// </summary>
    public class CSquirrelRenderInfo
    {
        public CSquirrelRenderInfo()
        {
            vLookDir = new SVector2D(0.0f,0.0f);
            vCentreOffset = new SVector2D(0.0f, 0.0f);
            fOverallRotation = 0.0f;
            fOverallScaleX = 1.0f;
            fOverallScaleY = 1.0f;
            fWalkCycle = 0.0f;
            fWalkCycleBlend = 0.0f;
            uCol = uint.MaxValue;
            fTailJumpOffset = 0.0f;
            fBodyStretch = 0.0f;
            bInvincible = false;
            bSuperJump = false;
            bSuperSpeed = false;
            bBlink = false;
            bCough = false;
            fZBias = 0.0f;
            bStencilTest = false;
        }
        public SVector2D vRenderPos;
        public SVector2D vLookDir;
        /// <summary>
        /// Pivot for the overall rotation and scale, given relative to vRenderPos.
        /// </summary>
        public SVector2D vCentreOffset;
        public float fOverallRotation;
        public float fOverallScaleX;
        public float fOverallScaleY;
        /// <summary>
        /// Walk phase measured in cycles: it is multiplied by two pi, so 0.25 is a quarter cycle.
        /// </summary>
        public float fWalkCycle;
        /// <summary>
        /// Scales every walk effect, so 0 leaves the body bounce, head bob and tail wag all at
        /// zero.
        /// </summary>
        public float fWalkCycleBlend;
        public uint uCol;
        /// <summary>
        /// Added to the tail's rotation after scaling by 27.5, or by 15 when the dino body is worn.
        /// </summary>
        public float fTailJumpOffset;
        /// <summary>
        /// Per unit, narrows the body by 0.1, lengthens it by 0.2 and raises the eyes and
        /// invincible hat by a quarter of their offset.
        /// </summary>
        public float fBodyStretch;
        public bool bInvincible;
        public bool bSuperJump;
        public bool bSuperSpeed;
        public bool bBlink;
        public bool bCough;
        /// <summary>
        /// Added to the base depth of 8 that every part's depth is measured from.
        /// </summary>
        public float fZBias;
        public bool bStencilTest;
        public bool bSecondPlayer;
        /// <summary>
        /// Either this flag or bSecondPlayer clears all slots, including the upside-down and zombie
        /// face effects.
        /// </summary>
        public bool bNoCustomisation;
    }

    public class CCustomSquirrel
    {
        /// <summary>
        /// Returns null for None. Any other value indexes the definition table directly, so each
        /// non-None enum value must equal its entry's position in s_aCustomizeElementDefs.
        /// </summary>
        public static CCustomizeElement GetElement(ECustomizeElement eElt)
        {
            if (eElt == ECustomizeElement.None) return null;
            return s_aCustomizeElementDefs[(int)eElt];
        }

        /// <summary>
        /// None always counts as unlocked; every other element defers to the game data.
        /// </summary>
        public static bool ElementUnlocked(ECustomizeElement eElt)
        {
            if (eElt == ECustomizeElement.None) return true;
            return CGame.GetInstance().GetGameData().CustomizationElementUnlocked(eElt);
        }

        //--------------------------------------------------------------------------------------

        static SSpriteFrame[] s_aSquirrelFrames =
        {
            new SSpriteFrame(  0,   0,  56,  80,  28,  78),
            new SSpriteFrame( 60,  30,  52,  50,  18,  48),
            new SSpriteFrame(112,   0,  56,  80,  28,  78),            
            new SSpriteFrame(176,  0,  72,  43,  34,  25),
            new SSpriteFrame(168,  54,  58,  28,  28,  26),
            

            new SSpriteFrame(177, 44,  41,  12,  21,  28),
            new SSpriteFrame(176, 62,  64,  22,  32,   4),

            new SSpriteFrame(  4,  84,  44,  34,  29,   7),
            new SSpriteFrame( 54,  84,  44,  34,  29,   7),
            new SSpriteFrame(104,  84,  44,  34,  29,   7),
            new SSpriteFrame(154,  84,  44,  34,  29,   7),            

            new SSpriteFrame( 66,   6,  26,  10,  27,   6),
        };

        /// <summary>
        /// Same layout as the first player's table, so the frame numbers Render asks for mean the
        /// same part whichever set m_Sprites holds.
        /// </summary>
        static SSpriteFrame[] s_aSecondSquirrelFrames =
        {
            new SSpriteFrame(  0,   0,  56,  80,  28,  78),
            new SSpriteFrame( 60,  30,  52,  50,  18,  48),
            new SSpriteFrame(112,   0,  56,  80,  28,  78),            
            new SSpriteFrame(176,  0,  72,  43,  34,  25),
            new SSpriteFrame(168,  54,  58,  28,  28,  26),
            

            new SSpriteFrame(177, 44,  41,  12,  21,  28),
            new SSpriteFrame(176, 62,  64,  22,  32,   4),

            new SSpriteFrame(  4,  84,  44,  34,  29,   7),
            new SSpriteFrame( 56,  84,  44,  34,  29,   7),
            new SSpriteFrame(106,  84,  44,  34,  29,   7),
            new SSpriteFrame(156,  84,  44,  34,  29,   7),

            new SSpriteFrame( 66,   6,  26,  10,  27,   6),
        };

        /// <summary>
        /// Accessory frames, chosen by CCustomizeElement.iSprite for overlays and by index 19 for
        /// the dino tail. Its 24 entries match the count passed to Init.
        /// </summary>
        static SSpriteFrame[] s_aSquirrelAccessoryFrames =
        {
            new SSpriteFrame( 80, 144,  40,  30,  19,  25),
            new SSpriteFrame( 26, 148,  24,  22,  13,  18),
            new SSpriteFrame(200, 150,  40,  14,  20,   8),
            new SSpriteFrame( 54, 150,  16,  16,   8,   8),

            new SSpriteFrame(128, 138,  60,  35,  31,  30),
            new SSpriteFrame(  6, 150,  16,  30,   7,   4),

            new SSpriteFrame(  0, 212,  60,  44,  31,  39),
            new SSpriteFrame( 76, 196,  50,  58,  30,  62),

            new SSpriteFrame(  0, 256,  62,  60,  27,  25),
            new SSpriteFrame(128, 172,  80,  64,  32,  26),
            new SSpriteFrame(158,  79,  76,  52,  38,  38),

            new SSpriteFrame( 78, 104,  48,  26,  24,  24),

            new SSpriteFrame( 22, 103,  45,  29,  26,  17),
            new SSpriteFrame( 32,   0,  74,  50,  35,  26),
            new SSpriteFrame(170,   8,  80,  56,  36,  27),
            new SSpriteFrame(  2,   2,  30,  32,  27,   5),

            new SSpriteFrame(  6, 182,  44,  28,  34,  15),
            new SSpriteFrame( 66, 254,  82,  40,  46,  26),
            new SSpriteFrame( 38,  52,  58,  32,  29,  29),
            new SSpriteFrame(113,   2,  52,  50,  12, 53),
            new SSpriteFrame( 98,  52,  58,  34,  29,  32),
            new SSpriteFrame(184, 240,  68,  46,  36,  41),
            new SSpriteFrame(192, 286,  58,  24,  26,  10),
            new SSpriteFrame(188, 312,  62,  34,  32,  16),
        };

        /// <summary>
        /// Builds the three sprite sets from the entity manager's materials, each with a frame
        /// count equal to its table's length. m_Sprites starts on the first player's set, but
        /// Render reassigns it on every call.
        /// </summary>
        public CCustomSquirrel(CEntityManager mgr)
        {
            m_Manager = mgr;

            m_FirstPlayerSprites = new CSpriteSet();
            m_FirstPlayerSprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.Player), s_aSquirrelFrames, 12);

            m_SecondPlayerSprites = new CSpriteSet();
            m_SecondPlayerSprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.SecondPlayer), s_aSecondSquirrelFrames, 12);

            m_Sprites = m_FirstPlayerSprites;

            m_AccessorySprites = new CSpriteSet();
            m_AccessorySprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.PlayerAccessories), s_aSquirrelAccessoryFrames, 24);

        }

        /// <summary>
        /// Indexed by (int)ECustomizeElement and grouped by slot. Every Rope entry has bOverlay
        /// false, so Render never draws ropes. Every Head entry has bRemoveWithHat true and every
        /// Face entry has it false.
        /// </summary>
        static CCustomizeElement[] s_aCustomizeElementDefs =
        {
            new CCustomizeElement(  1, ECustomizeSlot.Head, CLocaliser.GetString("CUSTOM_HEAD_1"), true, 1, -2.0f, -66.0f, true,  true,  true ),
            new CCustomizeElement(  5, ECustomizeSlot.Head, CLocaliser.GetString("CUSTOM_HEAD_2"), true, 0, -5.0f, -65.0f, true,  true,  true ),
            new CCustomizeElement(  7, ECustomizeSlot.Head, CLocaliser.GetString("CUSTOM_HEAD_3"), true, 8, -4.0f, -69.0f, true,  true,  true ),
            new CCustomizeElement( 13, ECustomizeSlot.Head, CLocaliser.GetString("CUSTOM_HEAD_4"), true, 9, -6.0f, -65.0f, false, true,  true ),
            new CCustomizeElement( 15, ECustomizeSlot.Head, CLocaliser.GetString("CUSTOM_HEAD_5"), true,10, -1.0f, -52.0f, true,  true,  false ),
            new CCustomizeElement( 17, ECustomizeSlot.Head, CLocaliser.GetString("CUSTOM_HEAD_6"), true,11, -3.0f, -65.0f, true,  true,  true ),
            new CCustomizeElement( 20, ECustomizeSlot.Head, CLocaliser.GetString("CUSTOM_HEAD_7"), true,13, -3.0f, -65.0f, false, true,  false ),
            new CCustomizeElement( 25, ECustomizeSlot.Head, CLocaliser.GetString("CUSTOM_HEAD_8"), true,14, -3.0f, -67.0f, true,  true,  true ),
            new CCustomizeElement(  0, ECustomizeSlot.Head, CLocaliser.GetString("CUSTOM_HEAD_9"), true,21,  0.0f, -63.0f, true,  true,  true ),
            

            new CCustomizeElement(  2, ECustomizeSlot.Face, CLocaliser.GetString("CUSTOM_FACE_1"), true, 2,-14.0f,  18.0f, true,  false, true ),
            new CCustomizeElement(  6, ECustomizeSlot.Face, CLocaliser.GetString("CUSTOM_FACE_2"), true, 3,-16.0f,  12.0f, true,  false, false ),
            new CCustomizeElement(  9, ECustomizeSlot.Face, CLocaliser.GetString("CUSTOM_FACE_3"), true,12,  0.0f,   6.0f, true,  false, true ),
            new CCustomizeElement( 19, ECustomizeSlot.Face, CLocaliser.GetString("CUSTOM_FACE_4"), true,15,  3.0f,   1.0f, true,  false, true ),
            new CCustomizeElement( 24, ECustomizeSlot.Face, CLocaliser.GetString("CUSTOM_FACE_5"), true,16,  1.0f,   4.0f, true,  false, true ),
            new CCustomizeElement(  0, ECustomizeSlot.Face, CLocaliser.GetString("CUSTOM_FACE_6"), true,22,  0.0f,   0.0f, true,  false, true ),           

            new CCustomizeElement(  3, ECustomizeSlot.Body, CLocaliser.GetString("CUSTOM_BODY_1"), true, 5,-16.0f, -28.0f, false, false, false ),
            new CCustomizeElement(  8, ECustomizeSlot.Body, CLocaliser.GetString("CUSTOM_BODY_2"), true, 4,  0.0f,  0.0f, false, false, false ),
            new CCustomizeElement( 10, ECustomizeSlot.Body, CLocaliser.GetString("CUSTOM_BODY_3"), true, 6,  0.0f,  0.0f, false, false, false ),
            new CCustomizeElement( 12, ECustomizeSlot.Body, CLocaliser.GetString("CUSTOM_BODY_4"), true, 7,  5.0f, 0.0f, false, false, false ),
            new CCustomizeElement( 16, ECustomizeSlot.Body, CLocaliser.GetString("CUSTOM_BODY_5"), true,17,  0.0f, -10.0f, true, false, false ),
            new CCustomizeElement( 21, ECustomizeSlot.Body, CLocaliser.GetString("CUSTOM_BODY_6"), true,18,  0.0f, 0.0f, false, false, false ),
            new CCustomizeElement( 23, ECustomizeSlot.Body, CLocaliser.GetString("CUSTOM_BODY_7"), true,20,  0.0f, 0.0f, false, false, false ),
            new CCustomizeElement(  0, ECustomizeSlot.Body, CLocaliser.GetString("CUSTOM_BODY_8"), true,23,  0.0f, -18.0f, false, false, true ),
           
            new CCustomizeElement(  4, ECustomizeSlot.Rope, CLocaliser.GetString("CUSTOM_ROPE_1"), false,1,  0.0f, 0.0f, false, false, false ),
            new CCustomizeElement( 11, ECustomizeSlot.Rope, CLocaliser.GetString("CUSTOM_ROPE_2"), false,2,  0.0f, 0.0f, false, false, false ),
            new CCustomizeElement( 14, ECustomizeSlot.Rope, CLocaliser.GetString("CUSTOM_ROPE_3"), false,3,  0.0f, 0.0f, false, false, false ),
            new CCustomizeElement( 18, ECustomizeSlot.Rope, CLocaliser.GetString("CUSTOM_ROPE_4"), false,4,  0.0f, 0.0f, false, false, false ),
            new CCustomizeElement( 22, ECustomizeSlot.Rope, CLocaliser.GetString("CUSTOM_ROPE_5"), false,5,  0.0f, 0.0f, false, false, false ),
            new CCustomizeElement( 26, ECustomizeSlot.Rope, CLocaliser.GetString("CUSTOM_ROPE_6"), false,6,  0.0f, 0.0f, false, false, false ),
            new CCustomizeElement(  0, ECustomizeSlot.Rope, CLocaliser.GetString("CUSTOM_ROPE_7"), false,7, 0.0f, 0.0f, false, false, false ),

            
        };

        /// <summary>
        /// Draws one squirrel and returns the body transform. Depth offsets from fDepth layer the
        /// parts: tail +0.1, body 0, eyes and pupils -0.1, overlays and hats -0.15.
        /// </summary>
        public TwoDeeXNA.CXForm2D Render(CRenderBuffer RB, CSquirrelRenderInfo info)
        {
            float fDepth = 8.0f + info.fZBias;        //sprite rendered depth

            // Example: fBodyStretch 1 gives a body scale of 0.9 by 1.2, while a negative stretch
            // widens and squashes the body instead.
            float fBodyScaleX = 1.0f - info.fBodyStretch*0.1f;       //for body only, when stretching during jump or spring
            float fBodyScaleY = 1.0f + info.fBodyStretch*0.2f;

            
            // Adds up to ±0.035 to the body's Y scale. With blend 1 and fWalkCycle 0.25 the sine
            // is 1, so the bounce is exactly 0.035.
            float fWalkBodyBounce = 0.035f * info.fWalkCycleBlend * CMath.Sin(info.fWalkCycle * CMath.TWO_PI);

            fBodyScaleY += fWalkBodyBounce;


            // The head bob and tail wag reuse the walk sine shifted by 0.025 and 0.125 of a cycle,
            // putting them out of phase with the body bounce.
            float fWalkHeadBob = 0.05f * info.fWalkCycleBlend * CMath.Sin((info.fWalkCycle + 0.025f) * CMath.TWO_PI);   //head bob     

            float fWalkTailWag = info.fWalkCycleBlend * CMath.Sin((info.fWalkCycle + 0.125f) * CMath.TWO_PI);   //tail switch;


            CGameData GameData = CGame.GetInstance().GetGameData();

            // The sprite set is chosen per call, so one instance can draw either player.
            if (info.bSecondPlayer)
            {
                m_Sprites = m_SecondPlayerSprites;
            }
            else
            {
                m_Sprites = m_FirstPlayerSprites;
            }

            // Set on every call so that a stencil mode left by an earlier call does not carry over
            // to this one.
            m_AccessorySprites.m_Material.m_eStencilMode = info.bStencilTest ? EStencilMode.Test : EStencilMode.Off;
            m_Sprites.m_Material.m_eStencilMode = info.bStencilTest ? EStencilMode.Test : EStencilMode.Off;

            // Each look component is doubled and clamped to [-1, 1], then scaled by 3. For
            // example, fX 0.3 gives 1.8, and fX 0.8 clamps to 1 and gives 3.
            float fLookX = 3.0f * CMath.Clamp(info.vLookDir.fX * 2.0f, -1.0f, 1.0f);     //head looks in direction of movement
            float fLookY = 3.0f * CMath.Clamp(info.vLookDir.fY * 2.0f, -1.0f, 1.0f);          

        
            // m_xfRot sits at vRenderPos plus vCentreOffset. m_xfOrigin, its child, applies the
            // overall scale with the offset negated, so rotation and scale are centred on the
            // offset point.
            m_xfRot.Set(info.fOverallRotation, 1.0f, 1.0f, info.vRenderPos.fX + info.vCentreOffset.fX, info.vRenderPos.fY + info.vCentreOffset.fY, 0.0f);

            m_xfOrigin.Set(0.0f, info.fOverallScaleX, info.fOverallScaleY, -info.vCentreOffset.fX, -info.vCentreOffset.fY, 0.0f, m_xfRot);

            m_xfBody.Set( 0.0f, fBodyScaleX, fBodyScaleY,  0.0f, 0.0f, 0.0f, m_xfOrigin);
            // The eyes' Y offset is -55 scaled by stretch and head bob; for example, fBodyStretch
            // 1 with no bob gives -68.75.
            m_xfEyes.Set( 0.0f,        1.0f,        1.0f, -3.0f,-55.0f*(1.0f + info.fBodyStretch*0.25f + fWalkHeadBob), 0.0f, m_xfOrigin);
            // The pupils are children of the eyes, so they follow the head bob and rest at (3, 4)
            // plus the look offset.
            m_xfPupils.Set(0.0f,       1.0f,        1.0f, fLookX+3.0f, fLookY+4.0f, 0.0f, m_xfEyes);

            uint uColour = info.uCol;

            //------ Overlays

            ECustomizeElement eBodyCustomize = GameData.GetCustomizeElement(ECustomizeSlot.Body);

            ECustomizeElement eFaceCustomize = GameData.GetCustomizeElement(ECustomizeSlot.Face);
            // These flags are read before the override below, which clears them for the second
            // player or when customisation is off.
            bool bUpsideDownFace = eFaceCustomize == ECustomizeElement.StarGlasses;
            bool bZombieFace = eFaceCustomize == ECustomizeElement.ZombieFace;

            if (info.bSecondPlayer || info.bNoCustomisation)
            {
                eFaceCustomize = eBodyCustomize = ECustomizeElement.None;
                bUpsideDownFace = false;
                bZombieFace = false;
            }

            // The dino body replaces the normal tail with accessory frame 19, placed closer in and
            // with a smaller swing (15 and 3.5 instead of 27.5 and 5).
            if (eBodyCustomize == ECustomizeElement.DinoBody)
            {
                m_xfTail.Set(info.fTailJumpOffset * 15.0f + fWalkTailWag * 3.5f, 1.0f, 1.0f, 22.0f, 5.0f, 0.0f, m_xfOrigin);        //adjust tail for stretching
                RB.DrawSprite(m_xfTail, m_AccessorySprites.Get(19), uColour, fDepth + 0.1f);

            }
            else
            {
                m_xfTail.Set(info.fTailJumpOffset * 27.5f + fWalkTailWag * 5.0f, 1.0f, 1.0f, 24.0f, 0.0f, 0.0f, m_xfOrigin);        //adjust tail for stretching
                RB.DrawSprite(m_xfTail, m_Sprites.Get(1), uColour, fDepth + 0.1f);
            }

            // Super speed swaps in body frame 2; otherwise frame 0 is used.
            int iBodyFrame = info.bSuperSpeed ? 2 : 0;
            RB.DrawSprite(m_xfBody, m_Sprites.Get(iBodyFrame), uColour, fDepth);

            //---------------------------------

            if (!bZombieFace)
            {
                // Cough takes priority over blink, and super speed overrides both. The zombie face
                // skips eyes and pupils entirely.
                int iEyeFrame = 7;
                if (info.bCough) iEyeFrame = 8;
                else if (info.bBlink) iEyeFrame = 9;

                if (info.bSuperSpeed) iEyeFrame = 10;

                RB.DrawSprite(m_xfEyes, m_Sprites.Get(iEyeFrame), uColour, fDepth - 0.1f);
                // Pupils are drawn only over the open-eye frame 7.
                if (iEyeFrame == 7) RB.DrawSprite(m_xfPupils, m_Sprites.Get(11), uColour, fDepth - 0.1f);
            }
            //---------------------------------

            for (int j = 0; j <= 2; j++)
            {
                // Visits slot values 0 to 2. When bUpsideDownFace is set, slots 1 and 2 are drawn
                // in swapped order at the same depth.
                int i = j;

                if (bUpsideDownFace)
                {
                    if (i == 2) i = 1;
                    else if (i == 1) i = 2;
                }

                ECustomizeElement eCustomize = GameData.GetCustomizeElement((ECustomizeSlot)i);

                // Repeats the per-call override for each slot looked up here.
                if (info.bSecondPlayer || info.bNoCustomisation)
                    eCustomize = ECustomizeElement.None;

                if (eCustomize != ECustomizeElement.None)
                {
                    CCustomizeElement ElementDef = s_aCustomizeElementDefs[(int)eCustomize];

                    // A hat-linked element hides while either hat power-up shows, and a
                    // mask-linked one hides during super speed.
                    bool bHide = ElementDef.bRemoveWithHat && info.bInvincible;
                    bHide |= ElementDef.bRemoveWithHat && info.bSuperJump;
                    bHide |= ElementDef.bRemoveWithMask && info.bSuperSpeed;

                    // Non-overlay elements such as ropes are always skipped here.
                    bHide |= !ElementDef.bOverlay;
                    if (!bHide)
                    {
                        if (!ElementDef.bRigid)
                        {                        
                            // Non-rigid overlays inherit the body's stretch and walk bounce
                            // through m_xfBody.
                            m_xfOverlay.Set(0.0f, 1.0f, 1.0f, ElementDef.fXO, ElementDef.fYO, 0.0f, m_xfBody);
                        }
                        else if (ElementDef.eSlot == ECustomizeSlot.Face)       //eyes
                        {
                            m_xfOverlay.Set(0.0f, 1.0f, 1.0f, ElementDef.fXO, ElementDef.fYO, 0.0f, m_xfEyes);
                        }
                        else
                        {
                            // Rigid non-face overlays keep their own scale, but their offset
                            // follows the stretch. For example, fXO -16 at body scale 0.9 lands at
                            // -14.4.
                            m_xfOverlay.Set(0.0f, 1.0f, 1.0f, ElementDef.fXO * fBodyScaleX, ElementDef.fYO * fBodyScaleY, 0.0f, m_xfOrigin);
                        }

                        RB.DrawSprite(m_xfOverlay, m_AccessorySprites.Get(ElementDef.iSprite), uColour, fDepth - 0.15f);
                    }
                }
            }


            if (info.bSuperJump)
            {
                // When invincible as well, the super-jump hat is raised by 6 so it sits above the
                // invincible hat.
                float fHatLift = 0.0f; if (info.bInvincible) fHatLift = 6.0f;

                m_xfHat.Set(0.0f, 1.0f, 1.0f, -1.0f,  -62.0f - fHatLift, 0.0f, m_xfBody);
                RB.DrawSprite(m_xfHat, m_Sprites.Get(4), uColour, fDepth - 0.15f);

                // The second hat frame's X scale swings between -1 and 1, three full cycles per
                // unit of absolute time, mirroring it back and forth.
                float fHatFlip = CMath.Sin(m_Manager.GetAbsoluteTime() * 3.1415927f * 6.0f);
                m_xfHat.Set(0.0f, fHatFlip, 1.0f, 0.0f, -61.0f - fHatLift, 0.0f, m_xfBody);
                              

                RB.DrawSprite(m_xfHat, m_Sprites.Get(5), uColour, fDepth - 0.15f);
            }

            if (info.bInvincible)
            {
                // Uses the same height formula as the eyes, but with only 0.65 of the head bob.
                m_xfHat.Set(0.0f, 1.0f, 1.0f, -1.0f, -55.0f*(1.0f + info.fBodyStretch*0.25f + fWalkHeadBob*0.65f), 0.0f, m_xfOrigin);                
                RB.DrawSprite(m_xfHat, m_Sprites.Get(3), uColour, fDepth - 0.15f);
            }
            

            // Returns the transform the body sprite was drawn with, which the next call
            // overwrites.
            return m_xfBody;

        }

        /// <summary>
        /// Working transforms shared by every Render call; each one is Set before it is drawn with.
        /// </summary>
        private TwoDeeXNA.CXForm2D m_xfOrigin = new CXForm2D();
        private TwoDeeXNA.CXForm2D m_xfTail = new CXForm2D();
        private TwoDeeXNA.CXForm2D m_xfBody = new CXForm2D();
        private TwoDeeXNA.CXForm2D m_xfEyes = new CXForm2D();
        private TwoDeeXNA.CXForm2D m_xfRot = new CXForm2D();
        private TwoDeeXNA.CXForm2D m_xfPupils = new CXForm2D();
        private TwoDeeXNA.CXForm2D m_xfOverlay = new CXForm2D();
        private TwoDeeXNA.CXForm2D m_xfHat = new CXForm2D();

        private CEntityManager m_Manager;
        private CSpriteSet m_FirstPlayerSprites;
        private CSpriteSet m_SecondPlayerSprites;

        /// <summary>
        /// The set drawn from in the current Render call, either m_FirstPlayerSprites or
        /// m_SecondPlayerSprites.
        /// </summary>
        private CSpriteSet m_Sprites;
        private CSpriteSet m_AccessorySprites;
    }
}
