using TwoDeeXNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace LittleAcornsXNA
{
    public abstract class CUIScreen : CUISystemScreen
    {
        protected CUI m_pUI;
        protected CFont m_pMainFont;
        protected CFont m_pTitleFont;

        /// <summary>
        /// 0 while the screen is out, 1 while it is fully in. It rises at m_fFadeInSpeed per
        /// second from Enter and falls at m_fFadeOutSpeed per second once the screen is asked to
        /// exit.
        /// </summary>
        protected float m_fLinearFade;
        protected float m_fFadeInSpeed;
        protected float m_fFadeOutSpeed;

        public CUIScreen(CUI pParent)
        {
            m_pUI = pParent;
            m_pMainFont = pParent.GetFont();
            m_pTitleFont = pParent.GetTitleFont();
            SetFadeSpeeds(2.5f, 2.5f); // this screen will use this standard fade speed for both fade-in and fade-out
        }

        public void SetFadeSpeeds(float fFadeInSpeed, float fFadeOutSpeed)
        {
            m_fFadeInSpeed = fFadeInSpeed;
            m_fFadeOutSpeed = fFadeOutSpeed;
        }

        public float GetUnsmoothedFadeValue()
        {
            return m_fLinearFade;
        }

        public float GetFadeValue()
        {
            return CMath.SmoothStep(m_fLinearFade);
        }

        public override void OnReset()
        {
            m_fLinearFade = 0.0f;
        }

        /// <summary>
        /// Runs the fade: entering fades in and then becomes active, exiting fades out and then
        /// exits, which lets CUISystem switch to the next screen.
        /// </summary>
        public override void OnUpdate(float fTimeStep)
        {
            switch (GetState())
            {
                case EUIScreenState.Entering:
                    m_fLinearFade += fTimeStep * m_fFadeInSpeed;
                    if (m_fLinearFade >= 1.0f)
                    {
                        m_fLinearFade = 1.0f;
                        SetMenuState(EUIScreenState.Active);
                    }
                    break;
                case EUIScreenState.Active:
                    m_fLinearFade = 1.0f;
                    break;
                case EUIScreenState.Exiting:
                    m_fLinearFade -= fTimeStep * m_fFadeOutSpeed;
                    if (m_fLinearFade <= 0.0f)
                    {
                        m_fLinearFade = 0.0f;
                        // The base Exit sets Finished; screens' own Exit overrides run when
                        // CUISystem then leaves the screen.
                        base.Exit();
                    }
                    break;
            }
        }

        /// <summary>
        /// CUISystem calls this on the current screen when another is activated: a showing screen
        /// starts its fade-out, while one that was never entered (pushed without activation) or
        /// has already finished exits at once, so it is not drawn again.
        /// </summary>
        public override void OnExit()
        {
            if (GetState() == EUIScreenState.Entering || GetState() == EUIScreenState.Active)
            {
                SetMenuState(EUIScreenState.Exiting);
            }
            else if (GetState() != EUIScreenState.Exiting)
            {
                base.Exit();
            }
        }

        public float TransitionAnim(int iItem, int iCount)
        {
            float fDummyAlpha;
            return TransitionAnim(iItem, iCount, 0.5f, false, out fDummyAlpha);
        }

        public float TransitionAnim(int iItem, int iCount, float fSpread)
        {
            float fDummyAlpha;
            return TransitionAnim(iItem, iCount, fSpread, false, out fDummyAlpha);
        }

        public float TransitionAnim(int iItem, int iCount, float fSpread, bool bBiDirectional)
        {
            float fDummyAlpha;
            return TransitionAnim(iItem, iCount, fSpread, bBiDirectional, out fDummyAlpha);
        }

        /// <summary>
        /// Returns 0 when this item has fully arrived and 1 when it has not started, negated while
        /// exiting if bBiDirectional. pAlpha is 1 minus the result before the sign flip. Example
        /// with iCount 3 and fSpread 0.5: item 2 has a scalar of 1 and stays at 1 until the eased
        /// fade value drops below 0.5.
        /// </summary>
        public float TransitionAnim(int iItem, int iCount, float fSpread, bool bBiDirectional, out float pAlpha)
        {
            float fBaseValue;	// 1 to 0 where 0 is fully transitioned
            float fScalar;		// 0 to 1 to determine when to transition where 0 = instantly and 1 = after all of the rest

            fBaseValue = GetUnsmoothedFadeValue();

            fBaseValue = CMath.EaseIn(fBaseValue);

            if (bBiDirectional)
            {
                if (GetState() == EUIScreenState.Exiting)
                {
                    // Reverses the order on exit so the last item to arrive is the first to leave.
                    iItem = iCount - iItem - 1;
                }
            }

            fScalar = 0;
            // With a single item the scalar stays 0, which avoids dividing by zero.
            if (iCount > 1)
            {
                fScalar = (float)iItem / (float)(iCount-1);
            }

            fBaseValue -= fScalar * fSpread;
            // Rescales the remaining range so that item 0 still finishes over the whole fade. An
            // fSpread of 1 would divide by zero.
            fBaseValue = CMath.Clamp( 1.0f - (fBaseValue / ( 1.0f - fSpread)), 0, 1);
            pAlpha = (1.0f - fBaseValue);
            if (bBiDirectional)
            {
                if (GetState() == EUIScreenState.Exiting)
                {
                    // The negative sign lets callers move items out on the opposite side from the
                    // one they came in on.
                    fBaseValue = -fBaseValue;
                }
            }
            return fBaseValue;
        }

        /// <summary>
        /// Input is accepted while the screen is entering or active, but not while it exits.
        /// </summary>
        public bool CanAcceptInput()
        {
            if (GetState() == EUIScreenState.Active || GetState() == EUIScreenState.Entering)
            {
                return true;
            }
            return false;
        }

        public virtual bool ShowIAPIcon()
        {
            return false;
        }

        public virtual bool ShowBuyIcon()
        {
            return false;
        }
    }
}
