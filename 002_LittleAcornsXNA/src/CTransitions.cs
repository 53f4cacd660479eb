/*
 * Runs the full-screen transition overlay as a small state machine. BeginFadeOut or BeginFadeIn
 * pick the effect and its speed. Update moves m_fFadeAmount toward 1 (out) or 0 (in) at that speed
 * per second, then settles in FadedOut or Inactive, and Render draws the overlay for the current
 * type whenever the state is not Inactive. Update must be called every frame for a fade to
 * progress, and callers poll IsFadedOut or IsFading to learn when it has finished. FadeMusicOut
 * ties the music fade to the same amount during a fade-out and stops the music at the end.
 */
using Microsoft.Xna.Framework;
using TwoDeeXNA;

namespace LittleAcornsXNA
{
    public class CTransitions
    {
        /// <summary>
        /// The block-wipe grid size in cells. s_afGridTransitionOffsets holds one entry per cell,
        /// row by row.
        /// </summary>
        const int k_iGridTransitionXSteps = 26;
        const int k_iGridTransitionYSteps = 17;

        protected CGame                 m_Game;
        protected CMaterial             m_UntexturedMaterial;
        protected CMaterial             m_FadeToTextureMaterial;
        protected uint                  m_uFadeToTextureARGB;
        protected ETransitionType       m_eType;
        protected EFadeState            m_eFadeState;
        /// <summary>
        /// 0 means no coverage and 1 full coverage, for every transition type.
        /// </summary>
        protected float                 m_fFadeAmount;
        protected float                 m_fFadeSpeed;
        protected bool                  m_bFadingOutMusic;
        private static float[]          s_afGridTransitionOffsets = new float[k_iGridTransitionYSteps * k_iGridTransitionXSteps];

        public CTransitions( CGame parent )
        {
            m_Game = parent;

            m_UntexturedMaterial = CRender.Get2DRenderBuffer().GetUntexturedMaterial();
            // Multiply is set before cloning, so the texture material starts with it as well. Each
            // Blit method then sets the blend mode again on every draw.
            m_UntexturedMaterial.m_eBlendMode = EBlendMode.Multiply;
            m_FadeToTextureMaterial = m_UntexturedMaterial.Clone();

            for( int i = 0; i < k_iGridTransitionYSteps; i++ )
            {
                for( int j = 0; j < k_iGridTransitionXSteps; j++ )
                {
                    // Integer division puts the centre at column 13 and row 8. Each offset is 1 -
                    // 0.055 × the distance from that centre: 1.0 at the centre, and about 0.16 at
                    // cell (0, 0), which is about 15.3 away.
                    float dx= (float)j - ( k_iGridTransitionXSteps / 2 );
                    float dy= (float)i - ( k_iGridTransitionYSteps / 2 );
                    float dist = CMath.Sqrt( dx * dx + dy * dy );
                    s_afGridTransitionOffsets[ i * k_iGridTransitionXSteps + j ] = 1.0f - dist * 0.055f;
                }
            }

            Reset();
        }

        public void Reset()
        {
            m_bFadingOutMusic = false;
            m_eFadeState = EFadeState.Inactive;
            m_fFadeAmount = 0;
            // The default is 1 unit of fade per second. BeginFadeOut and BeginFadeIn replace it
            // only for the four listed types, so any other type keeps the previous speed.
            m_fFadeSpeed = 1.0f;	// fade out in 1 second by default
        }

        /// <summary>
        /// Keeps the current type, speed and amount, so the fade runs back from wherever the
        /// fade-out left it.
        /// </summary>
        public void BeginFadeIn()
        {
            m_eFadeState = EFadeState.FadingIn;
        }

        /// <summary>
        /// Does not reset m_fFadeAmount, so a fade-out continues from the current amount.
        /// </summary>
        public void BeginFadeOut( ETransitionType eType )
        {
            m_eType = eType;
            m_eFadeState = EFadeState.FadingOut;

            if( eType == ETransitionType.BlockWipe )
                m_fFadeSpeed = 1.5f;
            if( eType == ETransitionType.FadeToBlack )
                m_fFadeSpeed = 2.0f;
            if( eType == ETransitionType.FadeToWhite )
                m_fFadeSpeed = 2.0f;
            if( eType == ETransitionType.FadeToTexture )
                m_fFadeSpeed = 5.0f;        
        }

        public void BeginFadeIn( ETransitionType eType )
        {
            m_eType = eType;
            // Starts fully covered and clears the music fade flag, so a fresh screen fades in from
            // full coverage.
            m_fFadeAmount = 1.0f;
            m_eFadeState = EFadeState.FadingIn;
            m_bFadingOutMusic = false;

            if( eType == ETransitionType.BlockWipe )
                m_fFadeSpeed = 1.5f;
            if( eType == ETransitionType.FadeToBlack )
                m_fFadeSpeed = 2.0f;
            if( eType == ETransitionType.FadeToWhite )
                m_fFadeSpeed = 2.0f;
            if( eType == ETransitionType.FadeToTexture )
                m_fFadeSpeed = 5.0f;
        }

        public void FadeMusicOut()
        {
            m_bFadingOutMusic = true;
        }

        public void Update( float fTimeStep )
        {
            if( m_eFadeState == EFadeState.FadingOut )
            {
                // The music fade follows the amount from before this step's increase.
                if( m_bFadingOutMusic )
                    CGameSounds.SetMusicFade( m_fFadeAmount );

                // The end check runs before the increment, so the state becomes FadedOut on the
                // Update after the amount reaches 1, and the full overlay is drawn at least once
                // while still FadingOut. Min clamps the amount to exactly 1.0, which the equality
                // test relies on. For example, speed 2 with 1/60 s steps reaches 1 after about 30
                // Updates and switches on the next.
                if( m_fFadeAmount == 1.0f )
                {
                    if( m_bFadingOutMusic )
                    {
                        CGameSounds.StopMusic();
                        CGameSounds.SetMusicFade( 0.0f );
                    }
                    m_bFadingOutMusic = false;
                    m_eFadeState = EFadeState.FadedOut;
                }
                m_fFadeAmount = CMath.Min( 1.0f, m_fFadeAmount + ( m_fFadeSpeed * fTimeStep ) );
            }

            // This mirrors the fade-out: Max clamps the amount to exactly 0, and the state drops
            // to Inactive on the Update after that, which stops the overlay from drawing.
            if( m_eFadeState == EFadeState.FadingIn )
            {
                if( m_fFadeAmount == 0.0f )
                    m_eFadeState = EFadeState.Inactive;
                m_fFadeAmount = CMath.Max( 0.0f, m_fFadeAmount - ( m_fFadeSpeed * fTimeStep ) );
            }

        }

        public void Render()
        {
            CRenderBuffer RB = CRender.Get2DRenderBuffer();

            // FadedOut is not Inactive, so a finished fade-out keeps drawing at full coverage
            // until a fade-in, SkipFade from FadingIn, or Reset.
            if( m_eFadeState != EFadeState.Inactive )
            {
                switch( m_eType )
                {
                    case ETransitionType.BlockWipe:
                    {
                        float l = CRender.Get2DLeftX();
                        float t = CRender.Get2DTopY();
                        float r = CRender.Get2DRightX();
                        float b = CRender.Get2DBottomY();
                        float w = ( r - l ) / k_iGridTransitionXSteps;
                        float h = ( b - t ) / k_iGridTransitionYSteps;
                        for (int y = 0; y < k_iGridTransitionYSteps; y++)
                        {
                            for (int x = 0; x < k_iGridTransitionXSteps; x++)
                            {
                                // Halving gives cell offsets of about 0.08..0.5. When fading out,
                                // 0.5 minus that is used, so the centre cell starts at once and is
                                // full at amount 0.5, while a corner starts near 0.42 and is full
                                // near 0.92. Fading in uses the raw value, so the centre again
                                // clears first. The factor 2 makes each cell change over half the
                                // fade.
                                float offset = s_afGridTransitionOffsets[ y * k_iGridTransitionXSteps + x ] * 0.5f;
                                if( m_eFadeState == EFadeState.FadingOut )
                                    offset = 0.5f - offset;
                                float alpha = CMath.Clamp( ( m_fFadeAmount - offset ) * 2.0f, 0.0f, 1.0f );
                                uint col = CRender.ReplaceAlpha( 0xff000000, alpha );
                                float px = l + x * w;
                                float py = t + y * h;
                                // Each cell is inset by (1 - alpha)/2 of its size on every side,
                                // so it grows from a point to the full cell as alpha rises. At
                                // alpha 0.5 a cell is half its width and half its height.
                                float sx = ( 1.0f - alpha ) * 0.5f * w;
                                float sy = ( 1.0f - alpha ) * 0.5f * h;

                                RB.DrawRect( m_UntexturedMaterial, px + sx, py + sy, w - sx * 2.0f, h - sy * 2.0f, col, -100.0f );
                            }
                        }
                    }
                    break;

                    case ETransitionType.FadeToBlack:
                    {
                        BlitFadeToBlack( m_fFadeAmount );
                    }
                    break;
                    
                    case ETransitionType.FadeToWhite:
                    {
                        BlitFadeToWhite( m_fFadeAmount );
                    }
                    break;

                    case ETransitionType.FadeToTexture:
                    {
                        BlitFadeToTexture( m_fFadeAmount );
                    }
                    break;
                }
            }
        }

        public void SetFadeToTexture( CTexture Tex, uint uARGB )
        {
            // Called before a FadeToTexture fade. uARGB is the tint whose alpha BlitFadeToTexture
            // replaces with the fade amount.
            m_FadeToTextureMaterial.m_Texture = Tex;
            m_FadeToTextureMaterial.m_bUWrap = false;
            m_FadeToTextureMaterial.m_bVWrap = false;
            m_uFadeToTextureARGB = uARGB;
        }

        /// <summary>
        /// Blending is turned off only when the final colour's alpha byte is 0xff, i.e. fully
        /// opaque; any lower alpha draws with Multiply. Used by the FadeToTexture case and by
        /// direct callers, which may pass their own depth.
        /// </summary>
        public void BlitFadeToTexture( float fAlpha, float fZBias = -100.0f )
        {
            float w = CRender.Get2DRightX();
            float h = CRender.Get2DBottomY();
            CRenderBuffer RB = CRender.Get2DRenderBuffer();

            uint uCol = CRender.ReplaceAlpha( m_uFadeToTextureARGB, fAlpha );
            m_FadeToTextureMaterial.m_eBlendMode = ( ( uCol >> 24 ) == 0xff ) ? EBlendMode.Off : EBlendMode.Multiply;
            RB.DrawRect( m_FadeToTextureMaterial, 0, 0, w, h, uCol, fZBias );
        }

        protected void BlitFadeToBlack(float fAlpha)
        {
            float w = CRender.Get2DRightX();
            float h = CRender.Get2DBottomY();
        	CRenderBuffer RB = CRender.Get2DRenderBuffer();

            uint uCol = CRender.ReplaceAlpha( 0x00000000, fAlpha );
            m_UntexturedMaterial.m_eBlendMode = ( (uCol >> 24 ) == 0xff ) ? EBlendMode.Off : EBlendMode.Multiply;
        	// The rectangle starts at the bottom edge with height -h, so it covers the same 0..h
        	// range drawn from the other edge.
        	RB.DrawRect(m_UntexturedMaterial, 0.0f, h, w, -h, uCol, -100 );
        }

        protected void BlitFadeToWhite(float fAlpha)
        {
            float w = CRender.Get2DRightX();
            float h = CRender.Get2DBottomY();
        	CRenderBuffer RB = CRender.Get2DRenderBuffer();

            uint uCol = CRender.ReplaceAlpha( 0x00ffffff, fAlpha );
            m_UntexturedMaterial.m_eBlendMode = ( (uCol >> 24 ) == 0xff ) ? EBlendMode.Off : EBlendMode.Multiply;
        	RB.DrawRect(m_UntexturedMaterial, 0, h, w, -h, uCol, -100 );
        }


        /// <summary>
        /// Jumps straight to the end state of a running fade; in any other state it does nothing.
        /// </summary>
        public void SkipFade()
        {
            if( m_eFadeState == EFadeState.FadingIn )
            {
            	m_fFadeAmount = 0.0f;
                m_eFadeState = EFadeState.Inactive;
            }

            if( m_eFadeState == EFadeState.FadingOut )
            {
            	m_fFadeAmount = 1.0f;
                m_eFadeState = EFadeState.FadedOut;
            }
        }

        /// <summary>
        /// Also true in FadedOut, so a finished fade-out still counts as fading.
        /// </summary>
        public bool IsFading()
        {
            return m_eFadeState != EFadeState.Inactive;
        }

        public bool IsFadingOut()
        {
            return m_eFadeState == EFadeState.FadingOut;
        }

        public bool IsFadedOut()
        {
            return m_eFadeState == EFadeState.FadedOut;
        }

        public bool IsFadingIn()
        {
            return m_eFadeState == EFadeState.FadingIn;
        }

        public ETransitionType GetTransitionType()
        {
            return m_eType;
        }
    }
}
