using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ZalroNo.Update;

/// <summary>
/// Property vocabulary for the update scenarios' success events, matching the
/// failure events' Channel property so the dashboards break a release across
/// installs by versions rather than just counting failures against it.
/// </summary>
public static class UpdateTelemetry
{
    /// <summary>
    /// The single property the update scenarios split on, so an operator's
    /// report is one dimension with a breakdown per surface under it.
    /// </summary>
    public const string SurfaceDimension = "Surface";

    /// <summary>
    /// Returns a fresh dictionary on each call, because callers such as TrackApply add their own
    /// keys to it. A null version is left out rather than sent as an empty value, so FromVersion or
    /// ToVersion is absent when unknown.
    /// </summary>
    public static Dictionary<string, string> VersionProperties(UpdateChannel channel, string? fromVersion, string? toVersion)
    {
        var properties = new Dictionary<string, string>
        {
            ["Channel"] = channel.FeedName,
        };

        if (fromVersion is not null)
        {
            properties["FromVersion"] = fromVersion;
        }

        // ToVersion is null for a check that found nothing, so such events carry FromVersion
        // alone.
        if (toVersion is not null)
        {
            properties["ToVersion"] = toVersion;
        }

        return properties;
    }

    /// <summary>
    /// How an apply reached <see cref="UpdateService"/> - stable names the
    /// dashboards group on, never the enum's own ToString.
    /// </summary>
    public static string SurfaceName(UpdateSurface surface) => surface switch
    {
        UpdateSurface.Banner => "Banner",
        UpdateSurface.TitleBar => "TitleBar",
        UpdateSurface.ForceUpdateDialog => "ForceUpdateDialog",
        UpdateSurface.Unattended => "Unattended",
        _ => throw new SwitchExpressionException(surface),
    };
}
