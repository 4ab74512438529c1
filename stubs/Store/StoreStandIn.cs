// Compile-time stand-in for the Microsoft Store / WinRT APIs (Windows.Services.Store,
// Windows.ApplicationModel.Package, WinRT.Interop.InitializeWithWindow), for building and running
// NamazVaktiApp here. Only the members VersionChecker and StartupHelper call. It reports no
// package identity and no updates, and an install request ends as not completed.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Windows.ApplicationModel
{
    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }

    public sealed class PackageId
    {
        public PackageVersion Version { get; set; }
    }

    public sealed class Package
    {
        private Package() { }

        /// <summary>Always throws: this process has no package identity.</summary>
        public static Package Current =>
            throw new InvalidOperationException("The process has no package identity.");

        public PackageId Id { get; } = new PackageId();
    }
}

namespace Windows.Services.Store
{
    public enum StorePackageUpdateState
    {
        Pending,
        Downloading,
        Deploying,
        Completed,
        Canceled,
        OtherError
    }

    public sealed class StorePackageUpdate
    {
        private StorePackageUpdate() { }

        public Windows.ApplicationModel.Package Package { get; } = null!;
        public bool Mandatory { get; }
    }

    public sealed class StorePackageUpdateResult
    {
        public StorePackageUpdateState OverallState { get; set; }
    }

    public sealed class StoreContext
    {
        private StoreContext() { }

        public static StoreContext GetDefault() => new StoreContext();

        /// <summary>No updates: an empty list.</summary>
        public Task<IReadOnlyList<StorePackageUpdate>> GetAppAndOptionalStorePackageUpdatesAsync() =>
            Task.FromResult<IReadOnlyList<StorePackageUpdate>>(Array.Empty<StorePackageUpdate>());

        /// <summary>Never installs anything: ends with <see cref="StorePackageUpdateState.OtherError"/>.</summary>
        public Task<StorePackageUpdateResult> RequestDownloadAndInstallStorePackageUpdatesAsync(
            IEnumerable<StorePackageUpdate> storePackageUpdates) =>
            Task.FromResult(new StorePackageUpdateResult { OverallState = StorePackageUpdateState.OtherError });
    }
}

namespace WinRT.Interop
{
    public static class InitializeWithWindow
    {
        /// <summary>Does nothing.</summary>
        public static void Initialize(object target, IntPtr hwnd) { }
    }
}
