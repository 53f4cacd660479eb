/*
 * Wraps an XNA SoundEffect as a shared asset. LoadWAV returns an existing asset with its count
 * raised, or loads, registers and returns a new one whose count starts at one.
 */
using Microsoft.Xna.Framework.Audio;


namespace TwoDeeXNA
{
	public class CSound : CAsset
	{
		public bool IsValid() { return true; }
		public ESoundFormat GetFormat() { return m_eFormat; }

		public SoundEffect GetData() { return m_XNASound; }

		public static CSound LoadWAV(EAssetGroup eGroup, string szName)
		{
			CSound pSound = (CSound)(CAssetManager.FindAsset(eGroup, szName));
			if (pSound != null)
			{
				pSound.AddRef();
				return pSound;
			}

			/* Doesn't already exist, try to load */
			pSound = new CSound(eGroup, szName);
			CAssetManager.AddAsset(pSound);

			return pSound;
		}

		private CSound(EAssetGroup eGroup, string szName)
			: base(eGroup, szName)
		{
			// The format stays Invalid because nothing here assigns it.
			m_eFormat = ESoundFormat.Invalid;
			m_XNASound = CAssetManager.LoadAsset<SoundEffect>(eGroup, szName);
		}

		private ESoundFormat m_eFormat;
		private SoundEffect m_XNASound;
	}
}
