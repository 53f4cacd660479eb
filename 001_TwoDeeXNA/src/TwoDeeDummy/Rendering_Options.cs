public enum EShader
{
    EShader_Default = 0,
    EShader_DefaultNoVertCols = 1,
    EShader_Untextured = 2,
    EShader_Lit = 3,
    EShader_Projected = 4,
    EShader_Masked = 5,
    EShader_Blur = 6,

    EShader_Count,
    EShader_Invalid,
}

#if IPHONE || ANDROID || DUMMY
namespace TwoDeeDummy
{
#else
namespace TwoDeeXNA
{
#endif
    public enum EProfile
    {
        Physics,
        Update,
        Render,

        Count
    }

    public enum ERenderCount
    {
        Verts,
        Batches,
        OptiBatches,
        Meshes,

        Count
    }

    public enum EPrimitiveType
    {
        QuadList,
        TriStrip,
        LineList,
    }

    public enum EStencilMode
    {
        Off,
        Clear,
        Write,
        Test,
    };

    public enum EBlendMode
    {
        Off,
        Standard,
        Premultiplied,
        Add,
        Multiply,
    };

    public enum ETextAlign
    {
        Left = 0,
        Centre,
        Right,

        Top = 0,
        Middle = (1<<4),
        Bottom = (2<<4)
    };
}
