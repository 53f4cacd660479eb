/*
 * Builds and applies the device render state for one draw: blend state, depth-stencil state, a
 * bound texture and its sampler state. InitSamplerStates must run once before any instance calls
 * Set, because Set and SetStencilMode index the shared static tables it fills. CRender.Initialize
 * calls it first. Each CMaterial only holds enum choices, a texture reference and wrap and bias
 * settings. Set turns these into device state by picking entries from the static tables or from
 * the stock XNA blend states.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace TwoDeeXNA
{
    public class CMaterial
    {
        public EBlendMode               m_eBlendMode;
	    public EShader                  m_eShader;
	    public EStencilMode             m_eStencilMode;
        /// <summary>
        /// Read only inside InitSamplerStates, so changing it after that call has no effect on the
        /// sampler states already built.
        /// </summary>
        public static float             s_DefaultNegativeMipBias = -0.5f;

	    public CTexture                 m_Texture;

        /// <summary>
        /// Set only looks at the sign of this value: any negative number selects a sampler carrying
        /// s_DefaultNegativeMipBias, and zero or positive selects no bias.
        /// </summary>
        public float                    m_fMipBias;
	    public bool                     m_bUWrap;
	    public bool                     m_bVWrap;

        /// <summary>
        /// Eight sampler states indexed by bit flags: bit 0 means U wraps, bit 1 means V wraps, and
        /// bit 2 means the negative mip bias is used. For example, index 5 (1 + 4) means U wraps, V
        /// clamps and the bias is -0.5.
        /// </summary>
        public static SamplerState[]        s_aSamplerStates;
        public static DepthStencilState[]   s_aDepthStencilStates;
        public static BlendState            s_NoColourWrite;

        public static void InitSamplerStates()
        {
            s_NoColourWrite = new BlendState();
            s_NoColourWrite.ColorWriteChannels = ColorWriteChannels.None;

            s_aSamplerStates = new SamplerState[8];
            for (int i = 0; i < 8; i++)
            {
                s_aSamplerStates[i] = new SamplerState();
                // A clear bit gives Clamp rather than Wrap, so index 0 clamps both axes and has no
                // bias.
                s_aSamplerStates[i].AddressU = ((i & 1) > 0) ? TextureAddressMode.Wrap : TextureAddressMode.Clamp;
                s_aSamplerStates[i].AddressV = ((i & 2) > 0) ? TextureAddressMode.Wrap : TextureAddressMode.Clamp;
                s_aSamplerStates[i].MipMapLevelOfDetailBias = ((i & 4) > 0) ? CMaterial.s_DefaultNegativeMipBias : 0.0f;
                s_aSamplerStates[i].Filter = TextureFilter.Linear;
            }

            s_aDepthStencilStates = new DepthStencilState[4];
            for (int i = 0; i < 4; i++)
            {
                // The loop index is cast straight to EStencilMode, so the table only lines up with
                // SetStencilMode if Clear, Write, Test and Off have values in 0..3.
                switch ((EStencilMode)i)
                {
                    // Clear stamps stencil 0 on every pixel drawn, with depth testing off.
                    case EStencilMode.Clear:
                        s_aDepthStencilStates[i] = new DepthStencilState();
                        s_aDepthStencilStates[i].DepthBufferEnable = false;
                        s_aDepthStencilStates[i].DepthBufferFunction = CompareFunction.Always;
                        s_aDepthStencilStates[i].StencilEnable = true;
                        s_aDepthStencilStates[i].StencilFunction = CompareFunction.Always;
                        s_aDepthStencilStates[i].StencilPass = StencilOperation.Replace;
                        s_aDepthStencilStates[i].ReferenceStencil = 0;
                        break;

                    // Write stamps stencil 1 on every pixel drawn. SetStencilMode also turns off
                    // colour writes for this mode, so only the stencil changes.
                    case EStencilMode.Write:
                        s_aDepthStencilStates[i] = new DepthStencilState();
                        s_aDepthStencilStates[i].DepthBufferEnable = false;
                        s_aDepthStencilStates[i].DepthBufferFunction = CompareFunction.Always;
                        s_aDepthStencilStates[i].StencilEnable = true;
                        s_aDepthStencilStates[i].StencilFunction = CompareFunction.Always;
                        s_aDepthStencilStates[i].StencilPass = StencilOperation.Replace;
                        s_aDepthStencilStates[i].ReferenceStencil = 1;
                        break;

                    // Test lets a pixel through only where the stored stencil equals 0, meaning
                    // pixels not stamped by Write since the last Clear, and it leaves the stencil
                    // unchanged.
                    case EStencilMode.Test:
                        s_aDepthStencilStates[i] = new DepthStencilState();
                        s_aDepthStencilStates[i].DepthBufferEnable = false;
                        s_aDepthStencilStates[i].DepthBufferFunction = CompareFunction.Always;
                        s_aDepthStencilStates[i].StencilEnable = true;
                        s_aDepthStencilStates[i].StencilFunction = CompareFunction.Equal;
                        s_aDepthStencilStates[i].StencilPass = StencilOperation.Keep;
                        s_aDepthStencilStates[i].ReferenceStencil = 0;
                        break;

                    // Any index not matched above falls through to DepthStencilState.None.
                    default:
                    case EStencilMode.Off:
                        s_aDepthStencilStates[i] = DepthStencilState.None;
                        break;
                }
            }
        }

	    public CMaterial()
        {
	        m_eBlendMode = EBlendMode.Off;
	        m_eStencilMode = EStencilMode.Off;
	        m_eShader = EShader.EShader_Default;
	        m_Texture = null;
	        m_bUWrap = true;
	        m_bVWrap = true;
            m_fMipBias = 0.0f;
        }

        /// <summary>
        /// Returns a new material with the same settings. The CTexture reference is shared, not
        /// duplicated.
        /// </summary>
        public CMaterial Clone()
        {
	        CMaterial pRet = new CMaterial();

	        pRet.m_eBlendMode = this.m_eBlendMode;
	        pRet.m_eStencilMode = this.m_eStencilMode;
	        pRet.m_eShader = this.m_eShader;
	        pRet.m_Texture = this.m_Texture;
	        pRet.m_fMipBias = this.m_fMipBias;
	        pRet.m_bUWrap = this.m_bUWrap;
	        pRet.m_bVWrap = this.m_bVWrap;

	        return pRet;
        }

        /// <summary>
        /// Copies blend mode, shader, texture reference, mip bias and wrap flags from src.
        /// m_eStencilMode keeps its current value.
        /// </summary>
        public void CopyFrom(ref CMaterial src)
        {
	        m_eBlendMode = src.m_eBlendMode;
	        m_eShader = src.m_eShader;
	        m_Texture = src.m_Texture;
	        m_fMipBias = src.m_fMipBias;
	        m_bUWrap = src.m_bUWrap;
	        m_bVWrap = src.m_bVWrap;
        }

        /// <summary>
        /// The blend mode must be applied before the stencil mode, because Write mode then replaces
        /// the blend state with s_NoColourWrite. The other order would let the blend mode turn
        /// colour writes back on. With no texture, the stage's texture and sampler state are left
        /// as they were.
        /// </summary>
        public void Set(int iTexStage = 0)
        {
	        CTexture pTexture = m_Texture;

	        SetBlendMode(m_eBlendMode);
	        SetStencilMode(m_eStencilMode);
            
            if (pTexture != null)
            {
		        pTexture.Bind(iTexStage);

                GraphicsDevice device = CRender.GetDevice();
                // Builds the s_aSamplerStates index from the flags. For example, U wrap on, V wrap
                // off and m_fMipBias -0.2 give 1 + 4 = 5.
                int iSamplerState = 0;
                if (m_bUWrap) iSamplerState++;
                if (m_bVWrap) iSamplerState += 2;
                if (m_fMipBias < 0.0f) iSamplerState += 4;
                device.SamplerStates[iTexStage] = s_aSamplerStates[iSamplerState];
	        }
        }

        public void SetBlendMode(EBlendMode eBlend)
        {
            switch (eBlend)
            {
                case EBlendMode.Standard:
                    CRender.GetDevice().BlendState = BlendState.NonPremultiplied;
                    break;

                case EBlendMode.Add:
                    CRender.GetDevice().BlendState = BlendState.Additive;
                    break;

                case EBlendMode.Multiply:
                    // Multiply scales the colour already in the target by the incoming colour
                    // (result = src × dst), so white leaves the target unchanged. A new BlendState
                    // object is made on each call in this mode.
                    BlendState b1 = new BlendState();
                    b1.ColorSourceBlend = Blend.DestinationColor;
                    b1.AlphaSourceBlend = Blend.DestinationColor;
                    b1.ColorDestinationBlend = Blend.Zero;
                    b1.AlphaDestinationBlend = Blend.Zero;
                    CRender.GetDevice().BlendState = b1;
                    break;

                case EBlendMode.Premultiplied:
                    CRender.GetDevice().BlendState = BlendState.AlphaBlend;
                    break;

                default:
                case EBlendMode.Off:
                    CRender.GetDevice().BlendState = BlendState.Opaque;
                    break;
            }
        }

        /// <summary>
        /// Indexes s_aDepthStencilStates by the enum value, so InitSamplerStates must have run and
        /// eStencil must be in 0..3.
        /// </summary>
        public void SetStencilMode(EStencilMode eStencil)
        {
	        CRender.GetDevice().DepthStencilState = s_aDepthStencilStates[(int)eStencil];

	        if (eStencil == EStencilMode.Write)
	        {
                CRender.GetDevice().BlendState = s_NoColourWrite;
	        }
        }
    }
}
