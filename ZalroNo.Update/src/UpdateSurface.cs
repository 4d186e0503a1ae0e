namespace ZalroNo.Update;

/// <summary>
/// Where an apply-and-restart was asked for.
/// </summary>
public enum UpdateSurface
{
    Banner,
    TitleBar,
    ForceUpdateDialog,
    Unattended
}
