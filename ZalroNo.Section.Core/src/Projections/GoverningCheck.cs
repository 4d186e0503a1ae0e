using System.Diagnostics.CodeAnalysis;

using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
///     The single check that governs a design - the one every other reading of the result is consequent on. The results
///     card names it beside the bare "passes" or "fails"; the status bar and the clause panel resolve its clause from the
///     same pick.
/// </summary>
/// <param name="DisplayName">The check's own name, as the result grid and the clause panel address it.</param>
/// <param name="Utilization">The demand the check placed, as a ratio of its capacity.</param>
public sealed record GoverningCheck(string DisplayName, RowUtilization Utilization, string LoadCaseName, string Headline);
