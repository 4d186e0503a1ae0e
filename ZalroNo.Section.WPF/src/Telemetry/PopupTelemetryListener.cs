using System;
using System.Collections.Generic;
using ZalroNo.Section.Core.ViewModels.Results;
using ZalroNo.Telemetry;
using ZalroNo.UI.Controls;

namespace ZalroNo.Section.WPF.Telemetry;

/// <summary>
/// The surface and detail of one popup opening.
///
/// Surface says where the popup sits in the app: <c>DesignCheck</c> is the
/// per-check result popup knowing its check type, and <c>Info</c> is an info
/// popup named by its title.
/// </summary>
public readonly record struct PopupClassification(string Surface, string Detail);

/// <summary>
/// Reports popup openings as feature-usage telemetry.
/// <see cref="TogglePopupButton.PopupOpened"/> is the single point they
/// all pass through, so this listener owns them all in one place.
/// </summary>
public sealed class PopupTelemetryListener : IDisposable
{
    private readonly ITelemetryService _telemetry;

    public PopupTelemetryListener(ITelemetryService telemetry)
    {
        _telemetry = telemetry;
        // The event is static, so it holds this listener until Dispose unsubscribes it.
        TogglePopupButton.PopupOpened += OnPopupOpened;
    }

    private void OnPopupOpened(object? sender, PopupOpenedEventArgs e)
    {
        // Unclassified openings send nothing.
        if (Classify(e) is { } classification)
            _telemetry.TrackFeatureUsage(
                "Engagement.CalcPopupOpened",
                new Dictionary<string, string> { ["Surface"] = classification.Surface, ["Detail"] = classification.Detail });
    }

    /// <summary>
    /// The classification for one opening, or null when the popup is neither
    /// a design-check row nor an info popup with a title, and for a missing
    /// opening.
    /// </summary>
    public static PopupClassification? Classify(PopupOpenedEventArgs? e)
    {
        if (e is null) return null;
        // Checked first, so a design-check row is reported as DesignCheck whatever content its
        // popup holds.
        if (e.DataContext is DesignCheckRowViewModel row)
            return new("DesignCheck", row.CheckType.ToString());
        // A null or empty title does not match, so untitled info popups go unreported.
        if (e.Content is InfoPopupContainer { Title: { Length: > 0 } title })
            return new("Info", title);
        return null;
    }

    public void Dispose() => TogglePopupButton.PopupOpened -= OnPopupOpened;
}
