namespace ZalroNo.Update;

/// <summary>
/// An update a check found, as an <see cref="IUpdatePort"/> hands it back for download and apply.
/// </summary>
public abstract record PendingUpdate(string Version, long Size);
