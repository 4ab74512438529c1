/*
 * Adds, removes and checks the app's entry in the current user's Run key, so Windows can start it
 * at logon. The detailed status goes beyond the Run value. It checks the policy keys in the user
 * and machine hives first, then the StartupApproved flag that Task Manager writes, and only then
 * whether the Run value exists. IsPackaged tells whether the process has an MSIX package identity.
 */
using Microsoft.Win32;

namespace NamazVaktiApp.Helpers
{
    public enum StartupStatus
    {
        Enabled,
        Disabled,
        DisabledByUser,
        DisabledByPolicy
    }

    /// <summary>
    /// Start with Windows through the current user's Run key.
    /// </summary>
    public static class StartupHelper
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string ApprovedKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run";
        private const string PolicyKey = @"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer";
        private const string EntryName = "NamazVaktiApp";

        /// <summary>
        /// Uses the entry assembly's location and falls back to Application.ExecutablePath when
        /// there is no entry assembly.
        /// </summary>
        private static string ExePath => System.Reflection.Assembly.GetEntryAssembly()?.Location ?? Application.ExecutablePath;

        public static bool AddStartup()
        {
            try
            {
                using var key = Registry.CurrentUser.CreateSubKey(RunKey);
                // The path is quoted so that a path with spaces is read as a single command.
                key.SetValue(EntryName, $"\"{ExePath}\"");
                return true;
            }
            catch (Exception ex)
            {
                StartupLog.Write($"Startup entry could not be added: {ex.Message}");
                return false;
            }
        }

        public static bool RemoveStartup()
        {
            try
            {
                using var key = Registry.CurrentUser.OpenSubKey(RunKey, writable: true);
                // A missing key or value still counts as success.
                key?.DeleteValue(EntryName, throwOnMissingValue: false);
                return true;
            }
            catch (Exception ex)
            {
                StartupLog.Write($"Startup entry could not be removed: {ex.Message}");
                return false;
            }
        }

        public static bool IsEnabled()
        {
            // Looks only at whether the Run value exists. It ignores StartupApproved and policy,
            // which GetDetailedStatusAsync covers.
            using var key = Registry.CurrentUser.OpenSubKey(RunKey);
            return key?.GetValue(EntryName) != null;
        }

        /// <summary>
        /// Windows marks an entry the user switched off in Task Manager with an odd first byte under
        /// StartupApproved; a DisableCurrentUserRun policy blocks every Run entry of the user.
        /// </summary>
        public static Task<StartupStatus> GetDetailedStatusAsync()
        {
            // The registry reads run on a thread-pool thread.
            return Task.Run(() =>
            {
                // The user hive is checked before the machine hive. A policy in either wins over
                // every other state.
                foreach (var root in new[] { Registry.CurrentUser, Registry.LocalMachine })
                {
                    using var policy = root.OpenSubKey(PolicyKey);
                    // Only a DWORD value (read as int) counts. A value of any other type is
                    // ignored.
                    if (policy?.GetValue("DisableCurrentUserRun") is int blocked && blocked != 0)
                        return StartupStatus.DisabledByPolicy;
                }

                using (var approved = Registry.CurrentUser.OpenSubKey(ApprovedKey))
                {
                    // Only the lowest bit of the first byte is tested. For example, a first byte
                    // of 0x03 gives DisabledByUser, while 0x02 goes on to the Run check.
                    if (approved?.GetValue(EntryName) is byte[] state && state.Length > 0 && (state[0] & 1) == 1)
                        return StartupStatus.DisabledByUser;
                }

                return IsEnabled() ? StartupStatus.Enabled : StartupStatus.Disabled;
            });
        }

        /// <summary>
        /// True only in a process with an MSIX package identity.
        /// </summary>
        public static bool IsPackaged()
        {
            try
            {
                // Package.Current throws in a process without package identity, and that exception
                // is mapped to false.
                return Windows.ApplicationModel.Package.Current != null;
            }
            catch
            {
                return false;
            }
        }
    }
}
