/*
 * Loads the game's screengem68 font and checks three things against it. RenderString must place
 * the first glyph for each alignment flag at a set offset from the left-aligned case. CWordWrapper
 * must keep an over-long first word whole on its own line. Both FormatTime overloads must write
 * the same padded text.
 */
using LittleAcornsXNA;
using Microsoft.Xna.Framework;
using TwoDeeXNA;
using Xunit;
using static Tests.GameDriver;

namespace Tests
{
    // Aligned text starts where the flags say; times are padded as the game shows them.
    [Collection("Game")]
    public class UnitFont
    {
        const string Text = "Best 1:05";
        const float X = 400f, Y = 300f, Size = 32f;

        // The first glyph's top-left corner as RenderString writes it into the 2D buffer.
        static Vector3 FirstCorner(CFont font, int eAlign)
        {
            CRenderBuffer rb = CRender.Get2DRenderBuffer();
            // BeginScene starts the buffer afresh, so vertex 0 is the first glyph of this call.
            rb.BeginScene();
            SVector col = new SVector(1f, 1f, 1f, 1f);
            font.RenderString(Text, X, Y, Size, eAlign, ref col);
            return rb.GetVertexAtIndex(0).position;
        }

        /// <summary>
        /// Each row gives how far the first corner moves from the left-aligned one, as a fraction
        /// of the string's length in X and of the size in Y; Right moves X by -1 times the length.
        /// </summary>
        [Theory]
        [InlineData((int)CFont.ERenderFlags.HCenter, -0.5f, 0f)]
        [InlineData((int)CFont.ERenderFlags.Right, -1f, 0f)]
        [InlineData((int)CFont.ERenderFlags.VCenter, 0f, -0.5f)]
        [InlineData((int)CFont.ERenderFlags.Bottom, 0f, -1f)]
        public void AlignedStringStartsWhereTheFlagsSay(int eAlign, float fOfLength, float fOfSize)
        {
            Until(() => G != null && G.GetUI() != null, "game loaded");
            CFont font = CFont.LoadFont(EAssetGroup.Permanent, "fonts/screengem68");
            CXForm2D xSaved = CRender.Get2DXForm();
            // The transform is cleared so both corners come out in the same untransformed
            // coordinates; it is put back afterwards.
            CRender.Set2DXForm(null);
            try
            {
                float fLength = font.GetStringLength(Text, Size);
                Assert.True(fLength > 0f);
                Vector3 vLeft = FirstCorner(font, (int)CFont.ERenderFlags.Left);
                Vector3 v = FirstCorner(font, eAlign);
                Assert.Equal(vLeft.X + fOfLength * fLength, v.X, 3);
                Assert.Equal(vLeft.Y + fOfSize * Size, v.Y, 3);
            }
            finally
            {
                CRender.Set2DXForm(xSaved);
                // Starting a new scene drops the vertices this test wrote into the shared 2D
                // buffer.
                CRender.Get2DRenderBuffer().BeginScene();
            }
        }
    }

    [Collection("Game")]
    public class UnitWordWrap
    {
        // A first word wider than the line stands on a line of its own, whole.
        [Fact]
        public void AFirstWordWiderThanTheLineKeepsItsLetters()
        {
            Until(() => G != null && G.GetUI() != null, "game loaded");
            CFont font = CFont.LoadFont(EAssetGroup.Permanent, "fonts/screengem68");
            var wrapper = new CWordWrapper();
            // The line width is the length of "Squirrels" at size 32, so the long first word
            // overflows it while "nut" fits on the next line.
            wrapper.Init(font, font.GetStringLength("Squirrels", 32f), 32f);
            string szText = "Supercalifragilistic nut";
            wrapper.Wrap(ref szText);
            SWordWrapLine[] aLines = Field<SWordWrapLine[]>(wrapper, "m_aLines");
            Assert.Equal(2, wrapper.NumLines());
            Assert.Equal("Supercalifragilistic", aLines[0].szText);
            Assert.Equal("nut", aLines[1].szText);
        }
    }

    public class UnitFormatTime
    {
        // 65.0625 s: minutes unpadded, seconds and hundredths (rounded up) padded to two digits.
        [Theory]
        [InlineData(65.0625f, true, "1:05.07")]
        [InlineData(4.25f, false, "0:05")]
        public void TimesArePaddedAlike(float fSeconds, bool bHundredths, string szExpected)
        {
            var strb = new NTStringBuilder();
            CGameData.FormatTime(ref strb, fSeconds, bHundredths);
            Assert.Equal(szExpected, strb.StringBuilder.ToString());
            string sz = null;
            // The string overload must give the same text as the NTStringBuilder one; 4.25 s
            // without hundredths rounds up to 0:05.
            CGameData.FormatTime(ref sz, fSeconds, bHundredths);
            Assert.Equal(szExpected, sz);
        }
    }
}
