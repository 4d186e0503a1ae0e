using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using ZalroNo.Section.Core.Services;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Pins the process and presentation culture to one fixed display culture,
/// and pushes its XML language into every element, so numbers are formatted
/// the same way whatever the machine's locale. The machine's culture is
/// captured first for spreadsheet use. Call once before any view.
///
/// The xml:lang override is what locale-sensitive WPF text observes: every
/// element takes the effective language of its tree, which otherwise need
/// not match the CultureInfo the engine formats with. Stamping the display
/// culture's tag as the default language keeps both in agreement.
/// </summary>
public static class DisplayCultureSetup
{
    /// <summary>
    /// The culture all display text is formatted with.
    /// </summary>
    public static readonly CultureInfo DisplayCulture =
        CultureInfo.GetCultureInfo("en-US");

    /// <summary>
    /// OverrideMetadata throws if it is called a second time for FrameworkElement, so this method
    /// must run only once per process.
    /// </summary>
    public static void ApplyDisplayCulture()
    {
        // Keep the machine's culture before any override.
        SpreadsheetCulture.Capture(CultureInfo.CurrentCulture);

        // The defaults cover threads started from now on. The two Thread.CurrentThread assignments
        // cover the calling thread, which already exists.
        CultureInfo.DefaultThreadCurrentCulture = DisplayCulture;
        CultureInfo.DefaultThreadCurrentUICulture = DisplayCulture;
        Thread.CurrentThread.CurrentCulture = DisplayCulture;
        Thread.CurrentThread.CurrentUICulture = DisplayCulture;

        // Every element defaults to the display culture's language.
        FrameworkElement.LanguageProperty.OverrideMetadata(
            typeof(FrameworkElement),
            new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(DisplayCulture.IetfLanguageTag)));
    }
}
