using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

#pragma warning disable CA1716 // `Engine` namespace — applicability-engine reading.

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>The links reinforcement, as one of its two forms.</summary>
public abstract record LinksReading
{
    /// <summary>Closed links.</summary>
    public sealed record ClosedLink : LinksReading
    {
        /// <summary>The link's leg count.</summary>
        public required int LegCount { get; init; }

        /// <summary>The link's column detailing zone.</summary>
        public required ColumnLinkZone ColumnZone { get; init; }
    }

    /// <summary>Links smeared across the section.</summary>
    public sealed record SmearedLinks : LinksReading;

    /// <summary>
    /// Private so only the nested records can derive. LinksReading is therefore closed to
    /// ClosedLink and SmearedLinks, so matching those two covers every instance, and any new form
    /// must be nested here.
    /// </summary>
    private LinksReading() { }

    /// <summary>Whether link reinforcement is declared.</summary>
    public required bool IsEnabled { get; init; }

    /// <summary>The link diameter.</summary>
    public required double Diameter_mm { get; init; }

    /// <summary>The longitudinal link spacing.</summary>
    public required double Spacing_mm { get; init; }

    /// <summary>The link bend diameter.</summary>
    public required double BendDiameter_mm { get; init; }
}
