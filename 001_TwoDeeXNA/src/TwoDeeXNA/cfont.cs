/*
 * Loads a bitmap font from a FontData asset and draws strings with it as textured quads. The
 * constructor builds a glyph table indexed by character code. Each entry holds texture coordinates
 * normalized to the page size, along with offsets and advances. It also builds a flat kerning
 * array that each character addresses by first index and count. GetStringLength and RenderStringEx
 * walk a string the same way: both fall back to the space glyph for missing characters and add
 * kerning between neighbours, so measured widths match drawn positions. LoadFont shares one
 * instance per asset name through the asset manager's reference count, and RenderString feeds the
 * shared 2D buffer and transform into RenderStringEx.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TwoDeeXNA
{
    public class CFont : CAsset {
        public const int MAX_FONT_LAYERS = 2; // max chrome layers
        public const int MAX_CHAR_COUNT = 1280; // 128x10 chars

        /// <summary>
        /// The eAlign bits that RenderStringEx reads. Left and Top are the absence of the others.
        /// </summary>
        public enum ERenderFlags
        {
            Left = 0,
            Top = 0,
            HCenter = 1,
            Right = 2,
            VCenter = 16,
            Bottom = 32
        }

        /// <summary>
        /// Count of texture pages loaded; also the default number of draw passes in RenderStringEx.
        /// </summary>
        int m_iNumLayers;
        bool m_bIsValid;
        /// <summary>
        /// Design height of the font in its own units; sizes passed to measuring and drawing are
        /// divided by it to get a scale factor.
        /// </summary>
        float m_fHeight;

        CTexture[] m_apTextures;

        CMaterial[] m_aMaterials;
        CMaterial[] m_aStencilMaterials;

        /// <summary>
        /// Glyph table indexed directly by character code; entries with bExists false fall back to
        /// the space glyph when measuring or drawing.
        /// </summary>
        SFontChar[] m_aChars;
        /// <summary>
        /// Kerning pairs in file order; a character's pairs are the slice starting at its
        /// iFirstKernPair with length iNumKernPairs.
        /// </summary>
        SFontKernPair[] m_pKernPairs;

        bool m_bTwoPassOutlined; // draw twice, first with add blend mode to get outline
        bool m_bTwoTextureOutlined; // uses 2 textures, different each pass (drawn in reverse order)
        /// <summary>
        /// When set, drawing uses the stencil-test clones of the materials instead of the plain
        /// ones.
        /// </summary>
        bool m_bStenciled;

        public bool IsValid() {
            return(m_bIsValid);
        }

        public void SetStencil(bool bEnable) {
            m_bStenciled = bEnable;
        }

        // class methods
        public CFont(EAssetGroup eGroup, string szName, float fSpacingAdjust): base(eGroup, szName) {
            m_bIsValid = false;

            m_iNumLayers = 0; // number of texture pages & stuff
            m_fHeight = 10.0f; // default anyway

            m_pKernPairs = null;

            m_apTextures = new CTexture[MAX_FONT_LAYERS];

            m_aMaterials = new CMaterial[MAX_FONT_LAYERS];
            m_aStencilMaterials = new CMaterial[MAX_FONT_LAYERS];

            m_aChars = new SFontChar[MAX_CHAR_COUNT];

            m_bTwoPassOutlined = false;
            m_bTwoTextureOutlined = false;

            float fTxWidth = 128.0f, fTxHeight = 128.0f;

            for(int i=0; i<MAX_FONT_LAYERS; i++) {
                m_apTextures[i] = null;
            }

            // Every slot gets its own UV arrays, so glyphs absent from the file still hold zeroed
            // coordinates rather than null arrays.
            for(int i=0; i<MAX_CHAR_COUNT; i++) {
                m_aChars[i].afU = new float[2];
                m_aChars[i].afV = new float[2];
                m_aChars[i].bExists = false;
            }

            FontData font = CAssetManager.LoadAsset<FontData>(eGroup, szName);

            // If the asset is not found, the constructor returns early and m_bIsValid stays false,
            // which makes LoadFont discard the object.
            if (font != null) {
                m_fHeight = font.fHeight;
                for (int i = 0; i < font.pages.Length; i++) {

                    string texPath = "", texFile;
                    CFile.GetPath(ref texPath, ref szName);
                    // The page texture is looked up in the font asset's folder, with the last four
                    // characters of the page name dropped.
                    texFile = texPath + "\\" + font.pages[i].Substring(0, font.pages[i].Length - 4);


                    m_apTextures[i] = CTexture.LoadTexture(eGroup, texFile, true); // usemipmaps = true

                    m_aMaterials[i] = new CMaterial();
                    m_aMaterials[i].m_Texture = m_apTextures[i];
                    m_aMaterials[i].m_eBlendMode = EBlendMode.Standard;
                    m_aMaterials[i].m_bUWrap = false;
                    m_aMaterials[i].m_bVWrap = false;
                    // Mipmapped page textures get a negative mip bias, with a smaller one on
                    // SDPhone devices.
                    m_aMaterials[i].m_fMipBias = -0.65f;
                    if (CBase.GetDeviceType() == EDeviceType.SDPhone)
                        m_aMaterials[i].m_fMipBias = -0.25f;

                    // Only the last page's size survives the loop, so the glyph coordinates of
                    // every page are normalized by it.
                    fTxWidth = m_apTextures[i].GetWidth();
                    fTxHeight = m_apTextures[i].GetHeight();

                    m_iNumLayers++;
                }

                // Make sure second layer has a material pointer at all times (point to first one until further notice)
                if (m_aMaterials[1] == null)
                    m_aMaterials[1] = m_aMaterials[0].Clone();


                // Create material for stencil
                m_aStencilMaterials[0] = m_aMaterials[0].Clone();
                // Stencil materials are clones, so blend mode changes made to m_aMaterials must be
                // repeated on them, as RenderStringEx does.
                m_aStencilMaterials[1] = m_aMaterials[1].Clone();
                m_aStencilMaterials[0].m_eStencilMode = EStencilMode.Test;
                m_aStencilMaterials[1].m_eStencilMode = EStencilMode.Test;
                
                // Pixel positions become 0..1 texture coordinates: a glyph at x 64 with width 16
                // on a 128-wide page gets afU 0.5 to 0.625.
                float fNormalizeU = 1.0f / fTxWidth, fNormalizeV = 1.0f / fTxHeight;
                for(int i=0; i<font.chars.Length; i++) {
                    int id = font.chars[i].id; // this is the indexing, assuming that we are using ints
                    float fU = font.chars[i].fX, fV = font.chars[i].fY;

                    m_aChars[id].fWidth = font.chars[i].fWidth;
                    m_aChars[id].fHeight = font.chars[i].fHeight;
                    m_aChars[id].fXOfs = font.chars[i].fXOfs;
                    m_aChars[id].fYOfs = font.chars[i].fYOfs;
                    // The spacing adjustment is added to every glyph's advance in font units, so
                    // it widens each character step before scaling.
                    m_aChars[id].fXAdvance = font.chars[i].fXAdvance + fSpacingAdjust;
                    m_aChars[id].afU[0] = fU * fNormalizeU;
                    m_aChars[id].afU[1] = m_aChars[id].afU[0] + m_aChars[id].fWidth * fNormalizeU;
                    m_aChars[id].afV[0] = fV * fNormalizeV;
                    m_aChars[id].afV[1] = m_aChars[id].afV[0] + m_aChars[id].fHeight * fNormalizeV;
                    m_aChars[id].bExists = true;

                    m_aChars[id].iFirstKernPair = 0;
                    m_aChars[id].iNumKernPairs = 0;
                }

                // caution! To make this work, we need the fonts to be sorted by first then second
                m_pKernPairs = new SFontKernPair[font.kernings.Length];
                for(int i=0; i<font.kernings.Length; i++) {
                    int first, second;
                    float amount;
                    first = font.kernings[i].iFirst;
                    second = font.kernings[i].iSecond;
                    amount = font.kernings[i].fKern;
                    m_pKernPairs[i].iNextChar = second;
                    m_pKernPairs[i].fKern = amount;

                    // The count grows by one for every pair with this first character, and
                    // GetKerning scans exactly that many entries from iFirstKernPair.
                    if(m_aChars[first].iNumKernPairs == 0) // this must be the first kerning table for this character
                        m_aChars[first].iFirstKernPair = i;
                    m_aChars[first].iNumKernPairs++;
                }
            } else {
                return;
            }

            // Reached only after a successful load; IsValid reports this flag.
            m_bIsValid = true;
        }

        /// <summary>
        /// Only drops the kerning array; textures and materials are left untouched.
        /// </summary>
        public override void Dispose() {
            if(m_pKernPairs != null)
                m_pKernPairs = null;
        }

        public void SetTwoPassOutlined(bool bEnable) {
            m_bTwoPassOutlined = bEnable;
        }

        /// <summary>
        /// Sums advances in font units, adding kerning before every character after the first, then
        /// scales by fSize over the font height. For example, advances totalling 50 at fSize 20 on
        /// a 10-high font give 100. A missing character measures as a space but kerns with its real
        /// code, for which GetKerning returns 0.
        /// </summary>
        public float GetStringLength(string szString, float fSize) {
            float fX = 0.0f;
            char cPrevChar=' ', cChar;
            int strLen = szString.Length;
            SFontChar pchar;

            for(int j=0; j<strLen; j++) {
                cChar = szString[j];

                if(m_aChars[cChar].bExists)
                    pchar = m_aChars[cChar];
                else
                    pchar = m_aChars[' '];

                if(j > 0)
                    fX += GetKerning(cPrevChar, cChar);
                fX += pchar.fXAdvance;

                cPrevChar = cChar;
            }

            return fX * (fSize / m_fHeight);
        }

        /// <summary>
        /// Same measurement as the string overload, reading characters through
        /// NTStringBuilder.GetChar.
        /// </summary>
        public float GetStringLength(NTStringBuilder strbString, float fSize) {
            float fX = 0.0f;
            char cPrevChar=' ', cChar;
            int strLen = strbString.Length();
            SFontChar pchar;

            for(int j=0; j<strLen; j++) {
                cChar = strbString.GetChar(j);

                if(m_aChars[cChar].bExists)
                    pchar = m_aChars[cChar];
                else
                    pchar = m_aChars[' '];

                if(j > 0)
                    fX += GetKerning(cPrevChar, cChar);
                fX += pchar.fXAdvance;

                cPrevChar = cChar;
            }

            return fX * (fSize / m_fHeight);
        }

        /// <summary>
        /// Draws into the shared 2D render buffer through the current 2D transform; the border
        /// colour is black with the fill colour's alpha and is used only in two-texture outlining.
        /// </summary>
        public void RenderString(string szString, float fX, float fY, float fSize, int eAlign, ref SVector vCol, float fDepth = float.MaxValue) {
            SVector vBorderCol = new SVector(0.0f, 0.0f, 0.0f, vCol.fW);
            CRenderBuffer pBuffer = CRender.Get2DRenderBuffer();

            CXForm2D pXForm = CRender.Get2DXForm();

            RenderStringEx(ref pBuffer, ref pXForm, null, szString, fX, fY, fSize, eAlign, ref vCol, ref vBorderCol, fDepth);
        }

        /// <summary>
        /// Passes the builder and a null string, so RenderStringEx reads characters from the
        /// builder.
        /// </summary>
        public void RenderString(NTStringBuilder strbString, float fX, float fY, float fSize, int eAlign, ref SVector vCol, float fDepth = float.MaxValue) {
            SVector vBorderCol = new SVector(0.0f, 0.0f, 0.0f, vCol.fW);
            CRenderBuffer pBuffer = CRender.Get2DRenderBuffer();

            CXForm2D pXForm = CRender.Get2DXForm();

            RenderStringEx(ref pBuffer, ref pXForm, strbString, null, fX, fY, fSize, eAlign, ref vCol, ref vBorderCol, fDepth);
        }

        // Render while applying transforms
        protected void RenderStringEx(ref CRenderBuffer pBuffer, ref CXForm2D pXForm, NTStringBuilder strbString, string strString, float fX, float fY, float fSize, int eAlign, ref SVector vCol, ref SVector vBorderCol, float fDepth) {
            int strLen = (strbString != null ? strbString.Length() : strString.Length);
            float fCharX, fCharY, cx1, cy0, cy1;
            float fScale;
            int passLoopEnd;
            uint nABGR = vCol.ToARGB();
            SFontChar pchar;
            float fStringLength;

            // The float.MaxValue default from RenderString means no depth was given and maps to 0.
            if (fDepth >= float.MaxValue) fDepth = 0.0f;

            fCharX = fX; fCharY = fY;

            // Scaling factor
            fScale = fSize / m_fHeight;

            // String width
            fStringLength = (strbString != null ? GetStringLength(strbString, fSize) : GetStringLength(strString, fSize));

            // Adjust pos for alignment
            if((eAlign & (int)ERenderFlags.HCenter) == (int)ERenderFlags.HCenter) fX -= (fStringLength * 0.5f);
            // Alignment bits are tested independently, so HCenter and Right together shift by one
            // and a half widths. With a width of 100, HCenter moves the start 50 left and Right
            // moves it 100 left; Left and Top are zero and move nothing.
            if((eAlign & (int)ERenderFlags.Right) == (int)ERenderFlags.Right) fX -= (fStringLength);
            // Vertical alignment uses the scaled font height, not glyph extents: at fSize 20 on a
            // 10-high font, VCenter raises the top by 10 and Bottom by 20.
            if((eAlign & (int)ERenderFlags.VCenter) == (int)ERenderFlags.VCenter) fCharY -= (m_fHeight * fScale) * 0.5f;
            if((eAlign & (int)ERenderFlags.Bottom) == (int)ERenderFlags.Bottom) fCharY -= (m_fHeight * fScale);


            // By default there is one pass per texture page; two-pass outlining forces two passes
            // even with a single page.
            passLoopEnd = m_iNumLayers;
            if(m_bTwoPassOutlined) {
                passLoopEnd = 2;
                if(m_bTwoTextureOutlined) {
                    m_aMaterials[0].m_eBlendMode = EBlendMode.Standard;
                    m_aMaterials[1].m_eBlendMode = EBlendMode.Standard;

                    m_aStencilMaterials[0].m_eBlendMode = EBlendMode.Standard;
                    m_aStencilMaterials[1].m_eBlendMode = EBlendMode.Standard;
                } else {
                    // In single-texture outlining, the second material is overwritten from the
                    // first on each call, so both passes sample the same page.
                    m_aMaterials[1].CopyFrom(ref m_aMaterials[0]);
                    m_aMaterials[1].m_eBlendMode = EBlendMode.Standard;

                    // pass 0 is outline, pass 1 is fill
                    m_aMaterials[0].m_eBlendMode = EBlendMode.Add;

                    m_aStencilMaterials[1].m_eBlendMode = EBlendMode.Standard;
                    m_aStencilMaterials[0].m_eBlendMode = EBlendMode.Add;
                }
            }

            // Passes run from the highest layer down, so layer 0 is drawn last and ends up on top.
            for(int pass=passLoopEnd-1; pass>=0; pass--) {
                float cx;
                char cChar, cPrevChar=' ';
                fCharX = fX;

                // The colour is recomputed per pass because the outline branches below change it.
                nABGR = vCol.ToARGB();

                if(m_bTwoPassOutlined) {
                    if(m_bTwoTextureOutlined) {
                        if(pass == 0)
                            nABGR = vCol.ToARGB();
                        else
                            nABGR = vBorderCol.ToARGB();
                    } else {
                        // In single-texture outlining, pass 1 keeps only the alpha byte, drawing
                        // the glyphs in black before the additive pass 0.
                        if(pass == 1)
                            nABGR &= 0xff000000; // set RGB to 0
                    }
                }

                // Each character needs four vertices, hence strLen << 2 reserved per batch.
                int iBatchIndex;
                if (m_bStenciled)
                    iBatchIndex = pBuffer.BeginBatch(m_aStencilMaterials[pass], EPrimitiveType.QuadList, fDepth, strLen << 2);
                else
                    iBatchIndex = pBuffer.BeginBatch(m_aMaterials[pass], EPrimitiveType.QuadList, fDepth, strLen << 2);

                if(iBatchIndex != -1) { // will be -1 if we're skinned (for example)
                    // Kerning and advances are scaled here exactly as in GetStringLength, so
                    // alignment offsets line up with the drawn text.
                    for(int i=0; i<strLen; i++) {
                        // Get the index of the char for us
                        if(strbString != null)
                            cChar = strbString.GetChar(i);
                        else
                            cChar = strString[i];

                        if(m_aChars[cChar].bExists)
                            pchar = m_aChars[cChar];
                        else
                            pchar = m_aChars[' '];
                        
                        // Kern
                        if(i > 0)
                            fCharX += fScale * GetKerning(cPrevChar, cChar);

                        // render the char
                        cx = fCharX + pchar.fXOfs * fScale;
                        // Each glyph quad is placed from the pen position plus its scaled offsets,
                        // and spans its scaled width and height.
                        cy0 = fCharY + pchar.fYOfs * fScale;
                        cx1 = cx + pchar.fWidth * fScale;
                        cy1 = cy0 + pchar.fHeight * fScale;

                        if(pXForm != null) { // set transformed vertexes
                            // Vertices go top-left, top-right, bottom-left, bottom-right, each
                            // paired with the matching corner of the glyph's UV rectangle, and
                            // pass through the world matrix when a transform is given.
                            pBuffer.SetVertexTransformed(ref pXForm.m_mtxWorld, cx, cy0, 0.0f, pchar.afU[0], pchar.afV[0], nABGR);
                            pBuffer.SetVertexTransformed(ref pXForm.m_mtxWorld, cx1, cy0, 0.0f, pchar.afU[1], pchar.afV[0], nABGR);
                            pBuffer.SetVertexTransformed(ref pXForm.m_mtxWorld, cx, cy1, 0.0f, pchar.afU[0], pchar.afV[1], nABGR);
                            pBuffer.SetVertexTransformed(ref pXForm.m_mtxWorld, cx1, cy1, 0.0f, pchar.afU[1], pchar.afV[1], nABGR);
                        } else { // set untransformed vertexes
                            pBuffer.SetVertex(cx, cy0, 0.0f, pchar.afU[0], pchar.afV[0], nABGR);
                            pBuffer.SetVertex(cx1, cy0, 0.0f, pchar.afU[1], pchar.afV[0], nABGR);
                            pBuffer.SetVertex(cx, cy1, 0.0f, pchar.afU[0], pchar.afV[1], nABGR);
                            pBuffer.SetVertex(cx1, cy1, 0.0f, pchar.afU[1], pchar.afV[1], nABGR);
                        }
                        
                        // The pen moves by the scaled advance of the glyph actually drawn, which
                        // is the space glyph for missing characters.
                        fCharX += fScale * pchar.fXAdvance;
                        cPrevChar = cChar;
                    }

                    pBuffer.EndBatch();
                }
            }
        }

        /// <summary>
        /// Returns the stored amount for the pair (c0, c1) by scanning c0's slice of the kerning
        /// array. It returns 0 when either character has no glyph or no pair matches. The result is
        /// in font units; callers scale it.
        /// </summary>
        public float GetKerning(char c0, char c1) {
            float fKern = 0.0f;
            SFontChar pChar = m_aChars[(int)c0];

            if(m_aChars[c0].bExists && m_aChars[c1].bExists) {
                for(int i=0; i<pChar.iNumKernPairs; i++) {
                    int pairIndex = pChar.iFirstKernPair+i;
                    if(m_pKernPairs[pairIndex].iNextChar == c1) {
                        return m_pKernPairs[pairIndex].fKern;
                    }
                }
            }
            return fKern;
        }

        // make sure that we don't load stuff more than once around here
        public static CFont LoadFont(EAssetGroup eGroup, string szName, float fSpacingAdjust = 0.0f) {
            // Lookup is by group and name only, so a cached font keeps the spacing adjustment it
            // was first built with.
            CFont pFont = (CFont)CAssetManager.FindAsset(eGroup, szName);
            if(pFont != null) { // if it's already loaded, refcount it. Everything referencing it will clean it up later.
                pFont.AddRef();
                return(pFont);
            }

            pFont = new CFont(eGroup, szName, fSpacingAdjust);

            // Only successfully loaded fonts are registered; a failed load returns null.
            if(pFont.IsValid()) {
                CAssetManager.AddAsset(pFont);
            } else {
                pFont = null;
                pFont = null;
            }

            return pFont;
        }

    };
}
