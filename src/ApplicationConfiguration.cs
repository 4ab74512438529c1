using System.Windows.Forms;

namespace NamazVaktiApp
{
    internal static class ApplicationConfiguration
    {
        /// <summary>
        /// Call before any window is created, since SetCompatibleTextRenderingDefault throws once
        /// one exists.
        /// </summary>
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
#if NET
            Application.SetHighDpiMode(HighDpiMode.SystemAware);
#endif
        }
    }
}
