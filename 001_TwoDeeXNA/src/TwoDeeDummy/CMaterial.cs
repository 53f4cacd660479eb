#if IPHONE || ANDROID || DUMMY
namespace TwoDeeDummy
{
#else
namespace TwoDeeXNA
{
#endif
    public class CMaterial
    {
        public CTexture m_pTexture;
        public bool m_bDepthWrite;
        public bool m_bDepthTest;
        public bool m_bCull;
        public EShader m_eShader;
        public EBlendMode m_eBlendMode;
        public EStencilMode m_eStencilMode;
        public EStencilMode m_eStencilOperation;
    }
}
