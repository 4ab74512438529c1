using System;
using System.Collections.Generic;
using Windows.Services.Store;

namespace NamazVaktiApp.Helpers;

/// <summary>Where an update comes from: the web download or the Microsoft Store.</summary>
public enum UpdateChannel
{
    Web,
    Store
}

/// <summary>Result of a manual update check.</summary>
public enum UpdateCheckStatus
{
    UpdateAvailable,
    UpToDate,
    Failed
}

/// <summary>An update found by <see cref="VersionChecker"/>.</summary>
public sealed class UpdateInfo
{
    public Version LatestVersion { get; set; } = new Version(0, 0, 0);
    public UpdateChannel Channel { get; set; }
    public string DownloadUrl { get; set; } = "";
    public bool IsMandatory { get; set; }
    public string Notes { get; set; } = "";
    /// <summary>Store packages to install; set only on the Store channel.</summary>
    public IReadOnlyList<StorePackageUpdate>? StoreUpdates { get; set; }
}
