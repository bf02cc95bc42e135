using System;
using System.IO;

namespace WinFormsApp1
{
    /// <summary>
    /// This installation's id: a GUID made on first use and kept beside KeyStorage's key.dat.
    /// </summary>
    public static class InstallationIdentity
    {
        private static readonly string FilePath = Path.Combine(KeyStorage.Dir, "install.id");

        // One read or write per process; the id never changes once it is on disk.
        private static string _id;

        // Returns null if the id can be neither read nor written.
        public static string Get()
        {
            if (_id != null) return _id;
            try
            {
                if (File.Exists(FilePath))
                {
                    _id = File.ReadAllText(FilePath).Trim();
                    return _id;
                }
                string id = Guid.NewGuid().ToString("N");
                Directory.CreateDirectory(KeyStorage.Dir);
                File.WriteAllText(FilePath, id);
                _id = id;
                return _id;
            }
            catch
            {
                return null;
            }
        }
    }
}
