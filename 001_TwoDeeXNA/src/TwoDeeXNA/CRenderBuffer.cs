using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TwoDeeXNA
{
	/// <summary>
	/// The 2DEE render buffer is responsible for batching triangle geometry for optimal render pipeline performance.
	/// It is designed to render in 2 short phases: batch creation, and batch sorting/rendering.
	/// 
	/// Batch creation
	/// 
	/// Primitive/Pre-transformed type geometry will be moved into batches, and all Local->World space
	/// transformations of geometry will be done at this phase of the operation
	/// 
	/// IE: 	SetVertex Transformed(index, XForm, x, y, z, u, v, col);
	/// 	-> SetVertex (index, TransformX(x, y), TransfromY(x, y), z, u, v, col);
	/// 
	/// Batches are created by Material -> PrimitiveType -> Depth.
	/// 
	/// Batches will be rendered subject to Z ordering later in the pipeline.
	/// 
	/// Batch Sorting
	/// 
	/// 	Batches are binned into depth buckets, and each bucket is sorted at the end of the scene.
	/// 
	/// </summary>
	public class CRenderBuffer {


		/// <summary>
		/// Upper bound on points per DrawThickLine call. The static normal and distance work arrays
		/// are sized by it, and longer inputs are truncated to it.
		/// </summary>
		private const int kThickLineMaxPoint = 32;

		#region Public Methods



		/// <summary>
		/// Draws a single Sprite into the scene heirarchy
		/// </summary>
		public void DrawSprite(CXForm2D pXF, CSpriteDef pSpriteDef, uint uCol = 0xffffffff, float fZBias = 0.0f) {
			float fZ = pXF.m_fWorldZ;
			
			// Start batching the render batch
			int iNextVtx = BeginBatch(pSpriteDef.pMaterial, EPrimitiveType.QuadList, fZ + fZBias, 4);
			
			if (iNextVtx != -1) {
				// Set Vertex data
				for (int i = 0; i < 4; i++) {
					float x = pSpriteDef.afX[i];
					float y = pSpriteDef.afY[i];
					
					// Affine 2D transform as a row vector times the matrix: m20 and m21 hold the
					// translation. For example, with identity rotation and m20 = 10, the corner
					// (1, 0) lands at (11, 0).
					float wx = x * pXF.m_mtxWorld.m00 + y * pXF.m_mtxWorld.m10 + pXF.m_mtxWorld.m20;
					float wy = x * pXF.m_mtxWorld.m01 + y * pXF.m_mtxWorld.m11 + pXF.m_mtxWorld.m21;
					
					// V is flipped so that sprite definitions stored with V pointing up map onto
					// texture space with V pointing down.
					SetVertex(wx, wy, fZ, pSpriteDef.afU[i], 1.0f - pSpriteDef.afV[i], uCol);
				}
				
				// End Batching the render buffer
				EndBatch();
			}
		}

		/// <summary>
		/// Unit-square corners in the order 0 = top-left, 1 = top-right, 2 = bottom-left, 3 =
		/// bottom-right. This matches the quad index pattern built in CreateIndexData.
		/// </summary>
		private static float[] s_afCornerX = {0.0f, 1.0f, 0.0f, 1.0f};
		private static float[] s_afCornerY = {0.0f, 0.0f, 1.0f, 1.0f};
		private static int[] s_aiIdxX = {0, 1, 0, 1};
		private static int[] s_aiIdxY = {0, 0, 1, 1};
		/// <summary>
		/// Draws a sprite within a spritesheet, taking advantage of the UVWH baked into the CSpriteSheet class
		/// </summary>
		public void DrawSprite(CXForm2D xf, CSpriteSheet spriteSheet, int iSpriteIdx, uint uCol = 0xffffffff, float fZBias = 0.0f) {
			float z = xf.m_fWorldZ;
			
			// The transform's world Z plus fZBias is passed as the batch depth, matching the
			// vertices, which carry z.
			int iNextVtx = BeginBatch(spriteSheet.pMtl, EPrimitiveType.QuadList, z + fZBias, 4);
				
			// The sheet is read row-major. For example, with iXCount = 4, sprite 6 is column 2,
			// row 1. The row is computed with integer division before being stored as a float.
			float fCol = iSpriteIdx % spriteSheet.iXCount;
			float fRow = iSpriteIdx / spriteSheet.iXCount;
			
			if (iNextVtx != -1) {
				// Set Vertex data
				for (int i = 0; i < 4; i++) {
					float x = spriteSheet.afX[s_aiIdxX[i]];
					float y = spriteSheet.afY[s_aiIdxY[i]];
					
					float wx = x * xf.m_mtxWorld.m00 + y * xf.m_mtxWorld.m10 + xf.m_mtxWorld.m20;
					float wy = x * xf.m_mtxWorld.m01 + y * xf.m_mtxWorld.m11 + xf.m_mtxWorld.m21;
					
					// The UV cell is (column + corner) times the cell size. For example, with fUW
					// = 0.25, column 2 spans U 0.5 to 0.75.
					float u = (spriteSheet.fUW * (fCol + s_afCornerX[i]));
					float v = (spriteSheet.fVH * (fRow + s_afCornerY[i]));
					
					SetVertex(wx, wy, z, u, v, uCol);
				}
				
				// End Batching the render buffer
				EndBatch();
			}
		}

		public void DrawRect(CMaterial pMaterial, float fX, float fY, float fW, float fH, uint uCol = 0xffffffff, float fZBias = 0.0f) {
			int iNextVtx = BeginBatch(pMaterial, EPrimitiveType.QuadList, fZBias, 4);
			
			if (iNextVtx != -1) {
				for (int i = 0; i < 4; i++) {
					
					float x = fX + (fW * s_afCornerX[i]);
					float y = fY + (fH * s_afCornerY[i]);
							
					SetVertex(x, y, 0.0f, s_afCornerX[i], s_afCornerY[i], uCol);
				}
				
				// End Batching the render buffer
				EndBatch();
			}
		}

		public void DrawSpriteRect(CSpriteDef pSpriteDef, float fX, float fY, float fW, float fH, uint uCol = 0xffffffff, float fZBias = 0.0f) {
			float fZ = 0.0f;
			
			// Start batching the render batch
			int iNextVtx = BeginBatch(pSpriteDef.pMaterial, EPrimitiveType.QuadList, fZ + fZBias, 4);
			
			if (iNextVtx != -1) {
				// Set Vertex data
				for (int i = 0; i < 4; i++) {
					
					float x = fX + (fW * s_afCornerX[i]);
					float y = fY + (fH * s_afCornerY[i]);
							
					SetVertex(x, y, fZ, pSpriteDef.afU[i], 1.0f - pSpriteDef.afV[i], uCol);
				}
				
				// End Batching the render buffer
				EndBatch();
			}
		}

		public void DrawCircle(CXForm2D pXF, float fR, uint uCol = 0xffffffff, int iSegs = 12, float fZBias = 0.0f, bool bRadiusLine = false) {
		}

		public void DrawLine(SVector2D vA, SVector2D vB, uint uCol, float fZBias = 0.0f) {
			// Start batching the render batch
			float fZDepth = 0.0f;
			// Lines use the shared untextured material, so every DrawLine call at a similar depth
			// merges into one LineList batch.
			int iNextVtx = BeginBatch(m_UntexturedMaterial, EPrimitiveType.LineList, fZDepth + fZBias, 2);
			
			if (iNextVtx != -1) {
				// Set Vertex data
				
				SetVertex(vA.fX, vA.fY, fZDepth, 0.0f, 0.0f, uCol);
				SetVertex(vB.fX, vB.fY, fZDepth, 0.0f, 0.0f, uCol);
				
				// End Batching the render buffer
				EndBatch();
			}
		}

		/// <summary>
		/// Four separate lines trace the edges in the order A-B, B-D, D-C, C-A. Each call opens its
		/// own BeginBatch, and consecutive calls merge in BeginBatch.
		/// </summary>
		public void DrawAABB(SVector2D vMin, SVector2D vMax, uint uCol = 0xffffffff, float fZBias = 0.0f) {
			SVector2D vA = new SVector2D(vMin.fX, vMin.fY);
			SVector2D vB = new SVector2D(vMax.fX, vMin.fY);
			SVector2D vC = new SVector2D(vMin.fX, vMax.fY);
			SVector2D vD = new SVector2D(vMax.fX, vMax.fY);
			
			DrawLine(vA, vB, uCol, fZBias);
			DrawLine(vB, vD, uCol, fZBias);
			DrawLine(vD, vC, uCol, fZBias);
			DrawLine(vC, vA, uCol, fZBias);
		}

		private static SVector2D[] s_avThickLineNormals = new SVector2D[kThickLineMaxPoint];
		private static float[] s_afThickLineDistances = new float[kThickLineMaxPoint];
		public void DrawThickLine(CMaterial pMtl, SVector2D[] pvPoints, int iNumPoints, float fThickness, float fDepth, uint uCol, float fU0, float fU1, float fV0, float fV1) {
			
			if (iNumPoints > kThickLineMaxPoint) {
				iNumPoints = kThickLineMaxPoint; // constrain number of points to the size of the static work arrays
			}

			// Calculate point distances
			float fTotalDistance = 0.0001f;
			s_afThickLineDistances[0] = fTotalDistance;

			int i;
			for (i = 0; i < iNumPoints - 1; i++) {
				SVector2D vA = pvPoints[i];
				SVector2D vB = pvPoints[i + 1];

				// Add up the total line length for normalized UV
				SVector2D vDiff = vB - vA;
				fTotalDistance += vDiff.Magnitude();
				s_afThickLineDistances[i + 1] = fTotalDistance;
			}

			// Pull out normals for all points
			float fHalfThickness = fThickness * 0.5f;

			for (i = 0; i < iNumPoints; i++) {
				// End points clamp to themselves, so the first and last tangents are one-sided
				// differences. Interior points use the central difference of their neighbours.
				SVector2D vPrev = pvPoints[(i > 0) ? i - 1 : 0];
				SVector2D vNext = pvPoints[(i < iNumPoints - 1) ? (i + 1) : (i)];
				
				// Calculate tangent	
				SVector2D vTangent = vNext - vPrev;
				vTangent.Normalize();

				// The tangent is rotated 90 degrees and scaled by half the thickness. The strip is
				// therefore fThickness wide, centred on the path.
				s_avThickLineNormals[i].fX = vTangent.fY * fHalfThickness;
				s_avThickLineNormals[i].fY = -vTangent.fX * fHalfThickness;
			}

			// Thick line only supports line strip at the moment
			int iNextVtx = BeginBatch(pMtl, EPrimitiveType.TriStrip, fDepth, iNumPoints * 2 + 2);
			if (iNextVtx != -1) {
				// tris 'degenerated' via inserting 2 identical verts -
				// NOTE: I don't know if this will work in all cases, but it seems to
				SetVertex(0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0); // degen
				SetVertex(0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0); // degen

				int iFirstVtx = iNextVtx;
				for (i = 0; i < iNumPoints; i++) {
					
					// V runs from fV0 to fV1 in proportion to the arc length travelled. For
					// example, halfway along the path gives the midpoint of the V range.
					float v = CMath.Lerp(fV0, fV1, s_afThickLineDistances[i] / fTotalDistance);
					
					SVector2D vPoint = pvPoints[i];

					// Note: These points are intended to be offset in the direction of the normal
					SetVertex(vPoint.fX - s_avThickLineNormals[i].fX, vPoint.fY - s_avThickLineNormals[i].fY, 0.0f, fU0, v, uCol);
					SetVertex(vPoint.fX + s_avThickLineNormals[i].fX, vPoint.fY + s_avThickLineNormals[i].fY, 0.0f, fU1, v, uCol);
				}

				// The first real vertex sits at iFirstVtx + 2, because iFirstVtx and iFirstVtx + 1
				// hold the degenerate placeholders: the previous vertex, then the first real one.
				SVertex firstVertex = GetVertexAtIndex(iFirstVtx + 2);
				SVertex prevVertex = (iFirstVtx > 0) ? GetVertexAtIndex(iFirstVtx - 1) : firstVertex;
				SetVertexAtIndex(iFirstVtx, prevVertex.position.X, prevVertex.position.Y, prevVertex.position.Z,
				                 prevVertex.tex.X, prevVertex.tex.Y, prevVertex.color);
				SetVertexAtIndex(iFirstVtx + 1, firstVertex.position.X, firstVertex.position.Y, firstVertex.position.Z,
				                 firstVertex.tex.X, firstVertex.tex.Y, firstVertex.color);

				EndBatch();
			}
		}
		#endregion
		#region Constructors

		public CRenderBuffer(int iMaxVerts, int iMaxBatches, float fZMin, float fZMax, int iNumBuckets) {
			GraphicsDevice device = CRender.GetDevice();
			
			m_iMaxVerts = iMaxVerts;
			m_iMaxBatches = iMaxBatches;

			m_fZMin = fZMin;
			m_fZMax = fZMax;
			m_iNumBuckets = iNumBuckets;
			
			m_iCurrentVtx = 0;
			m_iNumVerts = 0;
			m_iNextBatch = 0;
			m_fBatchZBias = 0;
			
			m_pCurrentBatch = null;
			// Buckets are counted down from ZMax. The deepest Z goes into bucket 0 and is drawn
			// first, giving back-to-front order.
			m_fBucketStart = fZMax;
			
			// The number of buckets per unit of depth. For example, with Z from 0 to 100 and 10
			// buckets, the scale is 0.1, so each bucket covers 10 units.
			m_fBucketScale = 1.0f / ((fZMax - fZMin) / iNumBuckets);
			
			m_iDoubleBuffer = 0;
			
			m_bPreserveBatchOrder = false;

			m_pVertices = new SVertex[iMaxVerts];

			m_apVertexBuffers = new DynamicVertexBuffer[2];
			for (int i = 0; i < 2; ++i) {
				m_apVertexBuffers[i] = new DynamicVertexBuffer(device, typeof(SVertex), 
						iMaxVerts, BufferUsage.WriteOnly);
			}

			// The index buffer holds 6 indices per quad, sized for iMaxVerts / 4 quads with a
			// factor of 2. Sixteen-bit indices limit addressable vertices to 65535.
			m_pQuadIndexBuffer = new DynamicIndexBuffer(device, IndexElementSize.SixteenBits, (iMaxVerts / 4) * 6 * 2, BufferUsage.None);
			// The contents of a dynamic index buffer can be lost on device reset, so the static
			// quad pattern is rebuilt when that happens.
			device.DeviceReset += delegate {
				CreateIndexData();

			};
			CreateIndexData();

			// Batches are preallocated and reused every frame. BeginScene just rewinds
			// m_iNextBatch, so no per-frame allocation takes place.
			m_pBatchPool = new SRenderBufferBatch[iMaxBatches];
			m_pOptiBatchPool = new SRenderBufferBatch[iMaxBatches];
			
			for (int i = 0; i < iMaxBatches; i++) {
				m_pBatchPool[i] = new SRenderBufferBatch();
				m_pOptiBatchPool[i] = new SRenderBufferBatch();
			}

			m_apSceneBuckets = new SRenderBufferBatch[iNumBuckets][];
			m_aiSceneBucketBatchCount = new int[iNumBuckets];
			
			m_apOptiSceneBuckets = new SRenderBufferBatch[iNumBuckets][];
			m_aiOptiSceneBucketBatchCount = new int[iNumBuckets];
			
			for (int i = 0; i < iNumBuckets; i++) {
				m_apSceneBuckets[i] = new SRenderBufferBatch[m_iMaxBatches];
				m_aiSceneBucketBatchCount[i] = 0;
				m_apOptiSceneBuckets[i] = new SRenderBufferBatch[m_iMaxBatches];
				m_aiOptiSceneBucketBatchCount[i] = 0;
			}

			m_UntexturedMaterial = new CMaterial();
			m_UntexturedMaterial.m_Texture = CRender.GetDefaultTexture();
			m_UntexturedMaterial.m_eBlendMode = EBlendMode.Standard;

			m_batchComparer = new CBatchComparer();
		}

		~CRenderBuffer() {
		}


		private void CreateIndexData() {
			int iQuads = m_iMaxVerts / 4;
			ushort[] aIndices = new ushort[iQuads * 6 * 2];
			int idx = 0;
			
			// Clockwise quad vertex ordering
			// 0-1 3
			// 2 3-1
			for (int i = 0; i < iQuads; ++i) {
				// Two triangles per quad: (0,1,2) and (2,1,3), which matches the corner layout of
				// s_afCornerX and s_afCornerY.
				aIndices[idx++] = (ushort)(i * 4 + 0);	
				aIndices[idx++] = (ushort)(i * 4 + 1);	
				aIndices[idx++] = (ushort)(i * 4 + 2);

				aIndices[idx++] = (ushort)(i * 4 + 2);	
				aIndices[idx++] = (ushort)(i * 4 + 1);
				aIndices[idx++] = (ushort)(i * 4 + 3);	
				
			}
			
			m_pQuadIndexBuffer.SetData<ushort>(aIndices);
		}
		
		#endregion
		#region Public Methods

		public void BeginScene() {
			m_iCurrentVtx = 0;
			m_iNextBatch = 0;
			m_fBatchZBias = 0.0f;
			
			for (int i = 0; i < m_iNumBuckets; i++) {
				m_aiSceneBucketBatchCount[i] = 0;
			}
			
			m_iCurrentVtx = 0;
		}

		public void EndScene(){
			
			for (int iB = 0; iB < m_iNumBuckets; iB++) {
				var iNumBatches = m_aiSceneBucketBatchCount[iB];
				
				// bucket sort each bucket at the end of the frame
				if (iNumBatches > 1) {
					// Sorting only the used range keeps stale entries from earlier frames out of
					// the sort.
					Array.Sort(m_apSceneBuckets[iB], 0, iNumBatches, m_batchComparer);
				}
			}
			
			// Freezes the vertex count for Render, since m_iCurrentVtx includes any alignment
			// padding.
			m_iNumVerts = m_iCurrentVtx;
			
			OptimizeBatches();
		}

		public void Render() {
			var apBuckets = m_apOptiSceneBuckets;
			
			GraphicsDevice device = CRender.GetDevice();
			
			device.RasterizerState = RasterizerState.CullNone;
			
			if (m_iNumVerts > 0) {
				// Stride 24 must match the size of SVertex: a Vector3 position, a Vector2 tex and
				// a uint color. Discard lets the driver hand over fresh memory rather than stall.
				m_apVertexBuffers[m_iDoubleBuffer].SetData(0, m_pVertices, 0, m_iNumVerts, 24, SetDataOptions.Discard);
			}

			device.SetVertexBuffer(m_apVertexBuffers[m_iDoubleBuffer]);
			device.Indices = m_pQuadIndexBuffer;

			// iterate through the buckets, and draw out all the batches
			// each bucket has already been sorted in EndScene
			for (int iB = 0; iB < m_iNumBuckets; ++iB) {
				var iNumBatches = m_aiOptiSceneBucketBatchCount[iB];
				
				for (int iBatch = 0; iBatch < iNumBatches; iBatch++) {
					var pBatch = apBuckets[iB][iBatch];
					
					// Set Material
					if (pBatch.m_pMaterial != null) {
						pBatch.m_pMaterial.Set(0);
					} else {
						m_UntexturedMaterial.Set(0);
					}

					CRender.s_Effect.CurrentTechnique.Passes[0].Apply();
					
					// render prims
					switch (pBatch.m_ePrimitiveType) {
					case EPrimitiveType.QuadList:
						// Quad batches start on a multiple of 4 because of the alignment in
						// BeginBatch. The first vertex divided by 4, times 6, is therefore the
						// matching index offset. For example, first vertex 8 gives start index 12.
						int iStartIndex = (pBatch.m_iFirstVert >> 2) * 6;
						// There are two triangles per 4 vertices, so the primitive count is the
						// vertex count divided by 2.
						int iPrimCount = pBatch.m_iNumVerts / 2;
						
						int iMinVertIndex = pBatch.m_iFirstVert;
						int iNumVertices = pBatch.m_iNumVerts;

						device.DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, 0, iMinVertIndex, iNumVertices, iStartIndex, iPrimCount);
					break;
					case EPrimitiveType.TriStrip:
						// A strip of n vertices forms n - 2 triangles.
						device.DrawPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleStrip, pBatch.m_iFirstVert, pBatch.m_iNumVerts - 2);
					break;
					case EPrimitiveType.LineList:
						device.DrawPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.LineList, pBatch.m_iFirstVert, pBatch.m_iNumVerts / 2);
					break;
					}
				}
				
				// The counts are cleared after drawing, so calling Render again without EndScene
				// draws nothing.
				m_aiOptiSceneBucketBatchCount[iB] = 0;
			}
			
			
			device.SetVertexBuffer(null);
			device.Indices = null;
		}
		#endregion
		#region Protected Methods

	
		public void SetVertex(float fX, float fY, float fZ, float fU, float fV, uint uCol) {
			m_pVertices[m_iCurrentVtx].position = new Vector3(fX, fY, fZ);
			m_pVertices[m_iCurrentVtx].tex = new Vector2(fU, fV);
			m_pVertices[m_iCurrentVtx].color = uCol;
			m_iCurrentVtx++;
		}
		
		public void SetVertex(ref SVertex vert) {
			m_pVertices[m_iCurrentVtx++] = vert;
		}

		
		public void SetVertexAtIndex(int index, float fX, float fY, float fZ, float fU, float fV, uint uCol) {
			if (index < m_iMaxVerts) {
				m_pVertices[index].position = new Vector3(fX, fY, fZ);
				m_pVertices[index].tex = new Vector2(fU, fV);
				m_pVertices[index].color = uCol;
			}
		}
		
		public void SetVertexTransformed(ref SMatrix2D mtx, float fX, float fY, float fZ, float fU, float fV, uint uCol) {
			m_pVertices[m_iCurrentVtx].position = new Vector3(
			                                                  (mtx.m00 * fX) + (mtx.m10 * fY) + (mtx.m20),
			                                                  (mtx.m01 * fX) + (mtx.m11 * fY) + (mtx.m21),
			                                                  fZ
			                                                  );
			m_pVertices[m_iCurrentVtx].tex = new Vector2(fU, fV);
			m_pVertices[m_iCurrentVtx].color = uCol;
			m_iCurrentVtx++;
		}

		
		public void SetVertexTransformedAtIndex(int index, ref SMatrix2D mtx, float fX, float fY, float fZ, float fU, float fV, uint uCol) {
			if (index < m_iMaxVerts) {
				m_pVertices[index].position = new Vector3(
				                                          (mtx.m00 * fX) + (mtx.m10 * fY) + (mtx.m20),
				                                          (mtx.m01 * fX) + (mtx.m11 * fY) + (mtx.m21),
				                                          fZ
				                                          );
				m_pVertices[index].color = uCol;
				m_pVertices[index].tex = new Vector2(fU, fV);
			}
		}
		
		public SVertex GetVertexAtIndex(int index) {
			return m_pVertices[index];
		}
		
		/// <summary>
		/// Begins processing a prim batch which will later be binned by depth, and sorted by batch type for optimal rendering speed
		/// </summary>
		/// <param name="pMtl">
		/// A <see cref="CMaterial"/>
		/// </param>
		/// <param name="ePrimType">
		/// A <see cref="EPrimitiveType"/>
		/// </param>
		/// <param name="fDepth">
		/// A <see cref="System.Single"/>
		/// </param>
		/// <param name="iNumVerts">
		/// The Maximum amount of verts the user expects to push through before calling EndBatch. Should be acquired by samples 
		/// taken at runtime as this rendering engine is vertex buffered, and therefore allows very large vert batches
		/// </param>
		/// <returns>
		/// A <see cref="System.Int32"/>
		/// </returns>
		/// <exception cref="System.Exception">
		/// </exception>
		public int BeginBatch(CMaterial pMtl, EPrimitiveType ePrimType, float fDepth, int iNumVerts) {
			if (m_pCurrentBatch != null) {
				throw(new Exception("Already in a batch!"));
			}
			
			// Quad Index Batches require a multiple of 4 in each vstart value to properly index the data
			if (ePrimType == EPrimitiveType.QuadList && ((m_iCurrentVtx & 3) > 0)) {
				int iAdd = 4 - (m_iCurrentVtx & 3);
				m_iCurrentVtx += iAdd;
			}
			
			// The comparison is strict, so a batch that would exactly fill the buffer is refused
			// too. On overflow it returns -1 and no batch is opened, so callers must skip
			// EndBatch.
			if (m_iCurrentVtx + iNumVerts < m_iMaxVerts) {
				bool bNewBatch = true;
				
				// Automatically batch into the last bucket if the material is the same,
				// the prim type is the same, and the depth is within identity, to prevent
				// batch overflow and improve performance
				if (m_iNextBatch > 0) {
					var pLastBatch = m_pBatchPool[m_iNextBatch - 1];
					if ((pLastBatch.m_pMaterial == pMtl) && (pLastBatch.m_ePrimitiveType == ePrimType)
					    && ((pLastBatch.m_fDepth > (fDepth - 0.1f)) && (pLastBatch.m_fDepth < (fDepth + 0.1f)))) {
						bNewBatch = false;
					}
				}
				if (bNewBatch) {
					if (m_bPreserveBatchOrder) {
						// Each new batch is pushed slightly nearer than the last, so later calls
						// sort on top when order preservation is on.
						m_fBatchZBias -= 0.001f;
					}
					fDepth += m_fBatchZBias;
					m_pCurrentBatch = m_pBatchPool[m_iNextBatch];
					m_pCurrentBatch.m_pMaterial = pMtl;
					m_pCurrentBatch.m_iFirstVert = m_iCurrentVtx;
					m_pCurrentBatch.m_iNumVerts = 0;
					m_pCurrentBatch.m_ePrimitiveType = ePrimType;
					m_pCurrentBatch.m_fDepth = fDepth;
					
					CRender.IncCounter(ERenderCount.Batches, 1);
				} else {
					// Reopens the previous batch. EndBatch increments m_iNextBatch again, and its
					// nonzero m_iNumVerts stops it being added to a bucket twice.
					m_iNextBatch--;
					m_pCurrentBatch = m_pBatchPool[m_iNextBatch];
				}
			} else {
				return -1;
			}
			
			return m_iCurrentVtx;
		}
		
		/// <summary>
		/// Completes batch creation for a given material/prim list and mass sorts it to ZMin -> ZMax at the access point of IRender
		/// </summary>
		public void EndBatch() {
			if (m_pCurrentBatch == null) {
				throw(new Exception("Not in a batch!"));
			}
			
			// Measured from the batch's first vertex, so for a reopened batch this is the merged
			// total, not only the new vertices.
			int iNumVerts = m_iCurrentVtx - m_pCurrentBatch.m_iFirstVert;
			// Empty batches are dropped. Running out of pool slots also drops the batch, but its
			// vertices stay written.
			if ((m_pCurrentBatch.m_iNumVerts + iNumVerts) <= 0 || (m_iNextBatch >= (m_iMaxBatches - 1))) {
				m_pCurrentBatch = null;
				return;
			}

			CRender.IncCounter(ERenderCount.Verts, iNumVerts - m_pCurrentBatch.m_iNumVerts);
			bool firstBatch = m_pCurrentBatch.m_iNumVerts == 0;

			m_pCurrentBatch.m_iNumVerts = iNumVerts;
			
			// Bucket sort into scene bucket
			int iBucket = (int)((m_fBucketStart - m_pCurrentBatch.m_fDepth) * m_fBucketScale);
			if (iBucket < 0) {
				iBucket = 0;
			}
			
			if (iBucket >= m_iNumBuckets) {
				iBucket = m_iNumBuckets - 1;
			}

			if (firstBatch) {
				m_apSceneBuckets[iBucket][m_aiSceneBucketBatchCount[iBucket]++] = m_pCurrentBatch;
			}			

			// end this batch
			m_iNextBatch++;
			m_pCurrentBatch = null;
		}
		
		protected void OptimizeBatches() {
			for (int i = 0; i < m_iNumBuckets; i++) {
				m_aiOptiSceneBucketBatchCount[i] = m_aiSceneBucketBatchCount[i];
				// The arrays are shared by reference rather than copied, so the optimised view is
				// the sorted scene buckets themselves.
				m_apOptiSceneBuckets[i] = m_apSceneBuckets[i];
			}
		}
		
		public CMaterial GetUntexturedMaterial() {
			return m_UntexturedMaterial;
		}

		public void SetPreserveBatchOrder(bool bEnable) {
			m_bPreserveBatchOrder = bEnable;
		}

		public void SetMask(CMaterial pMaterial, float fX0 = 0, float fY0 = 0, float fW = 0, float fH = 0) {
			
		}
		#endregion
		#region Protected Members
		

		protected float m_fZMin;
		protected float m_fZMax;
		protected int m_iNumBuckets;
		
		protected int m_iMaxVerts;
		protected int m_iMaxBatches;
		
		protected SVertex[] m_pVertices;
		private const int MAX_MASKS = 16;
		protected DynamicIndexBuffer m_pQuadIndexBuffer;

		protected int m_iCurrentVtx;
		protected int m_iNumVerts;
		
		protected SRenderBufferBatch[][] m_apSceneBuckets;
		protected int[] m_aiSceneBucketBatchCount;
		
		protected SRenderBufferBatch[] m_pBatchPool;
		protected SRenderBufferBatch m_pCurrentBatch;
		
		protected SRenderBufferBatch[] m_pOptiBatchPool;
		protected SRenderBufferBatch[][] m_apOptiSceneBuckets;
		protected int[] m_aiOptiSceneBucketBatchCount;
		
		protected int m_iDoubleBuffer;
		
		protected DynamicVertexBuffer[] m_apVertexBuffers;	
		protected int m_iNextBatch;
		
		protected float m_fBatchZBias;
		
		protected float m_fBucketStart;
		protected float m_fBucketScale;
		
		protected CMaterial m_UntexturedMaterial;
		
		protected bool m_bPreserveBatchOrder;

		protected CBatchComparer m_batchComparer;
		
		const float DEBUG_LINE_ZBIAS = -10.0f;

		private static RasterizerState s_WireFrame = new RasterizerState() { FillMode = FillMode.WireFrame, CullMode = CullMode.None };
		
		#endregion
	}
}
