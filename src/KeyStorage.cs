using System;
using System.IO;
using System.Text;

namespace WinFormsApp1
{
    /// <summary>
    /// The key is stored as Base64 of its UTF-8 bytes in the user's roaming application data
    /// folder.
    /// </summary>
    public static class KeyStorage
    {
        internal static readonly string Dir =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WotOpt");
        private static readonly string FilePath = Path.Combine(Dir, "key.dat");

        // One read per process (and a write-through on Save/Clear): the key only changes
        // through this class. The file write still happens immediately.
        public static string Key { get; private set; }

        // Returns null if there is no file or it is unreadable.
        public static string Load()
        {
            // Only a non-null key is cached, so a missing or unreadable file is checked again on
            // every call.
            if (Key != null) return Key;
            try
            {
                if (!File.Exists(FilePath)) return null;
                // Trim drops surrounding whitespace such as a trailing newline. Invalid Base64
                // throws FormatException and ends in the catch.
                byte[] bytes = Convert.FromBase64String(File.ReadAllText(FilePath).Trim());
                Key = Encoding.UTF8.GetString(bytes);
                return Key;
            }
            catch
            {
                return null;
            }
        }

        public static void Save(string key)
        {
            // The cache is set before the write, so this process uses the new key even if the file
            // write fails.
            Key = key;
            try
            {
                Directory.CreateDirectory(Dir);
                File.WriteAllText(FilePath, Convert.ToBase64String(Encoding.UTF8.GetBytes(key)));
            }
            // On the UI thread's activate-success path, so an I/O failure must not escape.
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        /// <summary>
        /// Remove the saved key (and the in-memory cache), making the client unactivated again.
        /// </summary>
        public static void Clear()
        {
            // Cleared before the delete, so later requests stop sending the header even if the
            // delete fails.
            Key = null;
            try
            {
                if (File.Exists(FilePath)) File.Delete(FilePath);
            }
            catch { }
        }
    }
}
