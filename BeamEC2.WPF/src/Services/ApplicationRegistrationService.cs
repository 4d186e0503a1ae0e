/*
 * Writes and removes per-user registry entries that register the running executable as an
 * application, define a ProgID for it and map the .beam-ec2 extension to that ProgID.
 * UnregisterApplication deletes all of these, including the extension key. UpdateFileAssociation
 * therefore removes first, then writes the extension and then the application, so the shell is
 * notified once, at the end.
 */
using Microsoft.Win32;
using Serilog;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
// ReSharper disable ConvertToUsingDeclaration

namespace BeamEC2.WPF.Services;

/// <summary>Provides methods to register the application for file association and application registration in the Windows registry.</summary>
public static class ApplicationRegistrationService
{
    private const string Classes = @"Software\Classes";
    private const string AppPaths = @"Software\Microsoft\Windows\CurrentVersion\App Paths";
    private const string Applications = @"Software\Classes\Applications";

    [DllImport("shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern void SHChangeNotify(uint wEventId, uint uFlags, nint dwItem1, nint dwItem2);

    /// <summary>
    /// Calls SHChangeNotify with zero flags and no item pointers, a global shell change notice sent
    /// after the keys are rewritten.
    /// </summary>
    private static void NotifySystem()
    {
        SHChangeNotify(0x08000000, 0x0000, IntPtr.Zero, IntPtr.Zero);
    }

    /// <summary>Registers the application in the <see cref="RegistryHive.CurrentUser"/> registry for the current executable.</summary>
    public static void RegisterApplication()
    {
        var executablePath = Environment.ProcessPath;
        var executableName = Path.GetFileName(executablePath);
        Log.Debug($"Registering application '{executableName}' with path '{executablePath}'");
        // A null value name, which Microsoft.Win32 registry APIs treat as the key's default value,
        // is used here and wherever null! appears below.
        RegistryExtensions.SetRegistryValue(RegistryHive.CurrentUser, $@"{AppPaths}\{executableName}", null!, executablePath);
        // The Path value is the executable's folder, made by cutting the backslash and file name
        // off the full path; for example C:\Apps\BeamEC2.WPF.exe becomes C:\Apps.
        RegistryExtensions.SetRegistryValue(RegistryHive.CurrentUser, $@"{AppPaths}\{executableName}", "Path", executablePath.Replace("\\" + executableName, ""));
        // The shell substitutes %1 with the opened file's path; both parts are quoted so paths
        // with spaces stay whole.
        RegistryExtensions.SetRegistryValue(RegistryHive.CurrentUser, $@"{Applications}\{executableName}\shell\open\command", null!, $"\"{executablePath}\" \"%1\"");
        RegistryExtensions.SetRegistryValue(RegistryHive.CurrentUser, $@"{Applications}\{executableName}", "FriendlyAppName", "Beam EC2");
        RegistryExtensions.SetRegistryValue(RegistryHive.CurrentUser, $@"{Applications}\{executableName}\SupportedTypes", ".beam-ec2", string.Empty);
        RegistryExtensions.SetRegistryValue(RegistryHive.CurrentUser, $@"{Applications}\{executableName}\SupportedTypes", ".ctb", string.Empty); // Legacy SCIA connection type
        RegistryExtensions.SetRegistryValue(RegistryHive.CurrentUser, $@"{Applications}\{executableName}\Capabilities", "ApplicationName", "Beam EC2");
        RegistryExtensions.SetRegistryValue(RegistryHive.CurrentUser, $@"{Applications}\{executableName}\Capabilities", "ApplicationDescription", "Design Concrete Beams according to Eurocode 2.");
        // Maps the extension to the ProgID BeamEC2.WPF.exe, the same name the Classes writes that
        // follow create.
        RegistryExtensions.SetRegistryValue(RegistryHive.CurrentUser, $@"{Applications}\{executableName}\Capabilities\FileAssociations", ".beam-ec2", "BeamEC2.WPF.exe");
        // The RegisteredApplications value holds the Capabilities key path relative to the hive,
        // linking the friendly name to the capability list above.
        RegistryExtensions.SetRegistryValue(RegistryHive.CurrentUser, @"Software\RegisteredApplications", "Beam EC2", $@"{Applications}\{executableName}\Capabilities");
        RegistryExtensions.SetRegistryValue(RegistryHive.CurrentUser, $@"{Classes}\BeamEC2.WPF.exe\Shell\Open\Command", null!, @"""" + executablePath + @""" ""%1""");
        // The ,0 suffix selects the first icon resource inside the executable.
        RegistryExtensions.SetRegistryValue(RegistryHive.CurrentUser, $@"{Classes}\BeamEC2.WPF.exe\DefaultIcon", null!, $"\"{executablePath}\",0");
        RegistryExtensions.SetRegistryValue(RegistryHive.CurrentUser, $@"{Classes}\BeamEC2.WPF.exe", null!, "Beam EC2");
        RegistryExtensions.SetRegistryValue(RegistryHive.CurrentUser, $@"{Classes}\BeamEC2.WPF.exe\Shell\Open\Command", null!, @"""" + executablePath + @""" ""%1""");
        NotifySystem();
        Log.Debug($"Registered application '{executableName}'");
    }

    /// <summary>Unregisters the application from the <see cref="RegistryHive.CurrentUser" /> registry.</summary>
    public static void UnregisterApplication(bool notify = true)
    {
        var executableName = Path.GetFileName(Environment.ProcessPath);
        Log.Debug($"Unregistering application '{executableName}'");
        // These first removals use fixed key names, including .dll variants, and do not depend on
        // the current executable's name.
        RegistryExtensions.RemoveRegistryKey(RegistryHive.CurrentUser, $@"{AppPaths}\BeamEC2.WPF.dll");
        RegistryExtensions.RemoveRegistryKey(RegistryHive.CurrentUser, @"Applications\BeamEC2.WPF.exe");
        RegistryExtensions.RemoveRegistryKey(RegistryHive.CurrentUser, @"Applications\BeamEC2.WPF.dll");
        RegistryExtensions.RemoveRegistryKey(RegistryHive.CurrentUser, $@"{Classes}\Applications\BeamEC2.WPF.dll");
        RegistryExtensions.RemoveRegistryKey(RegistryHive.CurrentUser, $@"{Classes}\BeamEC2.WPF.dll");
        RegistryExtensions.RemoveRegistryKey(RegistryHive.CurrentUser, $@"{Classes}\ZalroNo.BeamEC2");
        RegistryExtensions.RemoveRegistryKey(RegistryHive.CurrentUser, $@"{AppPaths}\{executableName}");
        RegistryExtensions.RemoveRegistryKey(RegistryHive.CurrentUser, $@"{Applications}\{executableName}");
        RegistryExtensions.RemoveRegistryKey(RegistryHive.CurrentUser, $@"{Classes}\BeamEC2.WPF.exe");
        // Only the named value is removed; the shared RegisteredApplications key stays.
        RegistryExtensions.RemoveRegistryValue(RegistryHive.CurrentUser, @"Software\RegisteredApplications", "Beam EC2");
        // Also deletes the extension key, the same key UnregisterFileAssociation removes, so
        // callers that re-register must write the association afterwards.
        RegistryExtensions.RemoveRegistryKey(RegistryHive.CurrentUser, $@"{Classes}\.beam-ec2");
        if (notify)
        {
            NotifySystem();
        }

        Log.Debug($"Unregistered application '{executableName}'");
    }

    /// <summary>Updates the file association registration.</summary>
    public static void UpdateFileAssociation()
    {
        Log.Information("Updating File Associations");
        // Order matters: this step deletes the extension key, so RegisterFileAssociation must come
        // after it, and RegisterApplication last sends the single shell notice skipped here.
        UnregisterApplication(false);
        RegisterFileAssociation();
        RegisterApplication();
    }

    /// <summary>Registers the file association with <see cref="RegistryHive.CurrentUser"/> registry for the current executable.</summary>
    public static void RegisterFileAssociation()
    {
        Log.Debug("Registering File Association for extension '.beam-ec2'");
        // The extension's default value names the ProgID whose open command and icon
        // RegisterApplication writes, so both methods are needed for the extension to resolve to
        // this executable.
        RegistryExtensions.SetRegistryValue(RegistryHive.CurrentUser, $@"{Classes}\.beam-ec2", null!, "BeamEC2.WPF.exe");
        RegistryExtensions.SetRegistryValue(RegistryHive.CurrentUser, $@"{Classes}\.beam-ec2", "PerceivedType", "Application");
        RegistryExtensions.SetRegistryValue(RegistryHive.CurrentUser, $@"{Classes}\.beam-ec2\OpenWithProgIds", "BeamEC2.WPF.exe", string.Empty);
    }

    /// <summary>Unregisters the file association from the <see cref="RegistryHive.CurrentUser"/> registry.</summary>
    public static void UnregisterFileAssociation()
    {
        Log.Debug("Removing File Association for extension '.beam-ec2'");
        RegistryExtensions.RemoveRegistryKey(RegistryHive.CurrentUser, $@"{Classes}\.beam-ec2");
    }
}
