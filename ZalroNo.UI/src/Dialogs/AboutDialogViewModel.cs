namespace ZalroNo.UI.Dialogs;

/// <summary>
/// Descriptor consumed by <see cref="AboutDialogView"/>. Holds product + build
/// metadata, plus the optional Acknowledgements callback.
/// Stored as plain <c>string</c>/<c>bool</c> properties so XAML bindings can
/// reach in via simple <c>{Binding Property}</c> paths without converters.
/// </summary>
public sealed class AboutDialogViewModel
{
    /// <summary>
    /// Required members force every one of these values to be set in the object initializer.
    /// </summary>
    public required string ProductName { get; init; }

    /// <summary>Pack URI for the app icon.</summary>
    public required string AppIconUri { get; init; }

    /// <summary>
    /// A null BuildDateText is allowed; only version, product and the texts marked required must
    /// always be present.
    /// </summary>
    public required string VersionText   { get; init; }
    public string?         BuildDateText { get; init; }

    /// <summary>"Beta" label rendered next to <see cref="ProductName"/>, or <c>null</c> to hide.</summary>
    public string? BetaBadgeText { get; init; }

    /// <summary>Beta warning paragraph, or <c>null</c> to hide the warning block.</summary>
    public string? BetaDisclaimer { get; init; }

    public required string Description   { get; init; }
    public required string CopyrightLine { get; init; }

    /// <summary>Clickable website URL; <see cref="WebsiteDisplayText"/> is the text shown for it.</summary>
    public required string WebsiteUrl         { get; init; }
    /// <summary>
    /// This is kept separate from WebsiteUrl so the shown text can differ from the link target.
    /// </summary>
    public required string WebsiteDisplayText { get; init; }

    /// <summary>
    /// SupportEmail is required, so the dialog always has a contact address to show.
    /// </summary>
    public required string SupportEmail { get; init; }

    /// <summary>
    /// The logo is shown unless a caller turns it off explicitly.
    /// </summary>
    public bool ShowCompanyLogo { get; init; } = true;

    /// <summary>
    /// Optional callback invoked when the user clicks the Acknowledgements
    /// link in the dialog. Setting this to <c>null</c> hides the
    /// Acknowledgements line.
    /// </summary>
    public System.Action? OnAcknowledgementsClicked { get; init; }
}
