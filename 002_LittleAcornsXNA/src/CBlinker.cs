/*
 * Toggles a blink flag on a timer: each blink lasts a sixth of a time unit, with random waits of
 * 0.3 to 6.0 between blinks, in the units of fTimeStep.
 */
using TwoDeeXNA;

namespace LittleAcornsXNA
{
	public class CBlinker
	{
		protected float		fMinDelay;
		protected float		fMaxDelay;
		protected float		fBlinkLen;
		
		protected float		fTimer;
		protected bool		bBlink;

		public CBlinker()
		{
			fMinDelay = 0.3f;
			fMaxDelay = 6.00f;
			fBlinkLen = 1.0f / 6.0f * 1.0f;

			bBlink = false;
			fTimer = fMinDelay + CMath.RandomFloat() * ( fMaxDelay - fMinDelay );
		}

		public void Update( float fTimeStep )
		{
			fTimer -= fTimeStep;

			// Any overshoot below zero is dropped rather than carried into the next phase.
			if( fTimer < 0.0f )
			{
				bBlink = !bBlink;
				if( bBlink )
				{
					fTimer = fBlinkLen;
				}
				else
				{
					fTimer = fMinDelay + CMath.RandomFloat() * ( fMaxDelay - fMinDelay );
				}
			}
		}

		public void SetBlink( bool bVal ) { bBlink = bVal; }
		public bool Blink() { return bBlink; }
	};
}
