using System.Windows;
using System.Windows.Input;
using ZalroNo.Desktop.Controls;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.Services;
using ZalroNo.Update;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Windows;

/// <summary>
/// Hosts the <see cref="ReleaseNotesControl"/>, supplies its themed-brush keys and opens it on
/// a given version.
/// </summary>
public partial class ReleaseNotesWindow : ShellWindow
{
    /// <remarks>
    /// Each of the control's <c>ReleaseNotes.*</c> brush keys, paired with the application-level
    /// themed brush that supplies it.
    /// </remarks>
    private static readonly (string DynamicResourceKey, string ThemedResourceKey)[] ThemedBrushes =
    [
        ("ReleaseNotes.TextPrimaryBrush", "TextFillColorPrimaryBrush"),
        ("ReleaseNotes.TextSecondaryBrush", "TextFillColorSecondaryBrush"),
        ("ReleaseNotes.AccentBrush", "BrandPrimaryBrush"),
        ("ReleaseNotes.HoverBrush", "SubtleFillColorSecondaryBrush"),
        ("ReleaseNotes.SelectedBrush", "SubtleFillColorTertiaryBrush"),
        ("ReleaseNotes.SeparatorBrush", "ControlStrokeColorDefaultBrush"),
        ("ReleaseNotes.CodeFillBrush", "SubtleFillColorSecondaryBrush"),
        ("ReleaseNotes.LinkBrush", "BrandPrimaryTextBrush"),
    ];

    public ReleaseNotesWindow(string? openOnVersion)
    {
        InitializeComponent();

        // Brush values are copied from the application resources once, here. A later theme change
        // reaches the control only if SupplyThemedBrushes is run again on this dictionary.
        SupplyThemedBrushes(Resources);

        ReleaseNotesControl.OpenOnVersion = openOnVersion;

        // Esc closes, consistently with the application's other dismissible windows - a plain
        // KeyBinding on the window's own InputBindings, so it still fires with focus anywhere
        // inside it.
        // ReSharper disable once HeapView.ObjectAllocation, HeapView.ClosureAllocation
        // ReSharper disable once HeapView.DelegateAllocation
        InputBindings.Add(new KeyBinding(ReactiveCommand.Create(Close), Key.Escape, ModifierKeys.None));

        // The service resolves settings from App.Services, so the container must be built before
        // this window is created.
        ReleaseNotesControl.ReleaseNotesService = new ReleaseNotesService(
            SectionReleaseNotes.From(App.Services.GetRequiredService<IConfiguration>()),
            new WpfLastSeenVersionProvider(
                App.Services.GetRequiredService<IAppSettingsService>()));
    }

    /// <summary>
    /// Sets each <see cref="ThemedBrushes"/> key in <paramref name="resources"/> to its
    /// application-level themed counterpart. Re-running it overwrites the same keys, so the
    /// dictionary never grows.
    /// </summary>
    public static void SupplyThemedBrushes(ResourceDictionary resources)
    {
        foreach ((string dynamicResourceKey, string themedResourceKey) in ThemedBrushes)
        {
            // FindResource throws when a themed key is missing, so every key on the right of
            // ThemedBrushes must exist at application level. The window-level entry shadows any
            // application-level resource of the same name for the control.
            resources[dynamicResourceKey] = Application.Current.FindResource(themedResourceKey);
        }
    }
}
