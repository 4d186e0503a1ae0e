using System.Security.Cryptography;
using System.Text;

namespace ZalroNo.Licensing.Trial;

/// <summary>
/// This machine's fingerprint: a hash of the identifier the operating system keeps for it, so the raw identifier never leaves here.
/// </summary>
public sealed class MachineFingerprint : IMachineFingerprint
{
    private MachineFingerprint(string current) => Current = current;

    /// <inheritdoc />
    public string Current { get; }

    /// <summary>
    /// The fingerprint of the machine this runs on, or an <see cref="UnidentifiedMachine"/> when the operating system gives no
    /// identifier.
    /// </summary>
    public static IMachineFingerprint OfThisMachine() =>
        MachineId() is { } id && !string.IsNullOrWhiteSpace(id)
            ? new MachineFingerprint(Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(id.Trim()))))
            : new UnidentifiedMachine();

    /// <summary>Windows' machine GUID, or the machine-id file elsewhere; <c>null</c> when neither can be read.</summary>
    private static string? MachineId()
    {
        try
        {
            if (OperatingSystem.IsWindows())
            {
                return Microsoft.Win32.Registry.GetValue(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", null) as string;
            }

            return File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id") : null;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException
                                          or System.Security.SecurityException)
        {
            return null;
        }
    }
}

/// <summary>
/// A machine the operating system gave no identifier for. Every such machine reads the same fingerprint, so nothing can be enforced
/// against it.
/// </summary>
public sealed class UnidentifiedMachine : IMachineFingerprint
{
    /// <inheritdoc />
    public string Current => "unidentified";
}
