namespace ZalroNo.Licensing.Trial;

/// <summary>
/// A stable identifier for the current machine, used to bind trial and grant records to it.
/// </summary>
public interface IMachineFingerprint
{
    /// <summary>The fingerprint for this machine.</summary>
    string Current { get; }
}
