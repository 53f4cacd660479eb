/*
 * Base class for screens driven by CUISystem, holding the lifecycle state the system reads each
 * frame. InternalUpdate polls touches, advances the entering backdrop fade, then calls the
 * OnUpdate hook. InternalReset, InternalExit and SkipTransition are the entry points the system
 * calls, and derived screens change state with SetMenuState. The system leaves a screen only once
 * GetState reports Finished.
 */
using Microsoft.Xna.Framework;

namespace TwoDeeXNA
{
    public abstract class CUISystemScreen
    {
        public CUISystemScreen()
        {
            m_eMenuState = EUIScreenState.Inactive;
            m_aiScreenSentTo = new int[10];
        }

        virtual public void Enter()
        {
            m_eMenuState = EUIScreenState.Entering;
        }

        virtual public void Exit()
        {
            m_eMenuState = EUIScreenState.Finished;
        }

        abstract public void UpdateAndRender(float fTimeStep);

        public void InternalUpdate(float fTimeStep)
        {
            // Update input.
            CInput.UpdateTouches();

            // Only Entering does work here; nothing in this method moves the state on to Active,
            // which is left to SkipTransition or SetMenuState.
            switch (m_eMenuState)
            {
                case EUIScreenState.Entering:
                    {
                        if (m_bSetBackdropAlphaActive)
                        {
                            // The fade runs four times faster while any touch is down (2.0 against
                            // 0.5), and it stops once clamped at 0.
                            m_fCurrBackdropAlpha -= CTimer.Instance().GetUpdateTimeScaled(CInput.GetTouchCount() > 0 ? 2.0f : 0.5f);
                            if (m_fCurrBackdropAlpha <= 0.0f)
                            {
                                m_bSetBackdropAlphaActive = false;
                                m_fCurrBackdropAlpha = 0.0f;
                            }
                        }
                        break;
                    }
                case EUIScreenState.Active:
                    {
                        break;
                    }
                case EUIScreenState.Exiting:
                    {
                        break;
                    }
                default:
                    break;
            }

            OnUpdate(fTimeStep);
        }



        public void InternalReset()
        {
            // CUISystem calls this just before Enter, so a screen whose Enter override does not
            // call the base one still starts its enter transition.
            m_eMenuState = EUIScreenState.Entering;
            OnReset();
        }

        /// <summary>
        /// Only runs the OnExit hook; the state stays unchanged until the screen sets Finished
        /// itself.
        /// </summary>
        public void InternalExit()
        {
            OnExit();
        }

        public EUIScreenState GetState()
        {
            return m_eMenuState;
        }

        /// <summary>
        /// Clears the backdrop fade and goes straight to Active.
        /// </summary>
        public void SkipTransition()
        {
            m_bSetBackdropAlphaActive = false;
            m_fCurrBackdropAlpha = 0.0f;
            m_eMenuState = EUIScreenState.Active;
        }

        virtual public void OnUpdate(float fTimeStep) { }
        virtual public void OnExit() { }
        virtual public void OnReset() { }

        protected void SetMenuState(EUIScreenState eState)
        {
            m_eMenuState = eState;
        }

        EUIScreenState m_eMenuState;

        int[] m_aiScreenSentTo;

        float m_fCurrBackdropAlpha;
        bool m_bSetBackdropAlphaActive;

        public bool m_bHasBackdrop;
    }
}
