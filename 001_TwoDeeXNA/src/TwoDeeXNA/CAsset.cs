/*
 * Base for reference-counted assets. The constructor stores the group and a name cleaned by
 * CAssetManager, and starts the count at one. AddRef raises the count and ZeroRefCount clears it.
 * Subclasses override the empty dispose and device-reset hooks.
 */
namespace TwoDeeXNA
{
	public class CAsset
	{
		public CAsset(EAssetGroup eAssetGroup, string szAssetName)
		{
			m_eGroup = eAssetGroup;
			CAssetManager.CleanAssetName(ref m_szAssetName, szAssetName);
			m_iReferenceCount = 1;
		}

		public virtual void Dispose()
		{
		}

		public virtual void PreDeviceReset()
		{
		}

		public virtual void PostDeviceReset()
		{
		}

		public EAssetGroup GetAssetGroup() { return m_eGroup; }
		public string GetAssetName() { return m_szAssetName; }

		public void AddRef() { m_iReferenceCount++; }
		public int GetRefCount() { return m_iReferenceCount; }
		public void ZeroRefCount() { m_iReferenceCount = 0; }

		private EAssetGroup m_eGroup;
		private string m_szAssetName;
		private int m_iReferenceCount;
	}
}
