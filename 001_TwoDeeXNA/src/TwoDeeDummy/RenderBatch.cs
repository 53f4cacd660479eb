using System.Collections.Generic;

#if IPHONE || ANDROID || DUMMY
namespace TwoDeeDummy
{
#else
namespace TwoDeeXNA
{
#endif
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    // Vertex structure.
    public struct SVertex : IVertexType
    {
        public SVertex(float fX, float fY, float fZ, float fU, float fV, uint uCol = 0xffffffff)
        {
            position = new Vector3(fX, fY, fZ);
            tex = new Vector2(fU, fV);
            color = uCol;
        }

        public Vector3 position;
        public Vector2 tex;
        public uint color;

        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement((sizeof(float) * 3), VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement((sizeof(float) * (2 + 3)), VertexElementFormat.Color, VertexElementUsage.Color, 0)
        );

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }
    }


    public class SRenderBufferBatch
    {
        public CMaterial       m_pMaterial;
        public EPrimitiveType  m_ePrimitiveType;
        public int             m_iFirstVert;
        public int             m_iNumVerts;
        public float           m_fDepth;
    }

    public class CBatchComparer : IComparer<SRenderBufferBatch>
    {
        public int Compare(SRenderBufferBatch a, SRenderBufferBatch b)
        {
            if ( a.m_fDepth > b.m_fDepth )
            {
                return -1;
            }

            if ( a.m_fDepth < b.m_fDepth )
            {
                return 1;
            }

            return (int) a.m_ePrimitiveType - (int) b.m_ePrimitiveType;
        }
    }

}
