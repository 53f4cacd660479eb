/*
 * Smooths a moving target into a trailing position. Each Update call eases the speed toward a
 * target speed, turns a stored heading the shorter way round toward the target, and steps forward
 * along that heading. The first call snaps position and speed onto the target, so nothing moves
 * until the target moves away.
 */
using TwoDeeXNA;

namespace LittleAcornsXNA
{
	public class CEntitySteerer
	{
		public CEntitySteerer()
		{
			m_bInited = m_bAngleInited = false;
			m_fSpeedLerpRate = 1;
			m_fAngleLerpRate = 3;
			m_fSpeedScale = 128;
		}

		/// <summary>
		/// Returns the distance to the target measured before this step's move; at zero distance
		/// the heading and position stay as they were.
		/// </summary>
		public float Update(SVector2D vTarget, float fTargetSpeed, float fTimeStep)
		{
			//Initialize position for first update.
			if(!m_bInited)
			{
				m_vPos = vTarget;
				m_fSpeed = fTargetSpeed;
				m_bInited = true;
			}

			//Lerp speed.
			float fLerpVal = m_fSpeedLerpRate * fTimeStep;
			m_fSpeed = CMath.Lerp(m_fSpeed, fTargetSpeed, fLerpVal);

			//Handle angle and position.
			SVector2D vDir = vTarget - m_vPos;
			float fDist = vDir.Magnitude();

			if(fDist > 0.0f)
			{
				// X is passed first, so the angle is measured from the +Y axis, which matches the
				// Sin-for-X, Cos-for-Y step below.
				float fAngle = CMath.ATan2(vDir.fX, vDir.fY);

				//Lerp angle.
				if(!m_bAngleInited)
				{
					m_fAngle = fAngle;
					m_bAngleInited = true;
				}
				else
				{
					const float fPi = 3.1415927f;
					const float fPi2 = fPi * 2;

					//Get difference between current angle and heading angle.
					float fAngleDif = fAngle - m_fAngle;
					if(fAngleDif < 0.0f) fAngleDif += fPi2;
					if(fAngleDif > fPi2) fAngleDif -= fPi2;
					
					//Wrap the difference into -180 to 180 degrees.
					if(fAngleDif > fPi)
					{
						// Picks the shorter turn: a current angle of 0.1 and a target of 6.2 give
						// a difference of 6.1, which becomes about -0.18, a small negative turn.
						fAngleDif = -(fPi2 - fAngleDif);
					}

					//Interpolate angle.
					m_fAngle = m_fAngle + fAngleDif * fTimeStep * m_fSpeed * m_fAngleLerpRate;

					//Clamp angle between 0 and 360 degrees.
					if(m_fAngle < 0.0f) m_fAngle += fPi2;
					if(m_fAngle > fPi2) m_fAngle -= fPi2;
				}

				//Interpolate position.
				m_vPos.fX += CMath.Sin(m_fAngle) * m_fSpeed * m_fSpeedScale * fTimeStep;
				// The turn above is scaled by speed, so at zero speed the heading stays put.
				m_vPos.fY += CMath.Cos(m_fAngle) * m_fSpeed * m_fSpeedScale * fTimeStep;
			}

			return fDist;
		}

		public SVector2D GetPos()
		{
			return m_vPos;
		}

		protected bool m_bInited;
		protected bool m_bAngleInited;
		protected SVector2D m_vPos;
		protected float m_fSpeed;
		protected float m_fAngle;
		protected float m_fSpeedLerpRate;
		protected float m_fAngleLerpRate;
		protected float m_fSpeedScale;
	}
}
