namespace ZalroNo.Desktop.Notifications;

/// <summary>
/// ToastContainer throws for any value outside these members.
/// </summary>
public enum ToastType
{
    Success = 0,
    Info = 1,
    Warning = 2,
    Error = 3,
}
