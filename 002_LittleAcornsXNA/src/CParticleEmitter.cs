/*
 * Runs a pooled particle emitter: fixed arrays sized from the definition's iMaxParticles hold the
 * particles, the pool indices of live ones, and a stack of free indices. Update spawns particles
 * for continuous emitters by accumulating fractional counts, while burst emitters spawn only
 * through Trigger; it then ages and moves every live particle and returns dead ones to the free
 * stack. Physical particles collide with the entity manager's tile map one axis at a time and
 * bounce. Render draws the live particles, and IsActive reports whether the emitter has stayed
 * empty long enough to be dropped. SParticleEmitterDef is the value-type configuration, filled by
 * SetDefaults.
 */
using System;
using System.Linq;

#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TwoDeeXNA;
#endregion

namespace LittleAcornsXNA
{
	public class CParticleEmitter
	{
		/// <summary>
		/// Supplies the tile map for collision checks of physical particles.
		/// </summary>
		private CEntityManager m_Manager;
		/// <summary>
		/// A copy of the definition, since SParticleEmitterDef is a struct: SetDefConstantVelocityX
		/// changes this emitter only, though reference fields such as pSprites remain shared.
		/// </summary>
		private SParticleEmitterDef m_Def;

		private SVector2D m_vPos;
		private int m_iMaxParticles;
		/// <summary>
		/// Number of live particles; the first this many entries of m_aiActiveParticles hold their
		/// pool indices.
		/// </summary>
		private int m_iActiveParticles;

		/// <summary>
		/// Stack of free pool indices whose top is at m_iMaxParticles - 1 - m_iActiveParticles, so
		/// free entries fill the slots from 0 up to that top.
		/// </summary>
		private int[] m_aiFreeParticles;
		/// <summary>
		/// Pool indices of live particles in spawn order; Update shifts entries down to remove dead
		/// ones, keeping that order.
		/// </summary>
		private int[] m_aiActiveParticles;
		private SParticle[] m_Particles;

		private float m_fSpawnRateScale;
		/// <summary>
		/// Seconds spent with no live particles; IsActive reads it and only Reset clears it.
		/// </summary>
		private float m_fInactiveTimer;
		/// <summary>
		/// Fractional spawns carried between frames by continuous emitters.
		/// </summary>
		private float m_fSpawnCounter;
		/// <summary>
		/// Brightness factor from the last Update, applied only while a particle fades.
		/// </summary>
		private float m_fAlpha;

		//=====================================================================
		public CParticleEmitter(CEntityManager mgr, SParticleEmitterDef defn, SVector2D vPos)
		{
			int iNumParticles = defn.iMaxParticles;

			m_Manager = mgr;
			m_Def = defn;
			m_vPos = vPos;

			m_Particles = new SParticle[iNumParticles];
			m_aiActiveParticles = new int[iNumParticles];
			m_aiFreeParticles = new int[iNumParticles];
			m_iMaxParticles = iNumParticles;

			Reset();
		}

		//=====================================================================
		public void Reset()
		{
			m_iActiveParticles = 0;
			m_fSpawnCounter = 0;
			m_fInactiveTimer = 0;
			m_fSpawnRateScale = 1.0f;

			for (int i=0;i<m_iMaxParticles;i++)
			{
				// Fills the stack in reverse: with 4 slots it holds 3, 2, 1, 0, so the first spawn
				// takes free[3] = 0 and the next free[2] = 1. Particle data is not cleared; each
				// slot is rewritten when spawned.
				m_aiFreeParticles[i] = m_iMaxParticles - 1 - i;
			}
		}

		//=====================================================================
		public void Update( float fTimeStep, float fAlpha = 1.0f )
		{
			int iActive = 0;

			m_fAlpha = fAlpha;

			if (!m_Def.bBurst)
			{
				// Example: rate 50 at scale 1 with a 0.016 time step adds 0.8; the next frame
				// reaches 1.6, spawns 1 and keeps 0.6. The test is strictly greater than 1, so a
				// counter of exactly 1 waits a frame.
				m_fSpawnCounter += m_Def.iSpawnRate * m_fSpawnRateScale * fTimeStep;
				if (m_fSpawnCounter > 1.0f)
				{
					int iSpawns = (int)m_fSpawnCounter;
					m_fSpawnCounter -= iSpawns;

					SpawnParticles(iSpawns);
				}
			}

			// iActive advances only when a particle survives, because removal shifts the next one
			// into the current slot.
			while (iActive < m_iActiveParticles)
			{
				int iIndex = m_aiActiveParticles[iActive];

				if (!UpdateParticle(ref m_Particles[iIndex], iIndex, fTimeStep))
				{
					// The particle has died. Remove it from the active list and give it back to the free list
					for (int i = iActive; i < m_iActiveParticles - 1; i++)
					{
						m_aiActiveParticles[i] = m_aiActiveParticles[i + 1];
					}

					m_iActiveParticles--;

					// After the decrement this is the slot just above the stack's old top, so the
					// freed index is the next one SpawnParticles takes.
					m_aiFreeParticles[m_iMaxParticles - 1 - m_iActiveParticles] = iIndex;
				}
				else
				{
					//Move onto the next particle in the array.
					iActive++;
				}
			}

			if (m_iActiveParticles == 0)
			{
				m_fInactiveTimer += fTimeStep;
			}
		}

		//=====================================================================
		protected bool UpdateParticle(ref SParticle ptl, int iIndex, float fTimeStep)
		{
			// Life runs from 1 at spawn to 0; fDecay is the fraction lost per second, and reaching
			// 0 or below removes the particle.
			ptl.fLife -= ptl.fDecay * fTimeStep;

			if (ptl.fLife <= 0)
			{
				return false;
			}

			if (!m_Def.bPhysical)
			{
				ptl.vPos = ptl.vPos + (m_Particles[iIndex].vVel * fTimeStep);
			}
			else
			{
				// Moving one axis at a time lets a hit be undone on that axis alone: the step is
				// reversed, that velocity flips, and both velocities and spin are scaled by
				// fBounce. Example: fBounce 0.5 turns a Y velocity of 100 into -50.
				ptl.vPos.fY += ptl.vVel.fY * fTimeStep;
				if (CollisionCheck(ref ptl, true))
				{
					ptl.vPos.fY -= ptl.vVel.fY * fTimeStep;
					ptl.vVel.fY = -ptl.vVel.fY * m_Def.fBounce;
					ptl.vVel.fX = ptl.vVel.fX * m_Def.fBounce;
					ptl.fRotVel = ptl.fRotVel * m_Def.fBounce;
				}

				ptl.vPos.fX += ptl.vVel.fX * fTimeStep;
				if (CollisionCheck(ref ptl, false))
				{
					ptl.vPos.fX -= ptl.vVel.fX * fTimeStep;
					ptl.vVel.fX = -ptl.vVel.fX * m_Def.fBounce;
					ptl.vVel.fY = ptl.vVel.fY * m_Def.fBounce;
					ptl.fRotVel = ptl.fRotVel * m_Def.fBounce;
				}
			}

			// Orienting to velocity replaces the spin for this particle.
			if (m_Def.bVelOrient)
			{
				m_Particles[iIndex].fRot = CMath.ATan2(m_Particles[iIndex].vVel.fX, -m_Particles[iIndex].vVel.fY) * CMath.RADIANS_TO_DEGREES;
			}
			else
			{
				m_Particles[iIndex].fRot += m_Particles[iIndex].fRotVel * fTimeStep;
			}

			// Size follows life: with the default sizes 1 and 0.5 and life 0.5, Lerp gives 0.75,
			// then the per-particle fSizeScale is applied.
			ptl.fSize = CMath.Lerp(m_Def.fEndSize, m_Def.fStartSize, ptl.fLife) * ptl.fSizeScale;

			//Level off the Y velocity.
			ptl.vVel.fY += m_Def.fGravity * fTimeStep;

			// Color alpha will ramp to zero over fade percent
			if (ptl.fLife < m_Def.fFadeStart && m_Def.fFadeStart > 0.0f) 
			{
				// Example with the default fFadeStart 0.65, m_fAlpha 1 and life 0.325: 0.5, so
				// iAlpha is 127. Above fFadeStart a particle keeps its spawn colour and m_fAlpha
				// has no effect.
				float fAlpha = m_fAlpha * (ptl.fLife / m_Def.fFadeStart);
				int iAlpha = (int)(fAlpha * 255);

				// Additive particles scale the colour channels and keep alpha 0; the others set
				// all four channels to the faded value.
				if (m_Def.bAdditive)
				{
					ptl.uCol = CRender.RGBA8(iAlpha, iAlpha, iAlpha, 0);
				}
				else
				{
					ptl.uCol = CRender.RGBA8(iAlpha, iAlpha, iAlpha, iAlpha);
				}
			}
			return true;
		}

		//=====================================================================
		protected void SpawnParticles(int iCount)
		{
			for (int i = 0; i < iCount; i++)
			{
				// Once the pool is full, the remaining spawns of this call are dropped.
				if (m_iActiveParticles < m_iMaxParticles)
				{
					// Pops the top of the free stack.
					int iNewIndex = m_aiFreeParticles[m_iMaxParticles - 1 - m_iActiveParticles];

					m_aiActiveParticles[m_iActiveParticles] = iNewIndex;
					m_iActiveParticles++;

					m_Particles[iNewIndex].fLife = 1.0f;
					// Lifetime is fLife cut by a random part of fLifeVariation: with fLife 1,
					// variation 0.5 and a random 0.5, decay is 1 / 0.75, so the particle lives
					// 0.75 seconds.
					m_Particles[iNewIndex].fDecay = 1.0f / (m_Def.fLife * (1.0f - CMath.RandomFloat() * m_Def.fLifeVariation));
					m_Particles[iNewIndex].iFrame = m_Def.iSpriteFirstFrame + CMath.RandomInt() % m_Def.iSpriteNumFrames;

					m_Particles[iNewIndex].fRot = CMath.RandomFloat() * 360.0f;
					m_Particles[iNewIndex].fRotVel = m_Def.fRotVel * (1.0f - CMath.RandomFloat() * m_Def.fRotVelVariation);
					// Half of the spawns spin the other way.
					if ((CMath.RandomInt() & 1) == 0)
					{
						m_Particles[iNewIndex].fRotVel = -m_Particles[iNewIndex].fRotVel;
					}

					m_Particles[iNewIndex].fSize = 1.0f;
					m_Particles[iNewIndex].fSizeScale = 1.0f - CMath.RandomFloat() * m_Def.fSizeVariation;

					// Find a random position around the emitter
					SVector2D unitPos;

					if (!m_Def.bEmitterEvenSpread)
					{
						unitPos = GetPointInUnitCircle();
						m_Particles[iNewIndex].vPos = m_vPos + new SVector2D(unitPos.fX * m_Def.fEmitterWidth, unitPos.fY * m_Def.fEmitterHeight);
					}
					else
					{
						// Even spread places this call's particles at equal angles on the ellipse
						// edge: with 4 spawns, at 0, a quarter, a half and three quarters of a
						// turn.
						float t = ((float)i / (float)iCount) * CMath.TWO_PI;
						unitPos = new SVector2D(0.5f * CMath.Cos(t), 0.5f * CMath.Sin(t));
						m_Particles[iNewIndex].vPos = m_vPos + new SVector2D(unitPos.fX * m_Def.fEmitterWidth, unitPos.fY * m_Def.fEmitterHeight);
					}

					// The offset from the emitter centre becomes the launch direction, so
					// particles fly outward.
					unitPos.Normalize();
					float fVelocity = m_Def.fVelocity * (1f - CMath.RandomFloat() * m_Def.fVelocityVariation);

					m_Particles[iNewIndex].vVel = unitPos * fVelocity;

					// A zero or negative emitter size on an axis gives no outward speed on that
					// axis; the constant velocity is still added afterwards.
					if (m_Def.fEmitterHeight <= 0)
						m_Particles[iNewIndex].vVel.fY = 0.0f;
					if (m_Def.fEmitterWidth <= 0)
						m_Particles[iNewIndex].vVel.fX = 0.0f;

					m_Particles[iNewIndex].vVel += m_Def.vConstantVelocity;

					// Additive particles start white with alpha 0; the others start opaque white.
					if (m_Def.bAdditive)
					{
						m_Particles[iNewIndex].uCol = CRender.ReplaceAlpha8(uint.MaxValue, 0);
					}
					else
					{
						m_Particles[iNewIndex].uCol = uint.MaxValue;
					}
				}
			}
		}

		//=====================================================================
		protected bool CollisionCheck(ref SParticle ptl, bool bY)
		{
			CTileMap map = m_Manager.GetMap();
			int iX = 0;
			int iY = 0;

			// Converts the particle's position to the tile under it; tile 0 counts as empty.
			map.GetTileCoords(ref iX, ref iY, ptl.vPos);

			int iTile = map.GetTile(iX, iY);

			if (iTile == 0)
			{
				return false;
			}

			CTileDef def = map.GetTileDef(iTile);
			if (def.m_bCollidable)
			{
				// Jump-through tiles block a particle only while its Y is less than 20 past the
				// row's edge at iY times the tile height.
				if (def.m_bJumpThrough)
				{
					// Fairly dirty but the tiles are 48 high
					if (ptl.vPos.fY - iY * map.GetTileHeight() < 20)
					{
						return true;
					}
				}
				else
				{
					return true;
				}
			}
			else
			{
				return false;
			}

			return false;
		}

		//=====================================================================
		public void SetPosition(SVector2D vPos)
		{
			m_vPos = vPos;
		}

		//=====================================================================
		public void Render(CRenderBuffer RB)
		{
			CXForm2D xf = CXForm2D.GetTempInstance();
			// Draw all the active billboards
			for (int i = 0; i < m_iActiveParticles; i++)
			{
				int index = m_aiActiveParticles[i];

				// The particle's size serves as both scale factors, and every particle uses the
				// emitter's fZDepth and fZBias.
				xf.Set(m_Particles[index].fRot, m_Particles[index].fSize, m_Particles[index].fSize, m_Particles[index].vPos.fX, m_Particles[index].vPos.fY, m_Def.fZDepth);

				RB.DrawSprite(xf, m_Def.pSprites, m_Particles[index].iFrame, m_Particles[index].uCol, m_Def.fZBias);
			}
		}

		//=====================================================================
		public void SetSpawnRateScale(float fScale)
		{
			m_fSpawnRateScale = fScale;
		}

		//=====================================================================
		public void SetDefConstantVelocityX(float fXV)
		{
			// Particles already spawned keep their velocity; only later spawns get the new value.
			m_Def.vConstantVelocity.fX = fXV;
		}

		//=====================================================================
		protected SVector2D GetPointInUnitCircle()
		{
			float t = CMath.RandomFloat() * CMath.TWO_PI;
			// The square root spreads points evenly over the disc's area instead of bunching them
			// at the centre; the radius is at most 0.5, so scaling by fEmitterWidth and
			// fEmitterHeight fills an ellipse that wide and tall.
			float u = CMath.Sqrt(CMath.RandomFloat());
			SVector2D vPoint;

			vPoint.fX = u * 0.5f * CMath.Cos(t);
			vPoint.fY = u * 0.5f * CMath.Sin(t);

			return vPoint;
		}

		//=====================================================================
		public bool IsActive()
		{
			// Stays active until the emitter has spent 0.15 seconds in total with no live
			// particles.
			return (m_fInactiveTimer < 0.15f);
		}

		//=====================================================================
		public void Trigger()
		{
			if (m_Def.bBurst)
			{
				// Non-burst emitters ignore Trigger; a full pool drops the rest of the burst.
				SpawnParticles(m_Def.iSpawnRate);
			}
		}

		//=====================================================================
		public bool ParticlesOverTilemap()
		{
			return m_Def.bParticlesOverTilemap;
		}
	}

	/// <summary>
	/// Value-type emitter settings copied into each emitter; SetDefaults gives every field a
	/// working value before a caller adjusts it.
	/// </summary>
	public struct SParticleEmitterDef
	{
		public int iMaxParticles;
		/// <summary>
		/// Particles per second for continuous emitters, or per Trigger call for burst ones.
		/// </summary>
		public int iSpawnRate;
		public bool bBurst;
		public EEmitterShape eEmitterShape;

		public bool bEmitterEvenSpread;
		public float fEmitterHeight;
		/// <summary>
		/// Full width of the spawn ellipse, with fEmitterHeight as its height; zero or less also
		/// removes launch speed on that axis.
		/// </summary>
		public float fEmitterWidth;

		// Whats flying
		public float fVelocity;
		public SVector2D vConstantVelocity;
		/// <summary>
		/// Speed at spawn is fVelocity times (1 - random value times this).
		/// </summary>
		public float fVelocityVariation;

		/// <summary>
		/// Added to Y velocity per second.
		/// </summary>
		public float fGravity;

		// What is it
		public CSpriteSheet pSprites;
		public bool bAdditive;
		public int iSpriteFirstFrame;
		public int iSpriteNumFrames;

		// Physics
		public bool bPhysical;
		/// <summary>
		/// Velocity and spin multiplier on a tile hit; 0 stops movement and spin at the first hit.
		/// </summary>
		public float fBounce;
		
		// Performance
		public float fZDepth;
		public float fZBias;

		// Appearance
		public float fLife;
		public float fLifeVariation;
		/// <summary>
		/// Life fraction below which a particle fades; 0 or less turns fading off.
		/// </summary>
		public float fFadeStart;
		
		public float fStartSize;
		public float fEndSize;
		public float fSizeVariation;

		/// <summary>
		/// Spin in degrees per second, given a random sign at spawn.
		/// </summary>
		public float fRotVel;
		public float fRotVelVariation;
		public bool bVelOrient;

		public bool bParticlesOverTilemap;

		/// <summary>
		/// pSprites is left null here for the caller to assign.
		/// </summary>
		public void SetDefaults()
		{
			iMaxParticles = 50;
			iSpawnRate = 50;
			bBurst = false;
			eEmitterShape = EEmitterShape.Circle;

			bEmitterEvenSpread = false;
			fEmitterHeight = 48;
			fEmitterWidth = 32;

			fVelocity = 20.0f;
			vConstantVelocity = new SVector2D(0,0);
			fVelocityVariation = 0.5f;

			fGravity = 0.0f;

			pSprites = null;
			bAdditive = false;
			iSpriteFirstFrame = 0;
			iSpriteNumFrames = 8;

			bPhysical = false;
			fBounce = 0.0f;

			fZDepth = 0.0f;
			fZBias = 9.0f;

			fLife = 1.0f;
			fLifeVariation = 0.5f;
			fFadeStart = 0.65f;
			
			fStartSize = 1.0f;
			fEndSize = 0.5f;
			fSizeVariation = 0.25f;

			fRotVel = 360.0f;
			fRotVelVariation = 0.0f;
			bVelOrient = false;

			bParticlesOverTilemap = false;
		}
	}
}
