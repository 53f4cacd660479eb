/*
 * Keeps a fixed table of up to 256 loaded assets beside one XNA ContentManager per asset group, so
 * a whole group's content can be unloaded at once. Initialize must run before any other call,
 * since every method indexes the static arrays it creates. Assets enter the table through AddAsset
 * and are found again by name and group. Groups are released either directly with FlushGroup or in
 * two steps: MarkAsUnreferenced zeroes reference counts, then FlushUnreferencedAssets disposes
 * whatever is still at zero.
 */
using Microsoft.Xna.Framework.Content;

namespace TwoDeeXNA
{
    public class CAssetManager
    {
        public const int ASSETNAME_LENGTH = 64;

        public const int MAX_ASSETS = 256;

        #region Methods



        /// <summary>
        /// Each call creates a new empty table, but managers are created only when none exist, so a
        /// second Initialize without Shutdown keeps the old managers and their loaded content.
        /// </summary>
        public static void Initialize(ContentManager cm)
        {
            s_pAssets = new CAsset[MAX_ASSETS];
			for (int i = 0; i < MAX_ASSETS; i++)
			{
				s_pAssets[i] = null;
			}

			s_iLastLoadedAsset = -1;


            // Create content managers for each bank
            if (s_Managers == null)
            {
                s_Managers = new ContentManager[(int)EAssetGroup.Count];

                for (int i = 0; i < s_Managers.Length; i++)
                {
                    // Every group manager shares the service provider of the manager passed in,
                    // and its root is then set to Content whatever the passed root was.
                    s_Managers[i] = new ContentManager(cm.ServiceProvider, cm.RootDirectory);
                    s_Managers[i].RootDirectory = "Content";
                }
            }
        }



        public static void Shutdown()
        {
			for (int i = 0; i < MAX_ASSETS; i++)
			{
                if (s_pAssets[i] != null)
                {
                    s_pAssets[i].Dispose();
                    s_pAssets[i] = null;
                }
			}

            s_iLastLoadedAsset = -1;

            //	Unload any content
            if (s_Managers != null)
            {
                for (int i = 0; i < s_Managers.Length; i++)
                {
                    s_Managers[i].Unload();
                    s_Managers[i].Dispose();
                    s_Managers[i] = null;
                }
            }

            s_Managers = null;
        }



        public static void PreDeviceReset()
        {
			for (int i = 0; i < MAX_ASSETS; i++)
			{
                if (s_pAssets[i] != null)
                {
                    s_pAssets[i].PreDeviceReset();
                }
			}
        }



        public static void PostDeviceReset()
        {
			for (int i = 0; i < MAX_ASSETS; i++)
			{
				if (s_pAssets[i] != null)
				{
                    s_pAssets[i].PostDeviceReset();
				}
			}
        }



        /// <summary>
        /// Matches by reference, not by name, and only if the asset belongs to eGroup; on a match
        /// the caller's variable is set to null through the ref parameter.
        /// </summary>
        public static void FlushAsset(ref CAsset pAsset, EAssetGroup eGroup)
        {
			for (int i = 0; i < MAX_ASSETS; i++)
			{
                if (s_pAssets[i] == pAsset && (pAsset.GetAssetGroup() == eGroup))
				{
                    s_pAssets[i].Dispose();
                    s_pAssets[i] = null;
                    pAsset = null;
					break;
				}
			}
        }



        public static void MarkAsUnreferenced(EAssetGroup eGroup)
        {
			for (int i = 0; i < MAX_ASSETS; i++)
			{
                if (s_pAssets[i] != null && s_pAssets[i].GetAssetGroup() == eGroup)
				{
                    s_pAssets[i].ZeroRefCount();
				}
			}
        }

        /// <summary>
        /// Checks every group, not only the last one marked; s_iLastLoadedAsset ends as the highest
        /// index that held an asset when the pass began.
        /// </summary>
        public static void FlushUnreferencedAssets()
        {

			for (int i = 0; i < MAX_ASSETS; i++)
			{
                if (s_pAssets[i] != null)
				{
                    if (s_pAssets[i].GetRefCount() <= 0)
					{
                        s_pAssets[i].Dispose();
                        s_pAssets[i] = null;
					}

                    s_iLastLoadedAsset = i;
				}
			}
        }



        public static void FlushGroup(EAssetGroup eGroup)
        {
			//	Flush each asset in this group
			for (int i = 0; i < MAX_ASSETS; i++)
			{
                if (s_pAssets[i] != null)
				{
                    if (s_pAssets[i].GetAssetGroup() == eGroup)
					{
						CBase.YieldMS(0);
                        s_pAssets[i] = null;
                        s_pAssets[i] = null;
					}

                    s_iLastLoadedAsset = i;
				}
			}

            // Unloading the group's ContentManager releases the content it loaded; the loop above
            // only drops the table entries.
            s_Managers[(int)eGroup].Unload();
        }



        /// <summary>
        /// Stores the asset in the lowest free slot; with all 256 slots full it is not stored and
        /// nothing reports it.
        /// </summary>
        public static void AddAsset(CAsset pAsset)
        {
            for (int i = 0; i < MAX_ASSETS; i++)
            {
                if (s_pAssets[i] == null)
                {
                    CBase.YieldMS(0);
                    s_pAssets[i] = pAsset;

                    if (i > s_iLastLoadedAsset)
                    {
                        s_iLastLoadedAsset = i;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// ContentManager caches by name, so loading the same name again in one group returns the
        /// cached object until that group is flushed or shut down.
        /// </summary>
        public static T LoadAsset<T>(EAssetGroup eGroup, string szAssetName)
        {
            return s_Managers[(int)eGroup].Load<T>(szAssetName);
        }

        /// <summary>
        /// Returns the first slot whose name compares equal and whose group matches, or null when
        /// none does.
        /// </summary>
        public static CAsset FindAsset(EAssetGroup eGroup, string szAssetName)
        {
            string szCleanAssetName = new string(new char[ASSETNAME_LENGTH]);
            CleanAssetName(ref szCleanAssetName, szAssetName);
            
            for (int i = 0; i < MAX_ASSETS; i++)
            {
                if (s_pAssets[i] != null)
                {
                    if (string.Compare(szCleanAssetName, s_pAssets[i].GetAssetName()) == 0)
                    {
                        if (s_pAssets[i].GetAssetGroup() == eGroup)
                        {
                            return s_pAssets[i];
                        }
                    }
                }
            }
            return null;
        }




        public static void CleanAssetName(ref string szOut, string szIn)
        {
            szOut = szIn;

            char[] chars = szOut.ToCharArray();

            int len = szOut.Length;
            for( int i = 0; i < len; ++i )
            {
                if( (chars[i] >= 'A') && ( chars[i] <= 'Z' ) ) 
                {
                    chars[i] += (char)('a' - 'A');
                }

                if (chars[i] == '/')
                {
                    chars[i] = '\\';
                }
            }
        }

        #endregion

        protected static CAsset[] s_pAssets;

        protected static int s_iLastLoadedAsset;

        protected static ContentManager[] s_Managers;
    }
}
