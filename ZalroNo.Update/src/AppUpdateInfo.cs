namespace ZalroNo.Update;

/// <summary>
/// Information about an available application update.
/// </summary>
public sealed record AppUpdateInfo(string Version, long? Size, UpdateChannel Channel);
