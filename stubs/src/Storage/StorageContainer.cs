// Stand-in for XNA 4.0's StorageContainer (a title's folder of save files on a StorageDevice): a
// real folder, whose files are real files. Dispose holds nothing to release.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageContainer : IDisposable
    {
        private readonly string m_szPath;

        internal StorageContainer(string szPath)
        {
            m_szPath = szPath;
        }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(m_szPath, file));
        }

        public Stream CreateFile(string file)
        {
            return File.Create(Path.Combine(m_szPath, file));
        }

        public void DeleteFile(string file)
        {
            File.Delete(Path.Combine(m_szPath, file));
        }

        public Stream OpenFile(string file, FileMode fileMode, FileAccess fileAccess)
        {
            return File.Open(Path.Combine(m_szPath, file), fileMode, fileAccess);
        }

        public void Dispose()
        {
        }
    }
}
