/*
 * Bundles a texture file name with its blend mode and a UV-wrap flag.
 */
using TwoDeeXNA;

namespace LittleAcornsXNA
{
	public struct SEntityTexture
	{
		public string m_strFileName;
		public EBlendMode m_eBlendMode;
		public bool m_bUVWrap;

		/// <summary>
		/// bUVWrap defaults to false when only two arguments are given.
		/// </summary>
		public SEntityTexture(string strFile, EBlendMode eBlendMode, bool bUVWrap = false)
		{
			m_strFileName = strFile;
			m_eBlendMode = eBlendMode;
			m_bUVWrap = bUVWrap;
		}
	}
}
