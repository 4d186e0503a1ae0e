using ZalroNo.Section.WPF.Licensing;

using Microsoft.Win32;

using Serilog;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Registers this build as the per-user handler for its own project file types,
/// so a project opens in the program that made it rather than in whichever
/// generic handler happened to win the OS association when the file landed.
/// The precast element project type is registered only while that feature is
/// granted; otherwise its association is removed if it still points here.
/// </summary>
internal static class FileTypeAssociations
{
    /// <summary>Registers this edition's project file type against the running executable.</summary>
    public static void EnsureRegistered(PreviewFeatures granted)
    {
        // ProcessPath can be null; without a path nothing is registered or removed.
        string exe = Environment.ProcessPath ?? "";
        if (string.IsNullOrEmpty(exe)) return;

        RegisterOne(exe, ".asproj", "ZalroNo.Project", "ZalroNo Section Project File");
        RegisterOne(exe, ".aslib", "ZalroNo.StrandPatternLibrary", "ZalroNo Section Strand Pattern Library");
        if (granted.PrecastElement)
            RegisterOne(exe, ".aspe", "ZalroNo.PrecastElementProject", "ZalroNo Precast Element Project");
        else
            UnregisterOne(".aspe", "ZalroNo.PrecastElementProject");
    }

    private static void UnregisterOne(string extension, string progId)
    {
        try
        {
            using (var probe = Registry.CurrentUser.OpenSubKey($@"Software\Classes\{extension}"))
            {
                // Removes the association only while the extension still names this ProgID, so
                // another program's claim on the extension is left alone. The probe key is closed
                // before the delete.
                if (probe?.GetValue("") as string != progId) return;
            }
            // Not throwing on missing keys lets a half-removed association be finished without
            // error.
            Registry.CurrentUser.DeleteSubKeyTree($@"Software\Classes\{extension}", throwOnMissingSubKey: false);
            Registry.CurrentUser.DeleteSubKeyTree($@"Software\Classes\{progId}", throwOnMissingSubKey: false);
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Failed to remove the file type association for {Extension}", extension);
        }
    }

    private static void RegisterOne(
        string exePath, string extension, string progId, string description)
    {
        try
        {
            // Under HKCU\Software\Classes, so registration is per-user and needs no elevation.
            using (var extensionKey = Registry.CurrentUser.CreateSubKey($@"Software\Classes\{extension}"))
                extensionKey?.SetValue("", progId);

            using var programKey = Registry.CurrentUser.CreateSubKey($@"Software\Classes\{progId}");
            programKey?.SetValue("", description);
            using var commandKey = programKey?.CreateSubKey($@"shell\open\command");
            // Both the executable and %1 are quoted, so paths with spaces arrive as single
            // arguments.
            commandKey?.SetValue("", $"\"{exePath}\" \"%1\"");
        }
        catch (Exception ex)
        {
            // Failures are logged and swallowed, so startup carries on without the association.
            Log.Warning(ex, "Failed to register file type association for {Extension} - Jump List will still work without Recent category", extension);
        }
    }
}
