/*
 * Switches between up to 32 registered UI screens, addressed by index, using a stack of at most 8
 * screen indices. ActivateScreen only records the pending stack position and asks the current
 * screen to exit. UpdateAndRender makes the switch on a later frame, once the current screen
 * reports Finished or there is none, and only while switching is not held. The screen switched to
 * then gets InternalReset and Enter, plus SkipTransition if requested. A slot value of -1 means no
 * screen, so after a flush slot 0 stays empty and the first screen goes into slot 1.
 */
using Microsoft.Xna.Framework;

namespace TwoDeeXNA
{
    public class CUISystem
    {
        public const int UI_SCREEN_STACK_DEPTH = 8;
        public const int UI_MAX_SCREENS = 32;

        public CUISystem()
        {
            m_aiScreenStack = new int[UI_SCREEN_STACK_DEPTH];

            m_apScreens = new CUISystemScreen[UI_MAX_SCREENS];

            Reset();
        }

        ~CUISystem()
        {
            Reset();
        }

        public void Reset()
        {
            FlushScreenStack();

            m_bHoldScreenSwitching = false;
            m_bSkipTransition = false;
        }

        public void UpdateAndRender(float fTimeStep)
        {
            CUISystemScreen pScreen = GetCurrentScreen();

            if (pScreen != null)
            {
                // The state is read before InternalUpdate, so a screen that finishes during this
                // update still renders once and is exited on the next frame.
                EUIScreenState eState = pScreen.GetState();

                pScreen.InternalUpdate(fTimeStep);

                if (eState == EUIScreenState.Finished)
                {
                    pScreen.Exit();
                    pScreen = null;
                }
                else
                {
                    pScreen.UpdateAndRender(fTimeStep);
                }
            }

            if (m_bHoldScreenSwitching == false && pScreen == null && m_iNextScreenPtr != m_iScreenStackPtr)
            {
                m_iScreenStackPtr = m_iNextScreenPtr;

                pScreen = GetCurrentScreen();

                if (pScreen != null)
                {
                    pScreen.InternalReset();
                    pScreen.Enter();

                    if (m_bSkipTransition)
                    {
                        pScreen.SkipTransition();
                    }
                }
            }
        }

        /// <summary>
        /// m_iScreenStackPtr must lie in 0..7; a stack slot holding -1 yields null.
        /// </summary>
        public CUISystemScreen GetCurrentScreen()
        {
            int iScreenIdx = m_aiScreenStack[m_iScreenStackPtr];
            if (iScreenIdx >= 0) // Validate.
            {
                return m_apScreens[iScreenIdx];
            }
            else
            {
                return null;
            }
        }

        public void FlushScreenStack()
        {
            m_iScreenStackPtr = 0;
            m_iNextScreenPtr = 0;

            for (int i = 0; i < UI_SCREEN_STACK_DEPTH; i++)
            {
                m_aiScreenStack[i] = -1;
            }
        }

        public void RegisterScreen(CUISystemScreen pScreen, int iScreen)
        {
            m_apScreens[iScreen] = pScreen;
        }

        public void DeleteScreen(int iScreen)
        {
            if (m_apScreens[iScreen] != null)
            {
                m_apScreens[iScreen] = null;
            }
        }

        /// <summary>
        /// m_bSkipTransition is cleared first, so a no-transition request applies only to the
        /// screen entered at the next switch.
        /// </summary>
        public void ActivateScreen(int iScreen, EUIActivateType eType)
        {
            bool bDeleteCurrentScreen = true;

            m_bSkipTransition = false;

            switch (eType)
            {
                case EUIActivateType.InitialScreen:
                    // Flushing sets the stack pointer to 0, whose slot is empty, so the old screen
                    // gets no exit call and the new one is entered on the next update.
                    FlushScreenStack();
                    ChangeScreen(m_iScreenStackPtr + 1, iScreen);
                    break;

                case EUIActivateType.InitialScreenNoTransition:
                    FlushScreenStack();
                    ChangeScreen(m_iScreenStackPtr + 1, iScreen);
                    m_bSkipTransition = true;
                    break;

                case EUIActivateType.PopScreen:
                    // Popping needs a stack position of at least 1.
                    ChangeScreen(m_iScreenStackPtr - 1, m_aiScreenStack[m_iScreenStackPtr - 1]);
                    break;

                case EUIActivateType.PushScreen:
                    ChangeScreen(m_iScreenStackPtr + 1, iScreen);
                    break;

                case EUIActivateType.PushScreenNoTransition:
                    ChangeScreen(m_iScreenStackPtr + 1, iScreen);
                    m_bSkipTransition = true;
                    break;

                // Makes the new screen current at once: once the pointer moves, the pending and
                // current positions match, so no switch happens. The screen therefore gets neither
                // InternalReset nor Enter, and the screen below is not told to exit.
                case EUIActivateType.PushWithoutActivate:
                    ChangeScreen(m_iScreenStackPtr + 1, iScreen);
                    m_iScreenStackPtr++;
                    bDeleteCurrentScreen = false;
                    break;

                // Shows iScreen on top, then schedules a return to the slot below. Example: with
                // the pointer at 2 holding A, PopFrom B puts B in slot 3 and makes it current; B
                // is told to exit below, and once it finishes A is entered again.
                case EUIActivateType.PopFrom:
                    m_aiScreenStack[m_iScreenStackPtr + 1] = iScreen;
                    m_iScreenStackPtr++;
                    ChangeScreen(m_iScreenStackPtr - 1, m_aiScreenStack[m_iScreenStackPtr - 1]);
                    break;

                case EUIActivateType.Exit:
                    // Position 0 is the empty base slot, so once the current screen finishes
                    // IsActive turns false.
                    m_iNextScreenPtr = 0;
                    break;
            }

            // Delete current screen.
            CUISystemScreen pScreen = GetCurrentScreen();
            if (pScreen != null)
            {
                if (bDeleteCurrentScreen)
                {
                    pScreen.InternalExit();
                }
            }
        }

        #region Protected


        protected void ChangeScreen(int iStackPos, int iScreenIdx)
        {
            m_iNextScreenPtr = iStackPos;
            m_aiScreenStack[iStackPos] = iScreenIdx;
        }

        private int[] m_aiScreenStack;
        private int m_iScreenStackPtr;
        private int m_iNextScreenPtr;

        protected CUISystemScreen[] m_apScreens;

        protected bool m_bHoldScreenSwitching;
        protected bool m_bSkipTransition;

        #endregion

        #region Public

        public bool IsActive()
        {
            return (GetCurrentScreen() != null || m_iNextScreenPtr != m_iScreenStackPtr);
        }

        public CUISystemScreen GetScreen(int iScreen)
        {
            return m_apScreens[iScreen];
        }

        public void SetHoldScreenSwitching(bool bHold)
        {
            m_bHoldScreenSwitching = bHold;
        }

        #endregion
    }
}
