namespace ZalroNo.Update;

/// <summary>
/// Asks whether the application may restart now to apply a staged update.
/// </summary>
public interface IRestartConfirmation
{
    /// <summary>
    /// Completes with true when the restart may go ahead.
    /// </summary>
    Task<bool> ConfirmRestartAsync();
}
