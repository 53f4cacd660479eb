/*
 * Moves an entity over time between two points A and B, around B, or along a chain of linked
 * waypoints, using the motion type, speed and phase from its instance data. Init records A from
 * the current position and B from the link target and must run before UpdatePosition, which runs
 * from PreUpdate or Update depending on the flag Init stores. For every mode but waypoint
 * following the position is computed directly from the manager's absolute time; waypoint mode
 * instead steps a steerer. InitPathMesh optionally builds a triangle strip showing the route,
 * drawn by RenderPathMesh.
 */
using System;
using TwoDeeXNA;
namespace LittleAcornsXNA
{
	public class CPathedEntity : CEntity {

// member variables
		protected SVector2D m_vPrevPos;
		protected SVector2D m_vA;
		protected SVector2D m_vB;
		protected float m_fDistance;
		protected float m_fStartAngle;
		protected SVector2D m_vPathMin;
		protected SVector2D m_vPathMax;
		protected EEntityMotion m_eMotion;
		protected float m_fPhase;
		protected float m_fSpeed;
		protected bool m_bUsePreUpdate;
		protected bool m_bHoldUntilPlayerSpawns;
		protected CEntitySteerer m_Steerer;
		protected CEntity m_CurrentWaypoint;
		protected SVertex[] m_PathVerts;
		protected int m_iNumPathVerts;

// construction

		public CPathedEntity ( CEntityManager mgr, CEntityInstanceData inst ) :
			base ( mgr, inst ) {
			// With no instance data the motion is None, so UpdatePosition never moves the entity.
			if ( inst != null ) {
				m_eMotion = inst.GetMotion();
				m_fSpeed = inst.GetSpeed();
				m_fPhase = inst.GetPhase();
			} else {
				m_eMotion = EEntityMotion.None;
				m_fSpeed = 1;
				m_fPhase = 1;
			}
			m_bHoldUntilPlayerSpawns = false;
			m_Steerer = new CEntitySteerer();
		}
	
		public void Init ( bool bUsePreUpdate ) {
			m_vA = m_vPos;
			// Without a link target B equals A, giving distance 0, so the A-to-B modes stay in
			// place.
			if ( m_LinkTarget != null ) {
				m_vB = m_LinkTarget.GetPosition();
			} else {
				m_vB = m_vPos;
			}
			SVector2D vAB = m_vB - m_vA;
			m_fDistance = vAB.Magnitude();
			// The angle is chosen so orbit mode's B + d*(Sin, -Cos) gives back A at path position
			// 0: for A = B + (d,0), vAB is (-d,0), the angle is ATan2(d,0) = pi/2 and the orbit
			// point is B + (d,0).
			m_fStartAngle = CMath.ATan2 ( -vAB.fX, vAB.fY );
			m_bUsePreUpdate = bUsePreUpdate;
			m_CurrentWaypoint = null;
			m_PathVerts = null;
			m_iNumPathVerts = 0;
		}

// update & render

		public override void PreUpdate ( float fTimeStep ) {
			if ( m_bUsePreUpdate ) {
				UpdatePosition ( fTimeStep );
			}
		}

		public override bool Update ( float fTimeStep ) {
			if ( !m_bUsePreUpdate ) {
				UpdatePosition ( fTimeStep );
			}
			return true;
		}

		protected void UpdatePosition ( float fTimeStep ) {
			// Saved before moving so GetPrevPos returns the last frame's position.
			m_vPrevPos = m_vPos;
			float fAbsoluteTime = m_Manager.GetAbsoluteTime();
			float fCycleTime = 4.0f;
			bool bHolding = false;
			if ( m_bHoldUntilPlayerSpawns ) {
				bHolding = m_Manager.GetPlayer().IsSpawning();
			}
			if ( m_eMotion != EEntityMotion.None) {
				SVector2D vA = m_vA;
				SVector2D vB = m_vB;
				if ( m_fSpeed != 0 ) {
					// Speed divides the 4 second cycle: speed 2 gives a 2 second cycle. With phase
					// 0.25, speed 1 and time 1, fPathPos is 0.25 + 0.25 = 0.5.
					float fEffectiveCycleTime = fCycleTime / m_fSpeed;
					float fPathPos = CMath.FMod ( m_fPhase + fAbsoluteTime / fEffectiveCycleTime, 1.0f );
					if ( m_eMotion == EEntityMotion.Linear || m_eMotion == EEntityMotion.Sine ) {
						float fLerp = 0;
						if ( m_eMotion == EEntityMotion.Linear ) {
							// A triangle wave: 0.25 maps to 0.5, 0.5 to 1 (at B) and 0.75 back to
							// 0.5.
							fLerp = ( fPathPos < 0.5f ? fPathPos * 2.0f : ( 1.0f - fPathPos ) * 2.0f );
						} else {
							// Same endpoints as Linear but eased: 0 and 1 give A, 0.5 gives B.
							fLerp = 0.5f * ( 1.0f - CMath.Cos ( fPathPos * CMath.TWO_PI ) );
						}
						m_vPos.fX = fLerp * vB.fX + ( 1.0f - fLerp ) * vA.fX;
						m_vPos.fY = fLerp * vB.fY + ( 1.0f - fLerp ) * vA.fY;
					}
					if ( m_eMotion == EEntityMotion.OneWay ) {
						// Goes from A to B, then jumps back to A when fPathPos wraps.
						float fLerp = fPathPos;
						m_vPos.fX = fLerp * vB.fX + ( 1.0f - fLerp ) * vA.fX;
						m_vPos.fY = fLerp * vB.fY + ( 1.0f - fLerp ) * vA.fY;
					}
					if ( m_eMotion == EEntityMotion.Orbit ) {
						// One full turn per cycle, starting at A.
						float fAngle = m_fStartAngle + fPathPos * CMath.TWO_PI;
						m_vPos.fX = vB.fX + m_fDistance * CMath.Sin ( fAngle );
						m_vPos.fY = vB.fY + m_fDistance * -CMath.Cos ( fAngle );
					}
					if ( m_eMotion == EEntityMotion.Waypointed ) {
						// While holding, the steerer gets a zero time step.
						UpdateWaypointFollowing ( (bHolding) ? 0.0f : fTimeStep );
					}
					if ( m_eMotion == EEntityMotion.Pendulum ) {
						const float kfMaxPendulumSwing = 0.39275f;
						// The pendulum period scales with length instead of speed: distance 224
						// gives 4 seconds, 448 gives 8; speed instead scales the swing angle.
						fEffectiveCycleTime = fCycleTime * ( m_fDistance / 224.0f );
						fPathPos = ( m_fPhase + fAbsoluteTime / fEffectiveCycleTime ) % 1.0f;
						float fSwingAngle = CMath.Sin ( fPathPos * CMath.Pi() * 2.0f ) * kfMaxPendulumSwing;
						// B is the pivot; at zero swing angle the entity sits at B + (0,
						// distance).
						m_vPos.fX =  vB.fX + m_fDistance * -CMath.Sin ( fSwingAngle * m_fSpeed );
						m_vPos.fY = vB.fY + m_fDistance *  CMath.Cos ( fSwingAngle * m_fSpeed );
					}
				}
			}
		}

		protected void UpdateWaypointFollowing ( float fTimeStep ) {
			const float kfWaypointStopDistance = 128;
			float fSpeed = m_fSpeed;
			// The first waypoint is this entity itself, read from its own instance data.
			if ( m_CurrentWaypoint == null ) {
				m_CurrentWaypoint = this;
			}
			if ( m_CurrentWaypoint != this ) {
				// Later waypoints multiply the speed by their own instance speed.
				fSpeed *= m_CurrentWaypoint.GetInstanceData().GetSpeed();
			}
			SVector2D vWaypoint;
			vWaypoint.fX = m_CurrentWaypoint.GetInstanceData().GetXForm().m_fX;
			vWaypoint.fY = m_CurrentWaypoint.GetInstanceData().GetXForm().m_fY;
			float fWaypointDist = m_Steerer.Update ( vWaypoint, fSpeed, fTimeStep );
			// Within 128 units the target moves to the waypoint's link target; at the end of the
			// chain it keeps steering at the last one.
			if ( fWaypointDist < kfWaypointStopDistance ) {
				CEntity Next = m_CurrentWaypoint.GetLinkTarget();
				if ( Next != null ) {
					m_CurrentWaypoint = Next;
				}
			}
			m_vPos = m_Steerer.GetPos();
		}

		public bool PathsEqual ( CPathedEntity other ) {
			// Only motion type and both endpoints are compared; speed and phase are not.
			if ( m_eMotion != other.m_eMotion ) {
				return false;
			}
			if ( ! m_vA.ApproxEquals ( other.m_vA ) ) {
				return false;
			}
			if ( ! m_vB.ApproxEquals ( other.m_vB ) ) {
				return false;
			}
			return true;
		}

		public SVector2D GetPrevPos() {
			return m_vPrevPos;
		}

		public void InitPathMesh ( SVector2D vOfs, float fExtraCullRadius = 40 ) {
			const uint guColour = 0x28282828;
			// Straight paths get six vertices: a four-vertex quad plus copies of its first and
			// last vertex at each end of the strip.
			if ( m_eMotion == EEntityMotion.OneWay || m_eMotion == EEntityMotion.Linear || m_eMotion == EEntityMotion.Sine ) {
				m_iNumPathVerts = 6;
				m_PathVerts = new SVertex[6];
				SVector2D vAB = m_vB - m_vA;
				SVector2D vDir = vAB; float fLen = vDir.Normalize();
				float fWidth = 12;
				// vRight is perpendicular to the path and 12 long, so the groove is 24 wide.
				SVector2D vRight = new SVector2D ( vDir.fY * fWidth, -vDir.fX * fWidth );
				// Extends each end by 12 units in path parameter terms: for length 240, fExtraU is
				// 0.05, so the quad spans -0.05 to 1.05.
				float fExtraU = 12.0f * ( 1.0f / fLen );
				float fTileWidth = 32;
				// The tile repeat count is rounded: for length 240, (240 + 0.1) / 32 + 0.5 floors
				// to 8.
				float fU = (float)Math.Floor ( ( fLen + fExtraU + fExtraU ) / fTileWidth + 0.5f );
				float [] aafU = new float[] { -fExtraU, 1.0f + fExtraU };
				float [] aafTileable = new float[] { 0, fU };
				float fV0 = 16 / 128.0f;
				float fV1 = 112 / 128.0f;
				float fPathOfsX = vOfs.fX;
				float fPathOfsY = vOfs.fY;
				int iVert = 1;
				for ( int i = 0; i < 2; ++i ) {
					float fU0 = aafU [i];
					SVector2D vPos = m_vA.LerpUnclamped ( m_vB, fU0 );
					SVector2D v0 = vPos - vRight;
					SVector2D v1 = vPos + vRight;
					m_PathVerts[iVert].position.X = v0.fX + fPathOfsX;
					m_PathVerts[iVert].position.Y = v0.fY + fPathOfsY;
					m_PathVerts[iVert].position.Z = 0;
					m_PathVerts[iVert].tex.X = aafTileable[i];
					m_PathVerts[iVert].tex.Y = fV0;
					m_PathVerts[iVert].color = guColour;
					iVert++;
					m_PathVerts[iVert].position.X = v1.fX + fPathOfsX;
					m_PathVerts[iVert].position.Y = v1.fY + fPathOfsY;
					m_PathVerts[iVert].position.Z = 0;
					m_PathVerts[iVert].tex.X = aafTileable[i];
					m_PathVerts[iVert].tex.Y = fV1;
					m_PathVerts[iVert].color = guColour;
					iVert++;
				}
				// Copying the ends makes the first and last vertices duplicates of their
				// neighbours.
				m_PathVerts[0] = m_PathVerts[1];
				m_PathVerts[5] = m_PathVerts[4];
				// The cull box is the box around A and B padded by the extra radius plus the half
				// width.
				m_vPathMin.fX = CMath.Min ( m_vA.fX, m_vB.fX ) - ( fExtraCullRadius + fWidth );
				m_vPathMax.fX = CMath.Max ( m_vA.fX, m_vB.fX ) + ( fExtraCullRadius + fWidth );
				m_vPathMin.fY = CMath.Min ( m_vA.fY, m_vB.fY ) - ( fExtraCullRadius + fWidth );
				m_vPathMax.fY = CMath.Max ( m_vA.fY, m_vB.fY ) + ( fExtraCullRadius + fWidth );
			}
			if ( m_eMotion == EEntityMotion.Orbit ) {
				const int kiNumSegments = 48;
				// 49 rings of two vertices plus two end copies make 100 vertices.
				m_iNumPathVerts = ( kiNumSegments + 1 ) * 2 + 2;
				m_PathVerts = new SVertex[m_iNumPathVerts];
				float fRadius = m_fDistance;
				float fRadius0 = fRadius - 12.0f;
				float fRadius1 = fRadius + 12.0f;
				float fV0 = 16 / 128.0f;
				float fV1 = 112 / 128.0f;
				float fU = 0.5f;
				// About one texture repeat per 32 units of circumference, spread evenly over the
				// 48 segments.
				float fNumTiles = (float)Math.Floor ( CMath.Pi() * ( fRadius + fRadius ) / 32 + 0.5f );
				float fTileU = fNumTiles / kiNumSegments;
				int iVert = 1;
				for ( int i = 0; i <= kiNumSegments; ++i ) {
					float fT = (float)i / (float)kiNumSegments;
					// The last ring reuses angle 0 so the circle closes exactly.
					if ( i == kiNumSegments ) {
						fT = 0;
					}
					float fAngle = CMath.Pi() * 2 * fT;
					m_PathVerts[iVert].position.X = m_vB.fX + CMath.Sin ( fAngle ) * fRadius0;
					m_PathVerts[iVert].position.Y = m_vB.fY + CMath.Cos ( fAngle ) * fRadius0;
					m_PathVerts[iVert].position.Z = 0;
					m_PathVerts[iVert].tex.X = fU;
					m_PathVerts[iVert].tex.Y = fV0;
					m_PathVerts[iVert].color = guColour;
					iVert++;
					m_PathVerts[iVert].position.X = m_vB.fX + CMath.Sin ( fAngle ) * fRadius1;
					m_PathVerts[iVert].position.Y = m_vB.fY + CMath.Cos ( fAngle ) * fRadius1;
					m_PathVerts[iVert].position.Z = 0;
					m_PathVerts[iVert].tex.X = fU;
					m_PathVerts[iVert].tex.Y = fV1;
					m_PathVerts[iVert].color = guColour;
					iVert++;
					fU += fTileU;
				}
				m_PathVerts[0] = m_PathVerts[1];
				m_PathVerts[m_iNumPathVerts-1] = m_PathVerts[m_iNumPathVerts-2];
				m_vPathMin.fX = m_vB.fX - ( fRadius + fExtraCullRadius + 12 );
				m_vPathMax.fX = m_vB.fX + ( fRadius + fExtraCullRadius + 12 );
				m_vPathMin.fY = m_vB.fY - ( fRadius + fExtraCullRadius + 12 );
				m_vPathMax.fY = m_vB.fY + ( fRadius + fExtraCullRadius + 12 );
			}
		}

		public bool PathMeshVisible() {
			SVector2D vViewMin = CRender.GetTwoDeeMin();
			SVector2D vViewMax = CRender.GetTwoDeeMax();
			// Strict overlap of the cull box with the view rectangle; touching edges count as not
			// visible.
			return ( m_vPathMin.fX < vViewMax.fX && m_vPathMax.fX > vViewMin.fX && m_vPathMin.fY < vViewMax.fY && m_vPathMax.fY > vViewMin.fY );
		}

		public void RenderPathMesh() {
			if ( m_iNumPathVerts > 0 ) {
				CRenderBuffer sceneBuffer = m_Manager.GetSceneRenderBuffer ( 0 ); 
				int iRetVal = sceneBuffer.BeginBatch ( m_Manager.GetEntityMaterial ( EEntityTexture.PathGroove ),
				                                	   EPrimitiveType.TriStrip,
				                                	   EntityDepth.MovingPlatformPath,
				                                	   m_iNumPathVerts );
				// When BeginBatch returns -1 no vertices are written and EndBatch is not called.
				if ( iRetVal != -1 ) {
					for ( int i = 0; i < m_iNumPathVerts; ++i ) {
						sceneBuffer.SetVertex ( ref m_PathVerts[i] );
					}
					sceneBuffer.EndBatch();
				}
			}
		}
	}
}
