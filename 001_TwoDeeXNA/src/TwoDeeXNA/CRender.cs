/*
 * Acts as the static hub of rendering: it holds the GraphicsDevice, one BasicEffect, the current
 * camera, a shared 2D render buffer and per-frame counters. Initialize must come first; it builds
 * the material tables, effect, default texture, buffer and camera that the rest reads. Each frame
 * runs BeginFrame, queued 2D drawing, then EndFrame, which ends the buffer's scene, renders it and
 * rolls the counters. The camera setters turn a virtual height, zoom, target and up vector into
 * view and projection matrices. They pass these to the camera and the effect and record either the
 * fixed screen extents or the world rectangle visible around the target.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace TwoDeeXNA
{
    public class CRender
    {
        /// <summary>
        /// Indexed by ERenderCount; sized by ERenderCount.Count, as are the loops in Initialize
        /// and ResetCounters.
        /// </summary>
        private static int[] s_aRenderCounters = new int[(int)ERenderCount.Count];
        /// <summary>
        /// Holds the totals of the last finished back-buffer frame. GetCounterValue reads from here
        /// while s_aRenderCounters fills with the current frame.
        /// </summary>
        private static int[] s_aPrevRenderCounters = new int[(int)ERenderCount.Count];
       
        private static GraphicsDevice				s_GraphicsDevice;
	 
	    private static CCamera			            s_CurrentCamera;
	    private static bool				            s_bRenderToTexture;
        private static CXForm2D                     s_2DXForm;
        /// <summary>
        /// The single instance that Set2DXForm fills via CopyFrom. Get2DXForm returns this object,
        /// or null, and never the caller's object.
        /// </summary>
        private static CXForm2D                     s_2DXFormData;
        private static CRenderBuffer                s_2DRenderBuffer;

	    private static float			            s_fVirtualWidth;
	    private static float			            s_fVirtualHeight;
	    private static SVector      		        s_v2DScreenCentre;
	    private static SVector      		        s_v2DScreenBotRight;
	    private static SVector  			        s_v2DScreenTopLeft;

        private static CMatrix						s_mOfs = new CMatrix(false);
        private static CMatrix                      s_mLookAt = new CMatrix(false);
        private static CMatrix					    s_mProj = new CMatrix(false);
        private static CMatrix                      s_mProjRaw = new CMatrix(false);
        public static BasicEffect			        s_Effect;

        private static int                          s_iScreenHeight;
        private static int                          s_iScreenWidth;

        private static SVector2D                    s_vTwoDeeMin;
        private static SVector2D                    s_vTwoDeeMax;
        private static float                        s_fTwoDeeCamDist;
        private static SVector2D                    s_vTwoDeeCtr;
        private static SVector2D                    s_vTwoDeeUp;
        private static SVector2D                    s_vTwoDeeRight;

        private static CTexture                     s_DefaultTexture;

	    public static CRenderBuffer Get2DRenderBuffer()
	    {
		    return s_2DRenderBuffer;
	    }

        public static CXForm2D Get2DXForm()
        {
            return s_2DXForm;
        }

	    public static CCamera			GetCamera()
	    {
		    return s_CurrentCamera;
	    }
	
	    public static GraphicsDevice		GetDevice()
	    {
		    return s_GraphicsDevice;
	    }

        /// <summary>
        /// Material tables are built before anything else, so Set calls made from this point on can
        /// index them. Counters start at zero, and the render buffer and camera are created once
        /// here.
        /// </summary>
        public static bool Initialize(GraphicsDevice graphics)
        {
            CMaterial.InitSamplerStates();

            s_GraphicsDevice = graphics;

            s_Effect = new BasicEffect(graphics);
            s_Effect.VertexColorEnabled = true;

            Viewport v = s_GraphicsDevice.Viewport;
            s_iScreenWidth = v.Width;
            s_iScreenHeight = s_GraphicsDevice.Viewport.Height;

            for (int i = 0; i < (int)ERenderCount.Count; i++)
            {
                s_aRenderCounters[i] = s_aPrevRenderCounters[i] = 0;
            }

            s_DefaultTexture = CTexture.CreateDefaultTexture(EAssetGroup.Permanent);

            s_2DRenderBuffer = new CRenderBuffer(5000, 1000, 0, 10000, 1);
            s_2DRenderBuffer.SetPreserveBatchOrder(true);

            s_CurrentCamera = new CCamera();

            s_2DXForm = null;
            s_2DXFormData = new CXForm2D();

            return true;
        }

        public static void Shutdown()
        {
        }

        public static bool Update()
        {
            return true;
        }

        /// <summary>
        /// Does nothing if called before Initialize.
        /// </summary>
        public static void Clear(Color color)
        {
            if (s_GraphicsDevice != null)
            {
                s_GraphicsDevice.Clear(color);
            }
        }

        /// <summary>
        /// bRenderToTexture is stored so that EndFrame can tell an off-screen pass from the main
        /// frame.
        /// </summary>
        public static void BeginFrame(bool bRenderToTexture = false)
        {
            s_bRenderToTexture = bRenderToTexture;
            s_2DRenderBuffer.BeginScene();
        }

        public static void EndFrame()
        {
            s_2DRenderBuffer.EndScene();
            s_2DRenderBuffer.Render();

            // Only a frame drawn to the back buffer rolls the counters. An off-screen pass adds to
            // the same totals, so they show up in the next main frame's figures.
            if (s_bRenderToTexture == false)
            {
                ResetCounters();
            }

            s_bRenderToTexture = false;
        }

        public static bool RenderingToTexture()
        {
            return s_bRenderToTexture;
        }

        /// <summary>
        /// Builds the camera so that fVirtualHeightLandscape world units span the viewport height.
        /// fVirtualHeightPortrait is accepted but not read here.
        /// </summary>
        protected static void SetCameraInternal(bool bTopLeftOrigin, float fFoV, ref SVector2D vUp, ref SVector2D vTarget, float fZoom, float fVirtualHeightLandscape, float fVirtualHeightPortrait, bool bUpdate2DExtents)
        {
            Viewport v = s_GraphicsDevice.Viewport;
            int iWidth = s_iScreenWidth = v.Width;
            int iHeight = s_iScreenHeight = s_GraphicsDevice.Viewport.Height;
            float fWidth = (float)iWidth;
            float fHeight = (float)iHeight;

            // This is height over width, not the usual width over height. A 1280×720 viewport
            // gives 0.5625.
            float fAspectRatio =  fHeight / fWidth;

            float fMinDim = fVirtualHeightLandscape;
            // fScale is the virtual width. For example, 720 / 0.5625 = 1280, so the virtual area
            // keeps the screen's proportions.
            float fScale = fMinDim / fAspectRatio;

            s_mProjRaw.SetPerspectiveMatrixRH(fFoV, fAspectRatio, 1f, 15000f, false);

            s_mOfs.SetIdentity();
	        // In clip space one pixel is 2/width wide, so these offsets shift the image half a
	        // pixel left and half a pixel up.
	        s_mOfs.SetTranslation( new SVector( -1 / fWidth, 1 / fHeight, 0, 0 ) );

            s_mProj.MultiplyFrom(ref s_mProjRaw, ref s_mOfs);

            float fX = fMinDim * 0.5f;
            float fY = fX / fAspectRatio;

            // Sets the distance so that fMinDim × fZoom fits the vertical field of view. With a
            // field of view of π/2, tan(π/4) = 1, so 720 at zoom 1 gives a distance of 360.
            float fCamDist = fMinDim * fZoom * 0.5f / CMath.Tan(fFoV * 0.5f);

            SVector vEye;
            SVector vTarget3;

            // In top-left mode the target ignores vTarget and sits at the centre of the virtual
            // area. fY = 360 / 0.5625 = 640, so a 1280×720 area is aimed at (640, 360).
            // Set2DCamera pairs this with an up vector of (0, -1), so Y grows downward from (0,
            // 0).
            if (bTopLeftOrigin == true)
            {
                vTarget3 = new SVector(fY, fMinDim * 0.5f, 0, 0);
                vEye = new SVector(fY, fMinDim * 0.5f, -fCamDist, 0);
            }
            else
            {
                vTarget3 = new SVector(vTarget.fX, vTarget.fY, 0, 0);
                vEye = new SVector(vTarget.fX, vTarget.fY, -fCamDist, 0);
            }

	        SVector vUp3 = new SVector(vUp.fX, vUp.fY, 0, 0);
	
            s_mLookAt.SetLookAtMatrixRH( vEye, vTarget3, vUp3 );

            s_CurrentCamera.SetMatrices(ref s_mLookAt, ref s_mProj, fFoV, fAspectRatio, false);

            s_Effect.View = s_CurrentCamera.GetViewMatrixXNA();
            s_Effect.Projection = s_CurrentCamera.GetProjMatrixXNA();
            s_Effect.World = Matrix.Identity;

            s_fVirtualWidth = fScale;
	        s_fVirtualHeight = fMinDim;

            // True only in Set2DCamera, where the fixed screen rectangle (0, 0) to (width, height)
            // is stored. Otherwise the world rectangle around vTarget is stored.
            if (bUpdate2DExtents == true)
            {
	            s_v2DScreenCentre.fX = fScale * 0.5f;
	            s_v2DScreenCentre.fY = fMinDim * 0.5f;
	            s_v2DScreenBotRight.fX = fScale;
	            s_v2DScreenBotRight.fY = fMinDim;
	            s_v2DScreenTopLeft.fX = 0;
	            s_v2DScreenTopLeft.fY = 0;
	        }
            else
            {
                // Builds an axis-aligned box that does not take vUp into account. At zoom 2 on a
                // 1280×720 area, it spans target ± (1280, 720).
                s_vTwoDeeMin = s_vTwoDeeMax = vTarget;

                s_vTwoDeeMin.fX -= fScale * fZoom * 0.5f;
                s_vTwoDeeMax.fX += fScale * fZoom * 0.5f;
                s_vTwoDeeMin.fY -= fMinDim * fZoom * 0.5f;
                s_vTwoDeeMax.fY += fMinDim * fZoom * 0.5f;

                s_fTwoDeeCamDist = fCamDist;
                s_vTwoDeeCtr = vTarget;
                s_vTwoDeeUp = vUp * (fMinDim * fZoom * 0.5f);

                // Rotates vUp by a quarter turn, so (0, -1) gives (1, 0). Both the up and right
                // vectors are scaled to half-extents.
                SVector2D vRight = new SVector2D(-vUp.fY, vUp.fX);
                s_vTwoDeeRight = vRight * (fScale * fZoom * 0.5f);
            }
        }

        public static void Set2DCamera(float fVirtualHeightLandscape = 720.0f, float fVirtualHeightPortrait = 800.0f)
        {
            SVector2D vUp = new SVector2D(0, -1);
            SVector2D vTarget = new SVector2D(0, 0);

            SetCameraInternal(true, CMath.HALF_PI, ref vUp, ref vTarget, 1.0f, fVirtualHeightLandscape, fVirtualHeightPortrait, true);
        }

        public static void SetTwoDeeCamera(SVector2D vTarget, SVector2D vUp, float fZoom, float fVirtualHeightLandscape = 720.0f, float fVirtualHeightPortrait = 800.0f)
        {
            SetCameraInternal(false, CMath.HALF_PI, ref vUp, ref vTarget, fZoom, fVirtualHeightLandscape, fVirtualHeightPortrait, false);
        }

        public static void Set2DXForm(CXForm2D pXForm)
        {
            if (pXForm != null)
            {
                s_2DXFormData.CopyFrom(pXForm);
                s_2DXForm = s_2DXFormData;
            }
            else
            {
                s_2DXForm = null;
            }
        }

        /// <summary>
        /// eCount is used directly as an array index, so it must be below ERenderCount.Count.
        /// </summary>
        public static void IncCounter(ERenderCount eCount, int iValue)
        {
            s_aRenderCounters[(int)eCount] += iValue;
        }

        public static void ResetCounters()
        {
            for (int i = 0; i < (int)ERenderCount.Count; i++)
            {
                s_aPrevRenderCounters[i] = s_aRenderCounters[i];
                s_aRenderCounters[i] = 0;
            }
        }

        public static int GetCounterValue(ERenderCount eCount)
        {
            return s_aPrevRenderCounters[(int)eCount];
        }

        public static CTexture GetDefaultTexture()
        {
            return s_DefaultTexture;
        }

        public static float Get2DLeftX()
        {
            return s_v2DScreenTopLeft.fX;
        }

        public static float Get2DRightX()
        {
            return s_v2DScreenBotRight.fX;
        }

        public static float Get2DCentreX()
        {
            return s_v2DScreenCentre.fX;
        }

        public static float Get2DTopY()
        {
            return s_v2DScreenTopLeft.fY;
        }

        public static float Get2DBottomY()
        {
            return s_v2DScreenBotRight.fY;
        }

        public static float Get2DMiddleY()
        {
            return s_v2DScreenCentre.fY;
        }

        public static SVector2D GetTwoDeeMin()
        {
            return s_vTwoDeeMin;
        }
        public static SVector2D GetTwoDeeMax()
        {
            return s_vTwoDeeMax;
        }
        public static float GetTwoDeeCamDist()
        {
            return s_fTwoDeeCamDist;
        }
        public static SVector2D GetTwoDeeCamCtr()
        {
            return s_vTwoDeeCtr;
        }
        public static SVector2D GetTwoDeeCamUp()
        {
            return s_vTwoDeeUp;
        }
        public static SVector2D GetTwoDeeCamRight()
        {
            return s_vTwoDeeRight;
        }

        public static int GetScreenHeight()
        {
            return s_iScreenHeight;
        }

        public static int GetScreenWidth() 
        {
            return s_iScreenWidth;
        }
	
	    public static float GetVirtualWidth()
	    {
		    return s_fVirtualWidth;
	    }

	    public static float GetVirtualHeight()
	    {
		    return s_fVirtualHeight;
	    }

        /// <summary>
        /// Keeps RGB and puts fA × 255, truncated, in the top byte. For example, 0.5 becomes 127
        /// (0x7F000000).
        /// </summary>
        public static uint ReplaceAlpha(uint uCol, float fA)
        {
	        return (uCol & 0x00ffffff) | ((uint)(fA * 255) << 24);
        }

        public static uint ReplaceAlpha8(uint uCol, int iA)
        {
            return (uCol & 0x00ffffff) | ((uint)(iA << 24));
        }

        /// <summary>
        /// Packs red in the lowest byte and alpha in the highest. RGBA(1, 0, 0, 1) gives
        /// 0xFF0000FF.
        /// </summary>
        public static uint RGBA(float fR, float fG, float fB, float fA)
        {
            uint uR = (uint)(fR * 255);
            uint uG = (uint)(fG * 255);
            uint uB = (uint)(fB * 255);
            uint uA = (uint)(fA * 255);

            return (uA << 24) + uR + (uG << 8) + (uB << 16);
        }

        /// <summary>
        /// The channels are added, not OR-ed, so each value must be 0..255. A larger value carries
        /// into the next channel.
        /// </summary>
        public static uint RGBA8(int iR, int iG, int iB, int iA)
        {
            return (uint)((iA << 24) + iR + (iG << 8) + (iB << 16));
        }
    }
}
