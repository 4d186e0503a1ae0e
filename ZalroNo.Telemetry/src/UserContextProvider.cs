using System;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;

namespace ZalroNo.Telemetry;

/// <summary>
/// Collects user identity at runtime. Resolved once on first use and cached.
/// 
/// Email is taken from the first usable source:
///   1. UserPrincipal.Current.EmailAddress
///   2. UserPrincipal.Current.UserPrincipalName — if it contains '@'
///   3. WindowsIdentity.GetCurrent().Name — if it contains '@'
/// </summary>
public sealed class UserContextProvider
{
    /// <summary>
    /// Lazy initialisation resolves identity once, thread-safely, on first access; any later change
    /// to the user or machine is not seen.
    /// </summary>
    private static readonly Lazy<UserContextProvider> _instance = new(() => new UserContextProvider());
    public static UserContextProvider Current => _instance.Value;

    /// <summary>AD display name, else the Windows username, else "Unknown".</summary>
    public string UserName { get; }

    /// <summary>User email address, best-effort resolved. May be null.</summary>
    public string? Email { get; }

    /// <summary>Machine name where the session is running.</summary>
    public string MachineName { get; }

    /// <summary>Domain the user belongs to (or the local machine).</summary>
    public string DomainName { get; }

    /// <summary>Full domain\username identifier for uniqueness.</summary>
    public string FullDomainUser { get; }

    // -- Diagnostic properties for debugging Email resolution issues ----------------

    /// <summary>Raw AD DisplayName.</summary>
    public string? AdDisplayName { get; }

    /// <summary>Raw AD EmailAddress property — the one we want most.</summary>
    public string? AdEmail { get; }

    /// <summary>Raw AD UserPrincipalName property — sometimes contains email.</summary>
    public string? AdUpn { get; }

    /// <summary>WindowsIdentity.GetCurrent().Name — fallback when AD fails.</summary>
    public string? WindowsIdentityName { get; }

    /// <summary>Windows environment username — last-resort fallback.</summary>
    public string? EnvironmentUserName { get; }

    private UserContextProvider()
    {
        MachineName = Environment.MachineName;
        DomainName = Environment.UserDomainName;
        EnvironmentUserName = Environment.UserName;
        // Built from the environment rather than from AD, so it is always available even when the
        // directory lookup fails.
        FullDomainUser = $"{DomainName}\\{EnvironmentUserName}";

        var adResult = ResolveAdProperties();
        AdDisplayName = adResult.Item1;
        AdEmail = adResult.Item2;
        AdUpn = adResult.Item3;

        WindowsIdentityName = ResolveWindowsIdentityName();

        Email = PickBestEmail();
        // A whitespace-only display name counts as missing; when both sources are blank the name
        // becomes "Unknown".
        UserName = !string.IsNullOrWhiteSpace(AdDisplayName)
            ? AdDisplayName
            : !string.IsNullOrWhiteSpace(EnvironmentUserName)
                ? EnvironmentUserName
                : "Unknown";
    }

    /// <summary>
    /// Tries multiple sources for email address, in priority order.
    /// Returns the first non-empty value, or null if all fail.
    /// </summary>
    private string? PickBestEmail()
    {
        // 1. AD EmailAddress
        if (!string.IsNullOrWhiteSpace(AdEmail)) return AdEmail;

        // 2. AD UserPrincipalName — often user@domain
        if (!string.IsNullOrWhiteSpace(AdUpn) && AdUpn.Contains('@')) return AdUpn;

        // 3. WindowsIdentity.Name may contain an email address on some machines
        if (!string.IsNullOrWhiteSpace(WindowsIdentityName) && WindowsIdentityName.Contains('@'))
            return WindowsIdentityName;

        // A null result is shown as "Unknown" by the service.
        return null;
    }

    /// <summary>
    /// Attempts to read the current user from Active Directory via the AccountManagement API.
    /// Returns (DisplayName, EmailAddress, UserPrincipalName), or all null on failure.
    /// </summary>
    private static (string? DisplayName, string? Email, string? Upn) ResolveAdProperties()
    {
        try
        {
            // The platform check keeps Windows-only APIs from running elsewhere; those platforms
            // simply get nulls.
            if (OperatingSystem.IsWindows())
            {
                // This throws when no domain controller can be reached or the account is local;
                // the catch below turns that into nulls.
                var current = UserPrincipal.Current;
                // Any of these AD fields may be null even when the lookup succeeds.
                return (current.DisplayName, current.EmailAddress, current.UserPrincipalName);
            }
        }
        catch
        {
            // Non-fatal
        }

        return (null, null, null);
    }

    /// <summary>
    /// Gets the current WindowsIdentity name (usually DOMAIN\user).
    /// </summary>
    private static string? ResolveWindowsIdentityName()
    {
        try
        {
            if (OperatingSystem.IsWindows())
            {
                // Cached only through the Lazy instance, so an identity change later in the
                // process is not reflected.
                return WindowsIdentity.GetCurrent().Name;
            }
        }
        catch
        {
            // Non-fatal
        }

        return null;
    }
}
