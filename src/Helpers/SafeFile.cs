namespace NamazVaktiApp.Helpers
{
    /// <summary>
    /// Writes that never leave a half-written file, and reads that fall back to the previous copy.
    /// </summary>
    public static class SafeFile
    {
        /// <summary>
        /// Writes to path.tmp, keeps the current file as path.bak, then moves the new one into place.
        /// </summary>
        public static void WriteAllTextAtomic(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            string tmp = path + ".tmp";
            File.WriteAllText(tmp, text);
            if (File.Exists(path))
                File.Copy(path, path + ".bak", overwrite: true);
            File.Move(tmp, path, overwrite: true);
        }

        /// <summary>
        /// The parsed file; the .bak copy when the file is missing, unreadable or parses to null;
        /// null when neither works.
        /// </summary>
        public static T? ReadWithRecovery<T>(string path, Func<string, T?> parse) where T : class
        {
            return TryRead(path, parse) ?? TryRead(path + ".bak", parse);
        }

        private static T? TryRead<T>(string path, Func<string, T?> parse) where T : class
        {
            try
            {
                return File.Exists(path) ? parse(File.ReadAllText(path)) : null;
            }
            catch (Exception ex)
            {
                StartupLog.Write($"Could not read {path}: {ex.Message}");
                return null;
            }
        }
    }
}
