/*
 * Turns single-finger drags inside a rectangle into a per-frame scroll amount along one axis, with
 * inertia after release. Init sets the rectangle and axis, Update must run once a frame, and
 * PixelsScrolled then gives that frame's movement.
 */
namespace LittleAcornsXNA
{
    public class CTouchScroller
    {
        /// <summary>
        /// Defines the touch area; touches on its edges count as inside.
        /// </summary>
        protected float m_fX = 0;
        protected float m_fY = 0;
        protected float m_fW = 0;
        protected float m_fH = 0;

        protected bool m_bHorizontal = false;
        protected bool m_bDragging = false;
        protected float m_fDragStartPos = 0;
        protected float m_fDragPrevPos = 0;
        protected float m_fDragScrollVel = 0;
        /// <summary>
        /// Holds the movement for the current frame only, not a running total.
        /// </summary>
        protected float m_fDragAmount = 0;

        //------------------------------------------------------------------------------

        public float PixelsScrolled()
        {
            return m_fDragAmount;
        }   //  PixelsScrolled()

        //------------------------------------------------------------------------------

        public void Init(float fX, float fY, float fW, float fH, bool bHoriz = false)
        {
            m_fX = fX;
            m_fY = fY;
            m_fW = fW;
            m_fH = fH;
            m_bHorizontal = bHoriz;

        }   //  Init()

        //------------------------------------------------------------------------------

        public void Reset()
        {
            // Stops any drag and any coasting; the rectangle and axis are kept.
            m_fDragAmount = 0;
            m_fDragScrollVel = 0;
            m_bDragging = false;
        }   //  Reset()

        //------------------------------------------------------------------------------


        public void Update(float fTimeStep)
        {
            TwoDeeXNA.STouch aTouch = TwoDeeXNA.CInput.GetTouch(0);

            // Only the first touch is read. Leaving the rectangle ends the drag just as lifting
            // the finger does.
            if(aTouch.bDown && aTouch.vCurrPos.fX <= (m_fX + m_fW) && aTouch.vCurrPos.fY <= (m_fY + m_fH) && aTouch.vCurrPos.fX >= m_fX && aTouch.vCurrPos.fY >= m_fY)
            {
                // The first touching frame only records the start point; no new movement is
                // computed until the next frame.
                if(!m_bDragging)
                {
                    m_bDragging = true;
                    if (m_bHorizontal)
                        m_fDragPrevPos = m_fDragStartPos = aTouch.vCurrPos.fX;
                    else
                        m_fDragPrevPos = m_fDragStartPos = aTouch.vCurrPos.fY;
                }
                else
                {
                    if (m_bHorizontal)
                    {
                        // Velocity is the frame delta times 60, a per-second rate at 60 frames per
                        // second, while the amount is the raw delta.
                        m_fDragScrollVel = (aTouch.vCurrPos.fX - m_fDragPrevPos) * 60.0f;
                        m_fDragAmount = (aTouch.vCurrPos.fX - m_fDragPrevPos);
                        m_fDragPrevPos = aTouch.vCurrPos.fX;
                    }
                    else
                    {
                        m_fDragScrollVel = (aTouch.vCurrPos.fY - m_fDragPrevPos) * 60.0f;
                        m_fDragAmount = (aTouch.vCurrPos.fY - m_fDragPrevPos);
                        m_fDragPrevPos = aTouch.vCurrPos.fY;
                    }

                }

            }
            else
            {
                m_bDragging = false;
            }

            if (!m_bDragging)
            {
                // After release, velocity decays by (1 - 6·dt) each frame. At dt = 1/60 that
                // factor is 0.9, so a 10-pixel last move (600/s) gives 9 pixels next frame, then
                // 8.1, and so on.
                m_fDragScrollVel *= (1.0f - fTimeStep * 6.0f);
                m_fDragAmount = m_fDragScrollVel * fTimeStep;
            }

        }   //  Update()

    }   //  CTouchScroller

}
