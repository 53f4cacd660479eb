/*
 * Opens files as streams from two places: read-only title storage through TitleContainer, and save
 * data through one StorageContainer that all instances share and that is opened on demand. Open
 * chooses the source from the mode and swallows every exception, so callers learn of failure only
 * through its return value or IsOpen. Close shuts both the instance's stream and the shared
 * container, so the next save-data Open reopens it. Static helpers compute CRC-32 checksums, cut
 * the directory out of a path, and turn objects into byte arrays and back.
 */
using System;
using System.IO;

using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace TwoDeeXNA
{
    public class CFile
    {
        public void Initialize()
        {
        }

        public static void Shutdown()
        {
            ClearStorageContainer();
        }

        #region Methods

        public void OpenZipFile(ref string szFileName)
        {
        }


        public static void ClearStorageContainer()
        {
            CloseStorageContainer();
        }

        
        #endregion


        public void Dispose()
        {
            Close();
        }

        public CFile()
        {
            m_pxFile = null;
        }

        public CFile(string szFileName, EOpenMode eMode)
        {
            m_pxFile = null;
            Open(szFileName, eMode);
        }

        public bool Open(string szFileName, EOpenMode eMode)
        {
            // Save-data modes need a storage device already chosen; with none, s_Container stays
            // null, the container call throws, the catch absorbs it and Open returns false.
            if (eMode == EOpenMode.EFileReadSaveData ||
                eMode == EOpenMode.EFileWriteSaveData)
            {
                try
                {
                    #region Save Open

                    OpenStorageContainer();

                    if (eMode == EOpenMode.EFileWriteSaveData)
                    {
                        // Writing always starts from an empty file: an existing one is deleted and
                        // created again rather than overwritten in place.
                        if (!s_Container.FileExists(szFileName))
                        {
                            //	create the file
                            m_pxFile = s_Container.CreateFile(szFileName);
                        }
                        else
                        {
                            s_Container.DeleteFile(szFileName);
                            m_pxFile = s_Container.CreateFile(szFileName);
                        }
                    }
                    else
                    {
                        m_pxFile = s_Container.OpenFile(szFileName, FileMode.Open, FileAccess.Read);
                    }

                    #endregion
                }
                catch (Exception)
                {
                }
            }
            else
            {
                try
                {
                    // on the 360 we can't write to the TitleStorage
                    if(eMode == EOpenMode.EFileWrite)
                        throw new Exception("Cannot Write to TitleStorage on XBOX");

                    // Every mode that is not save data, EFileCheckExists included, reads from
                    // title storage; EFileWrite never gets here because the throw above is caught,
                    // leaving the file closed.
                    m_pxFile = TitleContainer.OpenStream(szFileName);
                }
                catch (Exception)
                {
                }
            }

            m_eMode = eMode;
            return IsOpen();
        }

        /// <summary>
        /// Closing any file, a title stream included, also disposes the shared save container.
        /// </summary>
        public void Close()
        {
            if (m_pxFile != null)
            {
                m_pxFile.Close();
                CloseStorageContainer();
            }
        }

        public bool Exists(ref string szFileName)
        {
            return false;
        }

        public void Seek(int iPos)
        {
        }

        // The Interface will provide the object that Read will return.
        public Object Read(ref byte[] buffer, int length)
        {
            if (m_pxFile != null)
            {
                // Fills the buffer from offset 0 with at most length bytes; the method returns
                // null in every case.
                m_pxFile.Read(buffer, 0, length);
            }
            return null;
        }

        /// <summary>
        /// Reports true whether or not a stream is open.
        /// </summary>
        public bool Write(ref byte[] array, int length)
        {
            if (m_pxFile != null)
            {
                m_pxFile.Write(array, 0, length);
            }
            return true;
        }

        public int GetPos()
        {
            return 0;
        }

        public bool WriteString(string szString, bool bAddNewLine)
        {
            //	Base case
            return false;
        }

        public void Flush()
        {
            if (m_pxFile != null)
            {
                m_pxFile.Flush();
            }
        }

        public bool IsOpen()
        {
            return (m_pxFile != null);
        }

        public int Length()
        {
            if (m_pxFile != null)
            {
                return (int)m_pxFile.Length;
            }
            return 0;
        }

        /// <summary>
        /// Keeps the text before the last '/' or '\\'; for example data/levels/a.bin gives
        /// data/levels. With no separator after the first character, the whole name is kept.
        /// </summary>
        public static void GetPath(ref string szPath, ref string szFileName)
        {
            int iSize = szFileName.Length;

            szPath = szFileName;

            for (int i = iSize - 1; i > 0; i--)
            {
                if (szPath[i] == '/' || szPath[i] == '\\')
                {
                    szPath = szPath.Substring(0, i);
                    break;
                }
            }
        }

        /// <summary>
        /// Computes the standard reflected CRC-32 (polynomial 0xEDB88320, start value all ones,
        /// result inverted). iLen is an end index, not a count: index 2 and iLen 5 cover bytes 2, 3
        /// and 4. The lookup table is built on the first call.
        /// </summary>
        public static uint CRC32(ref byte[] bytes, int index, int iLen)
        {
            if (!s_bCRCInited)
            {
                CRC32Init();
                s_bCRCInited = true;
            }

            uint crc = 0xffffffff;
            for (int i = index; i < iLen; i++)
            {
                byte b = (byte)((crc & 0x000000ff) ^ (bytes[i]));
                crc = (crc >> 8) ^ (table[b]);
            }
            return ~crc;
        }

        /// <summary>
        /// Each of the 256 entries is its byte value pushed through eight shift-and-xor steps of
        /// the polynomial.
        /// </summary>
        public static void CRC32Init()
        {
            uint dwPolynomial = 0xEDB88320;
            table = new uint[256];
            uint crc = 0;
            for (uint i = 0; i < table.Length; ++i)
            {
                crc = i;

                for (int j = 8; j > 0; --j)
                {
                    if ((crc & 1) == 1)
                        crc = (crc >> 1) ^ dwPolynomial;
                    else
                        crc >>= 1;
                }

                table[i] = crc;
            }
        }

        public static object ByteArrayToObject(byte[] array, Type type)
        {
            BinarySerializer bin = new BinarySerializer();
            MemoryStream mem = new MemoryStream();
            mem.Write(array, 0, array.Length);
            // Rewinds because writing left the position at the end, where deserializing would find
            // no data.
            mem.Seek(0, SeekOrigin.Begin);

            return bin.Deserialize(mem, type);
        }

        public static byte[] ObjectToByteArray(object data)
        {
            BinarySerializer bin = new BinarySerializer();
            MemoryStream mem = new MemoryStream();
            bin.Serialize(mem, data);

            return mem.ToArray();
        }

        /// <summary>
        /// Blocks the calling thread until the asynchronous open finishes. Does nothing when no
        /// device is selected or a container is already open; the container is named by
        /// s_TitleName.
        /// </summary>
        private static void OpenStorageContainer()
        {
            //	if the device is already selected ignore this step
            StorageDevice device = StorageDeviceManager.DeviceManager.Device;
            if (device != null && s_Container == null)
            {
                IAsyncResult result = device.BeginOpenContainer(s_TitleName, null, null);

                // Wait for the WaitHandle to become signaled.
                result.AsyncWaitHandle.WaitOne();

                s_Container = device.EndOpenContainer(result);

                // Close the wait handle.
                result.AsyncWaitHandle.Close();
            }
        }

        private static void CloseStorageContainer()
        {
            if (s_Container != null)
            {
                s_Container.Dispose();
                s_Container = null;
            }
        }

        private static bool s_bCRCInited = false;
        private static uint[] table;

        private Stream m_pxFile;
        private EOpenMode m_eMode;

        private static StorageContainer s_Container = null;

        /// <summary>
        /// Must be set before the first save-data Open, since it names the storage container.
        /// </summary>
        public static string s_TitleName;
    }
}
