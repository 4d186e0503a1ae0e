namespace ZalroNo.Update;

/// <summary>
/// The step an update check has reached, as <see cref="UpdateService"/> publishes it.
/// </summary>
public enum UpdateStatus
{
    Idle,
    Checking,
    Available,
    Downloading,
    ReadyToInstall,
    Error
}
