using System;
using System.Linq;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// Canonical strings for the combination results pane's chrome: arm titles, section headers, the
/// governing chip, the empty-pane message, the selected case name and the utilization readout. Named so
/// every readout quotes one spelling.
/// </summary>
public static class LoadGroupingCopy
{
    /// <summary>Arm-1 section header.</summary>
    public const string UlsDesignEnvelope = "ULS design envelope";

    /// <summary>The caption shown with <see cref="UlsDesignEnvelope"/>.</summary>
    public const string UlsDesignEnvelopeCaption = "Worst case across all ULS combinations";

    /// <summary>
    /// Constants are compiled into their callers, so a changed spelling reaches other assemblies
    /// only once they are rebuilt.
    /// </summary>
    public const string AllCombinations = "All combinations";

    public const string SlsCombinations = "SLS combinations";

    public const string EnvelopeSection = "Envelope combinations";

    public const string BareSection = "Load combinations";

    public const string GoverningChip = "GOVERNING";

    public const string NoGroupingSelected = "Select a load grouping";

    /// <summary>The selected case's display name, only when the grouping has more than one member to
    /// choose from; null otherwise or when the case is not a member.</summary>
    public static string? SelectedCaseName(LoadGrouping? grouping, Guid? selectedCaseId)
    {
        // A null grouping, fewer than two members or no selected id gives null, since a single
        // member leaves nothing to choose between.
        if (grouping?.Members is not { Count: > 1 } || selectedCaseId is not Guid id)
        {
            return null;
        }

        // An id outside the members gives null; if ids repeat, the first match wins.
        return grouping.Members.FirstOrDefault(member => member.Id == id)?.DisplayName;
    }

    /// <summary>The bending utilization readout, or null without a utilization.</summary>
    public static string? Utilization(double? rankingUtilization)
    {
        string? eta = Eta(rankingUtilization);
        // The prefix is added only here, so Eta stays usable where the bare η figure is wanted.
        return eta is null ? null : "Bending " + eta;
    }

    /// <summary>The utilization as an η percentage, or null without a utilization.</summary>
    public static string? Eta(double? rankingUtilization) =>
        rankingUtilization is double utilization
            ? "η " + Expr.FormatPercentText(utilization)
            : null;
}
