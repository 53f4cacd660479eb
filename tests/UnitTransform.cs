using TwoDeeXNA;
using Xunit;

namespace Tests
{
    // A child transform composes under its parent as the renderers read m_mtxWorld.
    public class UnitTransform
    {
        // The row-vector rule that CRenderBuffer.DrawSprite applies to every corner.
        static (float, float) Apply(SMatrix2D m, float x, float y) =>
            (x * m.m00 + y * m.m10 + m.m20, x * m.m01 + y * m.m11 + m.m21);

        [Fact]
        public void ChildUnderRotatedScaledTranslatedParentLandsByHand()
        {
            float q = 90f; // degrees, clockwise on screen (y down): (x, y) -> (-y, x)
            var parent = new CXForm2D();
            parent.Set(q, 2f, 3f, 10f, 20f, 1.5f);
            var child = new CXForm2D();
            child.Set(q, 0.5f, 1f, 1f, 1f, 2f, parent);

            // Child origin: its offset (1, 1), scaled by the parent to (2, 3), rotated to (-3, 2),
            // moved by (10, 20).
            var (x0, y0) = Apply(child.m_mtxWorld, 0f, 0f);
            Assert.Equal(7f, x0, 3);
            Assert.Equal(22f, y0, 3);

            // Child point (1, 0): scaled (0.5, 0), rotated (0, 0.5), offset (1, 1.5); then the
            // parent: scaled (2, 4.5), rotated (-4.5, 2), moved (5.5, 22).
            var (x1, y1) = Apply(child.m_mtxWorld, 1f, 0f);
            Assert.Equal(5.5f, x1, 3);
            Assert.Equal(22f, y1, 3);

            Assert.Equal(3.5f, child.m_fWorldZ, 4);
        }
    }
}
