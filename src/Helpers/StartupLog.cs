namespace NamazVaktiApp.Helpers
{
    /// <summary>
    /// A plain text log in the user's local app data, for what goes wrong before or outside the UI.
    /// </summary>
    public static class StartupLog
    {
        private static readonly string LogFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NamazVaktiApp", "startup.log");

        private static readonly object _lock = new object();

        public static void Write(string message)
        {
            try
            {
                lock (_lock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                    File.AppendAllText(LogFile, $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}{Environment.NewLine}");
                }
            }
            catch
            {
                // Logging must never break the caller.
            }
        }
    }
}
