/*
 * Holds plain data for the UI: a texture's load settings, a button's press animation and flags,
 * and a button's screen rectangle with a link to its state.
 */
namespace LittleAcornsXNA
{
    public struct SUITexture
    {
        public string szFileName;
        public bool bMipMapForLoRes;
        public bool bMipMapForHiRes;
        public TwoDeeXNA.EBlendMode eBlend;
        public bool bUVWrap;

        public SUITexture(string szFileName, bool bMipMapForLoRes, bool bMipMapForHiRes, TwoDeeXNA.EBlendMode eBlend, bool bUVWrap)
        {
            this.szFileName = szFileName;
            this.bMipMapForLoRes = bMipMapForLoRes;
            this.bMipMapForHiRes = bMipMapForHiRes;
            this.eBlend = eBlend;
            this.bUVWrap = bUVWrap;
        }
    }

    //------------------------------------------------------------------------------

    public class CButtonState
    {
        public float fPressAnim = 0;
        public bool bPressed = false;
        public bool bGreyed = false;
        public int iOverrideSFX = 0;

        /// <summary>
        /// Returns the button to unpressed and not greyed, clears its press animation and sets the
        /// sound override to -1.
        /// </summary>
        public void Reset()
        {
            fPressAnim = 0;
            bPressed = false;
            bGreyed = false;
            iOverrideSFX = -1;
        }
    };

    //------------------------------------------------------------------------------

    public class CButtonMap
    {
        /// <summary>
        /// Stays null until a state object is assigned; the button's position and size are kept as
        /// vectors.
        /// </summary>
        public CButtonState buttonState = null;
        public bool bEnabled = false;
        public TwoDeeXNA.SVector2D aPosition;
        public TwoDeeXNA.SVector2D aDimensions;
    };
}
