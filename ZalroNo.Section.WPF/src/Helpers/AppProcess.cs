namespace ZalroNo.Section.WPF.Helpers;

/// <summary>Process-wide settings made once, at the very start, before any window or service.</summary>
public static class AppProcess
{
    /// <summary>Pins the display culture before any view exists.</summary>
    public static void Configure() => DisplayCultureSetup.ApplyDisplayCulture();
}
