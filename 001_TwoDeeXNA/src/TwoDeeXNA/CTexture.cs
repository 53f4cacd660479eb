/*
 * Wraps an XNA Texture2D as a reference-counted asset, built in one of three ways. It can be
 * loaded from content, created as a render target (optionally sized as a fraction of the
 * viewport), or made as the 1×1 white default. The loading and render-target factories first ask
 * CAssetManager for an asset with the same group and name, and return it with its count raised, so
 * repeated requests share one instance. BeginFrame and EndFrame point the device at a render
 * target and drive CRender's frame in between. The static current-target field tracks which target
 * is active. PostDeviceReset rebuilds render targets.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using System.IO;

namespace TwoDeeXNA
{
    public class CTexture : CAsset
    {
        private int				                    m_iWidth;
	    private int				                    m_iHeight;
	    private int				                    m_iNumMipLevels;
        private Texture2D                           m_XNATexture;
        private bool                                m_bRenderTarget;
        private int                                 m_iScreenSizeFraction;

        /// <summary>
        /// Set by BeginFrame and cleared by EndFrame, so it is null whenever the back buffer is the
        /// target.
        /// </summary>
        private static CTexture                     s_pCurrentRenderTarget;

        /// <summary>
        /// Clears the reference after disposal, so a second call does nothing and Bind, BeginFrame
        /// and EndFrame skip this texture from then on.
        /// </summary>
        public override void Dispose()
        {
            if (m_XNATexture != null)
            {
                m_XNATexture.Dispose();
                m_XNATexture = null;
            }
        }

        /// <summary>
        /// An existing asset with this name is cast to CTexture. If the name belongs to another
        /// asset type, the cast throws InvalidCastException.
        /// </summary>
        public static CTexture LoadTexture(EAssetGroup eGroup, string szName, bool bMipMaps = true)
        {
            CTexture pTex = (CTexture)CAssetManager.FindAsset(eGroup, szName);

            if (pTex != null)
            {
                pTex.AddRef();
                return pTex;
            }

            return new CTexture(eGroup, szName, bMipMaps);
        }

        public static CTexture CreateRenderTargetTexture(EAssetGroup eGroup, string szName, int iWidth, int iHeight, int iScreenSizeFraction = -1)
        {
            CTexture pTex = (CTexture)CAssetManager.FindAsset(eGroup, szName);

            if (pTex != null)
            {
                pTex.AddRef();
                return pTex;
            }

            return new CTexture(eGroup, szName, iWidth, iHeight, iScreenSizeFraction);
        }

        public static CTexture CreateDefaultTexture(EAssetGroup eGroup)
        {
            return new CTexture(eGroup);
        }

        /// <summary>
        /// Sets both the device stage and the shared BasicEffect's texture. The effect gets this
        /// texture whatever iStage is, and nothing here turns TextureEnabled back off.
        /// </summary>
        public void Bind(int iStage = 0)
        {
			if (m_XNATexture != null)
			{
                GraphicsDevice device = CRender.GetDevice();
                device.Textures[iStage] = m_XNATexture;
                CRender.s_Effect.Texture = m_XNATexture;
                CRender.s_Effect.TextureEnabled = true;
			}
        }

        public void BeginFrame(bool bClear = true)
        {
            if (m_XNATexture != null)
            {
                // The cast throws InvalidCastException on a loaded or default texture, so this
                // only works on render targets. Every BeginFrame must be matched by EndFrame.
                CRender.GetDevice().SetRenderTarget((RenderTarget2D)m_XNATexture);

                if (bClear == true)
                {
                    CRender.GetDevice().Clear(Color.CornflowerBlue);
                }

                CRender.BeginFrame(true);

                s_pCurrentRenderTarget = this;
            }
        }

        public void EndFrame()
        {
            if (m_XNATexture != null)
            {
                // Flushes the 2D buffer into this target before the device goes back to the back
                // buffer. Since the flag is set, CRender.EndFrame leaves the counters alone.
                CRender.EndFrame();

                CRender.GetDevice().SetRenderTarget(null);

                s_pCurrentRenderTarget = null;
            }
        }

        // render set-up & clean-up
        public override void PreDeviceReset()
        {
        }

        /// <summary>
        /// Loaded textures need no rebuild here; only render targets are recreated.
        /// </summary>
        public override void PostDeviceReset()
        {
	        if (m_bRenderTarget == true)
	        {
                InitRenderTarget();
	        }
        }

        private CTexture(EAssetGroup eGroup, string szName, bool bMipMaps = true) :
            base(eGroup, szName)
        {
            CAssetManager.AddAsset(this);

            // Content is looked up without an extension, so "hero.png" becomes "hero". The base
            // constructor was called before this line, so it still got the name with its
            // extension.
            szName = Path.ChangeExtension(szName, null); // strip file extension if it exists

            m_iWidth = 16;
            m_iHeight = 16;
            m_XNATexture = null;

            m_bRenderTarget = false;

            // Width and height stay at their 16×16 defaults unless a texture is returned.
            m_XNATexture = CAssetManager.LoadAsset<Texture2D>(eGroup, szName);
            m_iNumMipLevels = m_XNATexture.LevelCount;
			
            if (m_XNATexture != null)
            {
                m_iWidth = m_XNATexture.Width;
                m_iHeight = m_XNATexture.Height;
            }
        }

        private CTexture(EAssetGroup eGroup, string szName, int iWidth, int iHeight, int iScreenSizeFraction = -1) :
            base(eGroup, szName)
        {
            CAssetManager.AddAsset(this);

	        m_bRenderTarget = true;

	        m_iWidth = iWidth;
	        m_iHeight = iHeight;
	        m_XNATexture = null;

            m_iScreenSizeFraction = iScreenSizeFraction;

	        InitRenderTarget();
        }

        /// <summary>
        /// The default texture is one white pixel, so drawing with it leaves just the vertex colour
        /// under BasicEffect.
        /// </summary>
        private CTexture(EAssetGroup eGroup)
            : base(eGroup, "[default_texture]" )
        {
            CAssetManager.AddAsset(this);

	        m_bRenderTarget = false;

	        m_iWidth = 1;
	        m_iHeight = 1;
	        m_iNumMipLevels = 1;
	        m_XNATexture = null;

	        GraphicsDevice pDev = CRender.GetDevice();
	        m_XNATexture = new Texture2D(pDev, this.m_iWidth, this.m_iHeight, false, SurfaceFormat.Color);

	        if (m_XNATexture != null)
	        {
		        uint[] aData = new uint[m_iWidth * m_iHeight];
		        for (int i = 0; i < m_iWidth * m_iHeight; i++)
		        {
                    aData[i] = 0xffffffff;
		        }

		        m_XNATexture.SetData<uint>( aData );
            }
        }

        /// <summary>
        /// A positive fraction sizes the target from the viewport and ignores the stored size. For
        /// example, 1280×720 at fraction 4 gives 320×180. A fraction of 200 gives 6×3, which is
        /// raised to 8×8.
        /// </summary>
        public void InitRenderTarget()
        {
	        GraphicsDevice pDev = CRender.GetDevice();
	
	        if (m_iScreenSizeFraction > 0)
	        {
		        m_iWidth = pDev.Viewport.Width / m_iScreenSizeFraction;
                m_iHeight = pDev.Viewport.Height / m_iScreenSizeFraction;
				
		        // reasonable lower limit
		        if (m_iWidth < 8)
		        {
			        m_iWidth = 8;
		        }

		        if (m_iHeight < 8)
		        {
			        m_iHeight = 8;
		        }
	        }

	        // PreserveContents keeps the target's pixels when it is rebound instead of discarding
	        // them. There is a 24-bit depth buffer, no mips and no multisampling.
	        m_XNATexture = new RenderTarget2D(pDev, m_iWidth, m_iHeight, false, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
        }

        public static CTexture GetCurrentRenderTarget()
        {
	        return s_pCurrentRenderTarget;
        }

        // inline accessors
        public int GetWidth()
        {
            return m_iWidth;
        }

        public int GetHeight()
        {
            return m_iHeight;
        }

        /// <summary>
        /// Render targets never set the mip count, so they report false.
        /// </summary>
        public bool IsMipMapped()
        {
            return m_iNumMipLevels > 1;
        }

        public bool IsRenderTarget()
        {
            return m_bRenderTarget;
        }
    }
}
